/*
 * Drives one battle by filling the BattleStateMachine queue with state objects. Initialize queues
 * setup and the first enemy deployment. StartBattleRound queues a full player turn followed by an
 * enemy turn. AdvanceToNextWave and CheckForDeathAndStartBattleRound each clear the queue and then
 * choose the next branch, so calling one of them replaces any phases still pending. Mission timers
 * grow in LateUpdate from Initialize until BattleComplete, which reports them and raises
 * BattleCompleteEvent; the class also plays banners through its FX action controller and tears
 * down the poker and battlefield views in Dispose.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Client.GameStates.Test;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Analytics;

namespace Poker.Client.GameStates.Battle
{
	public class BattleController : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake to the controller that woke most recently; other code reaches the running
		/// battle through it.
		/// </summary>
		public static BattleController Instance;
		
		//*************************************************************************************************************
		// Constants
		//*************************************************************************************************************
		public const string LOG_CATEGORY = "Battle Controller";
		
		//*************************************************************************************************************
		// Instance Variables
		//*************************************************************************************************************
		private BattleStateMachine stateMachine;
		/// <summary>
		/// battleModel, pokerView and battlefieldView are assigned from outside through their
		/// properties, while battleUI and battleInfo are set only in Initialize.
		/// </summary>
		private BattleModel battleModel;
		private PokerView pokerView;
		private BattlefieldView battlefieldView;
		private BattleUI battleUI;
		private BattleInfo battleInfo;
		
		// MissionTracking
		private bool trackMissionDuration;
		/// <summary>
		/// Seconds since Initialize, added in LateUpdate while trackMissionDuration is true and
		/// reported by BattleComplete.
		/// </summary>
		private float missionDuration;
		/// <summary>
		/// Public so other code can switch it on; StartBattleRound sets it false at the start of
		/// every round.
		/// </summary>
		[HideInInspector] public bool TrackMissionInteractiveDuration;
		private float missionInteractiveDuration;
		
		// Banners
		private FX.FXAction simpleBanner;

		// FX Action management
		protected FX.FXActionController fxActionController = new FX.FXActionController();

		//*************************************************************************************************************
		// Properties
		//*************************************************************************************************************
		public BattleModel BattleModel
		{
			get { return battleModel; }
			set { battleModel = value; }
		}
		
		public BattlefieldView BattlefieldView
		{
			get { return battlefieldView; }
			set { battlefieldView = value; }
		}
		
		public PokerView PokerView
		{
			get { return pokerView; }
			set { pokerView = value; }
		}
		
		public BattleStateMachine StateMachine
		{
			get { return stateMachine; }
		}
		
		public string MissionId
		{
			// Reads battleInfo, so it throws a NullReferenceException if used before Initialize
			// has run.
			get { return battleInfo.MissionId; }
		}
		
		public FX.FXActionController FxActionController
		{
			get { return fxActionController; }
		}

		public BattleInfo BattleInfo
		{
			get { return battleInfo; }
		}

		public BattleUI BattleUI
		{
			get { return battleUI; }
		}

		//*************************************************************************************************************
		// Events
		//*************************************************************************************************************
		public delegate void BattleCompleteDelegate();
		/// <summary>
		/// Raised as the last step of BattleComplete, after the analytics have been sent.
		/// </summary>
		public event BattleCompleteDelegate BattleCompleteEvent;

		public delegate void EnableHomeButtonDelegate(bool enabled);
		/// <summary>
		/// Raised by EnableHomeButton with the requested state.
		/// </summary>
		public event EnableHomeButtonDelegate EnableHomeButtonEvent;

		//*************************************************************************************************************
		// Methods
		//*************************************************************************************************************
		void Awake()
		{
			// Expects a BattleStateMachine on the same GameObject, because every method that
			// queues states dereferences stateMachine.
			stateMachine = gameObject.GetComponent<BattleStateMachine>();
			BattleController.Instance = this;
		}
		
		//=============================================================================================================
		public event System.Action InitializedEvent;

		// --------------------------------------------------------------------------------
		public void Initialize(BattleUI ui, MissionVO missionVO, BattleInfo battleInfo)
		{
			this.battleInfo = battleInfo;
			
			battleUI = ui;

			// The Hashtable passes battleInfo and missionVO to InitializeBattleState under those
			// string keys. The states then run in queue order: initialize, mission intro,
			// battlefield advance, FTUE intro, enemy deployment.
			stateMachine.QueueState(new InitializeBattleState(this, new System.Collections.Hashtable 
				{
					{ "battleInfo", battleInfo },
					{ "missionVO", missionVO },
				}));
			
			stateMachine.QueueState(new MissionIntroBattleState(this));
			stateMachine.QueueState(new AdvanceBattlefieldState(this));
			stateMachine.QueueState(new FTUEIntroBattleState(this));
			stateMachine.QueueState(new DeployEnemyUnitsState(this));

			// Boosts stay disabled from here on; nothing in this class turns them back on.
			BoostManager.BoostsEnabled = false;
			
			// start mission tracking.
			AnalyticsEvent analytics = AnalyticsManager.CreateEvent("PVE:MISSION:START", string.Empty, true);
			// CreateEvent may return null; in that case the attribute is skipped, but duration
			// tracking still starts.
			if (analytics != null)
			{
				analytics.AddAttribute("Mission ID", battleInfo.MissionId);
			}
			trackMissionDuration = true;
			// Only missionDuration is reset here; missionInteractiveDuration keeps its current
			// value.
			missionDuration = 0.0f;
		}

		//=============================================================================================================
		void LateUpdate()
		{
			if (trackMissionDuration)
			{
				// Time.deltaTime is scaled frame time, so frames with a time scale of zero add
				// nothing.
				missionDuration += Time.deltaTime;
			}
			if (TrackMissionInteractiveDuration)
			{
				missionInteractiveDuration += Time.deltaTime;
			}
		}
		
		//=============================================================================================================
		public void AdvanceToNextWave()
		{
			Logger.Log(LOG_CATEGORY, "Advancing to next wave");
			// Drops any phases left over from the current round so that only the wave transition
			// runs.
			stateMachine.ClearQueue();

			// Both branches collect loot first. When another wave remains, the battlefield
			// advances and new enemies deploy; after the last wave the win state is queued.
			if (BattleModel.BattlefieldModel.HasMoreWaves())
			{
				Logger.Log(LOG_CATEGORY, "More waves detected, moving to next wave");
				stateMachine.QueueState(new CollectLootBattleState(this));
				stateMachine.QueueState(new AdvanceBattlefieldState(this));
				stateMachine.QueueState(new DeployEnemyUnitsState(this));
			}
			else
			{
				Logger.Log(LOG_CATEGORY, "No more waves detected, moving to next wave");
				stateMachine.QueueState(new CollectLootBattleState(this));
				stateMachine.QueueState(new PlayerWonBattleState(this));

				// track additional mission done events
				if (! BattleInfo.IsPvP)
				{
					// The key first_attempt_<MissionId> is also written by the loss path, so
					// whichever outcome comes first claims it. For example, losing mission m1 once
					// and then winning it logs FIRST_ATTEMPT_LOSS but never FIRST_ATTEMPT_WIN.
					if (! PlayerModel.Instance.ActionTracker.HasAction("first_attempt_" + battleInfo.MissionId))
					{
						AnalyticsEvent analytics1 = AnalyticsManager.CreateEvent("PVE:MISSION:FIRST_ATTEMPT_WIN", string.Empty, true);
						if (analytics1 != null)
						{
							analytics1.AddAttribute("Mission ID", battleInfo.MissionId);
						}
						PlayerModel.Instance.ActionTracker.TrackAction("first_attempt_" + battleInfo.MissionId, System.DateTime.Now);
					}
				}			
				// Sent for both PvE and PvP wins, with the coin count read from
				// battleModel.BattleResultVO.
				AnalyticsEvent analytics2 = AnalyticsManager.CreateEvent((BattleInfo.IsPvP) ? "PVP:MISSION:WIN" : "PVE:MISSION:WIN", string.Empty, true);
				if (analytics2 != null)
				{
					analytics2.AddAttribute("Mission ID", battleInfo.MissionId);
					analytics2.AddMetric("Mission Coins", battleModel.BattleResultVO.CoinsEarned);
				}
			}
		}
		
		//=============================================================================================================
		public void CheckForDeathAndStartBattleRound()
		{
			// Cleared before either branch, so both the loss state and a new round start with an
			// empty queue.
			stateMachine.ClearQueue();

			// HP at zero or below counts as a loss. Any other value goes to StartBattleRound,
			// which may in turn choose a wave transition.
			if (battleModel.PlayerCompanyBattleModel.CurrentHP <= 0)
			{
				// track additional mission loss events
				if (! BattleInfo.IsPvP)
				{
					// if this is the first death, track it
					if (! PlayerModel.Instance.ActionTracker.HasAction("first_death"))
					{				
						AnalyticsEvent analytics1 = AnalyticsManager.CreateEvent("PVE:MISSION:FIRST_LOSS", string.Empty, true);
						if (analytics1 != null)
						{
							analytics1.AddAttribute("Mission ID", battleInfo.MissionId);
						}
						// The key first_death does not include the mission, so FIRST_LOSS is
						// logged at most once for each action tracker, whichever mission it
						// happens on.
						PlayerModel.Instance.ActionTracker.TrackAction("first_death", ServerTimestampManager.Now);
					}
					// if this is the first attempt, track it
					if (! PlayerModel.Instance.ActionTracker.HasAction("first_attempt_" + battleInfo.MissionId))
					{
						AnalyticsEvent analytics2 = AnalyticsManager.CreateEvent("PVE:MISSION:FIRST_ATTEMPT_LOSS", string.Empty, true);
						if (analytics2 != null)
						{
							analytics2.AddAttribute("Mission ID", battleInfo.MissionId);
						}
						PlayerModel.Instance.ActionTracker.TrackAction("first_attempt_" + battleInfo.MissionId, System.DateTime.Now);
					}
				}
				AnalyticsEvent analytics = AnalyticsManager.CreateEvent((BattleInfo.IsPvP) ? "PVP:MISSION:LOSS" : "PVE:MISSION:LOSS", string.Empty, true);
				if (analytics != null)
				{
					analytics.AddAttribute("Mission ID", battleInfo.MissionId);
				}
				// The loss state is entered with ChangeState, not queued like every other state in
				// this class.
				stateMachine.ChangeState(new PlayerLostBattleState(this));
			}
			else
			{
				StartBattleRound();
			}
		}
		
		//=============================================================================================================
		public void StartBattleRound()
		{
			stateMachine.ClearQueue();
			
			// A destroyed wave leads to loot and the next wave (or the win) instead of another
			// round.
			if (BattleModel.BattlefieldModel.WaveDestroyed)
			{
				AdvanceToNextWave();
			}
			else
			{
				// Each round begins with the interactive-duration timer stopped.
				TrackMissionInteractiveDuration = false;
				// Round order: status-resolve skills, deal, bet, then three card picks. Each pick
				// is followed by CardSelect skills, with PlayerSelectedCard only after the first
				// two. Then come PreSort skills with targeting, sort, skill activation, PostSort
				// skills, hand strength, PreAttack skills, the attack, PostAttack skills and
				// cleanup.
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.StatusResolve, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.StatusResolve, this));
				stateMachine.QueueState(new InitialDealBattleState(this));
				stateMachine.QueueState(new BetState(this));
				// The pick index passed through the hashtable key "round" runs 0, 1 and 2 across
				// the three picks.
				stateMachine.QueueState(new PlayerSelectCardsBattleState(this, HashUtils.Hash("round", 0)));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.CardSelect, this));
				stateMachine.QueueState(new PlayerSelectedCardBattleState(this));
				stateMachine.QueueState(new PlayerSelectCardsBattleState(this, HashUtils.Hash("round", 1)));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.CardSelect, this));
				stateMachine.QueueState(new PlayerSelectedCardBattleState(this));
				stateMachine.QueueState(new PlayerSelectCardsBattleState(this, HashUtils.Hash("round", 2)));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.CardSelect, this));
				// Only the PreSort resolution receives targetingActive; the same table is shared
				// by the player's and the enemies' PreSort states.
				System.Collections.Hashtable targetingParams = new System.Collections.Hashtable 
					{ 
						{ "targetingActive", true } 
					};
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.PreSort, this, targetingParams));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.PreSort, this, targetingParams));
				stateMachine.QueueState(new SortPokerHandBattleState(this));
				stateMachine.QueueState(new ActivateSkillsBattleState(this));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.PostSort, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.PostSort, this));
				stateMachine.QueueState(new ResolvePokerHandStrengthBattleState(this));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.PreAttack, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.PreAttack, this));
				stateMachine.QueueState(new PlayerAttackBattleState(this));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.PostAttack, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.PostAttack, this));
				stateMachine.QueueState(new CleanupBattlefieldBattleState(this));
				// Enemy Turn
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.EnemySkillsExecute, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.EnemyStatusResolve, this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.EnemyPreAttack, this));
				stateMachine.QueueState(new EnemyAttackBattleState(this));
				stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.EnemyPostAttack, this));
				stateMachine.QueueState(new ResolveProgressiveSkillsBattleState(SkillDef.TriggerLocations.EnemyPostAttack, this));
				// Nothing is queued after this, so another round needs another call to
				// StartBattleRound or CheckForDeathAndStartBattleRound.
				stateMachine.QueueState(new EndOfTurnSkillResolutionBattleState(this));
			}
		}
		
		//=============================================================================================================
		public void BattleComplete()
		{
			stateMachine.ClearQueue();
			BattleEvents.Instance.Raise(BattleEvents.Events.BattleEnded);
			
			// stop mission tracking
			trackMissionDuration = false;
			// The metric name joins a mode prefix with the mission id; a PvE mission m1 gives
			// "PvE:Duration:Mission-m1".
			AnalyticsManager.TrackEventMetric(Providers.GameAnalytics, ((BattleInfo.IsPvP) ? "PvP:" : "PvE:") + "Duration:Mission-" + battleInfo.MissionId, missionDuration);
			// - game event
			GameEvent durationGameEvent = GameEventTracker
				.RecordGameEvent("gameplay.mission.duration." + battleInfo.MissionId);
			// Both durations are sent as the ToString text of seconds held in floats.
			durationGameEvent.AddPayload("Duration", missionDuration.ToString());
			durationGameEvent.AddPayload("InteractiveDuration", missionInteractiveDuration.ToString());
			// flush for good measure
			GameEventTracker.Flush();
			
			// raise the complete event
			if (BattleCompleteEvent != null)
			{
				BattleCompleteEvent();
			}
		}
		
		//=============================================================================================================
		public void EnableHomeButton(bool enabled)
		{
			if (EnableHomeButtonEvent != null)
			{
				EnableHomeButtonEvent(enabled);
			}
		}

		//=============================================================================================================
		public void Dispose()
		{
			// The handlers are removed before the view is destroyed. Nulling the fields makes a
			// repeated Dispose skip both blocks.
			if (pokerView != null)
			{
				pokerView.ShowUnitInfoEvent -= OnShowUnitInfo;
				pokerView.HideUnitInfoEvent -= OnHideUnitInfo;
				pokerView.Dispose();
				Destroy(pokerView.gameObject);
				pokerView = null;
			}
			
			if (battlefieldView != null)
			{
				battlefieldView.Dispose();
				Destroy(battlefieldView.gameObject);
				battlefieldView = null;
			}
			
			// Releases the black chip sprite by its resource path.
			ResourceManager<Sprite>.FreeResource("UI/Battle/ChipSprites/icon_chip_black");
		}

		//=============================================================================================================
		public void Initialized()
		{
			// One-shot: the listeners are cleared once invoked, so a later call does nothing
			// unless someone subscribes again.
			if (InitializedEvent != null)
			{
				InitializedEvent();
				InitializedEvent = null;
			}
		}
		
		//=============================================================================================================
		public void OnShowUnitInfo(CardModel cardModel)
		{
			// Tapping the card already shown toggles the panel off, and an empty unit slot also
			// hides it.
			if (battleUI.UnitInfo.CurrentCardModel == cardModel || cardModel.PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
			{
				battleUI.UnitInfo.Hide();
			}
			else
			{
				battleUI.UnitInfo.Show(cardModel);
			}
		}
		
		//=============================================================================================================
		public void OnHideUnitInfo()
		{
			battleUI.UnitInfo.Hide();
		}
		
		//=============================================================================================================
		public void ActivateBoost(BoostDef boostDef)
		{
			Logger.Log(LOG_CATEGORY, "Activating boost " + boostDef.NameStringId);
			int boostCost = BoostManager.GetBoostCost(boostDef);
			// Not enough chips returns before anything is deducted or created.
			if (battleModel.PokerModel.ChipCount < boostCost)
			{
				Logger.Log(LOG_CATEGORY, "Insufficient chips to activate boost");
				return;
			}
			
			// The cost is taken here only for boosts that cannot be cancelled.
			if (!boostDef.IsCancelable)
				battleModel.PokerModel.ChipCount -= boostCost;
			Boost boost = BoostManager.CreateBoost(boostDef.Id, this);
			
			if (boost == null)
			{
				Logger.LogError(LOG_CATEGORY, string.Format("Unable to create boost {0}", boostDef));
				return;
			}
			
			BoostManager.ActivateBoost(boost);
		}
		
		//=============================================================================================================
		public bool ShowSimpleBanner(string text, bool autohide, FX.FXAction.AssociatedActionHandler actionCallback, FX.FXAction.CompleteDelegate completeCallback)
		{
			// Only one simple banner may exist at a time; while one is showing, this returns false
			// and the callbacks are ignored.
			if (simpleBanner != null)
			{
				return false;
			}
			
			PropertyList pl = PropertyList.Create
				(
						"value",    text,
						"animation", autohide ? "SimpleBanner_EnterExit" : "SimpleBanner_Enter"
				);
			
			// The completion callback receives the banner before the field is cleared, which frees
			// the slot for the next banner.
			simpleBanner = fxActionController.PlayFXAction(transform, false, pl, "Battle/FXActions/SimpleBanner/SimpleBanner", (FX.FXAction fxAction) =>
				{
					if (completeCallback != null) completeCallback(simpleBanner);
					simpleBanner = null;  
				}, true);
				
			if (actionCallback != null)
			{
				simpleBanner.AssociatedActionCallback += actionCallback;
			}
			
			return true;
		}

		//=============================================================================================================
		public void HideSimpleBanner()
		{
			if (simpleBanner != null)
			{
				// Exit is played by changing the animation entry and replaying; the completion
				// handler set in ShowSimpleBanner then clears the slot.
				simpleBanner.Data["animation"] = "SimpleBanner_Exit";
				simpleBanner.Play();
			}
		}

		//=============================================================================================================
		public void ShowWaveBanner(string text, string FXActionPath, System.Action completeCallback)
		{
			PropertyList pl = PropertyList.Create
				(
						"value",    text
				);
			// Unlike the simple banner there is no single-instance guard, so wave banners can
			// overlap.
			fxActionController.PlayFXAction(transform, false, pl, FXActionPath, (FXAction) =>
			{
				if (completeCallback != null) completeCallback();
			}, true);
		}
		
		//*************************************************************************************************************
		public Vector3 TransformBattlefieldToPoker(Vector3 position)
		{
			// The point is projected to the battlefield camera's screen, then back into world
			// space for the poker camera at a depth of minus that camera's z; a camera at z = -10
			// places it 10 units in front.
			Vector3 posScreenSpace1 = BattlefieldView.BattlefieldCamera.WorldToScreenPoint(position);
			return PokerView.PokerCamera.ScreenToWorldPoint(new Vector3(posScreenSpace1.x, posScreenSpace1.y, -PokerView.PokerCamera.transform.position.z));
		}
		
		//*************************************************************************************************************
		public void ActivateEnemySkills()
		{
			// Destroy any cards since skills are disruptive to the hand
			battleModel.PokerModel.DiscardAll();
			// The model and the view are both discarded so that the cards shown match the emptied
			// hand.
			pokerView.DiscardAll(true);
			battleUI.BetPanel.Hide(false);
			foreach (EnemyUnitModel enemyUnitModel in battleModel.BattlefieldModel.AllEnemyUnits)
			{
				// Each enemy skill is rebuilt from its def id, reset to turn 0 and flagged
				// ProcImmediate for the EnemySkillsExecute state queued below.
				if (enemyUnitModel.SkillModel != null)
				{
					string id = enemyUnitModel.SkillModel.Def.Id;
					enemyUnitModel.SkillModel.Dispose();
					enemyUnitModel.SkillModel = SkillManager.CreateSkill(id);
					// The new skill is linked back to its enemy under the key "enemyunitmodel".
					enemyUnitModel.SkillModel.PropertyList["enemyunitmodel"] = enemyUnitModel;
					enemyUnitModel.SkillModel.TurnCounter = 0;
					enemyUnitModel.SkillModel.ProcImmediate = true;
				}
			}
			
			// Replaces whatever was pending with just enemy skill execution and end-of-turn
			// resolution.
			stateMachine.ClearQueue();
			stateMachine.QueueState(new ResolveEnemySkills(SkillDef.TriggerLocations.EnemySkillsExecute, this));
			stateMachine.QueueState(new EndOfTurnSkillResolutionBattleState(this));
		}
		
		//=============================================================================================================
		public void ActivateEnemyAttack()
		{
			// Destroy any cards since skills are disruptive to the hand
			battleModel.PokerModel.DiscardAll();
			pokerView.DiscardAll(true);
			battleUI.BetPanel.Hide(false);
			
			stateMachine.ClearQueue();
			// Same replacement as ActivateEnemySkills, but the enemy attack runs instead of the
			// skills.
			stateMachine.QueueState(new EnemyAttackBattleState(this));
			stateMachine.QueueState(new EndOfTurnSkillResolutionBattleState(this));
		}
	}
}
