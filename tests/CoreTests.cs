/*
 * The game's foundation through the game's own code: a new player's save, and the player's action
 * tracker, survive a JSONSerializer round trip; a state pushed on a stack machine hands control back to the state
 * before it when it completes, and a suspended battle state is resumed, not entered again, after
 * the state that replaced it completes; Localization fills a text's parameters and time
 * arguments; a delayed call and a countdown fire only once their time has passed on the frame
 * clock, and a cancelled call does not fire; server replies with numbers and booleans written as
 * strings are read as numbers and booleans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core;
using Core.JSON;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the Engine collection so these tests run serially with the other classes that reset
/// static engine state.
/// </summary>
[Collection("Engine")]
public class CoreTests
{
	/// <summary>
	/// Appends a line to a shared log on enter, exit and resume, each after the base call. The
	/// tests compare whole logs, so the exact text matters: "enter X after Y" uses "none" when
	/// there was no previous state.
	/// </summary>
	class RecordingState : State<GameObject>
	{
		public readonly List<string> Log;

		/// <summary>
		/// The state is built with a null first argument and empty data, and its name is set
		/// directly on the stateName field.
		/// </summary>
		public RecordingState(string name, List<string> log) : base(null, new Hashtable())
		{
			stateName = name;
			Log = log;
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameObject> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			// A null lastStateName is written as "none", so the first state entered logs "enter
			// Landing after none".
			Log.Add("enter " + StateName + " after " + (lastStateName ?? "none"));
		}

		public override void OnExit()
		{
			base.OnExit();
			Log.Add("exit " + StateName);
		}

		public override void Resume()
		{
			base.Resume();
			Log.Add("resume " + StateName);
		}
	}

	/// <summary>
	/// Gives tests that only need the frame clock a fresh temp run folder with an empty Resources
	/// subfolder. The Guid's "N" format makes each folder name unique and free of hyphens.
	/// </summary>
	static void NewRun()
	{
		string run = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(run, "Resources"));
		Player.Init(Path.Combine(run, "Resources"), run);
	}

	[Fact]
	public void NewPlayerSaveSurvivesJSONRoundTrip()
	{
		NewProcess.Begin(NewProcess.RunFolder("core"));
		PlayerSettingsManager.Init(Resources.Load("Local/android/Bundles/data/data_playersettings"));
		UnitManager.InitForValidation(Resources.Load<TextAsset>("Local/android/Bundles/data/data_units"), Resources.Load<TextAsset>("Local/android/Bundles/data/data_unitcurves"));
		PlayerModel.Instance = new PlayerModel();
		PlayerModel.Instance.Initialize(new PlayerDefaultsDef(new JSONObject(Resources.Load<TextAsset>("Data/PlayerDefaults").text)));
		// Looks up the Ace in the active company, finds that unit in the inventory by its Id, and
		// adds one more unit with the same UnitId. The save then holds more than the bare
		// defaults.
		PlayerModel.Instance.AddUnit(PlayerModel.Instance.Inventory.GetUnit(PlayerModel.Instance.ActiveCompanyVO.GetUnit(FaceValues.Ace).Id).UnitId);
		string saved = PlayerModel.Serialize();
		PlayerModel original = PlayerModel.Instance;

		// A new empty model gets the load, so the NotSame check below proves Deserialize filled a
		// separate instance.
		PlayerModel.Instance = new PlayerModel();
		Assert.True(PlayerModel.Deserialize(new JSONObject(saved)));

		// Loading seeds the empty currency tracker, so the tracker is the one part that differs.
		JSONObject savedJson = new JSONObject(saved);
		JSONObject reloadedJson = new JSONObject(PlayerModel.Serialize());
		// The saved tracker has no items, while the reloaded one has an IAP entry. Both trackers
		// are removed so the rest of the two saves can be compared as text.
		Assert.Equal(0, savedJson["currencyTracker"]["items"].Count);
		Assert.True(reloadedJson["currencyTracker"]["items"].HasField("IAP"));
		savedJson.RemoveField("currencyTracker");
		reloadedJson.RemoveField("currencyTracker");

		Assert.NotSame(original, PlayerModel.Instance);
		// Text equality also depends on fields being written in the same order both times.
		Assert.Equal(savedJson.ToString(), reloadedJson.ToString());
		Assert.Equal(original.Inventory.UnitCount, PlayerModel.Instance.Inventory.UnitCount);
		Assert.Equal(original.ActiveCompanyVO.GetUnit(FaceValues.Ace).Id, PlayerModel.Instance.ActiveCompanyVO.GetUnit(FaceValues.Ace).Id);
		Assert.Equal(original.XP, PlayerModel.Instance.XP);
	}

	[Fact]
	public void ActionTrackerSurvivesJSONRoundTrip()
	{
		ActionTracker tracker = new ActionTracker();
		DateTime when = new DateTime(2026, 3, 4, 5, 6, 7);
		// The same action is tracked twice at one time, so the copy should count 2 and keep that
		// time as the last one.
		tracker.TrackAction("daily_login", when);
		tracker.TrackAction("daily_login", when);

		ActionTracker copy = ActionTracker.Deserialize(ActionTracker.Serialize(tracker));

		Assert.Equal(2, copy.GetTimesCompleted("daily_login"));
		Assert.Equal(when, copy.GetLastCompletedTimestamp("daily_login"));
		// The copy is expected to report "stub" as present even though this test never tracked it.
		Assert.True(copy.HasAction("stub"));
		Assert.False(copy.HasAction("never_done"));
	}

	[Fact]
	public void PushedStateCompletingReturnsToTheStateBefore()
	{
		NewRun();
		List<string> log = new List<string>();
		StackStateMachine<GameObject> machine = new GameObject("Machine").AddComponent<StackStateMachine<GameObject>>();
		RecordingState landing = new RecordingState("Landing", log);
		RecordingState popup = new RecordingState("Popup", log);

		// Pushing Popup exits Landing. Completing Popup exits it and calls OnEnter on Landing
		// again, with "Popup" as the previous state; Resume is not used.
		machine.PushState(landing);
		machine.PushState(popup);
		Assert.Same(popup, machine.CurrentState);

		popup.Complete();

		Assert.Same(landing, machine.CurrentState);
		Assert.Equal(new List<string>() { "enter Landing after none", "exit Landing", "enter Popup after Landing", "exit Popup", "enter Landing after Popup" }, log);
	}

	[Fact]
	public void SuspendedQueuedStateIsResumedAfterTheStateThatReplacedIt()
	{
		NewRun();
		List<string> log = new List<string>();
		QueueStateMachine<GameObject> machine = new GameObject("Battle").AddComponent<QueueStateMachine<GameObject>>();
		RecordingState skills = new RecordingState("Skills", log);
		RecordingState cleanup = new RecordingState("Cleanup", log);
		RecordingState attack = new RecordingState("Attack", log);

		// Skills is entered at once and Attack waits in the queue. Suspending Skills and changing
		// to Cleanup enters Cleanup without exiting Skills. Completing Cleanup then resumes Skills
		// instead of entering it again, and completing Skills hands over to Attack.
		machine.QueueState(skills);
		machine.QueueState(attack);
		machine.SuspendState();
		machine.ChangeState(cleanup);
		cleanup.Complete();

		Assert.Same(skills, machine.CurrentState);
		Assert.False(skills.IsSuspended);

		skills.Complete();

		Assert.Same(attack, machine.CurrentState);
		Assert.Equal(new List<string>() { "enter Skills after none", "enter Cleanup after Skills", "exit Cleanup", "resume Skills", "exit Skills", "enter Attack after Skills" }, log);
	}

	[Fact]
	public void LocalizationFillsParametersAndTimeArguments()
	{
		// The English waves text is quoted because it contains a comma. The French text uses only
		// {0}, so the second parameter is dropped. time_remaining_hms has an empty French column,
		// and the test expects the English text even with "fr" set.
		Localization.LoadCSV(new TextAsset("KEY,en,fr\nwaves_count,\"{0} waves, {1} left\",{0} vagues\ntime_remaining_hms,Ends in {0:hh\\:mm\\:ss},\n"), false);
		Localization.language = "fr";

		Assert.Equal("3 vagues", Localization.Get("waves_count", new StringList() { "3", "1" }));
		// In the format hh\:mm\:ss the colons are escaped, as TimeSpan custom formats require.
		// TimeSpan(1, 2, 3) therefore gives "01:02:03".
		Assert.Equal("Ends in 01:02:03", Localization.Get("time_remaining_hms", null, new TimeSpan(1, 2, 3)));
		// A missing key comes back as the key itself.
		Assert.Equal("missing_key", Localization.Get("missing_key"));

		Localization.language = "en";
		Assert.Equal("3 waves, 1 left", Localization.Get("waves_count", new StringList() { "3", "1" }));
	}

	[Fact]
	public void DelayedCallFiresOnlyAfterItsTimeAndCancelledCallNever()
	{
		NewRun();
		int fired = 0;
		int cancelledFired = 0;
		// The delegate is kept so the same instance can be passed to CancelCall.
		Action<bool> cancelled = forced => cancelledFired++;

		DelayedCallController.DelayCall(1f, () => fired++);
		DelayedCallController.DelayCall(0.5f, cancelled);

		// Trace: the call is cancelled at 0.3s, nothing has fired by 0.8s, and the 1s call fires
		// by 1.2s.
		Player.Run(0.3f);
		DelayedCallController.CancelCall(cancelled);
		Player.Run(0.5f);
		Assert.Equal(0, fired);

		Player.Run(0.4f);
		Assert.Equal(1, fired);
		Assert.Equal(0, cancelledFired);
	}

	[Fact]
	public void CountdownCompletesOnceItsTimeHasPassed()
	{
		NewRun();
		object key = new object();
		List<TimeSpan> updates = new List<TimeSpan>();
		int completed = 0;

		CountdownController.CreateCountdown(key, DateTime.UtcNow.AddSeconds(2), (k, left) => updates.Add(left), k => completed++);

		// After 1.5s an update with exactly 1 second left is expected. Completion comes by 2.5s
		// and fires only once, as the extra second at 508 shows.
		Player.Run(1.5f);
		Assert.Equal(0, completed);
		Assert.Contains(TimeSpan.FromSeconds(1), updates);

		Player.Run(1f);
		Assert.Equal(1, completed);

		Player.Run(1f);
		Assert.Equal(1, completed);
	}

	[Fact]
	public void ServerValuesWrittenAsStringsReadAsTheirTypes()
	{
		// wonBattle and xpEarned are strings in the reply, while serverTime is a plain number.
		JSONObject reply = new JSONObject("{\"scriptData\": {\"wonBattle\": \"True\", \"xpEarned\": \"250\", \"serverTime\": 1700000000, \"messages\": [{\"read\": false}]}}");

		Assert.True(JSONUtils.Boolean(reply, "scriptData/wonBattle"));
		Assert.Equal(250, JSONUtils.Integer(reply, "scriptData/xpEarned"));
		Assert.Equal(1700000000L, JSONUtils.Long(reply, "scriptData/serverTime"));
		Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), JSONUtils.Timestamp(reply, "scriptData/serverTime"));
		// A missing path returns the given default, 7.
		Assert.Equal(7, JSONUtils.Integer(reply, "scriptData/missing", 7));
		Assert.False(JSONUtils.Json(reply, "scriptData/messages").list[0]["read"].b);
		// Writing the parsed reply out and parsing it again gives the same text.
		Assert.Equal(reply.ToString(), new JSONObject(reply.ToString()).ToString());
	}
}
