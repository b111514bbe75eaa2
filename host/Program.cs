/*
 * The start: does Unity's part for the game's one scene (its own issue fills it in).
 */
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
