/*
 * Tests of the game data in src/Resources, each read the way the game reads it: the local asset
 * manifest and bundles through AssetManager, and every data set through the manager that owns it.
 * They fail when a data set no longer loads, or when one names something (a unit, a skill, a
 * mission, a spawn list, a bundle) that the data it points into does not hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Poker.Client.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the Engine collection, so these tests run serially with the other engine tests.
/// </summary>
[Collection("Engine")]
public class DataTests
{
	/// <summary>
	/// Keys are appended to this prefix for Resources.Load.
	/// </summary>
	const string BundlePath = "Local/android/Bundles/data/";

	/// <summary>
	/// The 26 keys the manifest test preloads and expects in the "data" bundle. data_units,
	/// data_unitcurves and data_missions are not listed; the validation test reads them through
	/// Data.
	/// </summary>
	static readonly string[] DataKeys =
	{
		"data_achievements", "data_analytics", "data_audio", "data_boosts", "data_calendar", "data_calendarevents",
		"data_fieldpromotiondata", "data_fonts", "data_ftue", "data_gachadefinitions", "data_gamesettings",
		"data_gametips", "data_itemdrops", "data_items", "data_leaderboards", "data_localization",
		"data_missionmanifest", "data_motd", "data_notifications", "data_npc", "data_playerdefaults",
		"data_playerrequirements", "data_playersettings", "data_pokerrules", "data_skillmanifest", "data_unitmanifest"
	};

	/// <summary>
	/// xUnit creates a new instance for each test, so every test in this class begins with its own
	/// fresh run.
	/// </summary>
	public DataTests()
	{
		NewProcess.Begin(NewProcess.RunFolder("data"));
	}

	/// <summary>
	/// Fails with the key in the message when the asset is absent, so a missing data file names
	/// itself.
	/// </summary>
	static UnityEngine.Object Data(string key)
	{
		UnityEngine.Object asset = Resources.Load(BundlePath + key);
		Assert.True(asset != null, key + " is missing");
		return asset;
	}

	/// <summary>
	/// The cast throws InvalidCastException if the asset under the key is not a TextAsset.
	/// </summary>
	static JSONObject Json(string key)
	{
		return new JSONObject(((TextAsset)Data(key)).text);
	}

	static void LoadUnitsAndMissions()
	{
		UnitManager.Init(Data("data_unitmanifest"));
		MissionManager.Init(Data("data_missionmanifest"));
	}

	[Fact]
	public void LocalManifestResolvesEveryDataKeyToItsBundledAsset()
	{
		// The verifier object is created before AssetManager.Init, as TestAllies in the UI tests
		// also does.
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));

		bool preloaded = false;
		// Preloads every data key and waits for the callback, ignoring what the callback passes.
		AssetManager.AssetLoadProxy proxy = AssetManager.PreloadAssets(new List<string>(DataKeys), p => preloaded = true, true);
		Assert.True(Player.RunUntil(() => preloaded, 5f));

		foreach (string key in DataKeys)
		{
			Assert.Equal("data", AssetManager.GetBundleId(key));
			// The key is upper-cased here but used in lower case at 598, so the test expects
			// lookups by name to ignore case.
			Assert.True(AssetManager.GetObject(key.ToUpper()) != null, key + " did not load from its bundle");
		}

		Assert.IsType<UnitManifest>(AssetManager.GetObject("data_unitmanifest"));
		Assert.IsType<MissionManifest>(AssetManager.GetObject("data_missionmanifest"));
		Assert.IsType<FTUEManifest>(AssetManager.GetObject("data_ftue"));

		// No assert follows: loading the NPC allied commanders against the manifest from
		// AssetManager must simply not throw.
		UnitManager.Init(AssetManager.GetObject("data_unitmanifest"));
		AlliedCommanderManager.LoadNPCAlliedCommanders();

		// The loads are released by the proxy's handle so the bundles do not stay loaded into the
		// next test.
		AssetManager.UnloadAssets(proxy.LoadHandle);
	}

	[Fact]
	public void SettingsLocalizationAndFontsLoad()
	{
		GameSettings.DeserializeData(Data("data_gamesettings"));
		// The third argument, 0, is the fallback; the test expects the data itself to give 300.
		Assert.Equal(300, GameSettings.GetInt("EnergySystem", "energy_regen_seconds", 0));

		PlayerSettingsManager.Init(Data("data_playersettings"));
		Assert.Equal("unit_empty", PlayerSettingsManager.GetSetting("empty_unit_id"));
		Assert.Equal(2, PlayerSettingsManager.GetLevelFromXP(100));
		// The settings are disposed once their checks are done.
		PlayerSettingsManager.Dispose();

		Localization.LoadCSV(Data("data_localization"), false);
		Assert.Equal("OK", Localization.Get("ok"));
		Assert.Equal("3/5", Localization.Get("percentage", new StringList { "3", "5" }));

		FontManager.Init(Data("data_fonts"));
		bool fontsLoaded = false;
		FontManager.UpdateFonts(() => fontsLoaded = true);
		// The assert follows with no frames run, so the fonts callback must run before UpdateFonts
		// returns.
		Assert.True(fontsLoaded);
	}

	[Fact]
	public void CalendarPromotionsDropsTipsAndLeaderboardsLoad()
	{
		CalendarEntryManager.Init(Data("data_calendar"));
		Assert.True(CalendarEntryManager.IsActive("grp_always"));
		DateTime weekendEnd;
		Assert.True(CalendarEntryManager.TryGetEndDateTime("grp_weekend", out weekendEnd));

		FieldPromotionManager.Init(Data("data_fieldpromotiondata"));
		Assert.Contains("unit_rock_t1", FieldPromotionManager.GetFieldPromotionDef("unit_rock_t2").MaterialList);
		Assert.True(FieldPromotionManager.IsPromotionMaterial("unit_scissors_t1"));

		ItemDropManager.Init(Data("data_itemdrops"));
		Assert.NotEmpty(ItemDropManager.FindItemDropDefs_ByLocationId("1", ItemDropDef.LocationTypeEnum.Mission));

		Localization.LoadCSV(Data("data_localization"), false);
		GameTipManager.Init(Data("data_gametips"));
		// Localization is loaded first so the tip comes back as text. A result containing
		// "game_tip" means the tip's key had no localized text.
		Assert.DoesNotContain("game_tip", GameTipManager.GetNextRandomTip());

		LeaderboardManager.Init(Data("data_leaderboards"));
		Assert.NotNull(LeaderboardManager.GetLeaderboardDef("leaderboard_pvp_wins"));
	}

	[Fact]
	public void PokerRulesRankAFullHouseAboveTheTripleAndPairInIt()
	{
		PokerManager.DeserializeData(Data("data_pokerrules"));

		// Three eights and two fours: the whole hand must rank as full_house with all 5 cards
		// involved, not as the triple or pair inside it.
		CardModel.List hand = new CardModel.List
		{
			new CardModel(Suits.Clubs, FaceValues.Eight, null),
			new CardModel(Suits.Hearts, FaceValues.Eight, null),
			new CardModel(Suits.Spades, FaceValues.Eight, null),
			new CardModel(Suits.Clubs, FaceValues.Four, null),
			new CardModel(Suits.Diamonds, FaceValues.Four, null)
		};

		HandResultModel result = PokerManager.GetHandResults(hand);

		Assert.Equal("full_house", result.HandDef.Name);
		Assert.Equal(5, result.CardsInvolved.Count);
	}

	[Fact]
	public void EveryMissionHasANumericIdAndWavesOfKnownEnemies()
	{
		LoadUnitsAndMissions();

		Assert.NotEmpty(MissionManager.GetMissionSets(MissionSetDef.MissionSetTypes.Normal));
		Assert.NotEmpty(MissionManager.GetMissionSets(MissionSetDef.MissionSetTypes.SpecialOps));

		foreach (MissionDef mission in MissionManager.VO.MissionMap.Values)
		{
			// The result is discarded. A non-numeric id throws FormatException and fails the test.
			int.Parse(mission.Id);
			Assert.NotNull(mission.MissionSetDef);
			Assert.NotNull(MissionManager.FindEnvironmentDef(mission.EnvironmentId));
			Assert.NotNull(UnitManager.GetEnemyUnitDef(mission.BossEnemyUnitId));

			// Generating the waves must give exactly WaveCount waves, each with an environment
			// chunk, a known wave type and at least one spawn list.
			List<MissionDef.WaveDef> waves = mission.GenerateWaves();
			Assert.Equal(mission.WaveCount, waves.Count);
			foreach (MissionDef.WaveDef wave in waves)
			{
				Assert.NotNull(wave.EnvironmentChunk);
				Assert.NotNull(MissionManager.GetUnitWaveTypeDef(wave.Wave.TypeID));
				Assert.NotEmpty(wave.Wave.SpawnLists);
				foreach (string spawnListId in wave.Wave.SpawnLists)
				{
					foreach (SpawnListEntryDef entry in MissionManager.GetSpawnListDef(spawnListId).SpawnListEntries)
					{
						EnemyUnitDef enemy = UnitManager.GetEnemyUnitDef(entry.UnitID);
						Assert.NotNull(enemy);
						// A drop id is either empty or names a player unit; the assert message is
						// the offending id.
						Assert.True(string.IsNullOrEmpty(enemy.UnitDropId) || UnitManager.GetPlayerUnitDef(enemy.UnitDropId) != null, enemy.UnitDropId);
						Assert.True(string.IsNullOrEmpty(entry.LootListID) || MissionManager.GetLootListDef(entry.LootListID) != null, entry.LootListID);
					}
				}
			}
		}
	}

	[Fact]
	public void ManifestsMatchWhatTheGameBuildsFromTheirSourceTables()
	{
		// Builds the unit and mission definitions from their source tables first. The units are
		// copied into a dictionary and the missions VO reference is kept, so both survive
		// LoadUnitsAndMissions loading the manifests.
		UnitManager.InitForValidation(Data("data_units"), Data("data_unitcurves"));
		Dictionary<string, PlayerUnitDef> built = new Dictionary<string, PlayerUnitDef>();
		foreach (PlayerUnitDef unit in UnitManager.GetPlayerUnitDefs())
		{
			// Dictionary.Add throws on a repeated id, so duplicate unit ids in the source tables
			// fail the test.
			built.Add(unit.Id, unit);
		}
		MissionManager.InitForValidation(Data("data_missions"));
		MissionManager.MissionManagerVO builtMissions = MissionManager.VO;

		LoadUnitsAndMissions();

		Assert.Equal(built.Count, UnitManager.GetPlayerUnitDefs().Count);
		foreach (PlayerUnitDef unit in UnitManager.GetPlayerUnitDefs())
		{
			PlayerUnitDef source = built[unit.Id];
			Assert.Equal(source.AttackRange.Max, unit.AttackRange.Max);
			Assert.Equal(source.XPRange.Max, unit.XPRange.Max);
			Assert.Equal(source.AffinityGroup, unit.AffinityGroup);
			Assert.Equal(source.PromotionTargetUnitID, unit.PromotionTargetUnitID);
			// The sell price is compared at level 5, each side using its own curve id and tier.
			Assert.Equal(UnitManager.GetSellPrice(source.SellCurveId, 5, source.Tier), UnitManager.GetSellPrice(unit.SellCurveId, 5, unit.Tier));
		}
		// xUnit compares the two key collections element by element in enumeration order.
		Assert.Equal(builtMissions.MissionMap.Keys, MissionManager.VO.MissionMap.Keys);
		foreach (MissionDef mission in MissionManager.VO.MissionMap.Values)
		{
			Assert.Equal(builtMissions.MissionMap[mission.Id].BossEnemyUnitId, mission.BossEnemyUnitId);
			Assert.Equal(builtMissions.MissionMap[mission.Id].WaveCount, mission.WaveCount);
		}
	}

	[Fact]
	public void UnitsNamedByTheOtherDataSetsAreInTheUnitManifest()
	{
		LoadUnitsAndMissions();
		PlayerSettingsManager.Init(Data("data_playersettings"));
		SkillManager.Init(Data("data_skillmanifest"));
		FieldPromotionManager.Init(Data("data_fieldpromotiondata"));
		string emptyUnitId = PlayerSettingsManager.GetSetting("empty_unit_id");

		// Collects every unit id that other data sets name: the empty unit setting, NPCs, gacha
		// weight tables, and each starting company in PlayerDefaults. The "Defaults" entry is
		// skipped because it holds no unit list.
		List<string> unitIds = new List<string> { emptyUnitId };
		foreach (JSONObject entry in Json("data_npc")["NPC"].list)
		{
			unitIds.Add(entry["unitid"].str);
		}
		foreach (JSONObject table in Json("data_gachadefinitions")["Weight Tables"].list)
		{
			foreach (JSONObject entry in table.list)
			{
				unitIds.Add(entry["playerunitid"].str);
			}
		}
		JSONObject defaults = new JSONObject(Resources.Load<TextAsset>("Data/PlayerDefaults").text);
		foreach (string company in defaults.keys)
		{
			if (company != "Defaults")
			{
				foreach (JSONObject entry in defaults[company].list)
				{
					unitIds.Add(entry["unitid"].str);
				}
			}
		}
		foreach (string unitId in unitIds)
		{
			Assert.True(UnitManager.GetPlayerUnitDef(unitId) != null, unitId);
		}

		bool promotes = false;
		foreach (PlayerUnitDef unit in UnitManager.GetPlayerUnitDefs())
		{
			// Every player unit other than the empty one must have an enemy definition for PvP.
			Assert.True(unit.Id == emptyUnitId || UnitManager.GetEnemyUnitDef(unit.PvPUnitId) != null, unit.Id);
			foreach (string skillId in unit.PassiveSkillIds)
			{
				Assert.True(SkillManager.FindSkillDef(skillId) != null, skillId);
			}
			// A SkillId of "none" means the unit has no progressive skill, so no Ace skill is
			// required.
			if (unit.ProgressiveSkillItem != null && unit.ProgressiveSkillItem.SkillId != "none")
			{
				Assert.True(unit.GetAceSkill() != null, unit.ProgressiveSkillItem.SkillId);
			}
			if (!string.IsNullOrEmpty(unit.PromotionTargetUnitID))
			{
				promotes = true;
				Assert.NotNull(UnitManager.GetPlayerUnitDef(unit.PromotionTargetUnitID));
				Assert.NotNull(FieldPromotionManager.GetFieldPromotionDef(unit.PromotionTargetUnitID));
			}
		}
		// At least one unit must promote, so the promotion checks above actually ran.
		Assert.True(promotes);
		foreach (EnemyUnitDef enemy in UnitManager.GetEnemyUnitDefs().Values)
		{
			// An enemy's skill is either empty or names a known skill; the message is the skill
			// id.
			Assert.True(string.IsNullOrEmpty(enemy.Skill) || SkillManager.FindSkillDef(enemy.Skill) != null, enemy.Skill);
		}
	}

	[Fact]
	public void NewPlayerFromPlayerDefaultsHasAnAceWithinTheDeckCostLimit()
	{
		LoadUnitsAndMissions();
		PlayerSettingsManager.Init(Data("data_playersettings"));
		GameSettings.DeserializeData(Data("data_gamesettings"));

		PlayerModel.Instance = new PlayerModel();
		PlayerModel.Instance.Initialize(new PlayerDefaultsDef(new JSONObject(Resources.Load<TextAsset>("Data/PlayerDefaults").text)));

		PlayerCompanyVO company = PlayerModel.Instance.ActiveCompanyVO;
		Assert.NotNull(company.GetUnit(FaceValues.Ace));
		// The starting company's cost must fit within the deck cost limit.
		Assert.True(company.Cost <= PlayerModel.Instance.DeckCostLimit);
		Assert.True(PlayerModel.Instance.MaxEnergy > 0);
		// The first mission a new player can play must have a numeric id; Parse throws otherwise.
		int.Parse(PlayerModel.Instance.GetNextAvailableMissionDef().Id);
	}

	[Fact]
	public void TutorialStoreRecruitAndLiveDataLoadThroughTheirManagers()
	{
		FTUEManager.Init(Data("data_ftue"));
		// The completed steps are static and outlive Init; an earlier test's player may have left some.
		FTUEManager.ClearFTUEEvents();
		// After the clear, the introduction step is expected to be due and the first battle intro
		// not yet.
		Assert.True(FTUEManager.CheckEvent("FTUE_SHOW_INTRODUCTION"));
		Assert.False(FTUEManager.CheckEvent("FTUE_FIRST_BATTLE_INTRO"));
		// The empty string is the fallback if the step has no active_nav value.
		Assert.Equal("Recruit", FTUEManager.FindEvent("FTUE_ENTER_RECRUIT").GetActionDataString("active_nav", string.Empty));
		Assert.NotNull(FTUEManager.FindHelpMenuDef(FTUEHelpMenuDef.Locations.Battle));

		ItemManager.Init(Data("data_items"));
		Assert.NotEmpty(ItemManager.FindBundle("store_bundle_starter_pack").BundleItems);
		Assert.NotEmpty(ItemManager.FindBundles("starter"));

		GachaDefinitionManager.Init(Data("data_gachadefinitions"));
		Assert.NotNull(GachaDefinitionManager.GetGachaDef("ftue_default"));
		Assert.Equal(GachaDef.GachaTypes.Box, GachaDefinitionManager.GetGachaDef("gacha_box_event").GachaType);

		CalendarEntryManager.Init(Data("data_calendar"));
		CalendarEventManager.Init(Data("data_calendarevents"));
		Assert.NotNull(CalendarEventManager.GetActiveGachaEvent("gacha_box_event"));

		PlayerRequirementManager.Init(Data("data_playerrequirements"));
		Assert.Equal("5", PlayerRequirementManager.GetRequirementValue("pvp_requirement"));

		BoostManager.Init(Data("data_boosts"));
		// These exact counts tie the test to the data: 4 boosts here and 3 notifications at 855.
		Assert.Equal(4, BoostManager.AvailableBoostDefs.Count);

		AchievementManager.Init(Data("data_achievements"));
		Assert.Equal(AchievementDef.AchievementTypes.MissionComplete, AchievementManager.GetAchievementDef("complete_mission_set_1").AchievementType);

		MOTDManager.Init(Data("data_motd"));
		Assert.NotNull(MOTDManager.GetEntryDef("motd_welcome"));
		NotificationManager.Init(Data("data_notifications"));
		Assert.Equal(3, NotificationManager.Notifications.Count);

		// The full name is needed because this file does not import the Poker.Client.Audio
		// namespace.
		Poker.Client.Audio.AudioManager.Init(Data("data_audio"));
		Assert.NotNull(Poker.Client.Audio.AudioManager.FindAudioDef("ID_MENU_MUSIC"));
	}
}
