/*
 * The recruit, store and unit-management jobs through the game's own code, as a returning player
 * (tutorial done) reaches them from the landing screen: the scene is made as host/Program.cs
 * makes it, the player's taps go to the buttons the screens show, and each job's effect is read
 * back from the player model and from the save the game-server stand-in keeps.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.UnitManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Taps;

[Collection("Engine")]
public class ManageJobTests
{
	/// <summary>
	/// Boots the scene for a player whose save says the tutorial was skipped, up to the screens
	/// after the data refresh (the landing screen, with the daily reward over it).
	/// </summary>
	static GameStateMachine StartReturningPlayer(Action<JObject> editSave = null)
	{
		NewProcess.Begin(NewProcess.RunFolder("manage"));
		PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
		save.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
		if (editSave != null)
		{
			editSave(save.Root);
		}
		save.Save();

		GameStateMachine machine = Program.BuildScene();

		Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState || machine.CurrentState is Poker.Client.GameStates.Landing.LandingState, 30f));
		Player.Run(2f);
		return machine;
	}

	static JObject ServerSave()
	{
		return PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier).Root;
	}

	/// <summary>
	/// The overlay's Store, then one of its entries.
	/// </summary>
	static void OpenStoreItem(GameStateMachine machine, string item)
	{
		GameStateController.Instance.ShowStore();
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Store.StoreState, 5f));
		Player.Run(0.5f);
		Tap(item);
	}

	[Fact]
	public void Recruit_StandardRollOfOne_SpendsGems_AndRevealsTheNewCard()
	{
		GameStateMachine machine = StartReturningPlayer();
		int gems = PlayerModel.Instance.HardCurrency;
		int units = PlayerModel.Instance.Inventory.UnitCount;

		GameStateController.Instance.ShowRecruit();
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaStoreState, 5f));
		Player.Run(0.5f);
		Tap("gacha_storefront_premium");
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaStandardState, 5f));
		Player.Run(0.5f);
		Tap("GachaStandardUI/Content/Button1");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Gacha.GachaState, 5f));
		Player.Run(2f);

		Assert.Equal(gems - 30, PlayerModel.Instance.HardCurrency);
		Assert.Equal(units + 1, PlayerModel.Instance.Inventory.UnitCount);
		Assert.Equal(gems - 30, (int)ServerSave()["playerCurrency"]["premiumCurrency"]);
		Tap("CardRevealer1/Card1/CardContainer");
		Assert.True(GameObject.Find("UI Container/GachaUI/Content/CardRevealer1/Card1/CardContainer").GetComponent<Poker.Client.GameStates.Gacha.GachaCardContainer>().Revealed);
	}

	[Fact]
	public void Store_RefillEnergy_SpendsGems_AndFillsEnergyOnTheServer()
	{
		GameStateMachine machine = StartReturningPlayer(save => save["userData"]["lastServerEnergyValue"] = 5);
		int gems = PlayerModel.Instance.HardCurrency;
		Assert.True(PlayerModel.Instance.IntEnergy < PlayerModel.Instance.MaxEnergy);

		OpenStoreItem(machine, "StoreMenuItem2");
		Tap("ReplenishEnergyPopup/Content/ButtonsWidget/RefillButton");
		Player.Run(1f);

		Assert.Equal(PlayerModel.Instance.MaxEnergy, PlayerModel.Instance.IntEnergy);
		Assert.Equal(gems - 10, PlayerModel.Instance.HardCurrency);
		JObject saved = ServerSave();
		Assert.Equal(PlayerModel.Instance.MaxEnergy, (int)(float)saved["userData"]["lastServerEnergyValue"]);
		Assert.Equal(gems - 10, (int)saved["playerCurrency"]["premiumCurrency"]);
	}

	[Fact]
	public void Store_ExpandInventory_SpendsGems_AndRaisesTheUnitLimit()
	{
		GameStateMachine machine = StartReturningPlayer(save => save["playerCurrency"]["premiumCurrency"] = 100);
		int limit = PlayerModel.Instance.InventoryLimit;

		OpenStoreItem(machine, "StoreMenuItem3");
		Tap("ExpandArsenalPopup/Content/ButtonsWidget/ExpandButton");
		Player.Run(1f);

		Assert.Equal(limit + 10, PlayerModel.Instance.InventoryLimit);
		Assert.Equal(50, PlayerModel.Instance.HardCurrency);
		JObject saved = ServerSave();
		Assert.Equal(limit + 10, (int)saved["userData"]["inventoryLimit"]);
		Assert.Equal(50, (int)saved["playerCurrency"]["premiumCurrency"]);
	}

	[Fact]
	public void GemStore_PurchaseThroughUnpaidBilling_GrantsNothing_AndLeavesTheStoreOpen()
	{
		GameStateMachine machine = StartReturningPlayer();
		int gems = PlayerModel.Instance.HardCurrency;

		OpenStoreItem(machine, "StoreMenuItem1");
		Player.Run(1f);
		Tap("PremiumCurrencyStorePopup/Content/ScrollView/Content/PremiumCurrencyStoreItem/Button1");
		Player.Run(1f);

		Assert.Equal(gems, PlayerModel.Instance.HardCurrency);
		Assert.Equal(gems, (int)ServerSave()["playerCurrency"]["premiumCurrency"]);
		Assert.NotNull(GameObject.Find("UI Container/OverlayUI/PremiumCurrencyStorePopup"));
		Assert.Null(GameObject.Find("UI Container/OverlayUI/RewardPopup"));
	}

	[Fact]
	public void GemStore_AfterTheStarterPack_TheOneTimeSaleRowBuysItsProduct_AndThePackIsNotListed()
	{
		GameStateMachine machine = StartReturningPlayer(save => save["activityLog"] = new JObject { ["store_bundle_starter_pack"] = new JObject { ["ts"] = "0" } });
		int gems = PlayerModel.Instance.HardCurrency;

		OpenStoreItem(machine, "StoreMenuItem1");
		Player.Run(1f);
		FieldInfo bundle = typeof(PremiumCurrencyStoreItem).GetField("bundle", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.DoesNotContain(Player.ActiveObjects().Select(go => go.GetComponent<PremiumCurrencyStoreItem>()).Where(row => row != null), row => ((Bundle)bundle.GetValue(row))?.Type == "starter");

		GooglePlayBilling.SetPurchase("gems_once");
		Tap("PremiumCurrencyStorePopup/Content/ScrollView/Content/PremiumCurrencyStoreOneTimeOnlyItem/Button1");

		Assert.True(Player.RunUntil(() => GameObject.Find("UI Container/OverlayUI/RewardPopup") != null, 5f));
		Assert.Equal(gems + 600, PlayerModel.Instance.HardCurrency);
	}

	/// <summary>
	/// A unit of the save's inventory that no deck or fortress uses.
	/// </summary>
	static void AddSpareUnit(JObject save)
	{
		save["userData"]["inventory"]["Units"]["u13"] = new JObject { ["Id"] = "u13", ["unitId"] = "unit_scissors_t1", ["xp"] = 0 };
		save["userData"]["inventory"]["nextUnitId"] = 14;
	}

	static GameStateMachine OpenManage()
	{
		GameStateMachine machine = (GameStateMachine)GameStateController.Instance.StateMachine;
		GameStateController.Instance.ShowUnitManagement(Poker.Client.GameStates.UnitManagement.UnitManagementUI.States.Selector);
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.UnitManagement.UnitManagementState, 5f));
		Player.Run(0.5f);
		return machine;
	}

	/// <summary>
	/// The first card of the all-units view that shows a unit matching the test.
	/// </summary>
	static GameObject Card(Func<PlayerUnitVO, bool> test)
	{
		return Player.ActiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.GetComponent<Poker.Client.GameStates.UnitManagement.AllViewCardContainer>() != null && test(go.GetComponent<Poker.Client.GameStates.UnitManagement.AllViewCardContainer>().PlayerUnitVO));
	}

	[Fact]
	public void Manage_ViewAllThenHome_MarksTheNewUnitsViewedOnTheServer()
	{
		StartReturningPlayer();
		OpenManage();
		Tap("ViewInventoryButton");
		Assert.True(Player.Click(Card(unit => unit != null)));
		Player.Run(0.5f);
		Assert.NotNull(GameObject.Find("UI Container/OverlayUI/QuickViewPopup"));
		Tap("QuickViewPopup/Content/ExitButton");
		Tap("OverlayUI/Navigation/Buttons/Home");
		Player.Run(1f);

		Assert.IsNotType<Poker.Client.GameStates.UnitManagement.UnitManagementState>(GameStateController.Instance.StateMachine.CurrentState);
		Assert.Contains(ServerSave()["userData"]["inventory"]["UnitHistoryVO"]["UnitHistory"].Children<JProperty>(), unit => (bool)unit.Value["ViewedUnitInfo"]);
	}

	[Fact]
	public void Manage_SellASpareUnit_PaysCoins_AndTakesTheUnitFromTheServersInventory()
	{
		StartReturningPlayer(AddSpareUnit);
		int coins = PlayerModel.Instance.SoftCurrency;
		OpenManage();
		Tap("ViewInventoryButton");
		Tap("EditInventoryButtons/SellModeButton");
		Assert.True(Player.Click(Card(unit => unit != null && unit.Id == "u13")));
		Player.Run(0.5f);
		Tap("SellModeButtons/SellButton");
		// The unit is a promotion material: the sale waits for Continue.
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Player.Run(2f);

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit("u13"));
		Assert.True(PlayerModel.Instance.SoftCurrency > coins);
		JObject saved = ServerSave();
		Assert.Null(saved["userData"]["inventory"]["Units"]["u13"]);
		Assert.Equal(PlayerModel.Instance.SoftCurrency, (int)saved["playerCurrency"]["softCurrency"]);
	}

	/// <summary>
	/// The units of the all-units view's cards, in the order the grid shows them.
	/// </summary>
	static PlayerUnitVO[] AllViewUnits()
	{
		return Shown<AllViewCardContainer>().Where(card => card.PlayerUnitVO != null).Select(card => card.PlayerUnitVO).ToArray();
	}

	[Fact]
	public void Manage_SellTwoUnitsSoTheListLosesARow_ThenSortByCost_ListsEveryUnitInCostOrder_AndTakesInputAgain()
	{
		// Four spare units make 17, four rows of five; selling two leaves three rows.
		StartReturningPlayer(save =>
		{
			string[] spares = { "unit_rock_t2", "unit_paper_t2", "unit_scissors_t1", "unit_paper_t1" };
			for (int i = 0; i < spares.Length; i++)
			{
				save["userData"]["inventory"]["Units"]["u" + (13 + i)] = new JObject { ["Id"] = "u" + (13 + i), ["unitId"] = spares[i], ["xp"] = 0 };
			}
			save["userData"]["inventory"]["nextUnitId"] = 17;
		});
		OpenManage();
		Tap("ViewInventoryButton");
		Tap("EditInventoryButtons/SellModeButton");
		Assert.True(Player.Click(Card(unit => unit != null && unit.Id == "u15")));
		Assert.True(Player.Click(Card(unit => unit != null && unit.Id == "u16")));
		Player.Run(0.5f);
		Tap("SellModeButtons/SellButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Player.Run(2f);
		Tap("SellModeButtons/CancelButton");

		Tap("EditInventoryButtons/SortButton");
		Tap("StatToggles/Cost");
		Tap("SortDirection/Ascending");
		Tap("SortingPopup/Content/ContinueButton");
		Player.Run(2f);

		int[] costs = AllViewUnits().Select(unit => unit.PlayerUnitDef.Cost).ToArray();
		Assert.Equal(15, costs.Length);
		Assert.Equal(costs.OrderBy(cost => cost), costs);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<GraphicRaycaster>());
		Assert.All(UnityEngine.Object.FindObjectsOfType<GraphicRaycaster>(), raycaster => Assert.True(raycaster.enabled));
	}

	[Fact]
	public void Manage_SortPopup_InUseOffThenOnAgain_ShowsEveryUnitAgain()
	{
		StartReturningPlayer(AddSpareUnit);
		OpenManage();
		Tap("ViewInventoryButton");
		Tap("EditInventoryButtons/SortButton");
		Tap("InUseToggles/InUseToggle");
		Tap("SortingPopup/Content/ContinueButton");
		Player.Run(2f);
		Assert.Equal(new[] { "u13" }, AllViewUnits().Select(unit => unit.Id));

		Tap("EditInventoryButtons/SortButton");
		Tap("InUseToggles/InUseToggle");
		Tap("SortingPopup/Content/ContinueButton");
		Player.Run(2f);
		Assert.Equal(14, AllViewUnits().Length);
	}

	[Fact]
	public void Manage_QuickView_ShowsTheTappedUnit_AndSwipesToTheNext()
	{
		StartReturningPlayer();
		OpenManage();
		Tap("ViewInventoryButton");
		Assert.True(Player.Click(Card(unit => unit != null && unit.Id == "u12")));
		Player.Run(0.5f);

		Func<string, string> text = path => GameObject.Find("UI Container/OverlayUI/QuickViewPopup/Content/" + path).GetComponent<TMPro.TextMeshProUGUI>().text;
		PlayerUnitVO u12 = PlayerModel.Instance.Inventory.GetUnit("u12");
		Assert.Equal(Localization.Get(u12.PlayerUnitDef.DisplayNameId), text("CardGroup/CardInfo/UnitNameText"));
		Assert.Equal(u12.Level + "/" + u12.PlayerUnitDef.MaxLevel, text("CardGroup/CardInfo/Stats/BattleStats/LevelStatsContainer/Level/Value"));
		Tap("QuickViewPopup/Content/CardGroup/SwipeArrows/RightButton");
		Assert.NotEqual(u12.Level + "/" + u12.PlayerUnitDef.MaxLevel, text("CardGroup/CardInfo/Stats/BattleStats/LevelStatsContainer/Level/Value"));
	}

	/// <summary>
	/// The unit's promotion screen, opened from its quick view in the unit list.
	/// </summary>
	static void OpenThePromotionOf(string uniqueId)
	{
		OpenManage();
		Tap("ViewInventoryButton");
		Assert.True(Player.Click(Card(unit => unit != null && unit.Id == uniqueId)));
		Player.Run(0.5f);
		Tap("QuickViewPopup/Content/ButtonGroup/PromoteButtonGreen");
		Player.Run(1f);
	}

	[Fact]
	public void Manage_PromoteAMaxLevelUnit_PaysCoins_TheServerKeepsThePromotedUnit_AndTapToContinueReturns()
	{
		StartReturningPlayer(save =>
		{
			save["userData"]["inventory"]["Units"]["u13"] = new JObject { ["Id"] = "u13", ["unitId"] = "unit_paper_t1", ["xp"] = 999999 };
			save["userData"]["inventory"]["nextUnitId"] = 14;
		});
		int coins = PlayerModel.Instance.SoftCurrency;
		OpenThePromotionOf("u13");
		Func<string> count = () => GameObject.Find("UI Container/EvoViewCanvas/Content/EvoInventoryWidget/Content/EvoHolderBacking/EvoHolderContainer1/EvoHolder/NumberContainer/Content/Number").GetComponent<TMPro.TextMeshProUGUI>().text;
		// The material slot counts the player's paper units (the promoted one too) against the one needed.
		Assert.Equal("<#FFFFFF>5/1", count());
		Tap("EvoViewCanvas/Content/EvoButtonsWidget/ButtonBacking/GreenButton");
		Player.Run(2f);
		// The sequence spends the material: the slot counts down.
		Assert.Equal("<#FFFFFF>4/1", count());
		// The promotion's sequence ends on "Tap to continue", which goes back to the quick view.
		Tap("UI Container/EvoViewCanvas");
		Assert.Null(GameObject.Find("UI Container/EvoViewCanvas"));
		Assert.NotNull(GameObject.Find("UI Container/OverlayUI/QuickViewPopup"));

		Assert.Equal("unit_paper_t2", PlayerModel.Instance.Inventory.GetUnit("u13").UnitId);
		Assert.Equal(coins - 1000, PlayerModel.Instance.SoftCurrency);
		JObject saved = ServerSave();
		Assert.Equal("unit_paper_t2", (string)saved["userData"]["inventory"]["Units"]["u13"]["unitId"]);
		Assert.Equal(coins - 1000, (int)saved["playerCurrency"]["softCurrency"]);
	}

	[Fact]
	public void Manage_PromoteWithAMaterialInTheDeckAndTheFortress_NoDeckOrFortressNamesItAfterwards_AndManageShowsAgain()
	{
		StartReturningPlayer(save =>
		{
			save["userData"]["inventory"]["Units"]["u13"] = new JObject { ["Id"] = "u13", ["unitId"] = "unit_paper_t1", ["xp"] = 999999 };
			save["userData"]["inventory"]["nextUnitId"] = 14;
			// The first paper unit (the material the promotion takes) holds the first wave alone.
			save["pvpFortress"] = PvPEvents.Fortress(2, new[] { Tuple.Create("unit_paper_t1", 1, "u1"), Tuple.Create("unit_rock_t1", 1, "u2") });
		});
		// The fortress screen, seen first, leaves the client its copy of the fortress.
		OpenManage();
		Tap("EditFortressButton");
		Player.Run(1f);
		Assert.Contains(PlayerModel.Instance.FortressVO.PlayerUnitVOList, unit => unit != null && unit.Id == "u1");
		OpenThePromotionOf("u13");
		Tap("EvoViewCanvas/Content/EvoButtonsWidget/ButtonBacking/GreenButton");
		Player.Run(2f);

		JObject saved = ServerSave();
		JObject units = (JObject)saved["userData"]["inventory"]["Units"];
		Assert.Null(units["u1"]);
		Assert.Equal("uEmpty", (string)saved["userData"]["companies"][0]["deck"]["unitIds"][1]);
		Assert.All(saved["userData"]["companies"].SelectMany(company => company["deck"]["unitIds"]), id => Assert.NotNull(units[(string)id]));
		Assert.Equal(string.Empty, (string)saved["pvpFortress"]["waves"][0]["enemyunits"][0]["inventoryid"]);
		Assert.Equal("u2", (string)saved["pvpFortress"]["waves"][1]["enemyunits"][0]["inventoryid"]);
		// Its first wave is left with no unit.
		Assert.Equal("False", (string)saved["pvpFortress"]["isValidFortress"]);

		// Back to Manage, whose selector reads the decks' costs: the client's deck lost the material too.
		Tap("UI Container/EvoViewCanvas");
		Tap("QuickViewPopup/Content/ExitButton");
		Tap("InventoryViewCanvas/Content/Navigation/BackButton");
		Assert.NotNull(Find("UnitManagementUI/Content/ScrollView/Content/EditDeckButton"));
		Assert.Equal(PlayerModel.EMPTY_UNIT_UNIQUE_ID, PlayerModel.Instance.ActiveCompanyVO.GetUnit(1).Id);
		Assert.Equal(122, PlayerModel.Instance.ActiveCompanyVO.Cost);
		// Nor does the client's copy of the fortress.
		Assert.DoesNotContain(PlayerModel.Instance.FortressVO.PlayerUnitVOList, unit => unit != null && unit.Id == "u1");
	}

	/// <summary>
	/// The units whose card is shown in the promote-all view.
	/// </summary>
	static string[] PromoteAllCards()
	{
		return Player.ActiveObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<PromoteAllViewCardContainer>()).Where(card => card != null && card.PlayerUnitVO != null).Select(card => card.PlayerUnitVO.Id).OrderBy(id => id).ToArray();
	}

	[Fact]
	public void Manage_PromoteAll_TheMissingTabAddsTheUnitsLackingMaterials_AndTheReadyTabTakesThemAway()
	{
		// Without the medic, no rock unit holds its promotion's materials.
		StartReturningPlayer(save =>
		{
			((JObject)save["userData"]["inventory"]["Units"]).Remove("u9");
			save["userData"]["companies"][0]["deck"]["unitIds"][9] = "uEmpty";
		});
		OpenManage();
		Tap("PromoteAllButton");
		Player.Run(1f);
		string[] rocks = { "u12", "u2", "u5", "u8" };
		Assert.NotEmpty(PromoteAllCards());
		Assert.Empty(PromoteAllCards().Intersect(rocks));

		Tap("PromoteAllViewCanvas/Content/Tabs/MissingTab");
		Assert.Equal(rocks, PromoteAllCards().Intersect(rocks));

		Tap("PromoteAllViewCanvas/Content/Tabs/ReadyTab");
		Assert.Empty(PromoteAllCards().Intersect(rocks));
	}


	/// <summary>
	/// A drag from one object onto another, then a second for the screens to settle.
	/// </summary>
	static void Drag(GameObject from, GameObject to)
	{
		Assert.True(Player.Drag(from, to));
		Player.Run(1f);
	}

	static T[] Shown<T>() where T : Component
	{
		return Player.ActiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
	}

	/// <summary>
	/// The deck editor in edit mode. It opens on the player's active deck (the first, the full one;
	/// the others hold only the Ace) and keeps it centred.
	/// </summary>
	static PlayerCompanyEditVO EditDeck()
	{
		OpenManage();
		Tap("EditDeckButton");
		Tap("DeckWidgetButtons/EditButton");
		Player.Run(1f);
		EditDeckViewInventoryCardContainer card = Shown<EditDeckViewInventoryCardContainer>().First();
		PlayerCompanyEditVO deck = (PlayerCompanyEditVO)typeof(BaseInventoryCardContainer).GetField("playerCompanyEditVO", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(card);
		Assert.Equal(0, deck.ActiveCompanyIndex);
		return deck;
	}

	/// <summary>
	/// The card slot of the deck the editor shows.
	/// </summary>
	static DeckViewCardContainer Slot(PlayerCompanyEditVO deck, FaceValues faceValue)
	{
		FieldInfo companyIndex = typeof(DeckView).GetField("companyIndex", BindingFlags.NonPublic | BindingFlags.Instance);
		DeckView view = Shown<DeckView>().First(v => (int)companyIndex.GetValue(v) == deck.ActiveCompanyIndex);
		return view.GetComponentsInChildren<DeckViewCardContainer>().First(slot => slot.FaceValue == faceValue);
	}

	[Fact]
	public void Manage_EditDeck_DragInAUnit_SwapTwoCards_TakeOneOut_AndTheServerKeepsTheDeck()
	{
		StartReturningPlayer(AddSpareUnit);
		PlayerCompanyEditVO deck = EditDeck();
		JArray before = (JArray)ServerSave()["userData"]["companies"];

		// The spare unit from the drawer onto the Two.
		GameObject spare = Shown<EditDeckViewInventoryCardContainer>().First(card => card.PlayerUnitVO.Id == "u13").gameObject;
		Drag(spare, Slot(deck, FaceValues.Two).gameObject);
		Assert.Equal("u13", deck.ActiveCompanyVO.GetUnit(FaceValues.Two).Id);

		// The King onto the Queen.
		Drag(Slot(deck, FaceValues.King).gameObject, Slot(deck, FaceValues.Queen).gameObject);
		Assert.Equal("u10", deck.ActiveCompanyVO.GetUnit(FaceValues.King).Id);
		Assert.Equal("u11", deck.ActiveCompanyVO.GetUnit(FaceValues.Queen).Id);

		// The Three back into the drawer.
		Drag(Slot(deck, FaceValues.Three).gameObject, GameObject.Find("UI Container/EditDeckViewCanvas/Content/InventoryWidget/InventoryContent"));
		Assert.True(deck.ActiveCompanyVO.GetUnit(FaceValues.Three).IsEmpty);

		Tap("InventoryContent/GreenButton");
		Player.Run(1f);
		JArray companies = (JArray)ServerSave()["userData"]["companies"];
		Assert.Equal(new[] { "u13", "uEmpty", "u2", "u3", "u4", "u5", "u6", "u7", "u8", "u9", "u11", "u10", "u12" }, companies[0]["deck"]["unitIds"].Select(id => (string)id));
		// The other decks (the one before it, last in the list, sits beside it on screen) are as they were.
		Assert.True(JToken.DeepEquals(new JArray(before.Skip(1)), new JArray(companies.Skip(1))));
	}

	[Fact]
	public void Manage_EditDeck_AUnitThatPutsTheDeckOverItsCostLimit_IsRefused()
	{
		StartReturningPlayer(save =>
		{
			AddSpareUnit(save);
			save["userData"]["inventory"]["Units"]["u13"]["unitId"] = "unit_rock_t2";
			// Two promoted units bring the deck to 152 of the 160 a player of this level may field.
			save["userData"]["inventory"]["Units"]["u1"]["unitId"] = "unit_paper_t2";
			save["userData"]["inventory"]["Units"]["u2"]["unitId"] = "unit_rock_t2";
		});
		PlayerCompanyEditVO deck = EditDeck();
		Assert.Equal(152, deck.ActiveCompanyVO.Cost);

		GameObject spare = Shown<EditDeckViewInventoryCardContainer>().First(card => card.PlayerUnitVO.Id == "u13").gameObject;
		Drag(spare, Slot(deck, FaceValues.Two).gameObject);

		Assert.Equal("u0", deck.ActiveCompanyVO.GetUnit(FaceValues.Two).Id);
		Assert.Equal(Localization.Get("deck_cost_limit_reached"), GameObject.Find("UI Container/OverlayUI/SimpleNotif1BtnPopup/Content/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	/// <summary>
	/// The fortress editor in edit mode; the first card of its drawer.
	/// </summary>
	static EditFortressViewInventoryCardContainer EditFortress()
	{
		// The player model outlives a test's scene: a fortress an earlier test cached is dropped,
		// so Manage reads this player's from the server as a fresh start does.
		PlayerModel.Instance.FortressVO = null;
		OpenManage();
		Tap("EditFortressButton");
		Tap("EditFortressViewCanvas/Content/EditButton");
		Player.Run(1f);
		return Shown<EditFortressViewInventoryCardContainer>().First();
	}

	/// <summary>
	/// The drop target of a wave of the editor (the last wave is centred on a first visit).
	/// </summary>
	static GameObject Wave(int index)
	{
		return Shown<EditFortressWaveDropHandler>().First(wave => wave.WaveView.WaveIndex == index).gameObject;
	}

	static GameObject CentredWave()
	{
		return Wave(1);
	}

	[Fact]
	public void Manage_EditFortress_ScrollToTheFirstWave_DragAUnitIntoIt_AndTheServerKeepsTheFortress()
	{
		StartReturningPlayer(save =>
		{
			save["pvpFortress"] = PvPEvents.Fortress(2, new[] { Tuple.Create("pvp_scissors_t1", 1, "u0"), Tuple.Create("pvp_paper_t1", 1, "u1") });
		});
		EditFortressViewInventoryCardContainer card = EditFortress();
		string id = card.PlayerUnitVO.Id;

		// The waves are a column, the last on top; the first is pulled up to the centre.
		Drag(Wave(0), GameObject.Find("UI Container/EditFortressViewCanvas/Content/FortressSlotScroller"));
		Drag(card.gameObject, Wave(0));
		Tap("EditFortressViewCanvas/Content/InventoryWidget/InventoryContent/GreenButton");
		Player.Run(1f);

		JArray waves = (JArray)ServerSave()["pvpFortress"]["waves"];
		Assert.Equal(new[] { "u0", id, "" }, waves[0]["enemyunits"].Select(unit => (string)unit["inventoryid"]));
		Assert.Equal(new[] { "u1", "", "" }, waves[1]["enemyunits"].Select(unit => (string)unit["inventoryid"]));
	}

	[Fact]
	public void Manage_EditFortress_FillBothWavesByDrag_SavesAValidFortress_AndInvadeTakesIt()
	{
		GameStateMachine machine = StartReturningPlayer();
		EditFortressViewInventoryCardContainer card = EditFortress();
		string last = card.PlayerUnitVO.Id;
		Drag(card.gameObject, CentredWave());
		// The placed unit leaves the drawer, so it can't go into the other wave too.
		Assert.DoesNotContain(last, Shown<EditFortressViewInventoryCardContainer>().Select(shown => shown.PlayerUnitVO.Id));

		// A finger on the first wave's slots pulls it up to the centre.
		Drag(Shown<EditFortressWaveSlot>().First(slot => slot.WaveIndex == 0).gameObject, GameObject.Find("UI Container/EditFortressViewCanvas/Content/FortressSlotScroller"));
		card = Shown<EditFortressViewInventoryCardContainer>().First();
		string first = card.PlayerUnitVO.Id;
		Drag(card.gameObject, Wave(0));
		Tap("EditFortressViewCanvas/Content/InventoryWidget/InventoryContent/GreenButton");
		Player.Run(1f);

		Assert.Null(GameObject.Find("UI Container/OverlayUI/SimpleNotif1BtnPopup"));
		JObject fortress = (JObject)ServerSave()["pvpFortress"];
		Assert.Equal("True", (string)fortress["isValidFortress"]);
		Assert.Equal(new[] { first, last }, fortress["waves"].Select(wave => string.Concat(wave["enemyunits"].Select(unit => (string)unit["inventoryid"]))));

		Tap("OverlayUI/Navigation/Buttons/Home");
		Player.Run(1f);
		Tap("InvadeButtons/InvadeButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.PvPPregame.PvPPregameState, 5f), machine.CurrentState.GetType().Name);
	}

	[Fact]
	public void Manage_EditFortress_ThreeUnitsDraggedOntoAWavesThreeSlots_AreAllSaved()
	{
		StartReturningPlayer(save =>
		{
			// The first wave holds a unit, so the fortress may be saved.
			save["pvpFortress"] = PvPEvents.Fortress(2, new[] { Tuple.Create("pvp_scissors_t1", 1, "u0") });
		});
		EditFortress();
		EditFortressWaveSlot[] slots = Shown<EditFortressWaveSlot>().Where(slot => slot.WaveIndex == 1).OrderBy(slot => slot.SlotIndex).ToArray();
		Func<int, string> dragOnto = index =>
		{
			EditFortressViewInventoryCardContainer card = Shown<EditFortressViewInventoryCardContainer>().First();
			string id = card.PlayerUnitVO.Id;
			Drag(card.gameObject, slots[index].gameObject);
			return id;
		};
		string[] placed = { dragOnto(0), dragOnto(1), dragOnto(2) };
		Tap("EditFortressViewCanvas/Content/InventoryWidget/InventoryContent/GreenButton");
		Player.Run(1f);

		Assert.Equal(placed, ServerSave()["pvpFortress"]["waves"][1]["enemyunits"].Select(unit => (string)unit["inventoryid"]));
	}

	[Fact]
	public void Manage_EditFortress_AFortressWithAnEmptyWave_IsNotSaved()
	{
		StartReturningPlayer();
		EditFortressViewInventoryCardContainer card = EditFortress();

		Drag(card.gameObject, CentredWave());
		Tap("EditFortressViewCanvas/Content/InventoryWidget/InventoryContent/GreenButton");
		Player.Run(1f);

		Assert.Equal(Localization.Get("validate_fortress_empty_waves"), GameObject.Find("UI Container/OverlayUI/SimpleNotif1BtnPopup/Content/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
		Assert.DoesNotContain(card.PlayerUnitVO.Id, ServerSave()["pvpFortress"].SelectTokens("waves[*].enemyunits[*].inventoryid").Select(unit => (string)unit));
	}

	[Fact]
	public void Manage_Upgrade_DragAScrapUnitIntoASlot_PayCoins_AndTheServerKeepsTheXP()
	{
		StartReturningPlayer(AddSpareUnit);
		int coins = PlayerModel.Instance.SoftCurrency;
		OpenManage();
		Tap("UpgradeAllButton");
		UpgradeAllViewCardContainer target = Shown<UpgradeAllViewCardContainer>().First(card => card.PlayerUnitVO != null && card.PlayerUnitVO.Id == "u12");
		Assert.True(Player.Click(target.gameObject));
		Player.Run(1f);
		int xp = PlayerModel.Instance.Inventory.GetUnit("u12").XP;

		GameObject scrap = Shown<UpgradeInventoryCardContainer>().First(card => card.PlayerUnitVO.Id == "u13").gameObject;
		Drag(scrap, GameObject.Find("UI Container/UpgradeCanvas/Content/CardHolders/Container1/CardHolder"));
		Tap("UpgradeCanvas/Content/Inventory/BottomButtons/LevelUpButton");
		// The scrap unit is a promotion material: the upgrade waits for Continue.
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");

		// The scrap card retires, its star flies to the unit and the XP is tallied; the screen
		// then waits for a tap to take the next upgrade.
		UpgradeView view = GameObject.Find("UI Container/UpgradeCanvas").GetComponent<UpgradeView>();
		FieldInfo state = typeof(UpgradeView).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.True(Player.RunUntil(() => (UpgradeView.States)state.GetValue(view) == UpgradeView.States.LevelUpComplete, 10f));
		Tap("UI Container/UpgradeCanvas");
		Assert.Equal(UpgradeView.States.LevelUpSelect, (UpgradeView.States)state.GetValue(view));
		Assert.True(UpgradeView.UpgradeCardDraggingEnabled);

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit("u13"));
		Assert.True(PlayerModel.Instance.Inventory.GetUnit("u12").XP > xp);
		Assert.True(PlayerModel.Instance.SoftCurrency < coins);
		JObject saved = ServerSave();
		Assert.Null(saved["userData"]["inventory"]["Units"]["u13"]);
		Assert.Equal(PlayerModel.Instance.Inventory.GetUnit("u12").XP, (int)saved["userData"]["inventory"]["Units"]["u12"]["xp"]);
		Assert.Equal(PlayerModel.Instance.SoftCurrency, (int)saved["playerCurrency"]["softCurrency"]);
	}

	[Fact]
	public void Manage_RenameADeck_TheServerKeepsTheName()
	{
		StartReturningPlayer();
		OpenManage();
		Tap("EditDeckButton");
		Player.Run(1f);
		Tap("DeckInfo/EditDeckNameButton");
		InputField field = GameObject.Find("UI Container/OverlayUI/EditDeckNamePopup/Content/NameField").GetComponent<InputField>();
		field.text = "Alpha";
		field.onEndEdit.Invoke("Alpha");
		Tap("EditDeckNamePopup/Content/ButtonsWidget/DoneButton");
		Player.Run(1f);

		Assert.Contains(ServerSave()["userData"]["companies"].Children(), company => (string)company["name"] == "Alpha");
	}

	[Fact]
	public void Recruit_PrizeBox_RollClaimsAPrize_AndResetRefillsTheBox()
	{
		GameStateMachine machine = StartReturningPlayer(save => save["playerCurrency"]["premiumCurrency"] = 200);
		GameStateController.Instance.ShowRecruit();
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaStoreState, 5f));
		Player.Run(0.5f);
		Tap("gacha_storefront_box");
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaBoxState, 5f));
		Player.Run(0.5f);
		Tap("GachaButtonsWidget/Button1");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => machine.CurrentState is Poker.Client.GameStates.Gacha.GachaState, 5f));
		Assert.Equal(180, PlayerModel.Instance.HardCurrency);
		Assert.Equal(180, (int)ServerSave()["playerCurrency"]["premiumCurrency"]);
		// The reveal offers the way back, and no standard reroll.
		Player.Run(2f);
		Assert.NotNull(Find("GachaUI/Content/Buttons/BackButton"));
		Assert.Null(Find("GachaUI/Content/Buttons/RollOneButton"));
		Assert.Null(Find("GachaUI/Content/Buttons/RollTenButton"));

		machine.PopState();
		Assert.True(Player.RunUntil(() => machine.CurrentState is GachaBoxState, 5f));
		Player.Run(1f);
		Func<string> claimed = () => Player.ActiveObjects().Where(go => Player.PathOf(go).EndsWith("Content/Value") && Player.PathOf(go).Contains("/Slot")).Sum(go => int.Parse(go.GetComponent<TMPro.TextMeshProUGUI>().text.Split('/')[0])).ToString();
		Assert.Equal("1", claimed());
		Tap("GachaButtonsWidget/Button2");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Player.Run(2f);

		Assert.Equal(130, PlayerModel.Instance.HardCurrency);
		Assert.Equal(130, (int)ServerSave()["playerCurrency"]["premiumCurrency"]);
		Assert.Equal("0", claimed());
	}

	[Fact]
	public void StarterPack_OfferedToALevelThreePlayer_PurchaseThroughUnpaidBillingGrantsNothing()
	{
		StartReturningPlayer(save => save["userData"]["xp"] = 1000);
		int gems = PlayerModel.Instance.HardCurrency;
		Assert.True(PlayerModel.Instance.StarterPackAvailableAndRequirementMet);

		// The landing screen pops the offer once a day; otherwise it is shown as the landing does.
		if (GameObject.Find("UI Container/OverlayUI/StarterPackPopup") == null)
		{
			OverlayUI.Instance.ShowStarterPackPopup();
			Player.Run(1f);
		}
		Assert.NotNull(GameObject.Find("UI Container/OverlayUI/StarterPackPopup"));
		Tap("StarterPackPopup/Content/StarterPackItem/Button1");
		Player.Run(1f);

		Assert.Equal(gems, PlayerModel.Instance.HardCurrency);
		Assert.Equal(gems, (int)ServerSave()["playerCurrency"]["premiumCurrency"]);
		Assert.True(PlayerModel.Instance.StarterPackAvailable);
		Assert.Null(GameObject.Find("UI Container/OverlayUI/RewardPopup"));
	}

	[Fact]
	public void Manage_UpgradeAll_TappingAUnitOpensItsUpgradeScreen()
	{
		StartReturningPlayer();
		OpenManage();
		Tap("UpgradeAllButton");
		GameObject card = Player.ActiveObjects().FirstOrDefault(go => go.activeInHierarchy && go.GetComponent<Poker.Client.GameStates.UnitManagement.UpgradeAllViewCardContainer>() != null && go.GetComponent<Poker.Client.GameStates.UnitManagement.UpgradeAllViewCardContainer>().PlayerUnitVO != null);
		Assert.True(Player.Click(card));
		Player.Run(1f);

		Assert.NotNull(GameObject.Find("UI Container/UpgradeCanvas"));
		Assert.Null(GameObject.Find("UI Container/UpgradeAllViewCanvas"));
	}
}
