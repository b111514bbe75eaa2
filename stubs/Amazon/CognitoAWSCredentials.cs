/*
 * Stand-in for the AWS SDK's Cognito credentials: keeps the identity pool it is given (no
 * identity is fetched here).
 */
namespace Amazon.CognitoIdentity
{
	public class CognitoAWSCredentials
	{
		internal readonly string IdentityPoolId;

		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			IdentityPoolId = identityPoolId;
		}
	}
}
