/*
 * The tests' one start of the engine as a new process would see it. The game keeps state in
 * statics that outlive a scene (bundle loads and loaded assets, pooled objects, calls delayed and
 * tasks queued by an earlier scene, the battle screen's listeners to the boost and skill
 * managers, the player model, the session's popups, the connection check's cache, the last inbox
 * fetch, a data refresh in flight, the PvP event and the offered opponent, flags a scene left
 * set); Begin forgets all of it, then resets the engine stand-in on the run folder given. Every
 * test that boots the engine starts here, so no test sees what an earlier one left.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Poker.Client;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.UnitManagement;
using Poker.Client.Managers;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

public static class NewProcess
{
	const BindingFlags STATIC = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

	/// <summary>
	/// A run folder no test has used (a new install: a new player's save).
	/// </summary>
	public static string RunFolder(string tag)
	{
		return Path.Combine(Path.GetTempPath(), tag + "-tests-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Forgets the game's statics and resets the engine on the game's resources and runFolder
	/// (a new one when none is given).
	/// </summary>
	public static void Begin(string runFolder = null)
	{
		foreach (string map in new string[] { "loadingAssetBundleGroupMap", "assetMap", "assetIdToActiveLoadHandlesMap", "loadHandleToAssetIdMap" })
		{
			((IDictionary)Field(typeof(AssetManager), map).GetValue(null)).Clear();
		}
		((IList)Field(typeof(AssetManager), "activeLoadProxies").GetValue(null)).Clear();
		((IDictionary)Field(typeof(ObjectManager), "pools").GetValue(null)).Clear();
		((IDictionary)Field(typeof(ObjectManager), "pooledObjects").GetValue(null)).Clear();
		foreach (Type manager in new[] { typeof(BoostManager), typeof(SkillManager) })
		{
			foreach (FieldInfo listeners in manager.GetFields(STATIC).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
			{
				listeners.SetValue(null, null);
			}
		}
		// Calls an earlier scene delayed (due on its clock, which starts again at 0) and its tasks.
		((IList)Field(typeof(DelayedCallController), "pendingCalls").GetValue(null)).Clear();
		Field(typeof(DelayedCallController), "instance").SetValue(null, null);
		((IList)Field(typeof(AsyncTaskManager), "taskItems").GetValue(null)).Clear();
		((IList)Field(typeof(AsyncTaskManager), "activeTaskItems").GetValue(null)).Clear();
		Field(typeof(AsyncTaskManager), "tasksCompleteCallback").SetValue(null, null);
		Field(typeof(AsyncTaskManager), "processingTasks").SetValue(null, false);
		PlayerModel.Instance = new PlayerModel();
		MatchmakingManager.ClearCachedMatchProfile();
		Field(typeof(PvPEventManager), "pvpEvent").SetValue(null, null);
		Field(typeof(LandingState), "lastDailyRewardsPopTimestamp").SetValue(null, 0L);
		Field(typeof(LandingState), "motdShownThisSession").SetValue(null, false);
		MOTDManager.IsNewSession = true;
		Field(typeof(GameStateController), "sessionSent").SetValue(null, false);
		Field(typeof(MessageManager), "lastUpdateTime").SetValue(null, DateTime.FromFileTime(0));
		Field(typeof(DataRefreshManager), "inProgress").SetValue(null, false);
		Field(typeof(DataRefreshManager), "completeEvent").SetValue(null, null);
		Field(typeof(NetworkConnectionManager), "lastVerifiedTimestamp").SetValue(null, 0f);
		Field(typeof(NetworkConnectionManager), "performingCheck").SetValue(null, false);
		((IList)Field(typeof(NetworkConnectionManager), "connectedCallbacks").GetValue(null)).Clear();
		// Flags a scene set for its own run: the battle's card drags and boosts switched off while
		// it animates, a PvP refresh or store session that was pending, the first landing view,
		// the tutorial's hand tip, a promotion's card tap, and the last version check with the
		// release info it read.
		CardDragDrop.Enabled = true;
		Field(typeof(BoostManager), "boostsEnabled").SetValue(null, true);
		UpgradeView.UpgradeCardDraggingEnabled = false;
		Field(typeof(PvPEventManager), "refreshScheduled").SetValue(null, false);
		Field(typeof(GooglePaymentUtils), "sessionInitPending").SetValue(null, false);
		LandingUI.FirstTimeView = true;
		Field(typeof(FTUETip), "showedHandTap").SetValue(null, false);
		Field(typeof(PromoteAllUnitsView), "promotionCardClicked").SetValue(null, false);
		Field(typeof(GameVersionManager), "lastRefresh").SetValue(null, DateTime.FromFileTime(0));
		Field(typeof(GameVersionManager), "newContentCallback").SetValue(null, null);
		GameVersionManager.CurrentVersion = null;
		GameVersionManager.LastVersion = null;
		Player.Init(Program.FindResources(), runFolder ?? RunFolder("engine"));
	}

	/// <summary>
	/// Where the game stands, for a failed wait's message: the game state, the battle's step, the
	/// time scale, the bundles still loading and the popups open over the screens.
	/// </summary>
	public static string Describe()
	{
		GameStateController controller = GameStateController.Instance;
		BattleController battle = BattleController.Instance;
		object step = battle == null ? null : typeof(StateMachine<BattleController>).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(battle.GetComponent<BattleStateMachine>());
		IDictionary loading = (IDictionary)Field(typeof(AssetManager), "loadingAssetBundleGroupMap").GetValue(null);
		return "state " + (controller == null ? null : controller.StateMachine.CurrentState) + ", battle step " + step + ", time scale " + Time.timeScale
			+ ", loading [" + string.Join(" ", loading.Keys.Cast<object>()) + "], popups [" + string.Join(" ", Player.ActiveObjects().Where(go => go.name.Contains("Popup") || go.name.Contains("Dialog") || go.name.Contains("dialog")).Select(go => go.name)) + "]";
	}

	static FieldInfo Field(Type type, string name)
	{
		return type.GetField(name, STATIC) ?? throw new MissingFieldException(type.Name, name);
	}
}
