/*
 * Two small helpers. A model creates a PlayerCompanyEditVO and hands it out until Dispose releases
 * it. A static picker returns the localized text for one of five sweetener ids chosen at random.
 */
using UnityEngine;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UnitManagementModel
	{
		private PlayerCompanyEditVO playerCompanyEditVO;

		public UnitManagementModel()
		{
			playerCompanyEditVO = new PlayerCompanyEditVO();
		}

		public void Dispose()
		{
			if(playerCompanyEditVO != null)
			{
				playerCompanyEditVO.Dispose();
			}
		}
		
		public PlayerCompanyEditVO PlayerCompanyEditVO
		{
			get { return playerCompanyEditVO; }
		}
	}

	public static class UpgradeSweetenerModel
	{
		private static readonly string[] SweetenerStringIds = new string[]{ "good", "great", "awesome", "amazing", "super" };

		public static string GetRandomLocalizedSweetenerText()
		{
			// The integer Random.Range excludes its upper bound, so the index is 0 to 4 with equal
			// chance.
			string id = SweetenerStringIds[Random.Range(0, SweetenerStringIds.Length)];
			return Localization.Get(id);
		}
	}
}
