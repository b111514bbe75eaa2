/*
 * Owns the slots of one wave. Init finds every EditFortressWaveSlot under this object, including
 * inactive ones, initializes each with its array index as slot index and adds their widths into
 * maxWidth. Later calls fan out to the slots to refill them, toggle editing or mark the wave valid
 * or invalid. AvailableWidth subtracts the widths of occupied slots from the total.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using static Poker.Shared.DataModel.FortressDef;
using Poker.Shared.Managers;
using Poker.Client.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EditFortressWaveSlotContainer : MonoBehaviour
	{
		//dependencies
		private PlayerCompanyEditVO playerCompanyEditVO;

		//The slot GameObjects
		private EditFortressWaveSlot[] waveSlots;

		//the total available width that could potentially be filled
		private int maxWidth;

		//the wave this is responsible for manipulating
		private int waveIndex;

		//the EditFortressWaveView that instantiated this
		private EditFortressWaveView owner;

		/// <summary>
		/// Initializes this instance
		/// </summary>
		/// <param name="playerCompanyEditVO">PlayerCompanyEditVO that stores all of the player companies info.</param>
		/// <param name="waveIndex">Wave index.</param>
		/// <param name="dragManager">Drag manager that stores all card dragging operations.</param>
		/// <param name="owner">Owner.</param>
		/// <param name="clearSlotDropTargetCallback">Clear slot drop target callback.</param>
		public void Init(PlayerCompanyEditVO playerCompanyEditVO, int waveIndex, UICardDragManager dragManager, EditFortressWaveView owner, EditFortressWaveSlot.SlotDropTargetCallback clearSlotDropTargetCallback)
		{
			//store dependencies
			this.playerCompanyEditVO = playerCompanyEditVO;
			this.waveIndex = waveIndex;
			this.owner = owner;

			//get all of the slots in the wave to initialize
			if (waveSlots == null)
			{
				// Kept between Init calls; after Dispose clears it, the next Init searches the
				// children again.
				waveSlots = transform.GetComponentsInChildren<EditFortressWaveSlot>(true);
			}

			//initialize all of the slots, and count the total width of all slots
			maxWidth = 0;
			for (int i = 0; i < waveSlots.Length; ++i)
			{
				EditFortressWaveSlot waveSlot = waveSlots[i];
				waveSlot.Init(playerCompanyEditVO, waveIndex, i, dragManager, this, clearSlotDropTargetCallback);
				// For example, slots of width 1, 2 and 3 give a maxWidth of 6.
				maxWidth += waveSlot.Width;
			}
		}

		public void Dispose()
		{
			if(waveSlots != null)
			{
				foreach (EditFortressWaveSlot waveSlot in waveSlots)
				{
						waveSlot.Dispose();
				}
				// With the array null, a second Dispose does nothing and Enable skips the slots.
				waveSlots = null;
			}
		}

		public void Enable(bool enable)
		{
			if (gameObject.activeSelf != enable)
			{
				gameObject.SetActive(enable);
			}

			if (waveSlots != null)
			{
				foreach (EditFortressWaveSlot waveSlot in waveSlots)
				{
					if(waveSlot.gameObject.activeSelf != enable)
						waveSlot.Enable(enable);
				}
			}
		}

		public void FillWaveSlots(List<FortressUnitDef> units, bool comparison, int highlightIndex, bool overCost)
		{
			// The wave's stored units are first resized to the slot count; units must hold at
			// least one entry per slot, or the indexing below throws.
			playerCompanyEditVO.PlayerFortressVO.FitWaveToSlotAmt(waveIndex, waveSlots.Length);

			for (int i = 0; i < waveSlots.Length; ++i)
			{
				// A highlightIndex of -1, or any index outside the slot range, highlights no slot.
				waveSlots[i].UpdateView(units[i], comparison, i == highlightIndex, overCost);
			}
		}

		public void ToggleEditing(bool on)
		{
			for (int i = 0; i < waveSlots.Length; ++i)
			{
				// Passing false makes this a real edit toggle, so each slot stores the new state.
				waveSlots[i].ToggleEditing(on, false);
			}
		}

		public void SetWaveValidity(bool isValid)
		{
			for(int i = 0; i < waveSlots.Length; ++i)
			{
				EditFortressWaveSlot waveSlot = waveSlots[i];
				if(isValid)
				{
					waveSlot.MarkAsValid();
				}
				else
				{
					waveSlot.MarkAsInvalid();
				}
			}
		}

		public int AvailableWidth
		{
			get
			{
				int widthSpent = 0;
				for (int i = 0; i < waveSlots.Length; ++i)
				{
					if (waveSlots[i].IsOccupied)
					{
						widthSpent += waveSlots[i].Width;
					}
				}
				// For example, a maxWidth of 6 with only a width-2 slot occupied gives 4.
				return MaxWidth - widthSpent;
			}
		}

		public int MaxWidth
		{
			get
			{
				return maxWidth;
			}
		}

		public int WaveIndex
		{
			get
			{
				return waveIndex;
			}
		}

		public EditFortressWaveView Owner
		{
			get
			{
				return owner;
			}
		}
		
		public EditFortressWaveSlot[] WaveSlots
		{
			get
			{
				return waveSlots;
			}
		}
	}
}
