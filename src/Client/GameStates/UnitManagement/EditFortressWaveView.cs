/*
 * Drives one fortress wave in the edit screen. It picks which slot-container layout to show from
 * the wave's slot count and unit widths, fills that layout, and marks the wave invalid when it
 * exceeds its max width. Init must run first: it gathers every EditFortressWaveSlotContainer under
 * FortressSlots into a map keyed by GameObject name, which SelectCorrectContainer then reads
 * through the CONTAINER_ constants. While a card is dragged over the drop handler, a coroutine
 * rebuilds a cloned wave each frame with the card placed by its x position, and UpdateCompareView
 * previews that wave with cost and width checks. A drag out or an accepted drop stops the loop and
 * redraws from the stored wave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using static Poker.Shared.DataModel.FortressDef;
using Core;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement
{
	/// <summary>
	/// A view/logic controller for a single wave.
	/// </summary>
	public class EditFortressWaveView : MonoBehaviour, IFRGOptimizedScrollRectItem
	{
		/// <summary>
		/// Keys into activeWaveSlotMap. They must match the names of the container GameObjects
		/// under FortressSlots, or the dictionary lookups in SelectCorrectContainer throw.
		/// </summary>
		private const string CONTAINER_SMALL = "Small";
		private const string CONTAINER_SMALL_MEDIUM = "SmallMedium";
		private const string CONTAINER_MEDIUM_SMALL = "MediumSmall";
		private const string CONTAINER_MEDIUM = "Medium";
		private const string CONTAINER_LARGE = "Large";

		/// <summary>
		/// Unit widths that UpdateOverSlot compares against EnemyUnitVO.Width in its switch cases.
		/// </summary>
		private const int WIDTH_SMALL = 1;
		private const int WIDTH_MEDIUM = 2;
		private const int WIDTH_LARGE = 3;

		private UICardDragManager dragManager;
		private EditFortressWaveDropHandler dropHandler;
		
		/// <summary>
		/// Container last enabled by SelectCorrectContainer; UpdateView and UpdateCompareView fill
		/// it.
		/// </summary>
		private EditFortressWaveSlotContainer currentActiveContainer;
		private Dictionary<string, EditFortressWaveSlotContainer> activeWaveSlotMap = new Dictionary<string, EditFortressWaveSlotContainer>();

		private PlayerCompanyEditVO playerCompanyEditVO;
		private FortressWaveDef waveDef;

		private EditFortressWaveStatsView waveStatsView;

		private int waveIndex;

		/// <summary>
		/// Last state passed to ToggleEditing; HandleAcceptedCardDrop applies it again.
		/// </summary>
		public bool editing = false;

		public event Action<FortressWaveDef, int> UpdateStatsEvent;

		/// <summary>
		/// Keeps UpdateOverSlotCoroutine looping; it is cleared on drag out and on an accepted
		/// drop.
		/// </summary>
		bool cardOver = false;

		public void Init(PlayerCompanyEditVO playerCompanyEditVO, int waveIndex, int totalWaves, UICardDragManager dragManager, EditFortressWaveSlot.SlotDropTargetCallback clearSlotDropTargetCallback)
		{
			this.dragManager = dragManager;
			this.waveIndex = waveIndex;
			
			this.playerCompanyEditVO = playerCompanyEditVO;
			// UpdateOverSlot clones this def, so drag previews never change it.
			waveDef = this.playerCompanyEditVO.PlayerFortressVO.FortressDef.Waves[waveIndex];
			
			// The true argument also finds inactive containers, and all of them start disabled.
			// Two containers with the same GameObject name would make Add throw.
			foreach (EditFortressWaveSlotContainer slotContainer in transform.FindChild("FortressSlots").GetComponentsInChildren<EditFortressWaveSlotContainer>(true))
			{
				this.activeWaveSlotMap.Add(slotContainer.name, slotContainer);

				slotContainer.Enable(false);
				slotContainer.Init(this.playerCompanyEditVO, this.waveIndex, dragManager, this, clearSlotDropTargetCallback);
			}

			dropHandler = transform.FindChildComponent<EditFortressWaveDropHandler>("DropHandler");
			dropHandler.Init(this);

			waveStatsView = transform.FindChildComponent<EditFortressWaveStatsView>("WaveStatsGroup");
			waveStatsView.Init(waveDef, waveIndex, totalWaves);

			UpdateView();
		}

		public void UpdateView()
		{
			// The overflow flag is passed as ignoreWidth, so an over-wide wave uses the evenly
			// split layouts instead of the width-based ones.
			var waveHasExceededMaxWidth = playerCompanyEditVO.PlayerFortressVO.HasWaveExceededMaxWidth(waveIndex);
			currentActiveContainer = SelectCorrectContainer(waveDef, waveHasExceededMaxWidth);
			currentActiveContainer.FillWaveSlots(waveDef.FortressUnits, false, 0, false);
			SetWaveValidity(!waveHasExceededMaxWidth);

			waveStatsView.UpdateView();
		}

		public void UpdateCompareView(FortressWaveDef replacementWaveDef, int highlightIndex)
		{
			// The replacement is swapped into the fortress only so Cost and
			// HasWaveExceededMaxWidth are computed for the preview. The saved def is put back
			// before anything else reads it; without that step the preview would stay in the
			// player's fortress.
			var currentWaveDef = playerCompanyEditVO.PlayerFortressVO.GetWaveDef(waveIndex);
			playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(replacementWaveDef, waveIndex);

			// Cost comes from the fortress-wide stats while the replacement wave is in place.
			var waveCost = playerCompanyEditVO.PlayerFortressVO.UserFortressStats.Cost;

			var waveHasExceededMaxWidth = playerCompanyEditVO.PlayerFortressVO.HasWaveExceededMaxWidth(waveIndex);

			playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(currentWaveDef, waveIndex);

			currentActiveContainer = SelectCorrectContainer(replacementWaveDef, waveHasExceededMaxWidth);
			// When the preview is over the deck cost limit, validity is left unchanged, and
			// FillWaveSlots receives overCostLimit to show that state instead.
			var overCostLimit = waveCost > PlayerModel.Instance.DeckCostLimit;
			currentActiveContainer.FillWaveSlots(replacementWaveDef.FortressUnits, true, highlightIndex, overCostLimit);
			if (!overCostLimit)
			{
				SetWaveValidity(!waveHasExceededMaxWidth);
			}

			waveStatsView.ShowComparison(replacementWaveDef);

			// Listeners receive the previewed def and this wave's index.
			if (UpdateStatsEvent != null)
			{
				UpdateStatsEvent(replacementWaveDef, waveIndex);
			}
		}

		/// <summary>
		/// FortressUnits.Count is the slot count (1 to 3), and unitsList keeps only the slots that
		/// hold a unit. With 2 units, widths 2 and 1 give MediumSmall, widths 1 and 2 give
		/// SmallMedium, and equal widths give Medium. When ignoreWidth is set, mixed waves fall
		/// back to Medium for 2 slots or Small for 3 slots. Any other slot count logs an error and
		/// returns null with every container disabled.
		/// </summary>
		public EditFortressWaveSlotContainer SelectCorrectContainer(FortressWaveDef waveDef, bool ignoreWidth = false)
		{
			List<FortressUnitDef> unitsList = new List<FortressUnitDef>();
			foreach (FortressUnitDef unitDef in waveDef.FortressUnits)
			{
				if (unitDef.EnemyUnitVO != null)
				{
					unitsList.Add(unitDef);
				}
			}

			// Every container is hidden first, so only the chosen one ends up enabled.
			foreach (EditFortressWaveSlotContainer slotContainer in activeWaveSlotMap.Values)
			{
				slotContainer.Enable(false);
			}


			currentActiveContainer = null;

			if (waveDef.FortressUnits.Count == 1)
			{
				currentActiveContainer = activeWaveSlotMap[CONTAINER_LARGE];
			}
			else if (waveDef.FortressUnits.Count == 2)
			{
				if (unitsList.Count == 2)
				{
					if (ignoreWidth)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
					}
					else if (unitsList[0].EnemyUnitVO.Width > unitsList[1].EnemyUnitVO.Width)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM_SMALL];
					}
					else if (unitsList[0].EnemyUnitVO.Width < unitsList[1].EnemyUnitVO.Width)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL_MEDIUM];
					}
					else
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
					}
				}
				else if (unitsList.Count == 1)
				{
					if (ignoreWidth)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
					}
					else if (unitsList[0].EnemyUnitVO.Width >= 3)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_LARGE];
					}
					else
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];

					}
				}
				else
				{
					currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
				}
			}
			else if (waveDef.FortressUnits.Count == 3)
			{
				if (unitsList.Count == 3)
				{
					currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
				}
				else if (unitsList.Count == 2)
				{
					if (ignoreWidth)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
					}
					else if (unitsList[0].EnemyUnitVO.Width > unitsList[1].EnemyUnitVO.Width)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM_SMALL];
					}
					else if (unitsList[0].EnemyUnitVO.Width < unitsList[1].EnemyUnitVO.Width)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL_MEDIUM];
					}
					else if (unitsList[0].EnemyUnitVO.Width >= 2)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
					}
					else
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
					}
				}
				else if (unitsList.Count == 1)
				{
					if (ignoreWidth)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
					}
					else if (unitsList[0].EnemyUnitVO.Width >= 3)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_LARGE];
					}
					else if (unitsList[0].EnemyUnitVO.Width >= 2)
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_MEDIUM];
					}
					else
					{
						currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
					}
				}
				else
				{
					currentActiveContainer = activeWaveSlotMap[CONTAINER_SMALL];
				}
			}
			else
			{
				Debug.LogError("No slot configurations support a slot count of " + waveDef.FortressUnits.Count + "!");
			}

			if (currentActiveContainer != null)
			{
				currentActiveContainer.Enable(true);
			}

			return currentActiveContainer;
		}
		
		/// <summary>
		/// Disposes every container, empties the map and unregisters the drop handler. The null
		/// checks let it run more than once, and clearing UpdateStatsEvent drops all subscribers.
		/// </summary>
		public void Dispose()
		{
			if (activeWaveSlotMap != null)
			{
				foreach (EditFortressWaveSlotContainer slotContainer in activeWaveSlotMap.Values)
				{
					slotContainer.Dispose();
				}
				activeWaveSlotMap.Clear();
			}

			if (dragManager != null && dropHandler != null)
			{
				dragManager.UnregisterDropHandler(dropHandler);
				dragManager = null;
				dropHandler = null;
			}

			UpdateStatsEvent = null;
		}
		
		/// <summary>
		/// Needs Init first and cannot be used after Dispose, because both use dragManager and
		/// dropHandler, which Dispose sets to null.
		/// </summary>
		public void ToggleEditing(bool on)
		{
			foreach (EditFortressWaveSlotContainer slotContainer in activeWaveSlotMap.Values)
			{
				slotContainer.ToggleEditing(on);
			}

			if (on)
			{
				dragManager.RegisterDropHandler(dropHandler);
			}
			else
			{
				dragManager.UnregisterDropHandler(dropHandler);
			}
			
			editing = on;
		}

		/// <summary>
		/// Applies to every container, shown or hidden, so a later layout switch keeps the flag.
		/// </summary>
		public void SetWaveValidity(bool isValid)
		{
			foreach (EditFortressWaveSlotContainer slotContainer in activeWaveSlotMap.Values)
			{
				slotContainer.SetWaveValidity(isValid);
			}
		}

		public void HandleCardDragOver(UICardDragManager.OverOutParameters overOutParameters)
		{
			Core.Logger.Log("OVER");
			cardOver = true;

			// Each drag-over starts a new coroutine; they all stop once cardOver turns false.
			StartCoroutine(UpdateOverSlotCoroutine(overOutParameters));
		}

		private IEnumerator UpdateOverSlotCoroutine(UICardDragManager.OverOutParameters overOutParameters)
		{
			while (cardOver)
			{
				UpdateOverSlot(overOutParameters);
				// The preview is rebuilt once per frame at end of frame, so it follows the card's
				// position.
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Builds the wave as it would look with the dragged card placed, working on a clone of
		/// waveDef, then shows it through UpdateCompareView and returns it. acceptedIndex is the
		/// slot the card landed in and is used for highlighting. For wave sizes or unit widths
		/// outside 1 to 3, it returns null without updating the view.
		/// </summary>
		private FortressWaveDef UpdateOverSlot(UICardDragManager.OverOutParameters overOutParameters)
		{
			var dragWaveDef = waveDef.Clone();

			int acceptedIndex = 0;
			var playerUnitVO = overOutParameters.PlayerUnitVO;
			// An enemy-unit VO is built from the dragged unit only to read its width.
			var enemyUnitVO = new EnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);

			// World-space rect of the drop handler; all x comparisons below use it.
			var waveRect = (dropHandler.transform as RectTransform).GetWorldRect();

			switch (dragWaveDef.Size)
			{
				case 1:
					acceptedIndex = 0;
					dragWaveDef.FortressUnits[0].Init(playerUnitVO);
					break;
				case 2:
					switch (enemyUnitVO.Width)
					{
						case WIDTH_SMALL:
						case WIDTH_MEDIUM:
							// A small or medium card goes to the half it is over: right of centre
							// is slot 1, otherwise slot 0.
							acceptedIndex = overOutParameters.CardDragContainer.transform.position.x > waveRect.center.x ? 1 : 0;
							dragWaveDef.FortressUnits[acceptedIndex].Init(playerUnitVO);
							break;
						// A width-3 card takes slot 0 and empties slot 1.
						case WIDTH_LARGE:
							dragWaveDef.FortressUnits[0].Init(playerUnitVO);
							dragWaveDef.FortressUnits[1].Init(null);
							acceptedIndex = 0;
							break;
						default:
							return null;
					}

					break;
				case 3:
			
					// Any width-3 unit already in a 3-slot wave is removed before the card is
					// placed.
					foreach(FortressUnitDef unitDef in dragWaveDef.FortressUnits)
					{
						if (unitDef.EnemyUnitVO != null)
						{
							if (unitDef.EnemyUnitVO.Width == WIDTH_LARGE)
							{
								unitDef.Init(null);
							}
						}
					}
					switch (enemyUnitVO.Width)
					{
						case WIDTH_SMALL:
							// True when every occupied slot holds a width-1 unit, including when
							// no slot is occupied.
							bool allSlotsAreSmall = true;
							foreach (FortressUnitDef unitDef in dragWaveDef.FortressUnits)
							{
								if (unitDef.HasUnit)
								{
									if (unitDef.EnemyUnitVO.Width != WIDTH_SMALL)
									{
										allSlotsAreSmall = false;
										break;
									}
								}
							}

							// Splits the wave into thirds. For example, with min.x 0 and width 300
							// the split lines fall at 100 and 200, so dragX 50 picks slot 0, 150
							// picks slot 1 and 250 picks slot 2.
							var halfWaveWidth = waveRect.width / 3;
							var splitLineLeft = waveRect.min.x + halfWaveWidth;
							var splitLineRight = splitLineLeft + halfWaveWidth;
							var dragX = overOutParameters.CardDragContainer.transform.position.x;
							if (allSlotsAreSmall)
							{
								var leftBoundry = dragX < splitLineLeft;
								var rightBoundry = dragX > splitLineRight;
								acceptedIndex = leftBoundry ? 0 : rightBoundry ? 2 : 1;
								dragWaveDef.FortressUnits[acceptedIndex].Init(playerUnitVO);
							}
							else if (dragX < splitLineLeft)
							{
								dragWaveDef.FortressUnits[0].Init(playerUnitVO);
								acceptedIndex = 0;
								// If a width-2 unit sits in slot 2, it moves to slot 1, slot 2 is
								// emptied, and acceptedIndex becomes 1.
								if (dragWaveDef.FortressUnits[2].HasUnit == true && dragWaveDef.FortressUnits[2].EnemyUnitVO.Width == 2)
								{
									dragWaveDef.FortressUnits[1].Init(dragWaveDef.FortressUnits[2].PlayerUnitVO);
									dragWaveDef.FortressUnits[2].Init(null);
									acceptedIndex = 1;
								}
							}
							else if (dragX > splitLineRight)
							{
								dragWaveDef.FortressUnits[2].Init(playerUnitVO);
								acceptedIndex = 2;
								// A width-2 unit in slot 1 is removed to make room on the right.
								if (dragWaveDef.FortressUnits[1].HasUnit == true && dragWaveDef.FortressUnits[1].EnemyUnitVO.Width == 2)
								{
									dragWaveDef.FortressUnits[1].Init(null);
								}
								// With a width-2 unit in slot 0, the card just placed in slot 2
								// moves to slot 1.
								if (dragWaveDef.FortressUnits[0].HasUnit == true && dragWaveDef.FortressUnits[0].EnemyUnitVO.Width == 2)
								{
									dragWaveDef.FortressUnits[1].Init(dragWaveDef.FortressUnits[2].PlayerUnitVO);
									dragWaveDef.FortressUnits[2].Init(null);
									acceptedIndex = 1;
								}
							}
							else
							{
								dragWaveDef.FortressUnits[1].Init(playerUnitVO);
								acceptedIndex = 1;
								// In a middle drop with both ends occupied and either end wider
								// than 1, the end slot away from the card's half is emptied: right
								// of centre clears slot 0, otherwise slot 2.
								if (dragWaveDef.FortressUnits[0].HasUnit == true && dragWaveDef.FortressUnits[2].HasUnit == true)
								{
									if (dragWaveDef.FortressUnits[0].EnemyUnitVO.Width != WIDTH_SMALL || dragWaveDef.FortressUnits[2].EnemyUnitVO.Width != WIDTH_SMALL)
									{
										var slotToClear = overOutParameters.CardDragContainer.transform.position.x > waveRect.center.x ? 0 : 2;
										dragWaveDef.FortressUnits[slotToClear].Init(null);
									}
								}
							}
							break;
						case WIDTH_MEDIUM:
							// A medium card on the left half takes slot 0 and shifts any unit in
							// slot 2 into slot 1. On the right half it takes slot 1 and empties
							// slot 2.
							if (overOutParameters.CardDragContainer.transform.position.x < waveRect.center.x)
							{
								acceptedIndex = 0;
								dragWaveDef.FortressUnits[0].Init(playerUnitVO);
								if (dragWaveDef.FortressUnits[2].HasUnit == true)
								{
									dragWaveDef.FortressUnits[1].Init(dragWaveDef.FortressUnits[2].PlayerUnitVO);
									dragWaveDef.FortressUnits[2].Init(null);
								}
							}
							else
							{
								acceptedIndex = 1;
								dragWaveDef.FortressUnits[1].Init(playerUnitVO);
								if (dragWaveDef.FortressUnits[2].HasUnit == true)
								{
									dragWaveDef.FortressUnits[2].Init(null);
								}
							}
							break;
						case WIDTH_LARGE:
							// A width-3 card empties the whole wave and takes slot 0.
							dragWaveDef.Clear();
							dragWaveDef.FortressUnits[0].Init(playerUnitVO);
							acceptedIndex = 0;
							break;
						default:
							return null;
					}
					break;
				default:
					return null;
			}

			UpdateCompareView(dragWaveDef, acceptedIndex);
			return dragWaveDef;
		}

		public void HandleCardDragOut(UICardDragManager.OverOutParameters overOutParameters)
		{
			// Stops the preview loop and redraws from waveDef, which the preview never changed.
			cardOver = false;
			UpdateView();
		}

		public void HandleAcceptedCardDrop()
		{
			cardOver = false;
			UpdateView();
			// Applies the current editing state again to the containers and to the drop handler
			// registration.
			ToggleEditing(editing);
		}

		/// <summary>
		/// Drop parameters are passed where OverOutParameters is expected. The result is the same
		/// placed wave the drag preview builds, the compare view is refreshed as well, and null
		/// comes back when the card cannot be placed.
		/// </summary>
		public FortressWaveDef GetWaveDefFromDrop(UICardDragManager.DropParameters dropParameters)
		{
			return UpdateOverSlot(dropParameters);
		}

		public int WaveIndex { get { return waveIndex; } }
		public Dictionary<string, EditFortressWaveSlotContainer> ActiveWaveSlotMap { get { return activeWaveSlotMap; } }
	}
}
