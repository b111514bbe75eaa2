/*
 * Stands in for the GameSparks SDK's ChangeUserDetailsResponse: the reply to a ChangeUserDetailsRequest.
 */
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Responses
{
	public class ChangeUserDetailsResponse : GSTypedResponse
	{
		public ChangeUserDetailsResponse(JObject response) : base(response)
		{
		}
	}
}
