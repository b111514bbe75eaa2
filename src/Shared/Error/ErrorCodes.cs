/*
 * Codes of the errors the client reports to the player in the general error popup, which shows
 * the code as a number.
 */
namespace Poker.Shared.Error
{
	public enum ErrorCodes
	{
		NO_ACTIVE_PVP_EVENT = 1
	}
}
