/*
 * The 3D battlefield: a row of environment chunks, one per wave, the enemy unit views standing on
 * the current chunk, the battlefield camera and the lights. Initialize ties it to the battle.
 * Advance adds the next wave's chunk after the current one and places a view for each enemy of
 * the wave on the chunk's markers, grounded and hidden until their intro; PlayAdvanceAnimation plays the
 * chunk's advance clip, whose end raises ChunkAdvanceAnimationComplete; ScrollBattlefield moves
 * the camera from where it was to the new chunk's camera target, and EndScroll drops the chunks
 * left behind. Intro ends are counted through OnEnemyIntroAnimComplete until every view has
 * entered, which raises AllEnemyIntroAnimCompleteEvent. Targeting picks the enemy the player's
 * cards attack and shows the crosshair on it. Captured-unit effects wait in DroppedUnitFXActions
 * until CollectLoot flies them to the HUD and raises LootCollectionComplete. The lights are a veil
 * over the field that FadeLightsTo darkens and ResetLights clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Client.FX;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
	public class BattlefieldView : MonoBehaviour
	{
		public const string LOG_CATEGORY = "Battlefield View";
		public const string ENEMY_UNIT_VIEW_PATH = "Units/Enemy/EnemyUnitView";
		public const string CRATE_ICON_PATH = "UI/Misc/CrateIcon";

		/// <summary>
		/// Distance along z from one chunk to the next.
		/// </summary>
		public float ChunkLength = 20.0f;

		/// <summary>
		/// Alpha of the light veil when the lights are fully out.
		/// </summary>
		public float MaxVeilAlpha = 0.8f;

		[SerializeField] private Camera battlefieldCamera;
		[SerializeField] private SpriteRenderer lightsVeil;

		public event Action ChunkAdvanceAnimationComplete;
		public event Action AllEnemyIntroAnimCompleteEvent;
		public event Action LootCollectionComplete;

		private BattleController battleController;
		private FXActionController fxActionController = new FXActionController();
		private List<EnemyUnitView> enemyUnitViews = new List<EnemyUnitView>();
		private List<EnemyUnitView> introducedEnemyUnitViews = new List<EnemyUnitView>();
		private List<FXAction> droppedUnitFXActions = new List<FXAction>();
		private List<BattlefieldChunkView> chunks = new List<BattlefieldChunkView>();
		private BattlefieldChunkView currentChunk;
		private Vector3 scrollStartPosition;
		private Coroutine lightsRoutine;

		public bool TargetingActive { get; set; }

		public Camera BattlefieldCamera
		{
			get { return battlefieldCamera; }
		}

		public FXActionController FxActionController
		{
			get { return fxActionController; }
		}

		public List<EnemyUnitView> EnemyUnitViews
		{
			get { return enemyUnitViews; }
		}

		public List<FXAction> DroppedUnitFXActions
		{
			get { return droppedUnitFXActions; }
		}

		public void Initialize(BattleController battleController)
		{
			this.battleController = battleController;
			SetVeilAlpha(0.0f);
		}

		#region Chunks and scrolling

		public void Advance()
		{
			BattlefieldModel battlefieldModel = battleController.BattleModel.BattlefieldModel;
			int waveIndex = battlefieldModel.CurrentWaveIndex;

			BattlefieldWaveVO wave = battlefieldModel.Waves[waveIndex];
			string chunkAssetId = battlefieldModel.MissionDef.HasPregenWaves ? wave.PregenWaveDef.EnvironmentChunk.AssetID : wave.WaveDef.EnvironmentChunk.AssetID;

			GameObject chunkGO = AssetManager.Instantiate<GameObject>(chunkAssetId);
			BattlefieldChunkView chunk = chunkGO.GetComponent<BattlefieldChunkView>();
			chunk.transform.SetParent(transform, false);
			chunk.transform.localPosition = currentChunk == null ? Vector3.zero : currentChunk.transform.localPosition + new Vector3(0.0f, 0.0f, ChunkLength);
			chunk.Init();
			chunks.Add(chunk);
			currentChunk = chunk;

			scrollStartPosition = battlefieldCamera.transform.position;

			CreateEnemyUnitViews(battlefieldModel.EnemyUnits, chunk);
		}

		private void CreateEnemyUnitViews(List<EnemyUnitModel> enemyUnitModels, BattlefieldChunkView chunk)
		{
			enemyUnitViews.Clear();
			introducedEnemyUnitViews.Clear();

			List<Transform> markers = chunk.GetEnemyUnitMarkers(enemyUnitModels.Count);
			for (int i = 0; i < enemyUnitModels.Count; i++)
			{
				// A layout with fewer markers than enemies stands the rest on the chunk itself.
				Transform marker = i < markers.Count ? markers[i] : chunk.transform;

				EnemyUnitView enemyUnitView = ObjectManager.Instantiate(ENEMY_UNIT_VIEW_PATH).GetComponent<EnemyUnitView>();
				enemyUnitView.transform.SetParent(marker, false);
				enemyUnitView.name = "Enemy" + (i + 1).ToString();
				enemyUnitView.Init(enemyUnitModels[i]);
				enemyUnitView.UpdateBattlePosition();
				enemyUnitView.IntroAnimComplete = OnEnemyIntroAnimComplete;
				enemyUnitViews.Add(enemyUnitView);
			}
		}

		public void PlayAdvanceAnimation()
		{
			currentChunk.AdvanceAnimationComplete += OnChunkAdvanceAnimationComplete;
			currentChunk.GetComponent<Animator>().Play("Advance", 0, 0.0f);
		}

		private void OnChunkAdvanceAnimationComplete()
		{
			currentChunk.AdvanceAnimationComplete -= OnChunkAdvanceAnimationComplete;

			if (ChunkAdvanceAnimationComplete != null)
			{
				ChunkAdvanceAnimationComplete();
			}
		}

		/// <summary>
		/// normalizedTime runs from 0 (the camera where Advance found it) to 1 (at the new chunk's
		/// camera target).
		/// </summary>
		public void ScrollBattlefield(float normalizedTime)
		{
			Vector3 target = currentChunk.CameraTarget.transform.position;
			battlefieldCamera.transform.position = Vector3.Lerp(scrollStartPosition, target, normalizedTime);
		}

		public void EndScroll()
		{
			currentChunk.Scrolled = true;

			for (int i = chunks.Count - 1; i >= 0; i--)
			{
				if (chunks[i] != currentChunk)
				{
					Destroy(chunks[i].gameObject);
					chunks.RemoveAt(i);
				}
			}
		}

		#endregion

		#region Enemies

		public EnemyUnitView FindEnemyUnitView(EnemyUnitModel enemyUnitModel)
		{
			return enemyUnitViews.Find(view => view.EnemyUnitModel == enemyUnitModel);
		}

		/// <summary>
		/// The boss reports here directly once its page animation ends; the others through their
		/// IntroAnimComplete. A view counts once.
		/// </summary>
		public void OnEnemyIntroAnimComplete(EnemyUnitView enemyUnitView)
		{
			if (introducedEnemyUnitViews.Contains(enemyUnitView))
			{
				return;
			}
			introducedEnemyUnitViews.Add(enemyUnitView);
			enemyUnitView.ShowStatView();

			if (introducedEnemyUnitViews.Count >= enemyUnitViews.Count && AllEnemyIntroAnimCompleteEvent != null)
			{
				AllEnemyIntroAnimCompleteEvent();
			}
		}

		public void HandleDeadEnemy(EnemyUnitView enemyUnitView)
		{
			enemyUnitViews.Remove(enemyUnitView);
			introducedEnemyUnitViews.Remove(enemyUnitView);

			enemyUnitView.IntroAnimComplete = null;
			enemyUnitView.Dispose();
			Destroy(enemyUnitView.gameObject);
		}

		public void SetSelectedTarget(EnemyUnitView enemyUnitView)
		{
			battleController.BattleModel.BattlefieldModel.TargetEnemyUnitModel = enemyUnitView.EnemyUnitModel;
			battleController.BattleUI.ShowTargetCrosshair(battlefieldCamera.WorldToScreenPoint(enemyUnitView.Center));
		}

		#endregion

		#region Player effects

		/// <summary>
		/// Shows the hit the player's company took: the damage before defense and the HP lost.
		/// </summary>
		public void ShowPlayerTakeDamageEffect(int damage, int finalDamage)
		{
			PlayPlayerEffect("Battle/FXActions/PlayerTakeDamage/PlayerTakeDamage", PropertyList.Create("damage", damage, "finalDamage", finalDamage));
		}

		public void ShowPlayerRecoverEffect(int recovery)
		{
			PlayPlayerEffect("Battle/FXActions/PlayerRecover/PlayerRecover", PropertyList.Create("recovery", recovery));
		}

		private void PlayPlayerEffect(string fxActionPath, PropertyList data)
		{
			FXAction fxAction = fxActionController.PlayFXAction(battlefieldCamera.transform, false, data, fxActionPath, null, true);
			if (fxAction != null)
			{
				fxAction.TargetCamera = battlefieldCamera;
			}
		}

		#endregion

		#region Loot

		/// <summary>
		/// Each captured unit waiting on the field flies to the HUD's crate icon as its card back;
		/// with none waiting the collection is complete at once.
		/// </summary>
		public void CollectLoot()
		{
			if (droppedUnitFXActions.Count == 0)
			{
				OnCratesTweened();
				return;
			}

			List<BattleUI.CrateCollectionData> crates = new List<BattleUI.CrateCollectionData>();
			foreach (FXAction fxAction in droppedUnitFXActions)
			{
				string cardBackAssetKey = null;
				EnemyUnitView enemyUnitView = fxAction.ExtraData as EnemyUnitView;
				if (enemyUnitView != null && enemyUnitView.EnemyUnitModel.VO.DropUnitVO != null)
				{
					cardBackAssetKey = UnitManager.GetPlayerUnitDef(enemyUnitView.EnemyUnitModel.VO.DropUnitVO.PlayerUnitId).CardBackAssetKey;
				}

				crates.Add(new BattleUI.CrateCollectionData(battlefieldCamera.WorldToScreenPoint(fxAction.transform.position), CRATE_ICON_PATH, cardBackAssetKey));
				fxActionController.DestroyFXAction(fxAction, true);
			}
			droppedUnitFXActions.Clear();

			battleController.BattleUI.CratesTweened += OnCratesTweened;
			battleController.BattleUI.TweenCratesToHUD(crates);
		}

		private void OnCratesTweened()
		{
			if (LootCollectionComplete != null)
			{
				LootCollectionComplete();
			}
		}

		#endregion

		#region Lights

		/// <summary>
		/// intensity 1 is full light (no veil), 0 the darkest.
		/// </summary>
		public void FadeLightsTo(float intensity, float seconds)
		{
			if (lightsRoutine != null)
			{
				StopCoroutine(lightsRoutine);
			}
			lightsRoutine = StartCoroutine(FadeVeil((1.0f - Mathf.Clamp01(intensity)) * MaxVeilAlpha, seconds));
		}

		public void ResetLights(float seconds)
		{
			FadeLightsTo(1.0f, seconds);
		}

		private IEnumerator FadeVeil(float targetAlpha, float seconds)
		{
			float startAlpha = lightsVeil.color.a;
			float elapsed = 0.0f;
			while (elapsed < seconds)
			{
				yield return null;
				elapsed += Time.deltaTime;
				SetVeilAlpha(Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / seconds)));
			}

			SetVeilAlpha(targetAlpha);
			lightsRoutine = null;
		}

		private void SetVeilAlpha(float alpha)
		{
			Color color = lightsVeil.color;
			color.a = alpha;
			lightsVeil.color = color;
		}

		#endregion

		public void Dispose()
		{
			StopAllCoroutines();

			fxActionController.ClearAll();
			droppedUnitFXActions.Clear();

			foreach (EnemyUnitView enemyUnitView in enemyUnitViews)
			{
				enemyUnitView.IntroAnimComplete = null;
				enemyUnitView.Dispose();
			}
			enemyUnitViews.Clear();
			introducedEnemyUnitViews.Clear();

			if (currentChunk != null)
			{
				currentChunk.AdvanceAnimationComplete -= OnChunkAdvanceAnimationComplete;
			}
			chunks.Clear();
			currentChunk = null;

			ChunkAdvanceAnimationComplete = null;
			AllEnemyIntroAnimCompleteEvent = null;
			LootCollectionComplete = null;
		}
	}
}
