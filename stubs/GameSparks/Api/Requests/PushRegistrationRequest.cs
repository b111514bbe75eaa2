/*
 * Stands in for the GameSparks SDK's PushRegistrationRequest: registers the device's push token
 * with the server.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
	{
		public PushRegistrationRequest() : base("PushRegistrationRequest", reply => new PushRegistrationResponse(reply))
		{
		}

		public PushRegistrationRequest SetPushId(string pushId)
		{
			return Set("pushId", pushId);
		}
	}
}
