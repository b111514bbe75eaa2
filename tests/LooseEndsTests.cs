/*
 * Loose ends between areas: the startup sounds the boot preloads can be played, and a passive
 * skill of the game's skill data takes effect when the battle is set up. Then, from the start as
 * a returning player tapping the screens: a new unit's reveal ends on a tap and the recruit
 * screen offers its reroll, the mission select's Spec-ops tab, choosing another language, a new
 * player's install through an invite link registered for the inviter, claiming a friend-invite
 * reward tier through the inbox, the no-connection overlay while the device is off the network,
 * the deep links to the gem store and the fortress editor, the over-capacity navigator's link to
 * selling units, and Swrve's in-app messages with their buttons.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.Audio;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.More;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tappables;

/// <summary>
/// The tests share the "Engine" collection, so xUnit runs them one after another rather than in
/// parallel. Each test begins a fresh run in the "loose" folder. Only the tests that call
/// BootToLanding set the machine field.
/// </summary>
[Collection("Engine")]
public class LooseEndsTests
{
	/// <summary>
	/// Set by BootToLanding from Program.BuildScene, and read by WaitFor and by the state checks.
	/// xUnit makes a new instance for each test, so this stays null in tests that never boot.
	/// </summary>
	GameStateMachine machine;

	/// <summary>
	/// The game-server saves live here. Tests reload a PlayerSave from this folder to see what the
	/// server side stored, not what the client model holds.
	/// </summary>
	static string SaveFolder
	{
		get { return Path.Combine(Application.persistentDataPath, "gameserver"); }
	}

	/// <summary>
	/// A fresh run folder with this device's returning player (the tutorial skipped, the save
	/// edited as asked), booted and past the daily check-in and the news to the landing screen.
	/// </summary>
	PlayerSave BootToLanding(Action<PlayerSave> prepare = null)
	{
		// The run is begun before the save is loaded, so the save is read and written under this
		// run's persistent data path.
		NewProcess.Begin(NewProcess.RunFolder("loose"));
		PlayerSave me = PlayerSave.Load(SaveFolder, SystemInfo.deviceUniqueIdentifier);
		// Replaces any completed events with the single skip marker, so the boot treats the player
		// as past the tutorial.
		me.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
		// The caller's edits run after the tutorial flag and before Save, so they are written with
		// it and can even overwrite it.
		if (prepare != null)
		{
			prepare(me);
		}
		// The save is written before the scene is built, so the game boots on the edited file.
		me.Save();
		machine = Program.BuildScene();

		// Allows 30 seconds for boot. On failure, the message names the state that was reached
		// instead.
		Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState && Find("DailyRewardUI/Content/CheckInButton") != null, 30f), "booted to " + machine.CurrentState);
		Tap("DailyRewardUI/Content/CheckInButton");
		Tap("DailyRewardUI/Content/CheckInButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState && Find("MOTDPopup/Content/TitleBar/CloseButton") != null, 10f));
		// The news is closed once it has loaded its items (the loading panel over it gone).
		Player.Run(1f);
		Tap("MOTDPopup/Content/TitleBar/CloseButton");
		// This is the object as edited before boot. It is not reloaded, so it does not reflect
		// anything the game wrote later.
		return me;
	}

	/// <summary>
	/// Takes the last active object whose path ends in "/" + path, so among several matches the
	/// latest one listed wins. It then reads the "text" property by reflection from the first
	/// component that has one, so it works for any text component type. Returns null when either
	/// lookup finds nothing.
	/// </summary>
	static string Text(string path)
	{
		GameObject go = Player.ActiveObjects().LastOrDefault(o => Player.PathOf(o).EndsWith("/" + path));
		Component shown = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetProperty("text") != null);
		return shown == null ? null : (string)shown.GetType().GetProperty("text").GetValue(shown);
	}

	/// <summary>
	/// Waits up to 10 seconds, then runs half a second more so the new screen's objects exist
	/// before the next tap.
	/// </summary>
	void WaitFor<T>()
	{
		Assert.True(Player.RunUntil(() => machine.CurrentState is T, 10f), "not in " + typeof(T).Name + " but " + machine.CurrentState);
		Player.Run(0.5f);
	}
	[Fact]
	public void StartupAudio_OnceLoaded_GivesTheMenuMusicItsClip()
	{
		NewProcess.Begin(NewProcess.RunFolder("loose"));
		// The reachability component is put on a named object of its own before the asset manager
		// starts.
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		// The callback copies its success flag. A false result leaves the wait below to fail after
		// 5 seconds.
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));
		AudioManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_audio"));

		bool loaded = false;
		// Loads only the definitions marked for startup, then sets the flag when done.
		AudioManager.LoadAudio(AudioDef.LoadPreferences.OnStartup, () => loaded = true);
		Assert.True(Player.RunUntil(() => loaded, 5f));

		Assert.NotNull(AudioManager.FindAudioDef("ID_MENU_MUSIC").AudioClip);
	}

	[Fact]
	public void PassiveSkillOfTheSkillData_AtBattleSetup_RaisesItsCardsAttack()
	{
		NewProcess.Begin(NewProcess.RunFolder("loose"));
		UnitManager.Init(Resources.Load("Local/android/Bundles/data/data_unitmanifest"));
		SkillManager.Init(Resources.Load("Local/android/Bundles/data/data_skillmanifest"));
		// Each skill-effect name is mapped to its class before any trigger fires.
		SkillManager.RegisterSkillEffectClass("PlayerStatMod", typeof(PlayerStatMod));
		SkillManager.RegisterSkillEffectClass("DirectDMGToEnemy", typeof(DirectDMGToEnemy));

		GameObject battle = new GameObject("Battle");
		BattleController battleController = battle.AddComponent<BattleController>();
		battleController.PokerView = battle.AddComponent<PokerView>();

		// An Ace of Hearts card backed by a single unit_rock_t1 unit. Its stats exist only after
		// Init.
		CardModel card = new CardModel(Suits.Hearts, FaceValues.Ace, new PlayerBattleUnitModel(new PlayerUnitVO("u1", "unit_rock_t1")));
		card.Init();
		// The attack is read before the trigger, so the check below is relative to whatever the
		// unit's base value is.
		float atk = card.Stats["ATK"].Value;
		SkillManager.NotifyTriggerLocation(SkillDef.TriggerLocations.BattleSetup, new PropertyList());

		// Expects a 10% rise, compared to two decimal places. For example, an attack of 50 must
		// become 55.00.
		Assert.Equal(atk * 1.1f, card.Stats["ATK"].Value, 2);
		SkillManager.Dispose();
	}

	[Fact]
	public void Recruit_ANewUnitsRevealEndsOnATap_AndTheScreenOffersTheReroll()
	{
		BootToLanding(me =>
		{
			// An empty unit history means the recruited unit is one the player has not had. 200
			// gems cover both rolls.
			me.Root["userData"]["inventory"]["UnitHistoryVO"]["UnitHistory"] = new JObject();
			me.Root["playerCurrency"]["premiumCurrency"] = 200;
		});
		Tap("OverlayUI/Navigation/Buttons/Recruit");
		Tap("gacha_storefront_premium");
		Tap("GachaStandardUI/Content/Button1");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		WaitFor<Poker.Client.GameStates.Gacha.GachaState>();
		Tap("CardRevealer1/Card1/CardContainer");
		// Tapping the revealed card opens the unit info overlay. The back tap below closes it at
		// once, with no waiting.
		Assert.True(Player.RunUntil(() => GameStateController.Instance.UnitInfo.CurrentlyActive, 5f));

		Tap("UnitInfo/Navigation/TitleBar/BackButton");
		Assert.False(GameStateController.Instance.UnitInfo.CurrentlyActive);
		Tap("GachaUI/Content/Buttons/RollOneButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");

		// 200 − 30 − 30 = 140, so both the first roll and the reroll must have been charged.
		Assert.True(Player.RunUntil(() => PlayerModel.Instance.HardCurrency == 140, 5f));
		// Reloading the save from disk checks that the server side agrees with the client model.
		Assert.Equal(140, (int)PlayerSave.Load(SaveFolder, SystemInfo.deviceUniqueIdentifier).Root["playerCurrency"]["premiumCurrency"]);
	}

	[Fact]
	public void MissionSelect_TheSpecOpsTab_ListsTheSpecOpsMissionSets()
	{
		BootToLanding();
		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();

		Tap("MissionSelectUI/Navigation/Tabs/Tab2");

		// The expected name comes from the mission manager's own list of Spec-ops sets, not a
		// fixed string.
		Assert.Equal(MissionManager.GetMissionSets(MissionSetDef.MissionSetTypes.SpecialOps)[0].Name, Text("MissionSelectScrollItem/Chapter/MissionSetName"));
	}

	[Fact]
	public void Language_ChoosingFrench_ReturnsToTheLandingScreenInFrench()
	{
		BootToLanding();
		// The finally block resets both static language settings even when an assertion fails,
		// since statics outlive the test and would otherwise carry French into later tests.
		try
		{
			Tap("OverlayUI/Navigation/Buttons/More");
			WaitFor<MoreState>();
			Tap("Content/ScrollView/Content/LanguageButton");
			Tap("LanguageSelectMenu/Content/ScrollView/Content/French");

			Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState, 10f));
			Assert.Equal("fr", LanguageSupport.LanguageCode);
			Tap("OverlayUI/Navigation/Buttons/More");
			WaitFor<MoreState>();
			// "Plus" is the More screen's title once French is active.
			Assert.Equal("Plus", Text("MoreUI/Navigation/TitleBar/Title/TitleText"));
		}
		finally
		{
			LanguageSupport.LanguageCode = LanguageSupport.DefaultLanguageCode;
			Localization.language = LanguageSupport.DefaultLanguageCode;
		}
	}

	[Fact]
	public void InviteCampaign_ANewPlayerInstalledWithAnInviteLinkAsReferrer_IsRegisteredOnTheServerAsThatInstall()
	{
		NewProcess.Begin(NewProcess.RunFolder("loose"));
		PlayerSave inviter = PlayerSave.Load(SaveFolder, "inviter");
		// Writing the inviter's save gives its Id a stored player for the link to name.
		inviter.Save();
		string link = "https://www.studio.example/invite/" + inviter.Id;
		// The install-referrer file sits in the run folder before the scene is built, so the new
		// install reads the link at boot.
		File.WriteAllText(Path.Combine(Player.RunFolder, "install-referrer"), link);
		Program.BuildScene();

		// Polls the device player's reloaded save for up to 30 seconds until its installTracker
		// equals the link.
		Assert.True(Player.RunUntil(() => (string)PlayerSave.Load(SaveFolder, SystemInfo.deviceUniqueIdentifier).Root["installTracker"] == link, 30f));
	}

	[Fact]
	public void InviteCampaign_AFriendsInstallEarnsATier_WhoseClaimPaysItsGemsThroughTheInbox()
	{
		PlayerSave me = BootToLanding(save =>
		{
			// The friend's save is written inside prepare, before boot, with its install tracker
			// pointing at this player's invite link.
			PlayerSave friend = PlayerSave.Load(SaveFolder, "friend");
			friend.Root["installTracker"] = "https://www.studio.example/invite/" + save.Id;
			friend.Save();
		});
		int gems = PlayerModel.Instance.HardCurrency;

		Tap("LandingUI/Content/LargeIconButtons/GiftsButton");
		WaitFor<FriendInviteState>();
		Tap("RewardTierItem(Clone)/ItemContainer/Buttons/ClaimButton/GreenButton");
		// The claim is complete once the device player's saved inbox holds exactly one message.
		Assert.True(Player.RunUntil(() => PlayerSave.Load(SaveFolder, SystemInfo.deviceUniqueIdentifier).List("messages").Count == 1, 5f));
		Tap("RewardTierItem(Clone)/ItemContainer/Buttons/InboxButton");
		Tap("GenericRewardItem(Clone)/Content/Button");

		// The tier pays 10 gems. Both the model and the saved "premium" balance must show it.
		Assert.True(Player.RunUntil(() => PlayerModel.Instance.HardCurrency == gems + 10, 5f));
		Assert.Equal(gems + 10, PlayerSave.Load(SaveFolder, SystemInfo.deviceUniqueIdentifier).Balance("premium"));
	}

	[Fact]
	public void Network_OffTheNetwork_TheNoConnectionOverlayBlocksUntilItIsBack()
	{
		BootToLanding();
		Player.Run(2f);
		Application.internetReachability = NetworkReachability.NotReachable;

		Tap("OverlayUI/Navigation/Buttons/Recruit");
		// The overlay must appear within 5 seconds, still be there 3 seconds later, and keep the
		// Recruit tap from reaching the gacha store.
		Assert.True(Player.RunUntil(() => GameObject.Find("NetworkConnectivityCanvas") != null, 5f));
		Player.Run(3f);
		Assert.NotNull(GameObject.Find("NetworkConnectivityCanvas"));
		Assert.False(machine.CurrentState is GachaStoreState);

		// Once the network is reachable again, the held navigation goes through and the overlay is
		// gone.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		WaitFor<GachaStoreState>();
		Assert.Null(GameObject.Find("NetworkConnectivityCanvas"));
	}

	[Fact]
	public void DeepLinks_ToTheGemStoreAndTheFortress_OpenTheirScreens()
	{
		BootToLanding();

		DeepLinkManager.FollowLink("GemStore");
		// The gem store opens as a popup state of the overlay's own machine, not of the main
		// machine.
		Assert.True(Player.RunUntil(() => OverlayUI.Instance.PopupStateMachine.CurrentState is PremiumCurrencyStorePopupState && Find("PremiumCurrencyStorePopup/Content/TitleBar/ExitButton") != null, 5f));
		Tap("PremiumCurrencyStorePopup/Content/TitleBar/ExitButton");

		DeepLinkManager.FollowLink("UnitManagement_Fortress");
		WaitFor<Poker.Client.GameStates.UnitManagement.UnitManagementState>();
		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/EditFortressViewCanvas") != null, 5f));
	}

	[Fact]
	public void OverCapacity_PlayingAMission_OffersTheNavigator_WhoseSellLinkOpensManage()
	{
		// A limit of 10 sits below the returning player's unit count, so starting a mission goes
		// over capacity.
		BootToLanding(me => me.Root["userData"]["inventoryLimit"] = 10);
		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		Tap("MissionScrollItem/Content");
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");

		// The label is the count, a slash and the limit. For example, 13 units show as "13/10".
		Assert.Equal(PlayerModel.Instance.Inventory.UnitCount + "/10", Text("OverCapacityNavigator/Content/Capacity/Value"));
		Tap("OverCapacityNavigator/Content/SellButton");
		WaitFor<Poker.Client.GameStates.UnitManagement.UnitManagementState>();
	}

	[Fact]
	public void SwrveMessages_AfterAContentRefresh_ShowOnTheirEvents_AndTheirButtonsFollowTheLinkOrOpenTheURL()
	{
		// The campaign file is written before boot. Its two messages have different triggers, and
		// the Later button has an empty action.
		BootToLanding(me => File.WriteAllText(Path.Combine(Player.RunFolder, "swrve-campaigns.json"), @"{""messages"": [
			{""name"": ""recruit"", ""trigger"": ""gameplay.landingui.mission"", ""text"": ""Recruit now!"",
				""buttons"": [{""name"": ""Recruit"", ""action"": ""swrveEvent=promo.recruit|action=Recruit""}, {""name"": ""Later"", ""action"": """"}]},
			{""name"": ""forum"", ""trigger"": ""gameplay.navbar.home"", ""text"": ""Join the forum!"",
				""buttons"": [{""name"": ""Forum"", ""action"": ""url=https://forum.example/""}]}]}"));
		// New content (J3): its refresh starts the analytics again, now with Swrve initialised.
		GameVersionManager.Handle_NewContentAvailable();
		Tap("SimpleNotif1BtnPopup/Content/ButtonsWidget/Button");
		Assert.True(Player.RunUntil(() => Text("SimpleNotif1BtnPopup/Content/Text") == Localization.Get("content_updated"), 10f));
		Tap("SimpleNotif1BtnPopup/Content/ButtonsWidget/Button");
		WaitFor<LandingState>();

		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		// Later only closes the message. The player stays on mission select and the Recruit button
		// is gone.
		Tap("SwrveMessage/Later");
		Player.Run(1f);
		Assert.Null(Find("SwrveMessage/Recruit"));
		Assert.IsType<MissionSelectState>(machine.CurrentState);

		Tap("OverlayUI/Navigation/Buttons/Home");
		WaitFor<LandingState>();
		// Console output is captured around the tap, because the URL opening shows up only as a
		// printed "OpenURL:" line. The finally block restores the console even if the tap throws.
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			Tap("SwrveMessage/Forum");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL: https://forum.example/", printed.ToString());

		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		// The Recruit button's action line both sends an event and navigates, which lands on the
		// gacha store.
		Tap("SwrveMessage/Recruit");
		WaitFor<GachaStoreState>();
	}
}
