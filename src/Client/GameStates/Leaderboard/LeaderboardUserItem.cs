/*
 * Fills one leaderboard row from a PvPEventUser by writing its name, score and rank text into the
 * child labels "Name", "Score" and "Rank". The labels are looked up by path on every call, so the
 * row prefab must keep those child names.
 */
using UnityEngine;
using Poker.Shared;
using Poker.Shared.DataModel;
using static Poker.Shared.DataModel.PvPEvent;
using Core;
using TMPro;
using UnityEngine.UI;

namespace Poker.Client.GameStates.Leaderboard
{
	public class LeaderboardUserItem : MonoBehaviour
	{
		private PvPEventUser eventUser;

		#region Public Functions

		public void SetEventUser(PvPEventUser eventUser)
		{
			this.eventUser = eventUser;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Name").text = this.eventUser.Name;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Score").text = this.eventUser.Score.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Rank").text = this.eventUser.RankText;
		}

		#endregion
	}
}
