/*
 * Rotates a teaser through a gacha definition's promotional units. Init reads the active
 * definition, hides the teaser when there are no promotional ids, reads cycle delays from game
 * settings and caches widgets and seven star pairs. BuildShuffledUnitList then shuffles the unit
 * defs and stats in step, shows the first unit's text and requests every unit's sprite. The first
 * sprite to load shows the image and schedules TryShowNextUnit, which moves currentUnitIndex to a
 * unit whose sprite is ready, plays the Swap animation and reschedules itself, retrying sooner
 * while a sprite is missing. Dispose marks the teaser disposed, frees the sprites and cancels
 * pending calls.
 */
using UnityEngine;
using UnityEngine.UI;

using Core;
using SpriteProxy = Core.SpriteManager.SpriteProxy;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;

using TMPro;

using GameSparks.Core;

using System;




using Poker.Client.UI;

namespace Poker.Client.GameStates.Gacha {
	using Shared = Poker.Shared;
	public class GachaSelectorItemUnitTeaser : MonoBehaviour {
		/// <summary>
		/// Invoked from OnSpriteLoaded once the loaded-sprite count reaches its threshold.
		/// </summary>
		public Action OnAllUnitsLoaded;
		/// <summary>
		/// Invoked by OnUnitSwapComplete.
		/// </summary>
		public Action OnCurrentUnitShown;

		/// <summary>
		/// Counts sprite callbacks; the first callback starts the cycle.
		/// </summary>
		private int numUnitSpritesLoaded = 0;

		private GachaDef gachaDef = null;

		private Animator promotionAnimator = null;
		private Image unitImage = null;
		private TextMeshProUGUI unitName = null;
		private TextMeshProUGUI unitClass = null;
		private TextMeshProUGUI atkValue = null;
		private TextMeshProUGUI defValue = null;
		private TextMeshProUGUI hpValue = null;
		private TextMeshProUGUI healValue = null;

		private Image [] starsOn = null;
		private Image [] starsOff = null;

		/// <summary>
		/// Parallel arrays: index i in defs, stats and sprite proxies describes the same unit. This
		/// is why the shuffle swaps defs and stats together and the proxies are requested only
		/// after it.
		/// </summary>
		private PlayerUnitDef [] playerUnitDefs = null;
		private PlayerUnitStats [] playerUnitStats = null;
		private SpriteProxy [] unitSpriteProxies = null;

		private int currentUnitIndex = 0;

		private bool disposed = false;

		/// <summary>
		/// Seconds between automatic swaps, read from settings with a default of 5.
		/// </summary>
		private float cycleDelay = 0f;
		/// <summary>
		/// Seconds before retrying when the target unit's sprite is not ready yet; the default is
		/// 0.5.
		/// </summary>
		private float retryCycleDelay = 0f;
		/// <summary>
		/// A forced swap holds for cycleDelay times this, for example 5 × 1.5 = 7.5 seconds.
		/// </summary>
		private float forcedCycleDelayMultiplier = 1.5f;

		/// <summary>
		/// Reused as the argument list for each localized label in UpdateUnitView.
		/// </summary>
		private StringList statsStringList = new StringList();

		private Transform cachedTransform = null;

		public void Init(GachaDef.GachaTypes gachaType) {
			gachaDef = Shared.Managers.GachaDefinitionManager.GetActiveGachaDefByType(gachaType);
			cachedTransform = transform;
			if (gachaDef.PromotionalUnitIds == null || gachaDef.PromotionalUnitIds.Length == 0) {
				gameObject.SetActive(false);
				return;
			}

			cycleDelay = Shared.DataModel.GameSettings.GetFloat("Gacha", "gacha_promotion_image_cycle_delay", 5f);
			retryCycleDelay = Shared.DataModel.GameSettings.GetFloat("Gacha", "gacha_promotion_image_retry_cycle_delay", 0.5f);

			promotionAnimator = GetComponent<Animator>();
			unitImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Unit");
			unitClass = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Class");
			unitName = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Name");
			atkValue = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Stats/ATK");
			defValue = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Stats/DEF");
			hpValue = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Stats/HP");
			healValue = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "StatsContainer/Stats/HEAL");

			// The card has slots Star1 through Star7, stored at indices 0 through 6.
			starsOn = new Image[7];
			starsOff = new Image[7];
			for (int i = 1; i <= 7; i++) {
				starsOn[i - 1] = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "StatsContainer/StarsContainer/Star" + i + "/StarOn");
				starsOff[i - 1] = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "StatsContainer/StarsContainer/Star" + i + "/StarOff");
			}

			BuildShuffledUnitList();
		}

		private void BuildShuffledUnitList() {
			int len = gachaDef.PromotionalUnitIds.Length;
			int end = len - 1;

			unitSpriteProxies = new SpriteProxy[len];

			playerUnitDefs = new PlayerUnitDef[gachaDef.PromotionalUnitIds.Length];
			playerUnitStats = new PlayerUnitStats[gachaDef.PromotionalUnitIds.Length];
			for (int i = 0; i <= end; ++i) {
				playerUnitDefs[i] = Shared.Managers.UnitManager.GetPlayerUnitDef(gachaDef.PromotionalUnitIds[i]);
				playerUnitStats[i] = new PlayerUnitStats(playerUnitDefs[i]);
			}

			for (int i = end; i >= 0; --i) {
				int r = UnityEngine.Random.Range(0, end);
				// Swaps the def and the stats at i with the same index r, so each stats entry
				// stays paired with its unit.
				PlayerUnitDef record = playerUnitDefs[i];
				playerUnitDefs[i] = playerUnitDefs[r];
				playerUnitDefs[r] = record;
				PlayerUnitStats statsRecord = playerUnitStats[i];
				playerUnitStats[i] = playerUnitStats[r];
				playerUnitStats[r] = statsRecord;
			}

			// The first unit's text is shown before any sprite arrives; with no sprite yet,
			// UpdateUnitView disables the image.
			UpdateUnitView();
			for (int i = 0; i <= end; ++i) {
				// Requests go out in shuffled order, so proxy i matches playerUnitDefs[i];
				// OnSpriteLoaded runs for each.
				unitSpriteProxies[i] = SpriteManager.GetSprite(Shared.Managers.UnitManager.GetUnitFullAssetId(playerUnitDefs[i].AssetKey), OnSpriteLoaded);
			}
		}

		private void OnSpriteLoaded(SpriteProxy spriteProxy) {
			++numUnitSpritesLoaded;
			// The first callback shows whichever sprite finished first, with that unit's text,
			// and schedules the first cycle step after cycleDelay. A cached sprite calls back
			// before its proxy is stored, so the unit is found by its asset key.
			if (numUnitSpritesLoaded == 1) {
				for (int i = 0; i < playerUnitDefs.Length; ++i) {
					if (Shared.Managers.UnitManager.GetUnitFullAssetId(playerUnitDefs[i].AssetKey) == spriteProxy.AssetKey) {
						currentUnitIndex = i;
						break;
					}
				}
				UpdateUnitView();
				unitImage.sprite = spriteProxy.Sprite;
				unitImage.enabled = true;
				DelayedCallController.DelayCall(cycleDelay, TryShowNextUnit);

			}
			if (numUnitSpritesLoaded == gachaDef.PromotionalUnitIds.Length) {
				if (OnAllUnitsLoaded != null) {
					OnAllUnitsLoaded.Invoke();
				}
			}
		}

		/// <summary>
		/// forcedShow cancels the pending automatic step, so only the one scheduled below remains.
		/// </summary>
		public void TryShowNextUnit(bool forcedShow = false) {
			if (forcedShow) {
				DelayedCallController.CancelCall(TryShowNextUnit);
			}


			// Stops the cycle after Dispose or while the object is inactive; nothing is
			// rescheduled in that case.
			if (disposed || gameObject == null || !gameObject.activeSelf) { return; }

			// Wraps forward: with 4 units, index 3 goes to 0.
			int unitIndex = (currentUnitIndex + 1) % playerUnitDefs.Length;
			if (unitSpriteProxies[unitIndex] != null &&
				unitSpriteProxies[unitIndex].Sprite != null) {
				currentUnitIndex = unitIndex;
				// Restarts the Swap state from its beginning on layer 0.
				promotionAnimator.Play(Animator.StringToHash("Swap"), 0, 0);

				float delay = forcedShow ? cycleDelay * forcedCycleDelayMultiplier : cycleDelay;
				DelayedCallController.DelayCall(delay, TryShowNextUnit);

			} else {
				// currentUnitIndex stays put until that sprite loads, and the step is retried
				// after retryCycleDelay.
				DelayedCallController.DelayCall(retryCycleDelay, TryShowNextUnit);
			}
		}

		public void TryShowPreviousUnit(bool forcedShow = false) {
			if (forcedShow) {
				DelayedCallController.CancelCall(TryShowPreviousUnit);
				DelayedCallController.CancelCall(TryShowNextUnit);
			}

			if (disposed || gameObject == null || !gameObject.activeSelf) { return; }

			// Wraps backward: index 0 goes to the last unit.
			int unitIndex = currentUnitIndex - 1;
			unitIndex = unitIndex >= 0 ? unitIndex : playerUnitDefs.Length - 1;
			if (unitSpriteProxies[unitIndex] != null &&
				unitSpriteProxies[unitIndex].Sprite != null) {
				currentUnitIndex = unitIndex;
				promotionAnimator.Play(Animator.StringToHash("Swap"), 0, 0);

				float delay = forcedShow ? cycleDelay * forcedCycleDelayMultiplier : cycleDelay;
				// After stepping back, the automatic cycle continues forward.
				DelayedCallController.DelayCall(delay, TryShowNextUnit);

			} else {
				// A retry keeps stepping backward until the earlier unit's sprite is ready.
				DelayedCallController.DelayCall(retryCycleDelay, TryShowPreviousUnit);
			}
		}

		public void UpdateUnitView() {
			// Reads the unit at currentUnitIndex; its text is filled even while its image is
			// hidden.
			PlayerUnitDef currentUnitDef = playerUnitDefs[currentUnitIndex];
			PlayerUnitStats currentStats = playerUnitStats[currentUnitIndex];
			SpriteProxy currentSpriteProxy = unitSpriteProxies[currentUnitIndex];

			if (currentSpriteProxy == null || currentSpriteProxy.Sprite == null) {
				unitImage.enabled = false;
			} else {
				unitImage.sprite = currentSpriteProxy.Sprite;
				unitImage.enabled = true;
			}

			unitName.text = Localization.Get(currentUnitDef.DisplayNameId);

			statsStringList.Clear();
			statsStringList.Add(currentUnitDef.UnitClass);
			unitClass.text = Localization.Get("class_label", statsStringList);

			statsStringList.Clear();
			statsStringList.Add(currentStats.atkStat);
			atkValue.text = Localization.Get("attack_label", statsStringList);

			statsStringList.Clear();
			statsStringList.Add(currentStats.defStat);
			defValue.text = Localization.Get("defense_label", statsStringList);

			statsStringList.Clear();
			statsStringList.Add(currentStats.hpStat);
			hpValue.text = Localization.Get("hp_label", statsStringList);

			statsStringList.Clear();
			statsStringList.Add(currentStats.healStat);
			healValue.text = Localization.Get("recovery_label", statsStringList);

			int tier = currentUnitDef.Tier;
			int maxTier = currentUnitDef.MaxTier;
			// starsOff shows slots below MaxTier and starsOn lights slots below Tier. For example,
			// Tier 3 and MaxTier 5 light three of five visible slots and hide slots 6 and 7.
			for (int i = 0; i < 7; ++i) {
				starsOff[i].enabled = (i < maxTier);
				starsOn[i].enabled = (i < tier);
			}
		}

		public void OnUnitSwapComplete() {
			if (OnCurrentUnitShown != null) {
				OnCurrentUnitShown.Invoke();
			}
		}

		public void Dispose() {
			// Set first so that any scheduled step that still runs returns early.
			disposed = true;

			starsOn = null;
			starsOff = null;

			playerUnitDefs = null;
			playerUnitStats = null;

			if (unitSpriteProxies != null) {
				for (int i = 0; i < unitSpriteProxies.Length; ++i) {
					// Every requested proxy is handed back to SpriteManager.
					SpriteManager.FreeSprite(unitSpriteProxies[i]);
				}
				unitSpriteProxies = null;
			}

			DelayedCallController.CancelCall(TryShowPreviousUnit);
			DelayedCallController.CancelCall(TryShowNextUnit);
		}



		/// <summary>
		/// Holds precomputed stat strings for one unit. Each is the maximum of its range rounded to
		/// the nearest integer, prefixed with a white TextMesh Pro color tag; for example,
		/// AttackRange.Max 123.6 gives "&lt;#ffffff&gt;124".
		/// </summary>
		private struct PlayerUnitStats {
			public string atkStat;
			public string defStat;
			public string hpStat;
			public string healStat;

			public PlayerUnitStats(PlayerUnitDef playerUnitDef) {
				this.atkStat = "<#ffffff>" + Mathf.RoundToInt(playerUnitDef.AttackRange.Max).ToString();
				this.defStat = "<#ffffff>" + Mathf.RoundToInt(playerUnitDef.DefenseRange.Max).ToString();
				this.hpStat = "<#ffffff>" + Mathf.RoundToInt(playerUnitDef.HPRange.Max).ToString();
				this.healStat = "<#ffffff>" + Mathf.RoundToInt(playerUnitDef.RecoveryRange.Max).ToString();
			}
		}
	}
}
