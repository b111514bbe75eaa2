/*
 * Stand-in for Prime31 Play Game Services' player info: name, id and avatar address.
 */
namespace Prime31
{
	public class GPGPlayerInfo
	{
		public string name = string.Empty;
		public string playerId = string.Empty;
		public string avatarUrl = string.Empty;
	}
}
