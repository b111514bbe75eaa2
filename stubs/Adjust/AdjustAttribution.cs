/*
 * Stand-in for the Adjust SDK's attribution, the fields the attribution callback reads.
 */
namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string trackerToken { get; set; }
		public string trackerName { get; set; }
		public string network { get; set; }
		public string campaign { get; set; }
		public string adgroup { get; set; }
		public string creative { get; set; }
	}
}
