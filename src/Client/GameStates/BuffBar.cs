/*
 * Mirrors the player's active buffs as a row of items inside a BuffScrollRect. A SkillActivated
 * event creates an item, SkillTurnIncremented updates it and SkillDeactivated removes it, each
 * matched by the skill's buff type. Init must run before any skill event, because the handlers use
 * scrollRect. Dispose unsubscribes from the static SkillManager events and destroys all items.
 */
using System.Collections.Generic;
using UnityEngine;

using Core;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates;

namespace Poker.Client.GameStates
{
    public class BuffBar : MonoBehaviour
    {
		BuffScrollRect scrollRect;

		/// <summary>
		/// Items are matched by BuffType alone. FindBuffBarItem returns the first match, so two
		/// live items with one buff type resolve to the older one.
		/// </summary>
		List<BuffBarItem> buffBarItems = new List<BuffBarItem>();

		public void Init()
		{
			scrollRect = GameObjectUtils.FindChildComponent<BuffScrollRect>(transform, "BuffScrollView");

			scrollRect.Init();

			SkillManager.SkillActivated += OnSkillActivated;
			SkillManager.SkillTurnIncremented += OnSkillTurnIncremented;
			SkillManager.SkillDeactivated += OnSkillDeactivated;
		}

		public void Dispose()
		{
			SkillManager.SkillActivated -= OnSkillActivated;
			SkillManager.SkillTurnIncremented -= OnSkillTurnIncremented;
			SkillManager.SkillDeactivated -= OnSkillDeactivated;

			foreach (BuffBarItem buffBarItem in buffBarItems)
			{
				// Destroy takes effect later in the frame, so detaching first removes the item
				// from the scroll content right away.
				buffBarItem.transform.SetParent(null);

				buffBarItem.Dispose();
				Destroy(buffBarItem.gameObject);
			}

			buffBarItems.Clear();

			if (scrollRect != null)
			{
				scrollRect.Dispose();
				scrollRect = null;
			}
		}

		public void OnSkillActivated(SkillModel skillModel)
		{
			//ignore skill have no buff type (SFX skill)
			string buffType = skillModel.Def.BuffType;
			if (string.IsNullOrEmpty(buffType) || string.IsNullOrEmpty(skillModel.Def.SkillIcon))
			{
				return;
			}

			//ignore skill targeting opponent
			if (!IsSkillModelTargetingPlayer(skillModel))
			{
				return;
			}

			// A new item is created on every qualifying activation, even when an item with the
			// same buff type already exists.
			BuffBarItem itemInstance = ObjectManager.Instantiate("UI/Battle/BuffBarItem").GetComponent<BuffBarItem>();

			buffBarItems.Add(itemInstance);

			// Parenting comes first so the item sits under Content. Init must come before
			// UpdateBuff, because UpdateBuff looks up children through the transform that Init
			// caches.
			scrollRect.AddChild(itemInstance);

			itemInstance.Init();
			itemInstance.UpdateBuff(skillModel);
		}

		public void OnSkillTurnIncremented(SkillModel skillModel)
		{
			//try to find existing buff bar item
			BuffBarItem buffBarItem = FindBuffBarItem(skillModel.Def.BuffType);
			// Turn updates never create items; only activation does.
			if (buffBarItem == null)
			{
				//refuse to add new one
				return;
			}

			//ignore skill targeting opponent
			if (!IsSkillModelTargetingPlayer(skillModel))
			{
				return;
			}

			//update
			buffBarItem.UpdateBuff(skillModel);
		}
		
		public void OnSkillDeactivated(SkillModel skillModel)
		{
			// Removal matches by buff type only, for skills targeting the player.
			BuffBarItem buffBarItem = FindBuffBarItem(skillModel.Def.BuffType);
			if(buffBarItem == null)
			{
				return;
			}

			//ignore skill targeting opponent
			if (!IsSkillModelTargetingPlayer(skillModel))
			{
				return;
			}

			buffBarItems.Remove(buffBarItem);

			scrollRect.RemoveChild(buffBarItem);

			buffBarItem.Dispose();
			Destroy(buffBarItem.gameObject);
		}

		private BuffBarItem FindBuffBarItem(string buffType)
		{
			foreach(BuffBarItem item in buffBarItems)
			{
				if(item.BuffType == buffType)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true if any effect targets the player. A skill with no effects counts as not
		/// targeting the player.
		/// </summary>
		private bool IsSkillModelTargetingPlayer(SkillModel skillModel)
		{
			foreach (SkillEffect skillEffect in skillModel.SkillEffects)
			{
				if (skillEffect.Target == SkillEffect.TargetType.Player)
				{
					return true;
				}
			}

			return false;
		}

    }
}
