/*
 * Promotion preview of the stats: for the unit before and after promotion it shows attack,
 * defense, HP, recovery and cost side by side, and the change each stat makes.
 */
using UnityEngine;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EvoStatsWidget : MonoBehaviour
	{
		private static readonly string[] statNames = { "Attack", "Defense", "HP", "Recovery", "Cost" };

		public void Init(PlayerUnitVO baseUnitVO, PlayerUnitVO evolvedUnitVO)
		{
			int[] baseStats = GetStats(baseUnitVO);
			int[] evolvedStats = GetStats(evolvedUnitVO);
			Transform cachedTransform = transform;

			for (int i = 0; i < statNames.Length; i++)
			{
				Transform row = cachedTransform.Find(statNames[i]);
				int delta = evolvedStats[i] - baseStats[i];
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(row, "BaseValue").text = baseStats[i].ToString();
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(row, "EvoValue").text = evolvedStats[i].ToString();
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(row, "Delta").text = delta > 0 ? "+" + delta.ToString() : delta.ToString();
			}
		}

		private static int[] GetStats(PlayerUnitVO unitVO)
		{
			return new int[] { unitVO.AttackInt, unitVO.DefenseInt, unitVO.HPInt, unitVO.RecoveryInt, unitVO.PlayerUnitDef.Cost };
		}

		public void Dispose()
		{
		}
	}
}
