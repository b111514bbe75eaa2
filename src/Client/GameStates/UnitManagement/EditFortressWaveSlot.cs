/*
 * One unit slot inside a wave. Init reads the slot's children, subscribes to sort changes and
 * draws whatever unit the fortress holds at this wave and slot index. UpdateView swaps in a new
 * FortressUnitDef, loads its art through the sprite manager with a spinner shown until the sprite
 * arrives, and picks backing colours for comparison highlighting. Editing mode drives the remove
 * button and the sort-value badge, and the stored editing flag lets sort changes redraw the badge
 * later. Dispose releases the sprite and unsubscribes from the shared sort data.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Core.SpriteManager;
using Poker.Shared.DataModel;
using static Poker.Shared.DataModel.FortressDef;
using Poker.Shared.Managers;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using Poker.Client.UI;
using TMPro;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EditFortressWaveSlot : DALVERONestedInputHandler
	{
		//Callback signature for dropping to a clear button
		public delegate void SlotDropTargetCallback(EditFortressWaveSlot slot);

		/// <summary>
		/// Backings are child images named "Backing" plus the enum name, so adding or renaming a
		/// value needs a matching child object.
		/// </summary>
		public enum BackingColors
		{
			Blue,
			Red,
			Yellow
		}

		/// <summary>
		/// Public serialized width of this slot; the container sums it into the wave's maximum
		/// width and subtracts it while the slot is occupied.
		/// </summary>
		public int Width;

		//UI Variables
		private Image unitImage;
		/// <summary>
		/// One Image per BackingColors value, filled in Init; several can be on at once, such as
		/// Blue with Yellow.
		/// </summary>
		private Dictionary<BackingColors, Image> backingImageMap = new Dictionary<BackingColors, Image>();
		private SpriteProxy spriteProxy;
		private Button removeButton;

		//dependencies
		private int waveIndex;
		private int slotIndex;
		/// <summary>
		/// Invoked with this slot when the remove button is clicked; Dispose clears it so later
		/// clicks do nothing.
		/// </summary>
		private SlotDropTargetCallback ClearSlotDropTargetCallback;
		private EditFortressWaveSlotContainer owner;
		private PlayerCompanyEditVO playerCompanyEditVO;
		private GameObject sortingStatGO;
		private TextMeshProUGUI sortingStatLabel;
		private TextMeshProUGUI sortingStatValue;

		//chevron management
		private GameObject chevronsUp;
		private GameObject chevronsDown;

		//editing mode?
		private bool editing;

		private FortressUnitDef fortressUnitDef;

		// The drag manager to update to for the card we display.
		private UICardDragManager dragManager;

		// Image showed when Loading the sprite of the unit.
		private GameObject loadSpinner;

		//A cached version of the transform
		private Transform cachedTransform;

		/// <summary>
		/// Initializes this instance
		/// </summary>
		/// <param name="playerCompanyEditVO">PlayerCompanyEditVO that stores all units.</param>
		/// <param name="waveIndex">Wave index.</param>
		/// <param name="slotIndex">Slot index.</param>
		/// <param name="dragManager">Drag manager that handles card dragging.</param>
		/// <param name="owner">Container that holds this slot.</param>
		/// <param name="clearSlotDropTargetCallback">Delegate to be called when this slot is dropped onto a Clear button.</param>
		public void Init(PlayerCompanyEditVO playerCompanyEditVO, int waveIndex, int slotIndex, UICardDragManager dragManager, EditFortressWaveSlotContainer owner, SlotDropTargetCallback clearSlotDropTargetCallback)
		{
			//store dependencies
			this.playerCompanyEditVO = playerCompanyEditVO;
			this.waveIndex = waveIndex;
			this.slotIndex = slotIndex;
			this.owner = owner;
			this.dragManager = dragManager;
			ClearSlotDropTargetCallback = clearSlotDropTargetCallback;
			cachedTransform = transform;

			//grab event listeners
			playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;

			//UI setup
			unitImage = cachedTransform.FindChild("ImageContainer/Image").GetComponent<Image>();
			// FreeImage uses unitImage, so it must run after the lookup above; it also drops any
			// sprite proxy left from an earlier use.
			FreeImage();

			//sorted value display
			sortingStatGO = cachedTransform.FindChild("SortingStat").gameObject;
			sortingStatLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("SortingStat/Label");
			sortingStatValue = cachedTransform.FindChildComponent<TextMeshProUGUI>("SortingStat/Value");

			// Updates Sorted Stat display.
			UpdateSortStat(false);

			// remove button
			removeButton = cachedTransform.FindChild("CloseButton").GetComponent<Button>();
			removeButton.onClick.AddListener(OnRemoveButtonClicked);
			// Stays hidden until ToggleEditing turns it on for an occupied slot outside
			// comparison.
			removeButton.gameObject.SetActive(false);

			//chevrons
			chevronsUp = cachedTransform.FindChild("Chevrons/ChevronUp").gameObject;
			chevronsUp.SetActive(false);
			chevronsDown = cachedTransform.FindChild("Chevrons/ChevronDown").gameObject;
			chevronsDown.SetActive(false);

			//backings
			foreach(BackingColors backingColor in EnumUtils.GetValues<BackingColors>())
			{
				// Dictionary.Add throws on a duplicate key, so Init cannot run twice on the same
				// slot while the map still holds its entries.
				backingImageMap.Add(backingColor, cachedTransform.FindChildComponent<Image>("Backing" + backingColor.ToString()));
			}
			SetBackingColor(new BackingColors[] { BackingColors.Blue });

			//spinner
			loadSpinner = cachedTransform.FindChild("Loader").gameObject;

			// Must come after the backing and spinner lookups, since UpdateView uses both; it
			// draws the stored unit with no comparison or highlight.
			UpdateView(playerCompanyEditVO.PlayerFortressVO.GetUnitInWaveSlot(waveIndex, slotIndex), false, false, false);

			// Wave slots are not draggable; a touch only reports the held unit.
			dragEnabled = false;
		}

		protected override void TouchOccured()
		{
			base.TouchOccured();

			// Reports the held unit as coming from the active fortress; for an empty slot the unit
			// is null.
			dragManager.DispatchCardHeldEvent(QuickViewPopup.UnitLocations.ACTIVE_FORTRESS, PlayerUnitVO);
		}

		public void SetBackingColor(BackingColors[] activeBackingColors)
		{
			foreach(KeyValuePair<BackingColors, Image> kvp in backingImageMap)
			{
				// A backing shows only if its colour appears in the array, and a null array hides
				// every backing. For example, {Blue, Yellow} enables those two and hides Red.
				kvp.Value.enabled = activeBackingColors != null && (Radical.IndexOf(activeBackingColors, kvp.Key) != -1);
			}
		}

		/// <summary>
		/// After redrawing, it reapplies the stored editing state so the remove button and sort
		/// badge match the new unit; a comparison call leaves that stored flag unchanged.
		/// </summary>
		public void UpdateView(FortressUnitDef fortressUnitDef, bool comparison, bool highlight, bool overCost)
		{
			this.fortressUnitDef = fortressUnitDef;

			// Art loads only when both the player and enemy unit views exist; otherwise the slot
			// is drawn empty and the spinner is hidden.
			if (fortressUnitDef != null && fortressUnitDef.PlayerUnitVO != null && fortressUnitDef.EnemyUnitVO != null)
			{
				UpdateImage(fortressUnitDef.PlayerUnitVO.UnitDef.AssetKey);
			}
			else
			{
				FreeImage();
				loadSpinner.SetActive(false);
			}

			//highlight the compared slot
			if (comparison && highlight)
			{
				// The highlighted slot in a comparison gets Yellow, with Red when over cost and
				// Blue otherwise. Every other case resets to plain Blue, which also clears earlier
				// validity marks.
				if (overCost)
				{
					SetBackingColor(new BackingColors[] { BackingColors.Red, BackingColors.Yellow });
				}
				else
				{
					SetBackingColor(new BackingColors[] { BackingColors.Blue, BackingColors.Yellow });
				}
			}
			else
			{
				SetBackingColor(new BackingColors[] { BackingColors.Blue });
			}

			//reset editing
			ToggleEditing(editing, comparison);
		}

		public void Dispose()
		{
			Enable(false);

			// Without the callback, the remove button can no longer reach the owner after
			// disposal.
			ClearSlotDropTargetCallback = null;

			FreeImage();

			//remove event listeners
			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;
		}

		public void Enable(bool enable)
		{
		}

		private void OnRemoveButtonClicked()
		{
			if (ClearSlotDropTargetCallback != null)
			{
				ClearSlotDropTargetCallback(this);
			}
		}

		public void MarkAsInvalid()
		{
			// Yellow is the comparison highlight, so it is kept while Red replaces Blue.
			if(backingImageMap[BackingColors.Yellow].enabled)
			{
				SetBackingColor(new BackingColors[] { BackingColors.Red, BackingColors.Yellow });
			}
			else
			{
				SetBackingColor(new BackingColors[] { BackingColors.Red });
			}
		}

		public void MarkAsValid()
		{
			// Keeps Yellow as in MarkAsInvalid, but puts Blue back in place of Red.
			if(backingImageMap[BackingColors.Yellow].enabled)
			{
				SetBackingColor(new BackingColors[] { BackingColors.Blue, BackingColors.Yellow });
			}
			else
			{
				SetBackingColor(new BackingColors[] { BackingColors.Blue });
			}
		}

		protected void FreeImage()
		{
			// The listener is removed before freeing so a load that finishes late cannot set a
			// sprite on this slot.
			if (spriteProxy != null)
			{
				spriteProxy.RemoveLoadedListener(OnSpriteLoaded);
				SpriteManager.FreeSprite(spriteProxy);
				spriteProxy = null;
			}
			unitImage.sprite = null;
			unitImage.enabled = false;
		}

		protected void UpdateImage(string assetKey)
		{
			// Freeing first means the slot holds at most one sprite request at a time.
			FreeImage();
			loadSpinner.SetActive(true);
			spriteProxy = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(assetKey), OnSpriteLoaded);
		}

		protected void OnSpriteLoaded(SpriteProxy sp)
		{
			// A null sprite leaves the image hidden and the spinner still showing.
			if (sp.Sprite != null)
			{
				unitImage.sprite = sp.Sprite;
				unitImage.enabled = true;
				loadSpinner.SetActive(false);
			}
		}

		public void ToggleEditing(bool on, bool comparison)
		{
			//ignore removeButton for an empty slot or while comparing
			bool showRemoveButton = on && IsOccupied && !comparison;
			// For example, editing an occupied slot outside comparison shows the button, while an
			// empty slot or a comparison hides it even in edit mode.
			if(removeButton.gameObject.activeSelf != showRemoveButton)
			{
				removeButton.gameObject.SetActive(showRemoveButton);
			}

			//show sorting value on wave slots when in edit mode
			UpdateSortStat(on);

			//flag this slot as in, or no longer in editing mode
			if(!comparison)
			{
				// Comparison calls change only the display, so the next UpdateView restores the
				// real edit state from this flag.
				editing = on;
			}
		}

		/// <summary>
		/// Updates the sort stat display. We attempt to write the sorted value of the slot's unit to the labels.
		/// If the slot holds no unit, the display is hidden instead.
		/// </summary>
		/// <param name="show">The new show setting, is set to false immediately if no data needs to be displayed.</param>
		private void UpdateSortStat(bool show)
		{
			if (show)
			{
				PlayerUnitVO playerUnitVO = PlayerUnitVO;

				if (playerUnitVO != null)
				{
					sortingStatLabel.text = PlayerCompanyEditVO.GetSortTypePrefix(playerCompanyEditVO.SortData.PvPSortType);
					sortingStatValue.text = PlayerCompanyEditVO.GetPvPUnitValueString(playerUnitVO, playerCompanyEditVO.SortData);
				}
				else
				{
					show = false;
				}
			}

			if (sortingStatGO.activeSelf != show)
			{
				sortingStatGO.SetActive(show);
			}
		}

		/// <summary>
		/// Relays back the result of a SortChangedEvent by updating the Sorted Stat.
		/// </summary>
		private void OnSortChanged()
		{
			// Uses the stored flag so the badge reappears with new values only while editing.
			UpdateSortStat(editing);
		}

		public bool IsOccupied
		{
			get
			{
				// Reads the fortress data, not the cached fortressUnitDef that drives the drawn
				// image.
				return playerCompanyEditVO.PlayerFortressVO.IsFortressUnitInWaveSlot(waveIndex, slotIndex);
			}
		}

		public FortressUnitDef FortressUnitDef
		{
			get
			{
				return fortressUnitDef;
			}
		}
		
		public PlayerUnitVO PlayerUnitVO
		{
			get
			{
				// Null for an empty slot; the sort badge and touch report rely on this.
				return fortressUnitDef != null ? fortressUnitDef.PlayerUnitVO : null;
			}
		}

		public EnemyUnitVO PvPUnitVO
		{
			get
			{
				return fortressUnitDef != null ? fortressUnitDef.EnemyUnitVO : null;
			}
		}

		public int WaveIndex
		{
			get
			{
				return waveIndex;
			}
		}

		public int SlotIndex
		{
			get
			{
				return slotIndex;
			}
		}

		public EditFortressWaveSlotContainer Owner
		{
			get
			{
				return owner;
			}
		}

		public Image UnitImage
		{
			get
			{
				return unitImage;
			}
		}
	}
}
