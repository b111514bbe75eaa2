/*
 * The mission and battle jobs through the game's own code, as a returning player (tutorial done)
 * reaches them from the landing screen: the scene is made as host/Program.cs makes it, the
 * player's taps go to the buttons the screens show, and each job's effect is read back from the
 * state machines, the player model and the save the game-server stand-in keeps.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.GameStates.AlliedCommanderSelect;
using Poker.Client.GameStates.Autoplay;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.GameStates.PostGame;
using Poker.Client.GameStates.TeamSelect;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using Xunit;
using static Taps;

/// <summary>
/// xUnit runs tests that share a collection one at a time. These tests rely on that, because they
/// share the save under Application.persistentDataPath and the static instances such as
/// BattleController.Instance and PlayerModel.Instance.
/// </summary>
[Collection("Engine")]
public class BattleJobTests
{
	/// <summary>
	/// Boots the scene for a player whose save says the tutorial was skipped, closes the daily
	/// reward and whatever pops over the landing screen, and opens mission select.
	/// </summary>
	static GameStateMachine StartAtMissionSelect(Action<JObject> editSave = null)
	{
		// Comes before the save is loaded, so the save read and edited below is the one this run's
		// scene will use.
		NewProcess.Begin(NewProcess.RunFolder("battle"));
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		// Replaces any existing list of completed tutorial events with the single entry
		// FTUE_SKIPPED, so every test starts as a returning player.
		save.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
		// The caller's edit runs after the tutorial entry is set, so it could still change
		// ftueData. It runs before Save, so its changes are written to disk with the rest.
		if (editSave != null)
		{
			editSave(save.Root);
		}
		// Written before BuildScene, so the scene starts from the edited save.
		save.Save();

		GameStateMachine machine = Program.BuildScene();

		// Either state may come first, depending on whether the daily reward is offered. Booting
		// gets the longest limit, 30, against 5 or 10 for later waits.
		Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState || machine.CurrentState is LandingState, 30f));
		Player.Run(0.5f);
		// Taps check-in for as long as the button is still found and the landing screen has not
		// come up.
		while (!(machine.CurrentState is LandingState) && Find("DailyRewardUI/Content/CheckInButton") != null)
		{
			Tap("DailyRewardUI/Content/CheckInButton");
		}
		Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState, 5f));
		// Clears what pops over the landing screen before the Missions tap.
		Popups.CloseOffersAndNews();
		Tap("MissionsButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 5f));
		// Returned so callers can wait on its CurrentState for later screens.
		return machine;
	}

	/// <summary>
	/// A returning player past level 3 (allies, the battle's close button) who has won mission 1
	/// (autoplay).
	/// </summary>
	static void Veteran(JObject save)
	{
		// An XP of 300 is what the summary above calls past level 3. It unlocks allies and the
		// battle's close button.
		save["userData"]["xp"] = 300;
		// Replaces all set progress with one set, "1", in which mission "1" is completed and
		// attempted. The won-battle test indexes this entry as [0].
		save["userData"]["missionSetProgressions"] = JArray.Parse("[{\"MissionSetId\": \"1\", \"AllMissionsComplete\": false, \"CompletedMissions\": [\"1\"], \"AttemptedMissions\": [\"1\"], \"ChipMasteryData\": []}]");
	}

	static void TapMission(string missionId)
	{
		// First throws if no shown row has the id, so a missing mission fails here. The click goes
		// to the row's Content child, not the row itself.
		MissionScrollItem row = UnityEngine.Object.FindObjectsOfType<MissionScrollItem>().First(item => item.MissionDef.Id == missionId);
		Assert.True(Player.Click(row.transform.Find("Content").gameObject));
		Player.Run(0.5f);
	}

	/// <summary>
	/// A veteran's battle of mission 1 with the first ally and the active deck, at its first bet.
	/// </summary>
	static GameStateMachine StartVeteransBattleAtTheBet()
	{
		GameStateMachine machine = StartAtMissionSelect(Veteran);
		TapMission("1");
		// With allies unlocked, this button leads to ally select before the battle. It does not go
		// straight to the battle.
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleYellow");
		Assert.True(Player.RunUntil(() => machine.CurrentState is AlliedCommanderSelectState, 5f));
		Tap("Ally1");
		Popups.CloseOffersAndNews();
		Tap("TeamSelectUI/Content/ConfirmButton/GreenButton");
		// Battle steps are awaited on WallClock rather than Player. NewProcess.Describe() supplies
		// the failure message.
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		return machine;
	}

	/// <summary>
	/// Returns the battle's inner state, or null while no BattleController exists. Waits written as
	/// `BattleStep() is X` therefore stay false until the battle has loaded.
	/// </summary>
	static State<BattleController> BattleStep()
	{
		BattleController controller = BattleController.Instance;
		// Reads the private currentState field declared on StateMachine<BattleController>, taken
		// from the controller's BattleStateMachine component.
		return controller == null ? null : (State<BattleController>)typeof(StateMachine<BattleController>).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.GetComponent<BattleStateMachine>());
	}

	[Fact]
	public void Missions_ShowTheSetsMissions_AndAMissionOpensTheModePopup()
	{
		StartAtMissionSelect();

		// Sorted so the order FindObjectsOfType returns does not matter. Assert.Equal compares the
		// two sequences element by element, so exactly these three ids must be shown.
		Assert.Equal(new[] { "1", "2", "3" }, UnityEngine.Object.FindObjectsOfType<MissionScrollItem>().Select(item => item.MissionDef.Id).OrderBy(id => id));
		TapMission("2");

		Assert.NotNull(Find("MissionModeSelectPopup/Content/AutoActive/BattleGreen"));
		Assert.Equal("Forest Road", Find("MissionModeSelectPopup/Content/MissionInfo/Content/TitleContainer/Title").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	[Fact]
	public void Play_BeforeAlliesUnlock_SpendsTheEnergy_AndTheBattleDealsAfterTheBet()
	{
		GameStateMachine machine = StartAtMissionSelect();
		// Read before the tap, so the later check measures only what starting the battle spends.
		int energy = PlayerModel.Instance.IntEnergy;
		TapMission("2");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");

		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		// Starting the mission costs exactly 3 energy.
		Assert.Equal(energy - 3, PlayerModel.Instance.IntEnergy);
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());

		// A player without allies gets the panel named BetPanel_NoBet, so its Deal button is found
		// under that name.
		Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		Assert.Equal(3, BattleController.Instance.BattleModel.PokerModel.SelectionCards.Count);
	}

	[Fact]
	public void Play_WithAlliesUnlocked_ChoosesAnAlly_ThenADeck_AndTheBattleLoads()
	{
		GameStateMachine machine = StartAtMissionSelect(Veteran);
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleYellow");
		Assert.True(Player.RunUntil(() => machine.CurrentState is AlliedCommanderSelectState, 5f));

		Tap("AlliedCommanderSelectUI/Content/ScrollView/Content/Ally1");
		Assert.True(Player.RunUntil(() => machine.CurrentState is TeamSelectState, 5f));
		Popups.CloseOffersAndNews();
		Tap("TeamSelectUI/Content/ConfirmButton/GreenButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		// A non-null ally shows that the choice made in ally select reached the battle.
		Assert.NotNull(BattleController.Instance.BattleInfo.AlliedCommander);
	}

	[Fact]
	public void TheDeckChoice_SwipedToTheSecondDeck_FightsTheBattleWithIt()
	{
		GameStateMachine machine = StartAtMissionSelect(save =>
		{
			Veteran(save);
			// Gives the second deck 13 ids, from u12 down to u0, reversed from Range(0, 13). This
			// makes it tell apart from the first.
			save["userData"]["companies"][1]["deck"]["unitIds"] = new JArray(Enumerable.Range(0, 13).Reverse().Select(i => "u" + i));
		});
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleYellow");
		Assert.True(Player.RunUntil(() => machine.CurrentState is AlliedCommanderSelectState, 5f));
		Tap("Ally1");
		Popups.CloseOffersAndNews();
		GameObject scroller = Find("TeamSelectUI/Content/DeckWidgetContainer/Scroller");
		TeamSelectDeckView[] decks = scroller.GetComponentsInChildren<TeamSelectDeckView>();
		// Five deck views are shown, and they are not in company order: decks[1] holds
		// Companies[0].
		Assert.Equal(5, decks.Length);

		// The first deck is centred, the last left of it; a finger swiping from the centre to the
		// left brings the page right of it, the second deck, into the centre.
		Assert.Same(PlayerModel.Instance.Companies[0], decks[1].PlayerCompanyVO);
		// decks[0] only marks where the drag ends, left of centre.
		Assert.True(Player.Drag(scroller, decks[0].gameObject));
		Player.Run(1f);
		Tap("TeamSelectUI/Content/ConfirmButton/GreenButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		// Both the saved active index and the company object the battle uses must be the second
		// company.
		Assert.Equal(1, PlayerModel.Instance.ActiveCompanyIndex);
		Assert.Same(PlayerModel.Instance.Companies[1], BattleController.Instance.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO);
	}

	[Fact]
	public void Quit_FromTheBattle_AfterConfirming_ReturnsToTheLandingScreen()
	{
		GameStateMachine machine = StartVeteransBattleAtTheBet();

		Tap("BattleUI/TopPanel/LeftButtonsGroup/CloseButton");
		// Button2 of the two-button popup confirms the quit.
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");

		Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState, 10f));
	}

	/// <summary>
	/// Autoplays mission 1 until one is won (at 85% odds, five tries), as a person tries again;
	/// the won one shows the odds it raised and reveals the captured cards (the boss always drops
	/// one) a tap each, then Continue returns to the missions.
	/// </summary>
	[Fact]
	public void Autoplay_ShowsTheResult_ThenThePostGame_WithTheRaisedOddsAndTheCardReveal_AndContinueReturnsToMissions()
	{
		GameStateMachine machine = StartAtMissionSelect(save =>
		{
			Veteran(save);
			// Gives mission 1 one normal win, no autoplay results and the percentage delta.
			// Together these set the odds the summary above cites.
			save["autobattleData"] = JArray.Parse("[{\"missionId\": \"1\", \"normalWins\": 1, \"autoWins\": 0, \"autoLosses\": 0, \"autoplayWinPercentageDelta\": 0.35}]");
		});
		// The loop has no exit condition of its own. It ends on a victory, or fails on the fifth
		// loss: losses on tries 1 to 4 pass tries < 5, and a loss on try 5 does not.
		for (int tries = 1; ; tries++)
		{
			TapMission("1");
			Tap("MissionModeSelectPopup/Content/AutoActive/AutoYellow");
			Assert.True(Player.RunUntil(() => machine.CurrentState is AutoplayState, 10f));
			Assert.True(Player.RunUntil(() => machine.CurrentState is PostGameState, 10f));
			// Compared with the localized "victory" text, so the check follows whatever string the
			// localization table holds.
			if (Find("PostGameUI/Content/MissionResultsWidget/Result").GetComponent<TMPro.TextMeshProUGUI>().text == Localization.Get("victory"))
			{
				break;
			}
			Assert.True(tries < 5, "five autoplays lost");
			// A lost try goes back to mission select before the next one.
			Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");
			Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 10f));
		}
		PostGameCardTable table = UnityEngine.Object.FindObjectOfType<PostGameCardTable>();
		// Non-empty because the boss always drops a card.
		Assert.NotEmpty(table.PlayerUnitVOList);

		// Waits until the reveal panel can be tapped, not merely until it exists.
		Assert.True(Player.RunUntil(() => Tappables.Find("PostGameUI/CardRevealTouchPanel") != null, 10f), NewProcess.Describe());
		// The odds bar shows 90% after the win.
		Assert.Equal("90%", Find("PostGameUI/Content/AutoPlayWidget/Bar/Value").GetComponent<TMPro.TextMeshProUGUI>().text);
		// Each unit gets one tap, and all stay hidden until the last tap, so each tap reveals
		// exactly one card. The loop variable is used only to count.
		foreach (PlayerUnitVO unit in table.PlayerUnitVOList)
		{
			Assert.False(table.HasReveledAllCards());
			Tappables.Tap("PostGameUI/CardRevealTouchPanel");
		}
		Assert.True(table.HasReveledAllCards());
		Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");

		Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 10f));
	}

	[Fact]
	public void Redeal_DuringTheCardChoice_IsPaidInBattleChips_AndDealsAgain()
	{
		StartVeteransBattleAtTheBet();
		PokerModel poker = BattleController.Instance.BattleModel.PokerModel;
		// Read before betting, so the deal's deduction can be checked against it.
		int chips = poker.ChipCount;

		Tap("BattleUI/BetPanel/BetMoreContainer/Button");
		Tap("BattleUI/BetPanel/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		// Dealing takes exactly the current bet from the battle chips.
		Assert.Equal(chips - poker.CurrentBet, poker.ChipCount);
		int left = poker.ChipCount;
		// The redeal button only takes taps once it turns interactable.
		Assert.True(Player.RunUntil(() => Find("BattleUI/BottomPanel/BoostButton03").GetComponent<UnityEngine.UI.Button>().interactable, 5f));

		Tap("BattleUI/BottomPanel/BoostButton03");
		// Both conditions are awaited together: 15 chips spent and the battle back at the bet.
		Assert.True(WallClock.RunUntil(() => poker.ChipCount == left - 15 && BattleStep() is BetState), NewProcess.Describe());
		Tap("BattleUI/BetPanel/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		Assert.Equal(3, poker.SelectionCards.Count);
	}

	[Fact]
	public void Bets_AreTakenOnlyInTheBetPhase()
	{
		StartVeteransBattleAtTheBet();
		Tap("BattleUI/BetPanel/BetMoreContainer/Button");
		Assert.True(BattleController.Instance.BattleModel.PokerModel.CurrentBet > 0);

		Tap("BattleUI/BetPanel/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());

		// Contains also matches BattleUI/BetPanel_NoBet, so no active object under either panel
		// may carry a Button once the cards are offered.
		Assert.DoesNotContain(Player.ActiveObjects(), go => Player.PathOf(go).Contains("BattleUI/BetPanel") && go.GetComponents<UnityEngine.UI.Button>().Length > 0);
	}

	[Fact]
	public void ACardDroppedOnAScreenButton_GoesBackToItsPlace()
	{
		StartAtMissionSelect();
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		PokerModel poker = BattleController.Instance.BattleModel.PokerModel;
		CardView view = BattleController.Instance.PokerView.GetCardView(poker.SelectionCards[0], false);
		// Until drag-and-drop is enabled, a drag would not move the card.
		Assert.True(Player.RunUntil(() => view.CardDragDrop.AllEnabled, 5f), "the cards take no touches");
		Vector3 place = view.transform.position;
		// The hand's size before the drops. A card that returns must leave it unchanged.
		int held = poker.Hand.Count;

		// One real button and one bar fill. The card dropped on either must not join the hand and
		// must come back within one unit of where it lay.
		foreach (string button in new[] { "BattleUI/TopPanel/HelpButton", "BattleUI/MiddlePanel/HealthBar/Fill" })
		{
			Assert.True(Player.Drag(view.gameObject, Find(button)));
			Player.Run(1f);

			Assert.Equal(held, poker.Hand.Count);
			Assert.True((view.transform.position - place).magnitude < 1f, "the card rests at " + view.transform.position + ", not at " + place);
		}
	}

	[Fact]
	public void ATouchOnACard_ShowsItsUnitsInfo()
	{
		StartAtMissionSelect();
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		PokerView poker = BattleController.Instance.PokerView;
		CardModel card = BattleController.Instance.BattleModel.PokerModel.SelectionCards[1];
		CardView view = poker.GetCardView(card, false);
		Assert.True(Player.RunUntil(() => view.CardDragDrop.AllEnabled, 5f), "the cards take no touches");
		// Found before the touch, so the check below reads the panel the touch filled.
		BattleUnitInfo info = UnityEngine.Object.FindObjectOfType<BattleUnitInfo>();

		Assert.True(Player.Click(view.gameObject));

		Assert.Same(card, info.CurrentCardModel);
		// The panel's name text must match the localized display name of the touched card's unit.
		Assert.Equal(Localization.Get(card.PlayerUnitBattleModel.PlayerUnitVO.UnitDef.DisplayNameId), Find("BattleUI/BattleUnitInfo/Content/BattleStatsWidget/Name").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	[Fact]
	public void HoldAndCharge_DuringTheCardChoice_ActOnTheTappedCard_AndArePaidInBattleChips()
	{
		StartVeteransBattleAtTheBet();
		Tap("BattleUI/BetPanel/BetMoreContainer/Button");
		Tap("BattleUI/BetPanel/DealButtonContainer/Button");
		Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
		PokerModel poker = BattleController.Instance.BattleModel.PokerModel;
		// Taken after betting and dealing, so the hold (10) and the charge (another 10) show as
		// chips - 10 and then chips - 20.
		int chips = poker.ChipCount;
		Assert.True(Player.RunUntil(() => Find("BattleUI/BottomPanel/BoostButton02").GetComponent<UnityEngine.UI.Button>().interactable, 5f));

		Tap("BattleUI/BottomPanel/BoostButton02");
		Assert.True(WallClock.RunUntil(() => BattleStep() is HoldBoostState), NewProcess.Describe());
		CardModel card = poker.SelectionCards[1];
		Assert.True(Player.Click(BattleController.Instance.PokerView.GetCardView(card, false).gameObject));

		Assert.True(poker.IsCardHeld(card));
		Assert.Equal(chips - 10, poker.ChipCount);

		Assert.True(Player.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState && Find("BattleUI/BottomPanel/BoostButton01").GetComponent<UnityEngine.UI.Button>().interactable, 5f), NewProcess.Describe());
		Tap("BattleUI/BottomPanel/BoostButton01");
		Assert.True(WallClock.RunUntil(() => BattleStep() is ChargeBoostState), NewProcess.Describe());
		// Picks a card whose progressive skill is more than one step from its maximum, so one
		// charge adds exactly one. First throws if no offered card qualifies.
		card = poker.SelectionCards.First(offered => offered.IsProgressiveSkillMoreThanOneAwayFromMaxed);
		int count = card.ProgressionCount;
		Assert.True(Player.Click(BattleController.Instance.PokerView.GetCardView(card, false).gameObject));

		Assert.Equal(count + 1, card.ProgressionCount);
		Assert.Equal(chips - 20, poker.ChipCount);
	}

	/// <summary>
	/// A person's drag of a selection card onto the hand's drop target, once the cards take
	/// touches.
	/// </summary>
	static void DragSelectionCard(int index)
	{
		PokerView poker = BattleController.Instance.PokerView;
		CardView view = poker.GetCardView(BattleController.Instance.BattleModel.PokerModel.SelectionCards[index], false);
		Assert.True(Player.RunUntil(() => view.CardDragDrop.AllEnabled, 5f), "the cards take no touches");
		Assert.True(Player.Drag(view.gameObject, poker.CardSelectionTarget.gameObject));
		// Checked right after the drag, before the card has time to react.
		Assert.True(view.CardDragDrop.OverTarget, "the card never reached the drop target");
		Player.Run(1f);
	}

	[Fact]
	public void ThreeCardsChosen_FormTheHand_ThatAttacksTheEnemies()
	{
		GameStateMachine machine = StartAtMissionSelect();
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");
		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		BattlefieldModel battlefield = BattleController.Instance.BattleModel.BattlefieldModel;
		// The enemies' total HP before the hand is dealt, as a float sum.
		float enemyHP = battlefield.AllEnemyUnits.Sum(enemy => (float)enemy.HP);

		Tap("BattleUI/BetPanel_NoBet/DealButtonContainer/Button");
		// Each of the three picks waits for the card choice again and drags the first offered
		// card.
		for (int pick = 0; pick < 3; pick++)
		{
			Assert.True(WallClock.RunUntil(() => BattleStep() is PlayerSelectCardsBattleState), NewProcess.Describe());
			DragSelectionCard(0);
		}

		// Any damage to the enemies passes: their total HP only has to fall below the starting
		// sum.
		Assert.True(WallClock.RunUntil(() => battlefield.AllEnemyUnits.Sum(enemy => (float)enemy.HP) < enemyHP), NewProcess.Describe());
	}

	/// <summary>
	/// Plays the battle as a person would until done holds: deals (betting the least where bets
	/// are taken), drags the first offered card onto the hand each time a card is asked for (again
	/// when a drag misses), and attacks when charged skills wait to be fired. The waves' advance
	/// runs on the wall clock, so it gives up only after two real minutes and four of game time.
	/// </summary>
	static bool Fight(Func<bool> done)
	{
		return WallClock.RunUntil(() =>
		{
			if (done())
			{
				return true;
			}
			State<BattleController> step = BattleStep();
			// Bets once, the least amount, and only on the panel named BetPanel. While the current
			// bet is above zero, no further raise is made.
			if (step is BetState && BattleController.Instance.BattleUI.BetPanel.name == "BetPanel" && BattleController.Instance.BattleModel.PokerModel.CurrentBet == 0)
			{
				Player.Click(Find("BattleUI/BetPanel/BetMoreContainer/Button"));
			}
			// The Deal button is looked up under the current panel's own name, so both bet panels
			// work. In the skills step the attack button is pressed instead.
			GameObject button = step is BetState ? Find(BattleController.Instance.BattleUI.BetPanel.name + "/DealButtonContainer/Button")
				: step is ActivateSkillsBattleState ? Find("SkillPanel/AttackButtonContainer/Button") : null;
			if (button != null)
			{
				Player.Click(button);
			}
			// poker is null only when no controller exists. In that case BattleStep returns null,
			// so the card-choice branch below never reads it.
			PokerModel poker = BattleController.Instance == null ? null : BattleController.Instance.BattleModel.PokerModel;
			CardView card = step is PlayerSelectCardsBattleState && poker.SelectionCards.Count > 0 ? BattleController.Instance.PokerView.GetCardView(poker.SelectionCards[0], false) : null;
			if (card != null && card.CardDragDrop.AllEnabled)
			{
				Player.Drag(card.gameObject, BattleController.Instance.PokerView.CardSelectionTarget.gameObject);
			}
			// Returning false keeps WallClock.RunUntil polling until done holds or 120 seconds
			// pass.
			return false;
		}, 120f);
	}

	/// <summary>
	/// A player whose active deck is the second one, emptied: thirteen empty cards, which lose
	/// their first battle to the first enemy attack.
	/// </summary>
	static void EmptyDeck(JObject save)
	{
		// Makes the second company active and fills its deck with thirteen "uEmpty" ids.
		save["userData"]["activeCompanyIndex"] = 1;
		save["userData"]["companies"][1]["deck"]["unitIds"] = new JArray(Enumerable.Repeat("uEmpty", 13));
	}

	[Fact]
	public void ALostBattle_OffersARevive_ThatIsPaidInGems_AndTheRoundStartsAgain()
	{
		GameStateMachine machine = StartAtMissionSelect(EmptyDeck);
		int gems = PlayerModel.Instance.HardCurrency;
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f), NewProcess.Describe());
		PlayerCompanyBattleModel company = BattleController.Instance.BattleModel.PlayerCompanyBattleModel;

		// The lost-battle popup's Button2 is the revive offer. The battle must be in
		// PlayerLostBattleState while it shows.
		Assert.True(Fight(() => Find("DesperateBuy/Content/ButtonsWidget/Button2") != null), NewProcess.Describe());
		Assert.True(BattleStep() is PlayerLostBattleState);
		Tap("DesperateBuy/Content/ButtonsWidget/Button2");

		Assert.True(WallClock.RunUntil(() => BattleStep() is BetState), NewProcess.Describe());
		// A revive costs 20 gems. The company's HP is back to full, and the saved premium currency
		// matches the model.
		Assert.Equal(gems - 20, PlayerModel.Instance.HardCurrency);
		Assert.Equal(company.MaxHP, company.CurrentHP);
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		Assert.Equal(gems - 20, (int)save.Root["playerCurrency"]["premiumCurrency"]);
	}

	/// <summary>
	/// A won battle to its end: the chip mastery meter fills with the chips the mission still
	/// needed and grants its reward, endBattleV2 carries the result and the reward to the server,
	/// and the post-game shows the rewards (coins, XP with a level-up: the XP bar fills, the
	/// level-up widget shows and its event is sent) before returning to the missions.
	/// </summary>
	[Fact]
	public void AWonBattle_GrantsTheChipMasteryReward_IsSentToTheServer_AndThePostGameShowsItsRewards()
	{
		GameStateMachine machine = StartAtMissionSelect(save =>
		{
			Veteran(save);
			// 299 chips, one short of the 300 the test expects saved after the win.
			save["userData"]["missionSetProgressions"][0]["ChipMasteryData"] = JArray.Parse("[{\"missionId\": \"1\", \"chips\": 299}]");
		});
		// Coins and level before the battle, for the reward and level-up checks.
		int coins = PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Soft);
		int level = PlayerModel.Instance.Level;
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleYellow");
		Assert.True(Player.RunUntil(() => machine.CurrentState is AlliedCommanderSelectState, 5f));
		Tap("Ally1");
		Popups.CloseOffersAndNews();
		Tap("TeamSelectUI/Content/ConfirmButton/GreenButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f));
		BattleResultVO results = BattleController.Instance.BattleModel.BattleResultVO;

		Assert.True(Fight(() => Find("ChipMastery/Content/TapToContinue") != null), "the battle stopped at " + BattleStep());
		// Console output is captured around the post-game to find the level-up event line.
		// Synchronized guards writes from other threads. The finally restores the console even
		// when an assertion throws.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			Tap("ChipMastery/Content/TapToContinue");
			Assert.True(Player.RunUntil(() => machine.CurrentState is PostGameState, 10f));
			Assert.True(Player.RunUntil(() => Find("PostGameUI/Content/LevelUpWidget/Level/Value") != null, 10f), NewProcess.Describe());
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.True(results.WonBattle);
		Assert.Equal(2, results.WavesDefeated);
		// The 500-coin mastery reward is counted in CoinsEarned, so it is at least 500.
		Assert.True(results.CoinsEarned >= 500, "the mission's 500-coin mastery reward is among the coins earned");
		Assert.Equal(coins + results.CoinsEarned, PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Soft));
		Assert.True(PlayerModel.Instance.Level > level);
		Assert.Equal(PlayerModel.Instance.Level.ToString(), Find("PostGameUI/Content/LevelUpWidget/Level/Value").GetComponent<TMPro.TextMeshProUGUI>().text);
		// The trailing space keeps level 4 from matching a line for level 40.
		Assert.Contains("[Swrve] event gameplay.playerlevel." + PlayerModel.Instance.Level + " ", log.ToString());
		PlayerLevelDef levelDef = Poker.Shared.Managers.PlayerSettingsManager.GetLevelDefFromXP(PlayerModel.Instance.XP);
		// The fraction of the level's XP range reached, counting both ends of the range. For
		// example, Min 300, Max 599 and XP 450 give 150 / 300 = 0.5. It is compared to three
		// decimal places.
		float filled = (PlayerModel.Instance.XP - levelDef.XPRange.Min) / (levelDef.XPRange.Max - levelDef.XPRange.Min + 1f);
		Assert.Equal(filled, Find("PostGameUI/Content/MissionRewardsWidget/RewardsLayoutGroup/XPBar/Fill").GetComponent<UnityEngine.UI.Slider>().value, 3);
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		Assert.Equal(300, (int)save.Root["userData"]["missionSetProgressions"][0]["ChipMasteryData"][0]["chips"]);
		Assert.Equal(coins + results.CoinsEarned, (int)save.Root["playerCurrency"]["softCurrency"]);
		// Two units of time pass before Continue is tapped.
		Player.Run(2f);
		Tap("PostGameUI/Content/ButtonsWidget/Content/ContinueButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 10f));
	}

	[Fact]
	public void ALostBattle_QuitAfterConfirming_ShowsThePostGameNavigator_AndCostsNoGems()
	{
		GameStateMachine machine = StartAtMissionSelect(EmptyDeck);
		int gems = PlayerModel.Instance.HardCurrency;
		TapMission("1");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");
		Assert.True(Player.RunUntil(() => machine.CurrentState is BattleState, 10f));
		Assert.True(Fight(() => Find("DesperateBuy/Content/ButtonsWidget/Button1") != null), "the battle stopped at " + BattleStep());

		// Button1 turns down the revive, and Button2 of the following popup confirms the quit.
		Tap("DesperateBuy/Content/ButtonsWidget/Button1");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");

		Assert.True(Player.RunUntil(() => Find("PostGameNavigator/Content/ContinueButton") != null, 10f));
		// Holds whether or not the battle controller still exists: no won result remains.
		Assert.False(BattleController.Instance != null && BattleController.Instance.BattleModel.BattleResultVO.WonBattle);
		// Quitting costs no gems.
		Assert.Equal(gems, PlayerModel.Instance.HardCurrency);
		Player.Run(1f);
		Tap("PostGameNavigator/Content/ContinueButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 10f));
	}
}
