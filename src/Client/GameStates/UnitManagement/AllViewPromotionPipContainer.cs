/*
 * Shows up to five promotion pips for a promotable unit: one pip per entry in its promotion
 * material list, filled for as many materials as the player's inventory currently covers. Init
 * always hides the container first and shows it again only when the unit can be promoted and show
 * is true.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;

using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.UnitManagement
{
	public class AllViewPromotionPipContainer : MonoBehaviour
	{
		private const int MAX_PIP_AMT = 5;
		
		public void Reset()
		{
			gameObject.SetActive(false);
		}
		
		public void Init(PlayerUnitVO playerUnitVO, bool show)
		{
			Reset();

			if ((playerUnitVO.PlayerUnitDef.CanBePromoted) && (show == true))
			{
				Transform[] pips = new Transform[MAX_PIP_AMT];
				// Children Pip1 to Pip5 map to pips[0] to pips[4]; every pip found starts hidden
				// and a missing child leaves its entry null.
				for (int i = 1; i < MAX_PIP_AMT + 1; ++i)
				{
					string childTransformPath = "Pip" + i.ToString();
					Transform tempTransform = transform.FindChild(childTransformPath);
					if (tempTransform != null)
					{
						pips[i - 1] = tempTransform;
						tempTransform.gameObject.SetActive(false);
					}
				}
			
				//Get promotionDef for this unit.
				FieldPromotionDef promotionDef = FieldPromotionManager.GetFieldPromotionDef(playerUnitVO.PlayerUnitDef.PromotionTargetUnitID);
				// Tallies how many of each unit id the material list requires.
				StringIntegerMap opMap = new StringIntegerMap();

				//Count how many of each unit the promotion needs
				for (int i = 0; i < promotionDef.MaterialList.Count; ++i)
				{
					string unitID = promotionDef.MaterialList[i];
					if (!opMap.ContainsKey(unitID))
					{
						opMap.Add(unitID, 1);	
					}
					else
					{
						++opMap[unitID];
					}
				}

				// Each unit id adds at most its required count, capped by what the inventory
				// holds. Materials [A, A, B] with one A and three B in inventory give 1 + 1 = 2.
				int opAmt = 0;
				foreach (string k in opMap.Keys)
				{
					PlayerUnitVO.List uVOList = PlayerModel.Instance.Inventory.GetUnits(k);
					int uCount = uVOList.Count;
					if (uCount >= opMap[k])
					{
						opAmt += opMap[k];
					}
					else
					{
						opAmt += uCount;
					}
				}

				for (int i = 0; i < promotionDef.MaterialList.Count; ++i)
				{
					pips[i].gameObject.SetActive(true);
					// Fills are positional rather than per material: every pip with an index below
					// opAmt is filled, so the example above fills the first two of three pips.
					if ((opAmt) > i)
					{
						pips[i].FindChild("Fill").gameObject.SetActive(true);
					}
					else
					{
						pips[i].FindChild("Fill").gameObject.SetActive(false);
					}
				}
				gameObject.SetActive(true);
			}
		}
	}
}
