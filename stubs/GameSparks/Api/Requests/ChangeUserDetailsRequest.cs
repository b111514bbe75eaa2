/*
 * Stands in for the GameSparks SDK's ChangeUserDetailsRequest: sets the player's display name.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
	public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		public ChangeUserDetailsRequest() : base("ChangeUserDetailsRequest", reply => new ChangeUserDetailsResponse(reply))
		{
		}

		public ChangeUserDetailsRequest SetDisplayName(string displayName)
		{
			return Set("displayName", displayName);
		}
	}
}
