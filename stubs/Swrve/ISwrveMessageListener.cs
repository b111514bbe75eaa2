/*
 * Stand-in for the Swrve SDK's in-app message listener interface.
 */
namespace Swrve.Messaging
{
	public interface ISwrveMessageListener
	{
		void OnShow(SwrveMessageFormat format);

		void OnShowing(SwrveMessageFormat format);

		void OnDismiss(SwrveMessageFormat format);
	}
}
