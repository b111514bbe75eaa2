/*
 * Stands in for the GameSparks SDK's AuthenticationResponse: the reply to a device authentication.
 */
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Responses
{
	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(JObject response) : base(response)
		{
		}
	}
}
