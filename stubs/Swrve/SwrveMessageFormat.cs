/*
 * Stand-in for the Swrve SDK's in-app message format, which the message listeners receive.
 */
namespace Swrve.Messaging
{
	public class SwrveMessageFormat
	{
	}
}
