/*
 * The tutorial (FTUE) as a new player meets it: the scene is made as host/Program.cs makes it for
 * a fresh run folder, the player's taps and drags go to what the screens show, and each step's
 * effect is read back from the state machines and the save the game-server stand-in keeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.FTUENarrative;
using Poker.Client.GameStates.PostGame;
using Poker.Client.GameStates.UnitManagement;
using Poker.Shared.DataModel;
using UnityEngine;
using Xunit;
using static Taps;

[Collection("Engine")]
public class FtueTests
{
	/// <summary>
	/// Starts the game as a fresh process would, on the run folder given (a new one: a new player).
	/// </summary>
	static GameStateMachine Start(string runFolder)
	{
		NewProcess.Begin(runFolder);
		GameStateMachine machine = Program.BuildScene();
		Assert.True(Player.RunUntil(() => machine.CurrentState is FTUELandingState || machine.CurrentState is Poker.Client.GameStates.Landing.LandingState || machine.CurrentState is DailyRewardState, 30f));
		Player.Run(0.5f);
		return machine;
	}

	static string NewRunFolder()
	{
		return Path.Combine(Path.GetTempPath(), "ftue-tests-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Taps through the intro narrative, whose last page starts the first battle.
	/// </summary>
	static void TapThroughIntro(GameStateMachine machine)
	{
		Assert.IsType<FTUELandingState>(machine.CurrentState);
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/OverlayUI/ftue_narrative_intro(Clone)") != null, 5f));
		for (int i = 0; i < 5 && Find("OverlayUI/ftue_narrative_intro(Clone)") != null; i++)
		{
			Tap("ftue_narrative_intro(Clone)");
		}
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		// The step's save is answered a few frames after it is sent.
		Player.Run(0.5f);
	}

	const string COMMANDER_OK = "UI Container/OverlayUI/ftue_dialog_commander(Clone)/Content/ButtonsWidget/Button1";

	static JObject ServerSave()
	{
		return PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier).Root;
	}

	static State<BattleController> BattleStep()
	{
		BattleController controller = BattleController.Instance;
		return controller == null ? null : (State<BattleController>)typeof(StateMachine<BattleController>).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.GetComponent<BattleStateMachine>());
	}

	/// <summary>
	/// A person's drag of a selection card up onto the hand.
	/// </summary>
	static void DragSelectionCard(int index)
	{
		PokerView poker = BattleController.Instance.PokerView;
		CardView view = poker.GetCardView(BattleController.Instance.BattleModel.PokerModel.SelectionCards[index], false);
		Assert.True(Player.RunUntil(() => view.CardDragDrop.AllEnabled, 5f), "the cards take no touches");
		Assert.True(Player.Drag(view.gameObject, poker.CardSelectionTarget.gameObject));
		Player.Run(1f);
	}

	/// <summary>
	/// The tip text the tutorial shows (FTUETip's bubble), or null while no tip shows.
	/// </summary>
	static string TipText()
	{
		GameObject label = Find("OverlayUI/FTUETip/Content/TipWidget/TipWidgetTop/Text");
		return label == null ? null : label.GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	static string[] CompletedSteps()
	{
		return ServerSave()["ftueData"]["completedEvents"].Select(step => (string)step).ToArray();
	}

	[Fact]
	public void NewPlayer_PlaysTheFirstBattleToItsWin_AndLandsOnTheNextStep()
	{
		GameStateMachine machine = Start(NewRunFolder());
		TapThroughIntro(machine);
		Assert.Contains("FTUE_FIRST_BATTLE", CompletedSteps());

		// The commander's dialogs (the battle's intro, then the armor hint) wait for their button.
		Assert.True(WallClock.RunUntil(() => GameObject.Find(COMMANDER_OK) != null), NewProcess.Describe());
		Assert.Equal("Your first battle", Find("ftue_dialog_commander(Clone)/Content/Header").GetComponent<TMPro.TextMeshProUGUI>().text);
		bool taught = false;
		Assert.True(WallClock.RunUntil(() =>
		{
			if (GameObject.Find(COMMANDER_OK) != null)
			{
				Assert.True(Player.Click(GameObject.Find(COMMANDER_OK)));
				Player.Run(0.5f);
			}
			else if (BattleStep() is BetState)
			{
				Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");
			}
			else if (BattleStep() is ActivateSkillsBattleState && Find("BattleUI/SkillPanel/AttackButtonContainer/Button") != null)
			{
				Tap("BattleUI/SkillPanel/AttackButtonContainer/Button");
			}
			else if (BattleStep() is PlayerSelectCardsBattleState && BattleController.Instance.BattleModel.PokerModel.SelectionCards.Count > 0)
			{
				if (!taught)
				{
					// The first choice is taught: the dealt cards are the tutorial's, and a tip and
					// a ghost hand point at the first card until it is dragged up.
					Assert.True(Player.RunUntil(() => TipText() != null, 5f));
					Assert.Equal("Drag cards up to make the best hand you can.", TipText());
					Assert.NotNull(GameObject.Find("UI Container/OverlayUI/FTUEGhostHand"));
					PokerModel poker = BattleController.Instance.BattleModel.PokerModel;
					Assert.Equal(new[] { FaceValues.Ace, FaceValues.Ace }, poker.Hand.Where(card => card != null).Select(card => card.FaceValue));
					taught = true;
				}
				DragSelectionCard(0);
				Assert.Null(GameObject.Find("UI Container/OverlayUI/FTUEGhostHand"));
			}
			return machine.CurrentState is PostGameState;
		}, 120f), NewProcess.Describe());
		Assert.True(taught);
		Player.Run(0.5f);
		Assert.True(PlayerModel.Instance.IsMissionComplete("1"));
		Assert.Contains("FTUE_FIRST_BATTLE_COMPLETE", CompletedSteps());
		Assert.Contains("FIRST_BATTLE", CompletedSteps());

		// The post-game's continue goes on to the next step: the player names the profile.
		Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");
		Assert.True(Player.RunUntil(() => Find("OverlayUI/FTUEProfileSetup/Content/ConfirmButton") != null, 5f));
	}

	[Fact]
	public void LeavingTheFirstBattleBeforeItsWin_TheNextStartBeginsTheTutorialAgain()
	{
		string runFolder = NewRunFolder();
		TapThroughIntro(Start(runFolder));
		Assert.True(WallClock.RunUntil(() => GameObject.Find(COMMANDER_OK) != null), NewProcess.Describe());
		Player.Run(0.5f);
		Assert.Contains("FTUE_FIRST_BATTLE_INTRO", CompletedSteps());

		// The steps of a group not finished are dropped when the save is read again.
		GameStateMachine machine = Start(runFolder);

		Assert.IsType<FTUELandingState>(machine.CurrentState);
		Assert.Equal("Welcome, Commander", Find("OverlayUI/ftue_narrative_intro(Clone)/CopyLabel").GetComponent<TMPro.TextMeshProUGUI>().text);
		TapThroughIntro(machine);
	}

	/// <summary>
	/// The manage steps, from the manage intro to the tutorial's end: the host's drag of the new
	/// unit's card onto the Ace (the deck editor's row holds every deck, the one shown among
	/// others off the screen with the same paths), its Done, then Home, after which the landing
	/// points at Missions, the group is saved as done, and the profile's name is the last step.
	/// </summary>
	[Fact]
	public void ManageSteps_AfterTheAceIsReplaced_DoneAndAForcedHome_FinishTheTutorial()
	{
		string runFolder = NewRunFolder();
		NewProcess.Begin(runFolder);
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		save.Root["ftueData"]["completedEvents"] = new JArray("FIRST_BATTLE", "SECOND_MISSION", "RECRUIT");
		save.Root["userData"]["missionSetProgressions"] = JArray.Parse("[{\"MissionSetId\": \"1\", \"AllMissionsComplete\": false, \"CompletedMissions\": [\"1\", \"2\"], \"AttemptedMissions\": [\"1\", \"2\"], \"ChipMasteryData\": []}]");
		// The unit the recruit step drew, in no deck yet.
		save.Root["userData"]["inventory"]["Units"]["u13"] = new JObject { ["Id"] = "u13", ["unitId"] = "unit_scissors_t1", ["xp"] = 0 };
		save.Root["userData"]["inventory"]["nextUnitId"] = 14;
		save.Save();
		GameStateMachine machine = Start(runFolder);
		for (int i = 0; i < 5 && Find("OverlayUI/ftue_narrative_manage(Clone)") != null; i++)
		{
			Tap("ftue_narrative_manage(Clone)");
		}
		Tap("Navigation/Buttons/Manage");
		Assert.True(Player.RunUntil(() => Find("OverlayUI/ftue_popup(Clone)/Content/ButtonsWidget/Button1") != null, 5f));
		Tap("ftue_popup(Clone)/Content/ButtonsWidget/Button1");
		Tap("EditDeckButton");
		Tap("DeckWidgetButtons/EditButton");
		Player.Run(1f);
		Assert.Equal("Pick up your new unit.", TipText());

		Program.Execute("drag CardTemplate AceCardContainer");
		Player.Run(1f);
		Assert.Equal("Tap Done.", TipText());
		Tap("InventoryContent/GreenButton");
		Player.Run(1f);
		Assert.Equal("Go back home.", TipText());
		Tap("Navigation/Buttons/Home");

		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Landing.LandingState, 5f));
		Player.Run(1f);
		Assert.Equal("Back to the missions!", TipText());
		Assert.Contains("MANAGE", CompletedSteps());
		Assert.Contains("FTUE_RETURN_HOME_FROM_MANAGE", CompletedSteps());

		Tap("MissionsButton");
		Assert.True(Player.RunUntil(() => Find("OverlayUI/FTUEProfileSetup/Content/NameField") != null, 5f));
		Program.Execute("type FTUEProfileSetup/Content/NameField Tester");
		Tap("FTUEProfileSetup/Content/ConfirmButton");
		Player.Run(1f);
		Assert.Contains("SHOW_PROFILE_SETUP", CompletedSteps());
		Assert.Equal("Tester", (string)ServerSave()["name"]);
	}

	/// <summary>
	/// Past the tutorial's groups and at level 2, where betting opens: the first bet panel of a
	/// battle explains it once.
	/// </summary>
	[Fact]
	public void BettingUnlocked_TheFirstBetPanelExplainsIt()
	{
		string runFolder = NewRunFolder();
		NewProcess.Begin(runFolder);
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		save.Root["ftueData"]["completedEvents"] = new JArray("FIRST_BATTLE", "SECOND_MISSION", "RECRUIT", "MANAGE", "SHOW_PROFILE_SETUP");
		save.Root["userData"]["xp"] = 150;
		save.Root["userData"]["missionSetProgressions"] = JArray.Parse("[{\"MissionSetId\": \"1\", \"AllMissionsComplete\": false, \"CompletedMissions\": [\"1\"], \"AttemptedMissions\": [\"1\"], \"ChipMasteryData\": []}]");
		save.Save();
		GameStateMachine machine = Start(runFolder);
		while (!(machine.CurrentState is Poker.Client.GameStates.Landing.LandingState) && Find("DailyRewardUI/Content/CheckInButton") != null)
		{
			Tap("DailyRewardUI/Content/CheckInButton");
		}
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Landing.LandingState, 5f));
		Tap("MissionsButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.MissionSelect.MissionSelectState, 5f));
		Poker.Client.GameStates.MissionSelect.MissionScrollItem row = UnityEngine.Object.FindObjectsOfType<Poker.Client.GameStates.MissionSelect.MissionScrollItem>().First(item => item.MissionDef.Id == "1");
		Assert.True(Player.Click(row.transform.Find("Content").gameObject));
		Player.Run(0.5f);
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleYellow");
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f));

		Assert.True(WallClock.RunUntil(() =>
		{
			if (GameObject.Find(COMMANDER_OK) != null)
			{
				Assert.True(Player.Click(GameObject.Find(COMMANDER_OK)));
				Player.Run(0.5f);
			}
			return GameObject.Find("UI Container/OverlayUI/ftue_popup(Clone)/Content/ButtonsWidget/Button1") != null;
		}));
		Assert.IsType<BetState>(BattleStep());
		Assert.Equal("You can now bet chips on your hands.", Find("ftue_popup(Clone)/Content/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
		Tap("ftue_popup(Clone)/Content/ButtonsWidget/Button1");
		Assert.Contains("SHOW_BETTING_ENABLED_DIALOG", CompletedSteps());
	}
}
