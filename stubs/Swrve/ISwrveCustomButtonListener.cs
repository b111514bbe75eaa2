/*
 * Stand-in for the Swrve SDK's listener for custom buttons of in-app messages.
 */
namespace Swrve.Messaging
{
	public interface ISwrveCustomButtonListener
	{
		void OnAction(string customAction);
	}
}
