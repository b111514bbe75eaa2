/*
 * Stand-in for the AWS SDK's RegionEndpoint: the one region the game names.
 */
namespace Amazon
{
	public class RegionEndpoint
	{
		public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

		private readonly string systemName;

		private RegionEndpoint(string systemName)
		{
			this.systemName = systemName;
		}

		public override string ToString()
		{
			return systemName;
		}
	}
}
