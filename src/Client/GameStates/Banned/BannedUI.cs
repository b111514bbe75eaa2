/*
 * Help button handler for the banned screen: it records a "banned.tappedhelp" event with the gem
 * count, then opens Helpshift with an empty argument.
 */
using UnityEngine;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Banned
{
	public class BannedUI : BaseGameStateUI<BannedState>
	{
		public BannedUI()
		{
		}
		
		public void OnClickedHelp()
		{
			GameEventTracker.RecordGameEventImmediate("banned.tappedhelp", "gems", PlayerModel.Instance.HardCurrency.ToString());
			GameStateController.Instance.ShowHelpShift(string.Empty);
		}
	}
}
