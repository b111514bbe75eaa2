/*
 * Stands in for the GameSparks SDK's LogEventRequest: an event key and its attributes, run by the
 * server's script for that key.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base("LogEventRequest", reply => new LogEventResponse(reply))
		{
		}

		public LogEventRequest SetEventKey(string eventKey)
		{
			return Set("eventKey", eventKey);
		}

		public LogEventRequest SetEventAttribute(string name, string value)
		{
			return Set(name, value);
		}

		public LogEventRequest SetEventAttribute(string name, long value)
		{
			return Set(name, value);
		}
	}
}
