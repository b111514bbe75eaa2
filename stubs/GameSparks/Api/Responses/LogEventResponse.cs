/*
 * Stands in for the GameSparks SDK's LogEventResponse: the reply to a LogEventRequest.
 */
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Responses
{
	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(JObject response) : base(response)
		{
		}
	}
}
