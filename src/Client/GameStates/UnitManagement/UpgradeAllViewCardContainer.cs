/*
 * Displays one unit slot in a card row: the unit card, a stat line for the active sort, a level
 * line and an in-use marker, or an emptied slot when given no unit. Initialize caches the child
 * components on first use and redraws only on reset or when the unit changes. ShowGrow and
 * ShowShrink store a one-shot callback that the Container animator's grow_complete or
 * shrink_complete event fires. Taps are reported through ClickedEvent.
 */
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.Managers;
using Poker.Client.UI;
using UnityEngine.UI;
using TMPro;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UpgradeAllViewCardContainer : DALVERONestedInputHandler
	{
		public event ClickedDelegate ClickedEvent;
		public delegate void ClickedDelegate(UpgradeAllViewCardContainer cardContainer);

		private PlayerCompanyEditVO playerCompanyEditVO;

		private RectTransform rectTransform;

		private PlayerUnitVO playerUnitVO;

		private UICard card;
		private GameObject textGroup;
		private GameObject fortressIconGO;
		private Image inUseImage;
		private TextMeshProUGUI statLabel;
		private TextMeshProUGUI levelLabel;

		private Animator contentAnimator;
		private System.Action growCompleteCallback;
		private System.Action shrinkCompleteCallback;

		/// <summary>
		/// Starts true so the first EnableAll(false) for an empty slot takes effect.
		/// </summary>
		private bool allEnabled = true;

		public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, bool reset)
		{
			this.playerCompanyEditVO = playerCompanyEditVO;

			// The sort subscription is dropped up front and added back whenever the slot keeps a
			// unit, so it is never held twice.
			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

			if(this.rectTransform == null) CacheContent();

			// A null unit empties the slot and clears playerUnitVO, so PlayerUnitVO reports null
			// for it.
			if(playerUnitVO == null)
			{
				this.playerUnitVO = null;
				EnableAll(false);
				return;
			}

			bool unitChanged = this.playerUnitVO != playerUnitVO;

			if(!reset && !unitChanged)
			{
				playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
				return;
			}

			this.playerUnitVO = playerUnitVO;

			EnableAll(true);

			this.card.Init(playerUnitVO.PlayerUnitDef);

			UpdateStatLabel();
			UpdateLevelLabel();
			UpdateNewUnitState();

			// The in-use marker shows when the unit is in any company deck or in the fortress.
			bool isInDeck = (playerCompanyEditVO.IsInAnyCompanyDeck(playerUnitVO) || playerCompanyEditVO.IsUnitInFortress(playerUnitVO));
			EnableMonobehaviour(inUseImage, isInDeck);

			playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
		}

		private void OnAnimationEvent(string eventName)
		{
			switch(eventName)
			{
				case "grow_complete":
				{
					if(growCompleteCallback != null)
					{
						// The field is cleared before the call so each callback runs once, and a
						// callback that starts a new grow or shrink keeps its own new callback.
						System.Action cb = growCompleteCallback;
						growCompleteCallback = null;
						cb();
					}
				}
				break;

				case "shrink_complete":
				{
					if(shrinkCompleteCallback != null)
					{
						System.Action cb = shrinkCompleteCallback;
						shrinkCompleteCallback = null;
						cb();
					}
				}
				break;
			}
		}

		public void ShowIdle()
		{
			contentAnimator.Play("Idle", 0, 0.0f);
		}

		public void ShowGrow(System.Action onComplete, float delay = 0.0f)
		{
			// Stored at once even when the animation is delayed; a second call before
			// grow_complete replaces it.
			growCompleteCallback = onComplete;

			// Delays not above float.Epsilon play immediately.
			if(delay > float.Epsilon)
			{
				DelayedCallController.DelayCall(delay, ()=>
				{
					contentAnimator.Play("Grow", 0, 0.0f);
				});
			}
			else
			{
				contentAnimator.Play("Grow", 0, 0.0f);
			}
		}

		public void ShowShrink(System.Action onComplete, float delay = 0.0f, bool delaySpriteLoad = false)
		{
			// Sort-change shrinks pass true here; the view initializes the sprites again after
			// growing.
			card.DelaySpriteLoad = delaySpriteLoad;
			shrinkCompleteCallback = onComplete;

			if(delay > float.Epsilon)
			{
				DelayedCallController.DelayCall(delay, ()=>
				{
					contentAnimator.Play("Shrink", 0, 0.0f);
				});
			}
			else
			{
				contentAnimator.Play("Shrink", 0, 0.0f);
			}
		}

		private void CacheContent()
		{
			if(this.rectTransform != null) return;

			this.rectTransform = transform as RectTransform;

			Transform container = rectTransform.FindChild("Container");

			this.card = container.FindChildComponent<UICard>("UICard");
			this.fortressIconGO = container.Find("Stats/SortedStat/Icon").gameObject;
			this.statLabel = container.FindChildComponent<TextMeshProUGUI>("Stats/SortedStat/Value");
			this.levelLabel = container.FindChildComponent<TextMeshProUGUI>("Stats/PinnedStat/Value");

			this.inUseImage = container.FindChildComponent<Image>("InUse");

			this.contentAnimator = rectTransform.FindChildComponent<Animator>("Container");

			AnimatorEventDispatcher animatorEventDispatcher = rectTransform.FindChildComponent<AnimatorEventDispatcher>("Container");
			// Events from the Container animator are routed to OnAnimationEvent; Dispose removes
			// this handler.
			animatorEventDispatcher.AnimatorEvent += OnAnimationEvent;

			this.textGroup = container.Find("Stats").gameObject;

			this.dragEnabled = false;
		}

		private void EnableAll(bool enabled)
		{
			if(allEnabled == enabled) return;
			allEnabled = enabled;

			EnableMonobehaviour(inUseImage, enabled);

			if(enabled)
			{
				UpdateStatLabel();
				UpdateLevelLabel();
			}
			else
			{
				// Clearing removes a previous unit's values from a reused slot.
				this.statLabel.text = string.Empty;
				this.levelLabel.text = string.Empty;

				if(fortressIconGO.activeSelf != enabled) fortressIconGO.SetActive(enabled);
			}

			card.EnableAll(enabled);
			this.textGroup.SetActive(enabled);
		}

		public void Dispose()
		{
			AnimatorEventDispatcher animatorEventDispatcher = rectTransform.FindChildComponent<AnimatorEventDispatcher>("Container");
			if(animatorEventDispatcher != null) animatorEventDispatcher.AnimatorEvent -= OnAnimationEvent;

			if(this.card != null)
			{
				this.card.Dispose();
				this.card = null;
			}
			
			if(this.playerCompanyEditVO != null)
			{
				this.playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;
			}

			ClickedEvent = null;
		}

		private void OnSortChanged()
		{
			UpdateStatLabel();
		}

		private void UpdateStatLabel()
		{
			// The stat line is rich text: the sort-type prefix inside one colour tag, then the
			// value in white.
			this.statLabel.text = string.Concat("<#a0edff>", PlayerCompanyEditVO.GetSortTypePrefix(playerCompanyEditVO.SortData.ActiveSortType), "<#FFFFFF>", PlayerCompanyEditVO.GetUnitValueString(playerUnitVO, playerCompanyEditVO.SortData));

			// The fortress icon shows only for a slot with a unit while the PvP stat type is
			// active.
			bool showFortressIcon = playerUnitVO != null && playerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP;
			if(fortressIconGO.activeSelf != showFortressIcon) fortressIconGO.SetActive(showFortressIcon);

			// The pinned level label is turned off while sorting by level.
			EnableMonobehaviour(levelLabel, playerCompanyEditVO.SortData.ActiveSortType != UnitSortData.SortTypes.Level);
		}

		private void UpdateLevelLabel()
		{
			// Needs a unit; it is only reached after Initialize has stored one.
			this.levelLabel.text = string.Concat("<#ffee9b>", PlayerCompanyEditVO.GetSortTypePrefix(UnitSortData.SortTypes.Level), "<#FFFFFF>", playerUnitVO.LevelPercentageString);
		}

		public void UpdateNewUnitState()
		{
		}

		protected override void TouchOccured()
		{
			base.TouchOccured();
			// Fires for empty slots too; listeners check PlayerUnitVO.
			if(ClickedEvent != null) ClickedEvent(this);
		}

		public PlayerUnitVO PlayerUnitVO
		{
			get { return playerUnitVO; }
		}

		private void ActivateGameObject(GameObject go, bool active)
		{
			if(go.activeSelf != active) go.SetActive(active);
		}

		private void EnableMonobehaviour(MonoBehaviour monobehaviour, bool enabled)
		{
			// Skips null and writes enabled only when it changes.
			if(monobehaviour != null && monobehaviour.enabled != enabled) monobehaviour.enabled = enabled;
		}

		public UICard Card
		{
			get { return card; }
		}
	}
}
