/*
 * Stands in for the GameSparks SDK's PushRegistrationResponse: the reply to a PushRegistrationRequest.
 */
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Responses
{
	public class PushRegistrationResponse : GSTypedResponse
	{
		public PushRegistrationResponse(JObject response) : base(response)
		{
		}
	}
}
