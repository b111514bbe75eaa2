/*
 * Stand-in for the AWS SDK's RegionEndpoint: the one region the game names.
 */
namespace Amazon
{
	public class RegionEndpoint
	{
		public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

		private RegionEndpoint(string systemName)
		{
			SystemName = systemName;
		}

		public string SystemName { get; private set; }

		public override string ToString()
		{
			return SystemName;
		}
	}
}
