/*
 * Tests of the game's GameSparks API classes against the SDK and game-server stand-ins: a new
 * player's save from the player defaults, a recruit roll charged and kept by the server, a prize
 * box draw counted by the server, a unit sold and a unit upgraded on both sides, the handled error
 * when the upgrade would scrap a deck unit, a fortress holding one unit twice refused, a won battle
 * credited and kept, a PvP match started, spending and refilling energy, and the runtime refresh.
 * Each test starts a fresh engine and run folder, so the server starts a new player.
 */
using System;
using System.IO;
using Core;
using Poker.Client.API;
using Poker.Client.API.Impl;
using Poker.Client.AsyncTasks;
using Poker.Client.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameSparksTests
{
	/// <summary>
	/// This is the Resources-relative folder of the bundled data files; each definition name is
	/// appended to it and loaded with Resources.Load.
	/// </summary>
	const string DATA = "Local/android/Bundles/data/";

	/// <summary>
	/// A fresh engine and run folder, the definitions the player model reads, and the player
	/// loaded through the game's storage API.
	/// </summary>
	static void StartEngine()
	{
		NewProcess.Begin(NewProcess.RunFolder("gamesparks"));
	}

	/// <summary>
	/// The order matters: the settings, unit, mission, FTUE and gacha definitions are read from the
	/// bundled data before LoadPlayer, so they are in place when the player's reply is applied;
	/// RefreshRuntime needs none of them and calls StartEngine alone.
	/// </summary>
	static void StartAndLoadPlayer()
	{
		StartEngine();
		GameSettings.DeserializeData(Resources.Load<TextAsset>(DATA + "data_gamesettings"));
		PlayerSettingsManager.Init(Resources.Load<TextAsset>(DATA + "data_playersettings"));
		UnitManager.Init(Resources.Load(DATA + "data_unitmanifest"));
		MissionManager.Init(Resources.Load(DATA + "data_missionmanifest"));
		FTUEManager.Init(Resources.Load<TextAsset>(DATA + "data_ftue"));
		GachaDefinitionManager.Init(Resources.Load<TextAsset>(DATA + "data_gachadefinitions"));
		LoadPlayer();
	}

	static void LoadPlayer()
	{
		bool loaded = false;
		// Only the fact that the callback ran is used, not the user data it carries; the tests
		// read the result through PlayerModel.Instance instead.
		new GameSparksStorageAPI().LoadUserData(userData => loaded = true);
		// RunUntil returns false once five seconds of game time pass without the flag being set,
		// so a missing reply fails here instead of hanging the test.
		Assert.True(Player.RunUntil(() => loaded, 5f));
	}

	/// <summary>
	/// This reads the Ace of the first company's deck on every use, so after LoadPlayer it is the
	/// reloaded unit, not an object held from before.
	/// </summary>
	static PlayerUnitVO Ace
	{
		get { return PlayerModel.Instance.Companies[0].GetUnit(FaceValues.Ace); }
	}

	/// <summary>
	/// Rolls one premium recruit and answers the new unit's unique id.
	/// </summary>
	static string RollOne()
	{
		JSONObject result = null;
		// The sentinel "none" is used in place of null so that any failure callback ends the wait,
		// even one that passes null; Assert.NotNull(result) then reports the failed roll.
		string error = "none";
		new GameSparksGachaAPI().Roll(GachaDef.GachaTypes.Premium, "gacha_premium", 1, json => result = json, failure => error = failure);
		Assert.True(Player.RunUntil(() => result != null || error != "none", 5f), "no reply to the roll");
		Assert.NotNull(result);
		// With a count of 1, the only entry in the reply's unitIds list is the inventory id that
		// GetUnit looks the new unit up by.
		return result["unitIds"].list[0].str;
	}

	[Fact]
	public void LoadUserData_NewPlayer_StartsFromThePlayerDefaults()
	{
		StartAndLoadPlayer();

		// These are the new-player figures the other tests count from: 1000 soft currency, 50 hard
		// currency, 13 units, a level-3 Ace and a full energy bar.
		Assert.Equal(1000, PlayerModel.Instance.SoftCurrency);
		Assert.Equal(50, PlayerModel.Instance.HardCurrency);
		Assert.Equal(13, PlayerModel.Instance.Inventory.UnitCount);
		Assert.Equal(3, Ace.Level);
		Assert.Equal(PlayerModel.Instance.MaxEnergy, PlayerModel.Instance.IntEnergy);
	}

	[Fact]
	public void Roll_ChargesTheDefinitionsPrice_AndTheServerKeepsTheUnit()
	{
		StartAndLoadPlayer();

		string uniqueId = RollOne();

		// 50 hard currency at the start minus the premium roll's price leaves 20, so the shipped
		// definitions price one premium roll at 30.
		Assert.Equal(20, PlayerModel.Instance.HardCurrency);
		string unitId = PlayerModel.Instance.Inventory.GetUnit(uniqueId).UnitId;

		LoadPlayer();

		Assert.Equal(20, PlayerModel.Instance.HardCurrency);
		Assert.Equal(unitId, PlayerModel.Instance.Inventory.GetUnit(uniqueId).UnitId);
	}

	[Fact]
	public void GachaBox_DrawChargesThePriceAndTheServerCountsTheClaim()
	{
		StartAndLoadPlayer();
		GameSparksGachaAPI gacha = new GameSparksGachaAPI();

		JSONObject drawn = null;
		string error = null;
		gacha.RollGachaBox("gacha_box_event", json => drawn = json, failure => error = failure);
		Assert.True(Player.RunUntil(() => drawn != null || error != null, 5f));
		Assert.Null(error);

		string unitId = drawn["unitId"].str;
		Assert.Equal(unitId, PlayerModel.Instance.Inventory.GetUnit(drawn["uniqueUnitId"].str).UnitId);
		// The box draw costs 20 here: 50 − 20 = 30.
		Assert.Equal(30, PlayerModel.Instance.HardCurrency);

		JSONObject box = null;
		gacha.GetGachaBox("gacha_box_event", json => box = json, null);
		Assert.True(Player.RunUntil(() => box != null, 5f));

		// The box itself sits under "response" in GetGachaBox's reply; after one draw, both the
		// box's total claims and the drawn unit's claims are 1.
		GachaBox gachaBox = new GachaBox(JSONUtils.Json(box, "response"));
		Assert.Equal(1, gachaBox.ClaimedCount);
		Assert.Equal(1, gachaBox.FindGachaBoxItem(unitId).ClaimedCount);
	}

	[Fact]
	public void GachaRoll_ForAPrizeBox_IsRefused_AndAddsNoUnits()
	{
		StartAndLoadPlayer();
		int units = PlayerModel.Instance.Inventory.UnitCount;

		JSONObject result = null;
		string error = null;
		// A Roll with the Box type is expected to fail, so only the failure callback should fire
		// and the unit count taken just before stays the same.
		new GameSparksGachaAPI().Roll(GachaDef.GachaTypes.Box, "gacha_box_event", 10, json => result = json, failure => error = failure);
		Assert.True(Player.RunUntil(() => result != null || error != null, 5f));

		Assert.Null(result);
		Assert.Equal(units, PlayerModel.Instance.Inventory.UnitCount);
	}

	[Fact]
	public void SellUnits_PaysTheSellPrice_AndTheServerDropsTheUnits()
	{
		StartAndLoadPlayer();
		PlayerUnitVO unit = PlayerModel.Instance.Inventory.GetUnit(RollOne());
		// The sell price comes from the unit's sell curve, level and tier, and the same figure is
		// sent to the server and expected back in soft currency.
		int price = UnitManager.GetSellPrice(unit.PlayerUnitDef.SellCurveId, unit.Level, unit.PlayerUnitDef.Tier);

		bool sold = false;
		new GameSparksUnitManagementAPI().SellUnits(new StringList { unit.Id }, price, response => sold = true, null);
		Assert.True(Player.RunUntil(() => sold, 5f));

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit(unit.Id));
		Assert.Equal(1000 + price, PlayerModel.Instance.SoftCurrency);

		LoadPlayer();

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit(unit.Id));
		Assert.Equal(1000 + price, PlayerModel.Instance.SoftCurrency);
	}

	[Fact]
	public void UpgradeUnit_ScrapsTheMaterial_ChargesTheCost_AndSetsTheXP()
	{
		StartAndLoadPlayer();
		string scrapId = RollOne();
		string aceId = Ace.Id;

		bool done = false;
		// The 300 and the 200 are read back below as the soft-currency cost (1000 − 300 = 700) and
		// as the Ace's new XP of 200.
		new GameSparksUnitManagementAPI().UpgradeUnit(aceId, new StringList { scrapId }, 300, 200, response => done = true, null);
		Assert.True(Player.RunUntil(() => done, 5f));

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit(scrapId));
		Assert.Equal(700, PlayerModel.Instance.SoftCurrency);
		Assert.Equal(200, Ace.XP);

		LoadPlayer();

		Assert.Null(PlayerModel.Instance.Inventory.GetUnit(scrapId));
		Assert.Equal(700, PlayerModel.Instance.SoftCurrency);
		Assert.Equal(200, PlayerModel.Instance.Inventory.GetUnit(aceId).XP);
	}

	[Fact]
	public void UpgradeUnit_ScrappingADeckUnit_ReportsTheHandledErrorAndChangesNothing()
	{
		StartAndLoadPlayer();
		// The King is in the first company's deck, which is what makes using it as upgrade
		// material an error.
		PlayerUnitVO king = PlayerModel.Instance.Companies[0].GetUnit(FaceValues.King);

		string error = null;
		new GameSparksUnitManagementAPI().UpgradeUnit(Ace.Id, new StringList { king.Id }, 300, 200, null, failure => error = failure);
		Assert.True(Player.RunUntil(() => error != null, 5f));

		// Only a failure callback is passed; the King is still in the inventory and soft currency
		// stays at the 1000 default, so the refusal charged nothing.
		Assert.Equal(UnitManagementAPI.TRYING_TO_SCRAP_UNIT_IN_DECK, error);
		Assert.NotNull(PlayerModel.Instance.Inventory.GetUnit(king.Id));
		Assert.Equal(1000, PlayerModel.Instance.SoftCurrency);
	}

	[Fact]
	public void EndBattle_CreditsTheWin_AndTheServerKeepsTheCaptureAndTheMission()
	{
		StartAndLoadPlayer();
		MissionDef mission = MissionManager.FindMissionDef("1");
		BattleResultVO battleResult = new BattleResultVO();
		battleResult.Init(mission.MissionSetDef, mission);
		battleResult.WonBattle = true;
		battleResult.AddXP(5);
		battleResult.AddCoinsEarned(3);
		battleResult.AddDroppedUnit(new DropUnitVO("unit_paper_t1", 2));
		PlayerModel.Instance.MarkMissionComplete(mission.Id);

		BattleAPI.BattleResult reply = null;
		new GameSparksBattleAPI().EndBattle(battleResult, null, result => reply = result, null);
		Assert.True(Player.RunUntil(() => reply != null, 5f));

		// The captured unit's id comes from the reply, because the dropped unit in the result
		// carries only a unit type and a level.
		string capturedId = reply.CapturedUnits[0].PlayerUnitId;
		// Adding 5 XP and 3 coins to the result gives 50 XP and 1000 + 30 = 1030 coins after the
		// reply, so these are the credited amounts, not the raw figures added.
		Assert.Equal(50, PlayerModel.Instance.XP);
		Assert.Equal(1030, PlayerModel.Instance.SoftCurrency);
		Assert.Equal(2, PlayerModel.Instance.Inventory.GetUnit(capturedId).Level);

		LoadPlayer();

		Assert.Equal(50, PlayerModel.Instance.XP);
		Assert.Equal(1030, PlayerModel.Instance.SoftCurrency);
		Assert.Equal("unit_paper_t1", PlayerModel.Instance.Inventory.GetUnit(capturedId).UnitId);
		Assert.True(PlayerModel.Instance.IsMissionComplete(mission.Id));
	}

	[Fact]
	public void UpdateUserFortress_OneUnitInTwoWaves_IsRefused()
	{
		StartAndLoadPlayer();
		GameSparksFortressAPI api = new GameSparksFortressAPI();
		bool loaded = false;
		api.GetUserFortress(json => loaded = true, null);
		Assert.True(Player.RunUntil(() => loaded, 5f));
		FortressVO fortress = PlayerModel.Instance.FortressVO;
		fortress.SetFortressUnitInWaveSlot(0, 0, Ace);
		// The same Ace is put in slot 0 of wave 0 and of wave 1, which gives a fortress that holds
		// one unit twice.
		fortress.SetFortressUnitInWaveSlot(1, 0, Ace);

		bool saved = false;
		api.UpdateUserFortress(fortress.FortressDef, json => saved = true, null);
		// The test runs a fixed two seconds instead of RunUntil, because a refused save never
		// calls the success callback and no failure callback is given.
		Player.Run(2f);

		Assert.False(saved);
		loaded = false;
		api.GetUserFortress(json => loaded = true, null);
		Assert.True(Player.RunUntil(() => loaded, 5f));
		// Reading the fortress back from the server and finding the Ace in no wave shows that the
		// refused layout was not stored.
		Assert.False(PlayerModel.Instance.FortressVO.IsUnitInFortress(Ace));
	}

	[Fact]
	public void PvPMatch_StartsABattleAgainstTheOpponentsFortress_ForItsEnergy()
	{
		StartAndLoadPlayer();
		int pvpEnergy = PlayerModel.Instance.IntPvPEnergy;

		PlayerProfile opponent = null;
		MatchmakingManager.FindMatch(match => opponent = match, null, false);
		Assert.True(Player.RunUntil(() => opponent != null, 5f));
		Assert.NotNull(opponent.PvPData);

		JSONObject response = null;
		new GameSparksPvPAPI().StartPvPBattle((json, profile) => response = json, null);
		Assert.True(Player.RunUntil(() => response != null, 5f));

		MissionDef mission = new MissionDef(response["data"], true);
		Assert.Equal(opponent.PvPData.WaveCount, mission.PregenWaves.Count);
		Assert.NotNull(UnitManager.GetEnemyUnitDef(mission.BossEnemyUnitId));
		// Starting the match costs the opponent's listed attack cost in PvP energy, taken from the
		// figure read before the match search.
		Assert.Equal(pvpEnergy - opponent.PvPData.EnergyAttackCost, PlayerModel.Instance.IntPvPEnergy);
	}

	[Fact]
	public void SpendEnergy_TakesTheAmount_AndRefillingPaysPremiumForAFullBar()
	{
		StartAndLoadPlayer();
		GameSparksEnergySystemAPI energy = new GameSparksEnergySystemAPI();
		// A new player starts with a full bar, so the current energy is the maximum here.
		int max = PlayerModel.Instance.IntEnergy;

		bool spent = false;
		energy.SpendEnergy(PlayerModel.EnergyTypes.PvE, 5, json => spent = true, null);
		Assert.True(Player.RunUntil(() => spent, 5f));
		Assert.Equal(max - 5, PlayerModel.Instance.IntEnergy);

		bool refilled = false;
		energy.ReplenishEnergy(PlayerModel.EnergyTypes.PvE, json => refilled = true, null);
		Assert.True(Player.RunUntil(() => refilled, 5f));
		Assert.Equal(max, PlayerModel.Instance.IntEnergy);
		// Refilling the whole bar costs 10 hard currency: 50 − 10 = 40.
		Assert.Equal(40, PlayerModel.Instance.HardCurrency);

		LoadPlayer();

		Assert.Equal(max, PlayerModel.Instance.IntEnergy);
		Assert.Equal(40, PlayerModel.Instance.HardCurrency);
	}

	[Fact]
	public void RefreshRuntime_SignsInAndAppliesTheServersFeatureSwitches()
	{
		StartEngine();

		bool completed = false;
		RefreshRuntimeAsyncTask task = new RefreshRuntimeAsyncTask();
		task.Completed += t => completed = true;
		task.DoTask();
		Assert.True(Player.RunUntil(() => completed, 5f));

		// A revision above zero shows the refresh got the server's runtime data, and the
		// chipMastery switch is on in that data.
		Assert.True(RuntimeManager.LatestRev > 0);
		Assert.True(RuntimeManager.IsFeatureEnabled("chipMastery"));
	}
}
