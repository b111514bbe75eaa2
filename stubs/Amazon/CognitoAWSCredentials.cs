/*
 * Stand-in for the AWS SDK's Cognito credentials: keeps the identity pool and region it is given
 * (no identity is fetched here).
 */
namespace Amazon.CognitoIdentity
{
	public class CognitoAWSCredentials
	{
		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			IdentityPoolId = identityPoolId;
			Region = region;
		}

		public string IdentityPoolId { get; private set; }

		public RegionEndpoint Region { get; private set; }
	}
}
