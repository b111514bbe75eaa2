/*
 * Loose ends between areas: the startup sounds the boot preloads can be played, and a passive
 * skill of the game's skill data takes effect when the battle is set up.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Core;
using Poker.Client.Audio;
using Poker.Client.GameStates.Battle;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LooseEndsTests
{
	[Fact]
	public void StartupAudio_OnceLoaded_GivesTheMenuMusicItsClip()
	{
		((IDictionary)typeof(AssetManager).GetField("loadingAssetBundleGroupMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Player.Init(Program.FindResources(), Path.Combine(Path.GetTempPath(), "loose-tests-" + Guid.NewGuid().ToString("N")));
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));
		AudioManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_audio"));

		bool loaded = false;
		AudioManager.LoadAudio(AudioDef.LoadPreferences.OnStartup, () => loaded = true);
		Assert.True(Player.RunUntil(() => loaded, 5f));

		Assert.NotNull(AudioManager.FindAudioDef("ID_MENU_MUSIC").AudioClip);
	}

	[Fact]
	public void PassiveSkillOfTheSkillData_AtBattleSetup_RaisesItsCardsAttack()
	{
		Player.Init(Program.FindResources(), Path.Combine(Path.GetTempPath(), "loose-tests-" + Guid.NewGuid().ToString("N")));
		UnitManager.Init(Resources.Load("Local/android/Bundles/data/data_unitmanifest"));
		SkillManager.Init(Resources.Load("Local/android/Bundles/data/data_skillmanifest"));
		SkillManager.RegisterSkillEffectClass("PlayerStatMod", typeof(PlayerStatMod));
		SkillManager.RegisterSkillEffectClass("DirectDMGToEnemy", typeof(DirectDMGToEnemy));

		GameObject battle = new GameObject("Battle");
		BattleController battleController = battle.AddComponent<BattleController>();
		battleController.PokerView = battle.AddComponent<PokerView>();

		CardModel card = new CardModel(Suits.Hearts, FaceValues.Ace, new PlayerBattleUnitModel(new PlayerUnitVO("u1", "unit_rock_t1")));
		card.Init();
		float atk = card.Stats["ATK"].Value;
		SkillManager.NotifyTriggerLocation(SkillDef.TriggerLocations.BattleSetup, new PropertyList());

		Assert.Equal(atk * 1.1f, card.Stats["ATK"].Value, 2);
		SkillManager.Dispose();
	}
}
