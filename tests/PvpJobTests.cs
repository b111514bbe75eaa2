/*
 * The PvP, revive, tutorial and gate jobs through the game's own code: the scene is made as
 * host/Program.cs makes it, the player's taps go to the buttons the screens show, and each job's
 * effect is read back from the game's state, the player model and the server stand-in's save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using Xunit;
using static Taps;

/// <summary>
/// Puts the class in the xUnit collection named Engine, whose tests run one after another, never in
/// parallel. Each test boots the one engine through statics that NewProcess.Begin clears, so two
/// tests running at once would overwrite each other's state.
/// </summary>
[Collection("Engine")]
public class PvpJobTests
{
	/// <summary>
	/// Boots the scene for a player whose save the given edit shapes (and what other players do
	/// on the server before it starts), until stop holds.
	/// </summary>
	static GameStateMachine Start(Action<JObject> editSave, Func<GameStateMachine, bool> stop, Action<PlayerSave> others = null)
	{
		// A new run folder for every boot, so the save loaded next starts as a new player's and
		// not as one an earlier test left behind.
		NewProcess.Begin(NewProcess.RunFolder("pvp"));
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		editSave(save.Root);
		// Written before the scene is built, so the boot reads the edited save.
		save.Save();
		// Runs after the edited save is written, so a callback sees the edit; Attack, for one,
		// copies the defender's pvpFortress, which StartWithFortress's edit has just set.
		if (others != null)
		{
			others(save);
		}

		GameStateMachine machine = Program.BuildScene();

		// Waits up to 30 for the stop condition. On a timeout the failure message is
		// NewProcess.Describe, which gives the game state, the battle step and any bundles still
		// loading.
		Assert.True(Player.RunUntil(() => stop(machine), 30f), NewProcess.Describe());
		// An extra half second after stop holds, so the state the test checks has run past its
		// first frames.
		Player.Run(0.5f);
		return machine;
	}

	/// <summary>
	/// A returning player (tutorial skipped) whose fortress holds one unit in each of two waves,
	/// booted to the landing screen (or the daily reward over it).
	/// </summary>
	static GameStateMachine StartWithFortress(Action<JObject> editSave = null, Action<PlayerSave> others = null)
	{
		return Start(save =>
		{
			// Marks the tutorial skipped, so the boot goes to the daily reward or the landing
			// screen rather than into the tutorial.
			save["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
			// A fortress of two waves built from two unit entries, each with a count of 1. A
			// test's own edit runs after this and can replace either value.
			save["pvpFortress"] = PvPEvents.Fortress(2, new List<Tuple<string, int, string>> { Tuple.Create("unit_rock_t1", 1, "u2"), Tuple.Create("unit_paper_t1", 1, "u1") });
			if (editSave != null)
			{
				editSave(save);
			}
		}, machine => machine.CurrentState is DailyRewardState || machine.CurrentState is Poker.Client.GameStates.Landing.LandingState, others);
	}

	/// <summary>
	/// Past the daily reward (check in, then close it) to the landing screen.
	/// </summary>
	static void ToLanding(GameStateMachine machine)
	{
		// At most four taps on check-in, and none if the landing screen is already showing. If
		// four taps are not enough, the assertion below fails and names the state the game is in.
		for (int i = 0; i < 4 && !(machine.CurrentState is Poker.Client.GameStates.Landing.LandingState); i++)
		{
			Tap("DailyRewardUI/Content/CheckInButton");
			Player.Run(1f);
		}
		Assert.IsType<Poker.Client.GameStates.Landing.LandingState>(machine.CurrentState);
		Player.Run(1f);
	}

	/// <summary>
	/// Closes the notices a finished purchase leaves.
	/// </summary>
	static void ClosePopups()
	{
		// Three passes, each closing at most one notice: the last active OK button in
		// Player.ActiveObjects' order. With fewer notices open, the later passes find nothing and
		// do nothing.
		for (int i = 0; i < 3; i++)
		{
			GameObject ok = Player.ActiveObjects().LastOrDefault(go => go.activeInHierarchy && Player.PathOf(go).EndsWith("SimpleNotif1BtnPopup/Content/ButtonsWidget/Button"));
			if (ok != null)
			{
				Player.Click(ok);
				Player.Run(0.5f);
			}
		}
	}

	static JObject ServerSave()
	{
		return PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier).Root;
	}

	[Fact]
	public void Invade_FindsAnOpponent_SkipCostsCoins_AndGoSpendsPvPEnergyIntoTheBattle()
	{
		GameStateMachine machine = StartWithFortress();
		ToLanding(machine);

		Tap("InvadeButtons/InvadeButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f), machine.CurrentState.GetType().Name);
		Player.Run(1f);
		// A non-empty name in the pregame's opponent view shows that matchmaking offered someone.
		string first = GameObject.Find("UI Container/PvPPregameUI/Content/OpponentView/Content/NameWidget/NameValue").GetComponent<TMPro.TextMeshProUGUI>().text;
		Assert.False(string.IsNullOrEmpty(first));

		int coins = PlayerModel.Instance.SoftCurrency;
		// Shuffle asks for a new opponent. The two checks below expect exactly 1000 coins to be
		// taken, both in the client's model and in the server's save.
		Tap("TopUIWidget/Shuffle");
		Player.Run(1f);
		Assert.Equal(coins - 1000, PlayerModel.Instance.SoftCurrency);
		Assert.Equal(coins - 1000, (int)ServerSave()["playerCurrency"]["softCurrency"]);

		// Energy is read from the server's save before Go, so the check after the battle loads
		// shows that exactly one point was spent.
		float energy = (float)ServerSave()["userData"]["lastServerPvPEnergyValue"];
		Tap("InvadeButtonContainer/InvadeButton");
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/BattleUI") != null, 10f));
		Assert.Equal(energy - 1, (float)ServerSave()["userData"]["lastServerPvPEnergyValue"]);
	}

	[Fact]
	public void Leaderboard_AnEndedEventsReward_IsSentToTheInbox_WhereClaimingItPaysMedals()
	{
		// Gives the save a PvP event with a score of 250. The test expects the leaderboard to
		// treat this event as ended and offer its reward.
		GameStateMachine machine = StartWithFortress(save => save["pvpEvent"] = new JObject { ["id"] = "pvp_20200106", ["expiration"] = 1578873600, ["score"] = 250 });
		ToLanding(machine);

		Tap("IconButtonsWidget/LeaderboardButton");
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/OverlayUI/PvPEventCompletePopup") != null, 5f));
		Assert.IsType<Poker.Client.GameStates.Leaderboard.LeaderboardState>(machine.CurrentState);
		Tap("PvPEventCompletePopup/Content/ClaimRewardButton");
		Player.Run(1f);

		JObject saved = ServerSave();
		// After the claim, the server has cleared pvpEventEnded and put a pvpEventReward message
		// in the inbox. Claiming that message is what pays the 200 medals checked at the end.
		Assert.Equal(JTokenType.Null, saved["pvpEventEnded"].Type);
		Assert.Contains(saved["messages"], message => (string)message["type"] == "pvpEventReward");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Social.InboxState, 5f));
		Player.Run(1f);
		Tap("PvPEventRewardItem(Clone)/Content/Button");
		Player.Run(1f);

		Assert.Equal(200, (int)ServerSave()["playerCurrency"]["pvpCurrency"]);
		Assert.Equal(200, PlayerModel.Instance.PvPCurrency);
	}

	[Fact]
	public void Leaderboard_WithNoRunningEvent_ShowsTheNoEventPopup_WhoseInvadeLeadsToThePregame()
	{
		// Writes the server's event file with running set to false, so no event is on when the
		// leaderboard opens.
		GameStateMachine machine = StartWithFortress(others: me => File.WriteAllText(Path.Combine(me.Folder, "pvp-event.json"), "{\"running\": false}"));
		ToLanding(machine);

		Tap("IconButtonsWidget/LeaderboardButton");
		Assert.True(Player.RunUntil(() => Find("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2") != null, 5f));
		Assert.Equal(Localization.Get("no_active_pvp_event"), Find("SimpleNotif2BtnPopup/Content/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f), machine.CurrentState.GetType().Name);
	}

	[Fact]
	public void Leaderboard_OfACollectedEvent_InvadingOverCapacity_AndContinuing_ListsEachPlayerOnce()
	{
		// An inventory limit of 1 makes the invade from the no-event popup stop at the
		// over-capacity navigator. The cached file gives the leaderboard one completed event with
		// a single player.
		GameStateMachine machine = StartWithFortress(save => save["userData"]["inventoryLimit"] = 1, me =>
		{
			File.WriteAllText(Path.Combine(me.Folder, "pvp-event.json"), "{\"running\": false}");
			File.WriteAllText(Poker.Client.Managers.PvPEventManager.CachedCompletedEventPath, "{\"id\": \"pvp_1\", \"expiration\": 1578873600, \"completed\": true, \"users\": [{\"id\": \"m\", \"name\": \"Mallory\", \"score\": 250, \"rank\": 1}]}");
		});
		ToLanding(machine);

		Tap("IconButtonsWidget/LeaderboardButton");
		Assert.True(Player.RunUntil(() => Find("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2") != null, 5f));
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => Find("OverCapacityNavigator/Content/ContinueButton") != null, 5f));
		Player.Run(1f);
		Tap("OverCapacityNavigator/Content/ContinueButton");
		Player.Run(1f);

		// After continuing, that one player must be listed exactly once, even though the
		// leaderboard has been reached by more than one route.
		Assert.Single(Player.ActiveObjects(), go => Player.PathOf(go).EndsWith("LeaderboardUI/Content/ScrollView/Content/LeaderboardItem"));
	}

	[Fact]
	public void ABannedPlayer_GetsTheBannedScreen_WithItsHelpButton()
	{
		// The stop condition also accepts the landing screen and the daily reward, so a boot that
		// ignores the ban ends the wait early and fails on the type check rather than timing out.
		GameStateMachine machine = Start(save =>
		{
			save["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
			save["userStatus"] = "banned";
		}, m => m.CurrentState is Poker.Client.GameStates.Banned.BannedState || m.CurrentState is Poker.Client.GameStates.Landing.LandingState || m.CurrentState is DailyRewardState);

		Assert.IsType<Poker.Client.GameStates.Banned.BannedState>(machine.CurrentState);
		// The banned screen shows no Home button, so the player cannot navigate away from it.
		Assert.Null(GameObject.Find("UI Container/OverlayUI/Navigation/Buttons/Home"));
		Tap("BannedUI/Content/HelpButton");
		// Tapping help leaves the game on the banned screen.
		Assert.IsType<Poker.Client.GameStates.Banned.BannedState>(machine.CurrentState);
	}

	[Fact]
	public void PlatformButton_OpensTheGooglePlayGamesPopup_AndCloseDismissesIt()
	{
		GameStateMachine machine = StartWithFortress();
		ToLanding(machine);

		Tap("IconButtonsWidget/PlatformButton");
		// Waits up to 2 for the popup to appear under the overlay UI; the close button must then
		// remove it and leave the game on the landing screen.
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/OverlayUI/GooglePlayPlatformPopup") != null, 2f));
		Tap("GooglePlayPlatformPopup/Content/CloseButton");
		Player.Run(1f);

		Assert.Null(GameObject.Find("UI Container/OverlayUI/GooglePlayPlatformPopup"));
		Assert.IsType<Poker.Client.GameStates.Landing.LandingState>(machine.CurrentState);
	}

	[Fact]
	public void AFailedRequest_OffersRetryTwice_ThenOnlyClose()
	{
		// Boots to the daily reward or the landing screen without going further, since the request
		// below is sent directly and not through the UI.
		StartWithFortress();
		// Go with no match held on the server: it answers with an error no caller handles.
		Poker.Client.API.PvPAPI.Instance.StartPvPBattle((response, profile) => { }, failure => { });
		Player.Run(1f);

		// The text of the last matching error button. Its label changes from Retry to Close once
		// two retries have been used.
		Func<string> label = () => Player.ActiveObjects().Last(go => Player.PathOf(go).EndsWith("NetworkErrorCanvas/InfoWidget/Button/Text")).GetComponent<TMPro.TextMeshProUGUI>().text;
		Assert.Equal("Retry", label());
		Tap("NetworkErrorCanvas/InfoWidget/Button");
		Player.Run(1f);
		Assert.Equal("Retry", label());
		Tap("NetworkErrorCanvas/InfoWidget/Button");
		Player.Run(1f);
		Assert.Equal("Close", label());
	}

	[Fact]
	public void AfterTheTutorialsManageSteps_TheLandingScreenRegistersTheDeviceForPush()
	{
		// The completed events include the tutorial's manage steps. The check after landing
		// expects the server's save to hold a push registration whose pushId is built from this
		// device's identifier.
		GameStateMachine machine = StartWithFortress(save => save["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED", "MANAGE", "FTUE_RETURN_HOME_FROM_MANAGE", "FTUE_ENTER_MISSION_SELECT_FROM_MANAGE"));
		ToLanding(machine);

		Assert.Equal("gcm-" + SystemInfo.deviceUniqueIdentifier, (string)ServerSave()["pushRegistrations"][0]["pushId"]);
	}

	[Fact]
	public void AfterTheSecondMission_TheRecruitIntroNarrative_LeadsAForcedTapIntoRecruit()
	{
		GameStateMachine machine = Start(save =>
		{
			save["ftueData"]["completedEvents"] = new JArray("FIRST_BATTLE", "SECOND_MISSION");
			// Missions 1 and 2 of set 1 are completed, matching the SECOND_MISSION event, so the
			// boot should open the tutorial's landing narrative.
			save["userData"]["missionSetProgressions"] = new JArray(new JObject { ["MissionSetId"] = "1", ["AllMissionsComplete"] = false, ["CompletedMissions"] = new JArray("1", "2"), ["AttemptedMissions"] = new JArray("1", "2"), ["ChipMasteryData"] = new JArray() });
		}, m => m.CurrentState is Poker.Client.GameStates.FTUENarrative.FTUELandingState || m.CurrentState is Poker.Client.GameStates.Landing.LandingState);
		Assert.IsType<Poker.Client.GameStates.FTUENarrative.FTUELandingState>(machine.CurrentState);

		// Taps through the narrative up to five times, stopping as soon as it closes. The event it
		// records is then checked in the server's save.
		for (int i = 0; i < 5 && GameObject.Find("UI Container/OverlayUI/ftue_narrative_recruit(Clone)") != null; i++)
		{
			Tap("ftue_narrative_recruit(Clone)");
			Player.Run(1f);
		}
		Assert.Contains(ServerSave()["ftueData"]["completedEvents"], e => (string)e == "FTUE_ENTER_RECRUIT_INTRO");
		Tap("Navigation/Buttons/Recruit");
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaStoreState, 5f));
		Player.Run(1f);
		Assert.Contains(ServerSave()["ftueData"]["completedEvents"], e => (string)e == "FTUE_ENTER_RECRUIT");
	}

	[Fact]
	public void AfterRecruiting_TheManageIntro_LeadsIntoManage_WhereItsDialogExplainsTheScreen()
	{
		GameStateMachine machine = Start(save =>
		{
			save["ftueData"]["completedEvents"] = new JArray("FIRST_BATTLE", "SECOND_MISSION", "RECRUIT");
			save["userData"]["missionSetProgressions"] = new JArray(new JObject { ["MissionSetId"] = "1", ["AllMissionsComplete"] = false, ["CompletedMissions"] = new JArray("1", "2"), ["AttemptedMissions"] = new JArray("1", "2"), ["ChipMasteryData"] = new JArray() });
		}, m => m.CurrentState is Poker.Client.GameStates.FTUENarrative.FTUELandingState || m.CurrentState is Poker.Client.GameStates.Landing.LandingState);

		// Same tap-through as the recruit test, here for the manage narrative that RECRUIT
		// unlocks.
		for (int i = 0; i < 5 && GameObject.Find("UI Container/OverlayUI/ftue_narrative_manage(Clone)") != null; i++)
		{
			Tap("ftue_narrative_manage(Clone)");
			Player.Run(1f);
		}
		Tap("Navigation/Buttons/Manage");
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/OverlayUI/ftue_popup(Clone)") != null, 5f));
		Assert.IsType<Poker.Client.GameStates.UnitManagement.UnitManagementState>(machine.CurrentState);
		// The tutorial popup's first button, which records FTUE_EXPLAIN_MANAGEMENT in the server's
		// save.
		Tap("ftue_popup(Clone)/Content/ButtonsWidget/Button1");
		Player.Run(1f);

		Assert.Contains(ServerSave()["ftueData"]["completedEvents"], e => (string)e == "FTUE_EXPLAIN_MANAGEMENT");
	}

	[Fact]
	public void AfterTheFirstMission_InvadeAsksForAName_ThenGoesOnToThePregame()
	{
		GameStateMachine machine = StartWithFortress(save =>
		{
			// With MANAGE done but no profile set up, Invade should first show the profile setup.
			save["ftueData"]["completedEvents"] = new JArray("FIRST_BATTLE", "SECOND_MISSION", "RECRUIT", "MANAGE");
			save["userData"]["missionSetProgressions"] = new JArray(new JObject { ["MissionSetId"] = "1", ["AllMissionsComplete"] = false, ["CompletedMissions"] = new JArray("1", "2"), ["AttemptedMissions"] = new JArray("1", "2"), ["ChipMasteryData"] = new JArray() });
		});
		ToLanding(machine);

		Tap("InvadeButtons/InvadeButton");
		GameObject field = GameObject.Find("UI Container/OverlayUI/FTUEProfileSetup/Content/NameField");
		Assert.NotNull(field);
		// Sets the field's text directly instead of typing it; Confirm then sends that name, which
		// the server's save must hold once the pregame opens.
		field.GetComponent<UnityEngine.UI.InputField>().text = "Reyes";
		Tap("FTUEProfileSetup/Content/ConfirmButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f));
		JObject saved = ServerSave();
		Assert.Equal("Reyes", (string)saved["name"]);
		Assert.Contains(saved["ftueData"]["completedEvents"], e => (string)e == "SHOW_PROFILE_SETUP");
	}

	/// <summary>
	/// Reads the private currentState of the battle's state machine by reflection, the same read
	/// Describe makes. Returns null when there is no BattleController.
	/// </summary>
	static State<BattleController> BattleStep()
	{
		BattleController controller = BattleController.Instance;
		return controller == null ? null : (State<BattleController>)typeof(StateMachine<BattleController>).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.GetComponent<BattleStateMachine>());
	}

	/// <summary>
	/// A player with that much XP (by default past level 3: the battle's close button, betting)
	/// from the landing screen, past the offers that pop over it, through the pregame's Go into
	/// the PvP battle, until it waits for the bet.
	/// </summary>
	static GameStateMachine InvadeUntilTheBet(int xp = 300)
	{
		// The default of 300 XP is past level 3, which brings the close button and betting; 0
		// gives a battle with neither.
		GameStateMachine machine = StartWithFortress(save => save["userData"]["xp"] = xp);
		ToLanding(machine);
		// Clears the popups before invading. Per Popups, a news popup closed before its items load
		// leaves a loader registered, and every later load from that bundle then waits for ever.
		Popups.CloseOffersAndNews();
		Tap("InvadeButtons/InvadeButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f));
		Player.Run(1f);
		Tap("InvadeButtonContainer/InvadeButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		// The bet step is awaited with WallClock, the same way Fight waits for the waves to
		// advance.
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		return machine;
	}

	static string TallyValue(string row)
	{
		// The text of one row of the points tally, such as Total.
		return GameObject.Find("UI Container/PostGameUI/Content/PvPPointsTallyWidget/RewardsLayoutGroup/" + row + "/Content/Value").GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	/// <summary>
	/// The player's tap on the points tally, which it waits for before the rewards show.
	/// </summary>
	static void DismissTally()
	{
		// A held press on the tally, not a click; the three seconds after it let the rewards show.
		Assert.True(Player.Hold(GameObject.Find("UI Container/PostGameUI/Content/PvPPointsTallyWidget")));
		Player.Run(3f);
	}

	[Fact]
	public void QuittingAnInvasion_ReportsALoss_ScoredForTakingPart_AndTheNavigatorLeadsToTheNextMatch()
	{
		GameStateMachine machine = InvadeUntilTheBet();

		// Close then confirm quits the battle. The server then scores 10 points and 10 medals for
		// taking part and clears the held match.
		Tap("BattleUI/TopPanel/LeftButtonsGroup/CloseButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PostGame.PostGameState, 10f));
		Player.Run(1f);

		JObject saved = ServerSave();
		Assert.Equal(10, (int)saved["pvpEvent"]["score"]);
		Assert.Equal(10, (int)saved["playerCurrency"]["pvpCurrency"]);
		Assert.Equal(JTokenType.Null, saved["pvpMatch"].Type);
		Assert.Equal(Localization.Get("pts_postfix", new StringList { "10" }), TallyValue("Total"));
		DismissTally();
		// Continue on the post-game screen, then on the navigator that follows a loss, leads to
		// the next pregame.
		Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");
		Tap("PostGameNavigator/Content/ContinueButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f));
	}

	[Fact]
	public void AnInvasionBeforeBettingUnlocks_ShowsOnlyTheDealButton_WhichDeals()
	{
		InvadeUntilTheBet(0);
		// Below the betting level, nothing under the bet panel is active, so the no-bet panel's
		// deal button is the only way on.
		Assert.DoesNotContain(Player.ActiveObjects(), go => Player.PathOf(go).Contains("BattleUI/BetPanel/"));

		Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");

		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		// After dealing, the player is offered three cards to pick from.
		Assert.Equal(3, BattleController.Instance.BattleModel.PokerModel.SelectionCards.Count);
	}

	/// <summary>
	/// Plays the battle as a person would until it ends: deals without a bet, drags the first
	/// offered card onto the hand each time a card is asked for (again when a drag misses), and
	/// attacks when charged skills wait to be fired. The waves' advance runs on the wall clock, so
	/// it gives up only after two real minutes and four of game time.
	/// </summary>
	static bool Fight(GameStateMachine machine)
	{
		return WallClock.RunUntil(() =>
		{
			// Returning true ends the wait once the game leaves the battle, won or lost. Every
			// other path returns false, so the poll runs again.
			if (!(machine.CurrentState is BattleState))
			{
				return true;
			}
			State<BattleController> step = BattleStep();
			// The deal button on the bet step, the last active attack button when skills wait to
			// be fired, and nothing on any other step.
			GameObject button = step is BetState ? BattleController.Instance.BattleUI.BetPanel.transform.Find("DealButtonContainer/Button").gameObject
				: step is ActivateSkillsBattleState ? Player.ActiveObjects().LastOrDefault(go => Player.PathOf(go).EndsWith("SkillPanel/AttackButtonContainer/Button")) : null;
			if (button != null)
			{
				Player.Click(button);
			}
			PokerModel poker = BattleController.Instance == null ? null : BattleController.Instance.BattleModel.PokerModel;
			// Only on the card step, and only when cards are on offer, is the first offered card's
			// view looked up; on other steps poker is not read.
			CardView card = step is PlayerSelectCardsBattleState && poker.SelectionCards.Count > 0 ? BattleController.Instance.PokerView.GetCardView(poker.SelectionCards[0], false) : null;
			// Drags only while the card accepts drags, since the battle turns dragging off while
			// it animates. A drag that misses is simply tried again on a later poll.
			if (card != null && card.CardDragDrop.AllEnabled)
			{
				Player.Drag(card.gameObject, BattleController.Instance.PokerView.CardSelectionTarget.gameObject);
			}
			return false;
		}, 120f);
	}

	[Fact]
	public void AnInvasionPlayedToAWin_IsScoredForItsWavesEnemiesAndTheWin_ShowsTheCoinsCredited_AndContinueGoesStraightToTheNextMatch()
	{
		GameStateMachine machine = InvadeUntilTheBet();
		// Taken before the fight; results is checked through this reference afterwards, and coins
		// is the balance before any reward.
		BattleResultVO results = BattleController.Instance.BattleModel.BattleResultVO;
		int waves = BattleController.Instance.BattleModel.BattlefieldModel.WaveCount;
		int coins = PlayerModel.Instance.SoftCurrency;

		Assert.True(Fight(machine), NewProcess.Describe());
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PostGame.PostGameState, 10f));
		Player.Run(1f);

		Assert.True(results.WonBattle);
		Assert.Equal(waves, results.WavesDefeated);
		// The expected score: with two waves and two enemies defeated, 30 + 10 + 10 + 200 = 250.
		int points = 15 * waves + 5 * results.EnemiesDefeated + 10 + 200;
		Assert.Equal(points, (int)ServerSave()["pvpEvent"]["score"]);
		Assert.Equal(points, PlayerModel.Instance.PvPCurrency);
		Assert.Equal(Localization.Get("pts_postfix", new StringList { points.ToString() }), TallyValue("Total"));
		DismissTally();
		JObject saved = ServerSave();
		// The coins credited are the server's balance after the tally minus the balance before the
		// battle. The screen, the model and the server must all agree on this amount.
		int credited = (int)saved["playerCurrency"]["softCurrency"] - coins;
		Assert.True(credited > 0);
		Assert.Equal(credited.ToString(), GameObject.Find("UI Container/PostGameUI/Content/MissionRewardsWidget/RewardsLayoutGroup/CoinContainer/Value").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.Equal(coins + credited, PlayerModel.Instance.SoftCurrency);
		Assert.Equal((int)saved["userData"]["xp"], PlayerModel.Instance.XP);
		// After a win, Continue goes straight to the pregame, with no navigator between as there
		// is after a loss.
		Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f));
	}

	[Fact]
	public void InvadeWithAnEmptyFortress_SaysItIsInvalid_AndManageOpensTheFortressEditor()
	{
		// A skipped tutorial but no fortress in the save, so Invade reports the fortress as
		// invalid, and OK opens the fortress editor under unit management.
		GameStateMachine machine = Start(save => save["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED"), m => m.CurrentState is DailyRewardState || m.CurrentState is Poker.Client.GameStates.Landing.LandingState);
		ToLanding(machine);

		Tap("InvadeButtons/InvadeButton");
		Assert.Equal(Localization.Get("fortress_is_invalid"), GameObject.Find("UI Container/OverlayUI/SimpleNotif1BtnPopup/Content/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
		Tap("SimpleNotif1BtnPopup/Content/ButtonsWidget/Button");

		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/EditFortressViewCanvas") != null, 5f));
		Assert.IsType<Poker.Client.GameStates.UnitManagement.UnitManagementState>(machine.CurrentState);
	}

	/// <summary>
	/// Another player ("Mallory"), matched with the defender, ends a battle against its fortress.
	/// </summary>
	static void Attack(PlayerSave defender, bool won, int waves, int enemies)
	{
		string token = (string)Server.Handle(new JObject { ["@class"] = ".DeviceAuthenticationRequest", ["deviceId"] = "attacker" }, null)["authToken"];
		PlayerSave attacker = PlayerSave.Load(defender.Folder, "attacker");
		attacker.Name = "Mallory";
		// Holds a match against the defender's profile and fortress, so ending the battle below
		// scores against that defender.
		attacker.Root["pvpMatch"] = new JObject { ["profile"] = defender.Profile(), ["fortress"] = defender.Root["pvpFortress"] };
		attacker.Save();
		// Every result is sent as a string, and the whole object is sent serialized under
		// battleResults.
		JObject results = new JObject { ["wonBattle"] = won.ToString(), ["xpEarned"] = "0", ["softCurrencyEarned"] = "0", ["wavesDefeated"] = waves.ToString(), ["enemiesDefeated"] = enemies.ToString() };
		Server.Handle(new JObject { ["@class"] = ".LogEventRequest", ["eventKey"] = "EndPvPBattle", ["battleResults"] = results.ToString() }, token);
	}

	[Fact]
	public void AnAttackTheFortressRepelled_ShowsInTheInbox_AndClaimingItPaysMedals()
	{
		// A lost attack with 0 waves and 1 enemy defeated. The defender's inbox then shows the
		// attack, and claiming it pays 10 medals and shows the claimed icon.
		GameStateMachine machine = StartWithFortress(null, me => Attack(me, false, 0, 1));
		ToLanding(machine);

		Tap("LandingUI/Content/IconButtonsWidget/MailButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Social.InboxState, 5f));
		Player.Run(1f);
		Assert.Equal("Mallory", GameObject.Find("UI Container/InboxUI/Content/ScrollView/Content/PvPActivityItem(Clone)/Content/Container/PlayerName").GetComponent<TMPro.TextMeshProUGUI>().text);
		Tap("PvPActivityItem(Clone)/Content/Button");
		Player.Run(1f);

		Assert.Equal(10, (int)ServerSave()["playerCurrency"]["pvpCurrency"]);
		Assert.Equal(10, PlayerModel.Instance.PvPCurrency);
		Assert.NotNull(GameObject.Find("UI Container/InboxUI/Content/ScrollView/Content/PvPActivityItem(Clone)/Content/ClaimedIcon"));
	}

	[Fact]
	public void Leaderboard_RanksTheWeeksPlayersByTheirPoints_AndCountsDownToItsEnd()
	{
		// A won attack with two waves and two enemies defeated, which the leaderboard shows as 250
		// points at rank 1 for the attacker and 0 points at rank 2 for this player. This is the
		// same sum the win test checks.
		GameStateMachine machine = StartWithFortress(null, me => Attack(me, true, 2, 2));
		ToLanding(machine);

		Tap("IconButtonsWidget/LeaderboardButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Leaderboard.LeaderboardState, 5f));
		Player.Run(1f);

		Func<string, string> row = path => GameObject.Find("UI Container/LeaderboardUI/Content/ScrollView/Content/" + path).GetComponent<TMPro.TextMeshProUGUI>().text;
		Assert.Equal(new[] { "Mallory", "250", "1" }, new[] { row("LeaderboardItem/Name"), row("LeaderboardItem/Score"), row("LeaderboardItem/Rank") });
		Assert.Equal(new[] { "0", "2" }, new[] { row("LeaderboardMe/Score"), row("LeaderboardMe/Rank") });
		Assert.StartsWith(Localization.Get("ends_in"), GameObject.Find("UI Container/LeaderboardUI/Navigation/TitleBar/CompletionTimer/CompletionText").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	[Fact]
	public void GoWithoutPvPEnergy_OffersARefillPaidInGems_AfterWhichGoStartsTheInvasion()
	{
		// With no PvP energy, Go asks to refill; Button2 accepts, and Refill spends gems to bring
		// energy up to maxPvPEnergy.
		GameStateMachine machine = StartWithFortress(save => save["userData"]["lastServerPvPEnergyValue"] = 0f);
		ToLanding(machine);
		Tap("InvadeButtons/InvadeButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f));
		Player.Run(1f);
		int gems = (int)ServerSave()["playerCurrency"]["premiumCurrency"];

		Tap("InvadeButtonContainer/InvadeButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Tap("ReplenishPvPPopup/Content/ButtonsWidget/RefillButton");
		Player.Run(1f);
		JObject saved = ServerSave();
		Assert.True((int)saved["playerCurrency"]["premiumCurrency"] < gems);
		Assert.Equal((float)saved["userData"]["maxPvPEnergy"], (float)saved["userData"]["lastServerPvPEnergyValue"]);
		// Closes the notices the purchase leaves, so the second Go reaches the pregame's button.
		ClosePopups();
		Tap("InvadeButtonContainer/InvadeButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f));
	}
}
