/*
 * Jobs walked from the start by a returning player (the tutorial skipped in the game-server
 * stand-in's save), as the host makes the scene: the landing screen's once-a-session popups and
 * its back key asking to quit, a refill offered when a mission needs more energy, the reminder
 * scheduled when energy is spent, the version gate, the background data refresh on a state change
 * and on resume, the quick view's skills button, the full unit info and its skills tab, the
 * inventory's sort popup and its PvP tab, the inbox's PvP activity tab and rejecting an invite,
 * an ally's quick view, the Chip-King sale row of the gem store, and the session and currency
 * reports.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.UI;
using Poker.Client.GameStates.Social;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.GameStates.UnitManagement;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tappables;

[Collection("Engine")]
public class ReviewTests
{
	const string OTHER_DEVICE = "otherdevice";

	GameStateMachine machine;

	/// <summary>
	/// Saves are looked up by device id in this folder under the engine's persistent data path, so
	/// every test's saves for this device and for OTHER_DEVICE land side by side here.
	/// </summary>
	static string SaveFolder
	{
		get { return Path.Combine(Application.persistentDataPath, "gameserver"); }
	}

	/// <summary>
	/// Loads the device's save, replaces the completed-events list with exactly these two entries,
	/// sets the name, and writes it back before returning the same object. Callers that later
	/// change the server copy reload it rather than reuse this object.
	/// </summary>
	static PlayerSave ReturningPlayer(string deviceId, string name)
	{
		PlayerSave save = PlayerSave.Load(SaveFolder, deviceId);
		// The tutorial skipped, past the step after which the background refresh runs.
		save.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED", "FTUE_ENTER_MISSION_SELECT_FROM_MANAGE");
		save.Name = name;
		save.Save();
		return save;
	}

	/// <summary>
	/// A fresh read from disk, so assertions see what the client's server calls wrote and not an
	/// in-memory save loaded earlier.
	/// </summary>
	static PlayerSave Reload(string deviceId)
	{
		return PlayerSave.Load(SaveFolder, deviceId);
	}

	/// <summary>
	/// A new run folder with this device's returning player (and whatever prepare adds to the
	/// server), booted past the daily check-in (its first tier claimed when asked) and the news
	/// popup to the landing screen.
	/// </summary>
	PlayerSave BootToLanding(Action<PlayerSave> prepare = null, bool claimCheckIn = false)
	{
		// The run folder is begun before any save is written, so this test's saves are made in the
		// new run.
		NewProcess.Begin(NewProcess.RunFolder("review"));
		PlayerSave me = ReturningPlayer(SystemInfo.deviceUniqueIdentifier, "Alice");
		// Prepare runs before the scene is built, so what it writes is on the server when the
		// client first loads the player. The local save is written again afterwards because
		// prepare may change it.
		if (prepare != null)
		{
			prepare(me);
			me.Save();
		}
		// Every later helper that reads the machine (WaitFor, RefreshIntervalPassed) needs this
		// assignment, so they only work after booting.
		machine = Program.BuildScene();

		// Thirty seconds are allowed for the whole boot; on failure the message names the state
		// actually reached.
		Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState && Find("DailyRewardUI/Content/CheckInButton") != null, 30f), "booted to " + machine.CurrentState);
		// The check-in button is tapped twice, with the first tier's claim between the taps when
		// asked. The analytics test depends on that claimed tier then waiting in the inbox.
		Tap("DailyRewardUI/Content/CheckInButton");
		if (claimCheckIn)
		{
			Tap("RewardTier(Clone)/ClaimButton/GreenButton");
		}
		Tap("DailyRewardUI/Content/CheckInButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState && Find("MOTDPopup/Content/TitleBar/CloseButton") != null, 10f));
		// The news takes its close tap once its items are in.
		Player.Run(1f);
		Tap("MOTDPopup/Content/TitleBar/CloseButton");
		return me;
	}

	/// <summary>
	/// Matches on "/" plus the path, so a name that merely ends the same way ("UnitName" for
	/// "Name") does not count. When several match, the last is taken. The first component with a
	/// text property is read by reflection, so any label type works. Null means nothing active
	/// matches, which tests use as "not shown".
	/// </summary>
	static string Text(string path)
	{
		GameObject go = Player.ActiveObjects().LastOrDefault(o => o.activeInHierarchy && Player.PathOf(o).EndsWith("/" + path));
		Component shown = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetProperty("text") != null);
		return shown == null ? null : (string)shown.GetType().GetProperty("text").GetValue(shown);
	}

	void WaitFor<T>()
	{
		// Waits up to ten seconds for the state, then half a second more so the new screen is
		// built before the next tap.
		Assert.True(Player.RunUntil(() => machine.CurrentState is T, 10f), "not in " + typeof(T).Name + " but " + machine.CurrentState);
		Player.Run(0.5f);
	}

	/// <summary>
	/// As if the last data refresh were long past.
	/// </summary>
	void RefreshIntervalPassed()
	{
		// With the private timestamp at DateTime.MinValue, the time since the last refresh exceeds
		// any interval, so the next state change or resume refreshes.
		typeof(GameStateMachine).GetField("lastDataRefresh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(machine, DateTime.MinValue);
	}

	static bool AllyListed(string name)
	{
		// Reads the client's list of allies, not the server save, so it shows what the last fetch
		// brought.
		return AlliedCommanderManager.GetFriendAlliedCommanders().Any(ally => ally.PlayerProfile.Name == name);
	}

	/// <summary>
	/// The cards of the all-units view that show a unit, top to bottom.
	/// </summary>
	static AllViewCardContainer[] Cards()
	{
		// Inactive cards and cards holding no unit are dropped.
		return Player.ActiveObjects().Select(go => go.GetComponent<AllViewCardContainer>()).Where(card => card != null && card.gameObject.activeInHierarchy && card.PlayerUnitVO != null).ToArray();
	}

	/// <summary>
	/// The all-units view's list, in the order its rows show it.
	/// </summary>
	static PlayerUnitVO.List Shown()
	{
		// Reads the private currentUnits field of the one AllUnitsView found, which is the list
		// the rows are built from.
		return (PlayerUnitVO.List)typeof(AllUnitsView).GetField("currentUnits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<AllUnitsView>());
	}

	static string Stat(AllViewCardContainer card)
	{
		// The sorted-stat value label, whose text is a coloured label followed by the value.
		return card.transform.Find("Content/Stats/SortedStat/Value").GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	[Fact]
	public void BackgroundRefresh_OnAStateChangeAndOnResume_AfterTheInterval_FetchesTheAlliesAgain()
	{
		PlayerSave other = null;
		// The other player's save is made in prepare, so it exists on the server before boot; the
		// lambda captures it for its id.
		BootToLanding(me => other = ReturningPlayer(OTHER_DEVICE, "Bob"));
		Assert.False(AllyListed("Bob"));

		// The ally is added to a freshly loaded save after boot. Writing the boot-time object
		// would overwrite whatever the client saved since.
		PlayerSave me = Reload(SystemInfo.deviceUniqueIdentifier);
		me.List("allies").Add(new JObject { ["pid"] = other.Id });
		me.Save();
		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		// A state change within the refresh interval does not fetch the allies again.
		Assert.False(AllyListed("Bob"));

		RefreshIntervalPassed();
		Tap("OverlayUI/Navigation/Buttons/Home");
		WaitFor<LandingState>();
		Assert.True(AllyListed("Bob"));

		me = Reload(SystemInfo.deviceUniqueIdentifier);
		me.List("allies").Clear();
		me.Save();
		RefreshIntervalPassed();
		// Pausing and resuming the app, with the interval passed, starts another refresh that
		// finds the ally list empty.
		Program.Execute("pause");
		Program.Execute("resume");
		FieldInfo inProgress = typeof(DataRefreshManager).GetField("inProgress", BindingFlags.NonPublic | BindingFlags.Static);
		// Waits also for the refresh flag to drop, so the test ends with no refresh still running.
		Assert.True(Player.RunUntil(() => !AllyListed("Bob") && !(bool)inProgress.GetValue(null), 5f));
	}

	[Fact]
	public void VersionGate_AReleaseRequiringANewerClient_AtTheNextRefresh_ShowsTheUpdateScreen_WhoseButtonQuits()
	{
		BootToLanding();
		// The release info as a CDN would publish it, served from a folder, and the local assets
		// switched off as in a build that checks its version.
		string cdn = Path.Combine(Player.RunFolder, "cdn");
		// The release info goes under release/ in the folder that stands in for the CDN root.
		Directory.CreateDirectory(Path.Combine(cdn, "release"));
		File.WriteAllText(Path.Combine(cdn, "release", "release-info.json"), "{\"build\": \"7\", \"assetHash\": \"a\", \"requiredClientVersion\": \"1.10\", \"appUpdateUrl\": \"https://store.example/update\"}");
		FieldInfo local = typeof(Core.Environment).GetField("useLocalAssets", BindingFlags.NonPublic | BindingFlags.Instance);
		IDictionary roots = (IDictionary)typeof(Core.Environment).GetField("cdnRoots", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core.Environment.Instance);
		object environment = typeof(Core.Environment).GetField("currentEnvironment", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core.Environment.Instance);
		// The current root is kept for the finally block to restore.
		object root = roots[environment];
		// The client is 1.9: a release requiring 1.10 is newer.
		FieldInfo bundle = typeof(Core.Environment).GetField("latestClientVersion", BindingFlags.NonPublic | BindingFlags.Instance);
		object version = bundle.GetValue(Core.Environment.Instance);
		try
		{
			bundle.SetValue(Core.Environment.Instance, "1.9");
			local.SetValue(Core.Environment.Instance, false);
			// The folder's file URI, with a trailing slash so the release path can follow it.
			roots[environment] = new Uri(cdn).AbsoluteUri + "/";
			RefreshIntervalPassed();
			// The interval set as passed, this state change triggers the refresh that reads the
			// release info.
			Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");

			WaitFor<Poker.Client.GameStates.Info.InfoState>();
			Assert.Equal(Localization.Get("new_update"), Text("InfoUI/InfoWidget/InfoText"));
			Tap("InfoUI/InfoWidget/Button");
			Assert.True(Player.Quitting);
		}
		finally
		{
			// The app quits here, so the refresh it was in never ends (NewProcess.Begin forgets it);
			// the environment's switches are put back.
			local.SetValue(Core.Environment.Instance, true);
			// The CDN root and the client version are restored, so later tests see the environment
			// as it was.
			roots[environment] = root;
			bundle.SetValue(Core.Environment.Instance, version);
		}
	}

	[Fact]
	public void Landing_ReturningHomeInTheSameSession_PopsNeitherTheCheckInNorTheNewsAgain()
	{
		BootToLanding();
		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		Tap("OverlayUI/Navigation/Buttons/Home");
		WaitFor<LandingState>();
		// Two seconds give any delayed popup time to show before the checks.
		Player.Run(2f);

		Assert.IsType<LandingState>(machine.CurrentState);
		Assert.Null(Find("MOTDPopup/Content/TitleBar/CloseButton"));
		Assert.NotNull(Find("LandingUI/Content/BattleButtonsWidget/MissionsButton"));
	}

	[Fact]
	public void Landing_TheBackKey_AsksToQuit_AndQuitQuitsTheApp()
	{
		BootToLanding();
		// Escape is the back key here.
		Player.Key(KeyCode.Escape);
		Player.Run(0.5f);

		Assert.Equal(Localization.Get("quit_confirmation"), Text("SimpleNotif2BtnPopup/Content/Text"));
		Assert.False(Player.Quitting);
		// The popup's second button is the one that confirms quitting.
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.Quitting);
		// The key's cooldown is on the engine clock, which the next test starts anew.
		typeof(ESCKeyHandler).GetField("lastHandledTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, float.MinValue);
	}

	[Fact]
	public void Play_WithTooLittleEnergy_OffersARefill_ThatPaysGemsAndFillsTheEnergy()
	{
		// The save's last server energy is set to 1 before boot, so starting the mission below
		// finds too little energy.
		BootToLanding(me => me.Blob["lastServerEnergyValue"] = 1.0);
		int gems = PlayerModel.Instance.HardCurrency;
		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		// Mission "2" is picked by id; the tap goes to the row's Content child.
		MissionScrollItem row = UnityEngine.Object.FindObjectsOfType<MissionScrollItem>().First(item => item.MissionDef.Id == "2");
		Player.Click(row.transform.Find("Content").gameObject);
		Player.Run(0.5f);
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");

		Assert.Equal(Localization.Get("insufficient_energy"), Text("SimpleNotif2BtnPopup/Content/Text"));
		// Accepting the insufficient-energy prompt opens the refill popup.
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Tap("ReplenishEnergyPopup/Content/ButtonsWidget/RefillButton");

		Assert.True(Player.RunUntil(() => PlayerModel.Instance.IntEnergy == PlayerModel.Instance.MaxEnergy, 5f));
		Assert.True(PlayerModel.Instance.HardCurrency < gems);
		Assert.IsType<MissionSelectState>(machine.CurrentState);
	}

	[Fact]
	public void UnitInfo_TheQuickViewsViewButton_OpensTheFullInfoOfThatUnit_WithItsSkillsTab_AndBackReturnsToTheInventory()
	{
		BootToLanding();
		Tap("OverlayUI/Navigation/Buttons/Manage");
		WaitFor<UnitManagementState>();
		Tap("ViewInventoryButton");
		// Only a unit whose definition has a progressive skill with a non-empty id is picked, so
		// the skills tab has an entry to check.
		AllViewCardContainer card = Cards().First(c => c.PlayerUnitVO.PlayerUnitDef.ProgressiveSkillItem != null && !string.IsNullOrEmpty(c.PlayerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId));
		PlayerUnitVO unit = card.PlayerUnitVO;
		Player.Click(card.gameObject);
		Player.Run(0.5f);
		Tap("QuickViewPopup/Content/ButtonGroup/ViewButton");

		Assert.True(Player.RunUntil(() => Text("UnitInfo/Navigation/TitleBar/Title/TitleText") == Localization.Get(unit.PlayerUnitDef.DisplayNameId), 5f));
		Tap("UnitInfo/Content/StatsWidget/Content/Tabs/SkillsTab");
		SkillDef skill = SkillManager.FindSkillDef(unit.PlayerUnitDef.ProgressiveSkillItem.SkillId);
		Assert.Equal(Localization.Get(skill.AnnounceTitle), Text("SkillsScrollView/Content/SkillItem1/Name"));
		// On the skills tab the battle stats are not shown, so their attack label reads as null.
		Assert.Null(Text("UnitInfo/Content/StatsWidget/Content/BattleStats/Values/ATK"));
		Tap("UnitInfo/Navigation/TitleBar/BackButton");
		FieldInfo shown = typeof(UnitInfo).GetField("currentlyActive", BindingFlags.NonPublic | BindingFlags.Instance);
		// Back counts as done when the unit info is gone or its private currentlyActive flag is
		// false, and the inventory shows cards again.
		Assert.True(Player.RunUntil(() => (GameStateController.Instance.UnitInfo == null || !(bool)shown.GetValue(GameStateController.Instance.UnitInfo)) && Cards().Length > 0, 5f));
		Player.Click(Cards()[0].gameObject);
		Player.Run(0.5f);
		Assert.NotNull(Find("QuickViewPopup/Content/ButtonGroup/ViewButton"));
	}

	[Fact]
	public void Notifications_EnergySpentOnAMission_SchedulesAReminderForWhenItRefills()
	{
		BootToLanding();
		IDictionary scheduled = (IDictionary)typeof(EtceteraAndroid).GetField("scheduledNotifications", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		NotificationDef energy = NotificationManager.Notifications.Single(def => def.TypeId == "EnergyReplenished");
		// Nothing is scheduled for energy after boot, so a later entry comes from the mission.
		Assert.False(scheduled.Contains(energy.AndroidRequestCode));

		Tap("LandingUI/Content/BattleButtonsWidget/MissionsButton");
		WaitFor<MissionSelectState>();
		MissionScrollItem row = UnityEngine.Object.FindObjectsOfType<MissionScrollItem>().First(item => item.MissionDef.Id == "2");
		Player.Click(row.transform.Find("Content").gameObject);
		Player.Run(0.5f);
		Tap("MissionModeSelectPopup/Content/AutoActive/BattleGreen");

		// Starting mission "2" spends energy, which schedules the energy-replenished reminder
		// under its request code.
		Assert.True(Player.RunUntil(() => scheduled.Contains(energy.AndroidRequestCode), 5f));
		Assert.Equal(Localization.Get(energy.AndroidTitleStringId), scheduled[energy.AndroidRequestCode]);
	}

	[Fact]
	public void QuickView_TheSkillsButton_ShowsTheUnitsSkills_AndTheChoiceIsKept()
	{
		BootToLanding();
		Tap("OverlayUI/Navigation/Buttons/Manage");
		WaitFor<UnitManagementState>();
		Tap("ViewInventoryButton");
		AllViewCardContainer card = Cards().First(c => c.PlayerUnitVO.PlayerUnitDef.ProgressiveSkillItem != null && !string.IsNullOrEmpty(c.PlayerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId));
		Player.Click(card.gameObject);
		Player.Run(0.5f);
		SkillDef skill = SkillManager.FindSkillDef(card.PlayerUnitVO.PlayerUnitDef.ProgressiveSkillItem.SkillId);
		// Skills start hidden on the quick view.
		Assert.Null(Text("QuickViewPopup/Content/SkillsGroup/CardSkill/Name"));

		Tap("QuickViewPopup/Content/SkillsGroup/SkillButton");

		Assert.Equal(Localization.Get(skill.AnnounceTitle), Text("QuickViewPopup/Content/SkillsGroup/CardSkill/Name"));
		Assert.Equal(Localization.Get("hide_skills"), Text("QuickViewPopup/Content/SkillsGroup/SkillButton/Label"));
		// The default of 1 makes a read of 0 prove the choice was written to PlayerPrefs.
		Assert.Equal(0, PlayerPrefs.GetInt("quickViewHideSkills", 1));
	}

	[Fact]
	public void SortPopup_SortingByCostAscending_ReordersTheInventory_AndLabelsEachCardsCost()
	{
		BootToLanding();
		Tap("OverlayUI/Navigation/Buttons/Manage");
		WaitFor<UnitManagementState>();
		Tap("ViewInventoryButton");
		// Before sorting, the cards show attack as their sorted stat.
		Assert.StartsWith("<#a0edff>" + Localization.Get("attack_label").Trim(), Stat(Cards()[0]));
		string[] byAttack = Shown().Select(unit => unit.Id).ToArray();

		Tap("EditInventoryButtons/SortButton");
		Tap("SortingPopup/Content/StatToggles/Cost");
		Tap("SortingPopup/Content/SortDirection/Ascending");
		Tap("SortingPopup/Content/ContinueButton");
		Player.Run(1f);

		// The popup closes on continue.
		Assert.Null(Find("SortingPopup/Content/ContinueButton"));
		PlayerUnitVO.List byCost = Shown();
		// Every unit is still listed, in another order.
		Assert.Equal(byAttack.OrderBy(id => id), byCost.Select(unit => unit.Id).OrderBy(id => id));
		Assert.NotEqual(byAttack, byCost.Select(unit => unit.Id).ToArray());
		// Each neighbouring pair is checked with SortOnCost; for n units that is n-1 checks.
		for (int i = 1; i < byCost.Count; i++)
		{
			Assert.True(PlayerUnitVO.SortOnCost(byCost[i - 1], byCost[i]) >= 0);
		}
		// Without this, Assert.All below would pass on an empty list.
		Assert.NotEmpty(Cards());
		Assert.All(Cards(), card => Assert.Equal("<#a0edff>" + Localization.Get("cost_label") + "<#FFFFFF>" + card.PlayerUnitVO.PlayerUnitDef.Cost, Stat(card)));
	}

	[Fact]
	public void SortPopup_ThePvPTab_OffersThePvPSortStats_AndTheNormalTabTheNormalOnes()
	{
		BootToLanding();
		Tap("OverlayUI/Navigation/Buttons/Manage");
		WaitFor<UnitManagementState>();
		Tap("ViewInventoryButton");
		Tap("EditInventoryButtons/SortButton");
		// The normal tab lists XP and not Size.
		Assert.NotNull(Find("SortingPopup/Content/StatToggles/XP"));
		Assert.Null(Find("SortingPopup/Content/StatToggles/Size"));

		Tap("SortingPopup/Content/Tabs/StatsTypeButtons/PvP");
		Assert.Null(Find("SortingPopup/Content/StatToggles/XP"));
		Assert.NotNull(Find("SortingPopup/Content/StatToggles/Size"));
		Assert.NotNull(Find("SortingPopup/Content/StatToggles/Turns"));
		Assert.Null(Find("SortingPopup/Content/Tabs/StatsTypeButtons/PvP"));

		Tap("SortingPopup/Content/Tabs/StatsTypeButtons/Normal");
		Assert.NotNull(Find("SortingPopup/Content/StatToggles/XP"));
		Assert.Null(Find("SortingPopup/Content/StatToggles/Size"));
		Assert.NotNull(Find("SortingPopup/Content/Tabs/StatsTypeButtons/PvP"));
	}

	[Fact]
	public void Inbox_ADefenceReportIsUnderPvPActivity_AndARejectedInviteIsDeletedOnTheServer()
	{
		BootToLanding(me =>
		{
			PlayerSave other = ReturningPlayer(OTHER_DEVICE, "Bob");
			// Both messages are delivered into this player's save before boot, so the inbox has
			// them on its first load.
			SocialEvents.Deliver(me, "allyInvite", other.Id, other.Name, new JObject());
			SocialEvents.Deliver(me, "pvpDefenseReward", other.Id, other.Name, new JObject { ["reward"] = new JObject { ["amount"] = 5, ["eventPoints"] = 3 } });
		});

		Tap("LandingUI/Content/IconButtonsWidget/MailButton");
		WaitFor<InboxState>();
		// The defence report is not on the inbox's first tab.
		Assert.Null(Find("PvPActivityItem(Clone)/Content/Button"));
		Tap("InboxUI/Navigation/TabBar/TabRight");
		Assert.NotNull(Find("PvPActivityItem(Clone)/Content/Button"));
		Assert.Null(Find("AllyInviteItem(Clone)/Content/RejectButton"));
		// The right tab's button is hidden once that tab is shown.
		Assert.Null(Find("InboxUI/Navigation/TabBar/TabRight"));

		Tap("InboxUI/Navigation/TabBar/TabLeft");
		Tap("AllyInviteItem(Clone)/Content/RejectButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => !Reload(SystemInfo.deviceUniqueIdentifier).List("messages").Any(m => (string)m["type"] == "allyInvite"), 5f));
		Assert.Empty(Reload(SystemInfo.deviceUniqueIdentifier).List("allies"));
	}

	[Fact]
	public void AllyList_TappingAnAllysCard_QuickViewsTheirCommander()
	{
		BootToLanding(me =>
		{
			PlayerSave other = ReturningPlayer(OTHER_DEVICE, "Bob");
			me.List("allies").Add(new JObject { ["pid"] = other.Id });
			// Each save lists the other as an ally; the other save is written here because the
			// boot helper writes only the local one.
			other.List("allies").Add(new JObject { ["pid"] = me.Id });
			other.Save();
		});

		Tap("OverlayUI/Navigation/Buttons/Social");
		WaitFor<SocialState>();
		Tap("MenuItemAllyList");
		WaitFor<Poker.Client.GameStates.AllyList.AllyListState>();
		// Single fails unless exactly one listed ally has that name.
		AlliedCommander bob = AlliedCommanderManager.GetFriendAlliedCommanders().Single(ally => ally.PlayerProfile.Name == "Bob");
		Tap("AllyListItem/UICard");

		Assert.Equal(Localization.Get(bob.PlayerUnitVO.PlayerUnitDef.DisplayNameId), Text("QuickViewPopup/Content/CardGroup/CardInfo/UnitNameText"));
	}

	[Fact]
	public void ChipKingSale_IsARowOfTheGemStore_AndBuyingItThroughUnpaidBillingGrantsNothing()
	{
		BootToLanding();
		int gems = PlayerModel.Instance.HardCurrency;
		Tap("OverlayUI/Navigation/Buttons/Store");
		// The first store menu item opens the gem store.
		Tap("StoreMenuItem1");
		Assert.Equal(Localization.Get("store_bundle_chip_king_sale_name"), Text("PremiumCurrencyStorePopup/Content/ScrollView/Content/ChipKingSaleItem/ItemTextContainer/ItemName"));

		Tap("PremiumCurrencyStorePopup/Content/ScrollView/Content/ChipKingSaleItem/Button1");
		Player.Run(1f);

		// Neither the client's gems, the server's premium balance nor a reward popup changes after
		// the purchase.
		Assert.Equal(gems, PlayerModel.Instance.HardCurrency);
		Assert.Equal(gems, (int)Reload(SystemInfo.deviceUniqueIdentifier).Root["playerCurrency"]["premiumCurrency"]);
		Assert.Null(GameObject.Find("UI Container/OverlayUI/RewardPopup"));
	}

	[Fact]
	public void Analytics_TheSessionIsReported_AndTheCheckInsCoinsReachTheServersCurrencyTracker()
	{
		// The report list keeps earlier tests' reports, so only those after this count are
		// searched.
		int reports = GSAnalytics.AnalyticsServer.Reports.Count;
		// The check-in's first tier is claimed, so its reward waits in the inbox.
		BootToLanding(null, true);
		Assert.Contains(GSAnalytics.AnalyticsServer.Reports.Skip(reports), report => report.Contains("\"SESSION_DATA\""));

		Tap("LandingUI/Content/IconButtonsWidget/MailButton");
		WaitFor<InboxState>();
		Tap("GenericRewardItem(Clone)/Content/Button");

		// The nullable cast gives null while the tracker entry is missing, so the wait holds until
		// the server records the 500 coins.
		Assert.True(Player.RunUntil(() => (int?)Reload(SystemInfo.deviceUniqueIdentifier).Blob.SelectToken("currencyTracker.items.Soft.TotalReceived") == 500, 5f));
	}
}
