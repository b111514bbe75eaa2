/*
 * The environment the gs services run in, handed to a platform's SystemAdapter when it sets up
 * the device identifiers.
 */
namespace gs.environment
{
	public class Environment
	{
	}
}
