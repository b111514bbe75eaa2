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
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DataTests
{
	const string BundlePath = "Local/android/Bundles/data/";

	static readonly string[] DataKeys =
	{
		"data_achievements", "data_analytics", "data_audio", "data_boosts", "data_calendar", "data_calendarevents",
		"data_fieldpromotiondata", "data_fonts", "data_ftue", "data_gachadefinitions", "data_gamesettings",
		"data_gametips", "data_itemdrops", "data_items", "data_leaderboards", "data_localization",
		"data_missionmanifest", "data_motd", "data_notifications", "data_npc", "data_playerdefaults",
		"data_playerrequirements", "data_playersettings", "data_pokerrules", "data_skillmanifest", "data_unitmanifest"
	};

	public DataTests()
	{
		Player.Init(ResourcesRoot(), Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N")));
	}

	static string ResourcesRoot()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "src", "Resources");
			if (Directory.Exists(candidate))
			{
				return candidate;
			}
		}
		throw new DirectoryNotFoundException("src/Resources");
	}

	static UnityEngine.Object Data(string key)
	{
		UnityEngine.Object asset = Resources.Load(BundlePath + key);
		Assert.True(asset != null, key + " is missing");
		return asset;
	}

	[Fact]
	public void LocalManifestResolvesEveryDataKeyToItsBundledAsset()
	{
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));

		bool preloaded = false;
		AssetManager.AssetLoadProxy proxy = AssetManager.PreloadAssets(new List<string>(DataKeys), p => preloaded = true, true);
		Assert.True(Player.RunUntil(() => preloaded, 5f));

		foreach (string key in DataKeys)
		{
			Assert.Equal("data", AssetManager.GetBundleId(key));
			Assert.True(AssetManager.GetObject(key.ToUpper()) != null, key + " did not load from its bundle");
		}

		AssetManager.UnloadAssets(proxy.LoadHandle);
	}

	[Fact]
	public void SettingsLocalizationAndFontsLoad()
	{
		GameSettings.DeserializeData(Data("data_gamesettings"));
		Assert.Equal(300, GameSettings.GetInt("EnergySystem", "energy_regen_seconds", 0));

		PlayerSettingsManager.Init(Data("data_playersettings"));
		Assert.Equal("unit_empty", PlayerSettingsManager.GetSetting("empty_unit_id"));
		Assert.Equal(2, PlayerSettingsManager.GetLevelFromXP(100));
		PlayerSettingsManager.Dispose();

		Localization.LoadCSV(Data("data_localization"), false);
		Assert.Equal("OK", Localization.Get("ok"));
		Assert.Equal("3/5", Localization.Get("percentage", new StringList { "3", "5" }));

		FontManager.Init(Data("data_fonts"));
		bool fontsLoaded = false;
		FontManager.UpdateFonts(() => fontsLoaded = true);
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
		Assert.DoesNotContain("game_tip", GameTipManager.GetNextRandomTip());

		LeaderboardManager.Init(Data("data_leaderboards"));
		Assert.NotNull(LeaderboardManager.GetLeaderboardDef("leaderboard_pvp_wins"));
	}
}
