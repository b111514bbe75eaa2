/*
 * Plays the mission-result sequence and then moves on to the post-game screen. Initialize stores
 * the result and the card units, and InitUI finds the animators, sets the result text, requests
 * the boss and background sprites, fills the five cards and holds both animators at IdleOff.
 * OnVisible starts Enter, and from then on animator events drive the rest. "entered" switches to
 * Success or Fail with a stinger, "complete" schedules OnComplete, and any other event name is
 * played as a sound. Dispose frees the sprite proxies and unsubscribes from the dispatcher.
 */
using UnityEngine;
using System.Collections.Generic;
using Poker.Client.UI;
using UnityEngine.UI;
using Core;
using TMPro;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Autoplay
{
	public class AutoplayUI : BaseGameStateUI<AutoplayState> 
	{
		private BattleResultVO battleResultVO;
		private Animator contentAnimator;
		private AnimatorEventDispatcher contentAnimEventDispatcher;
		private Animator sweetenerAnimator;
		private List<UICard> cards = new List<UICard>();
		private List<BaseUnitDef> cardUnits;
		private Image bossImage;
		private SpriteManager.SpriteProxy bossSpriteProxy;
		private Image backgroundImage;
		private SpriteManager.SpriteProxy backgroundSpriteProxy;
		private Transform cachedTransform;
		
		public AutoplayUI()
		{	
		}
		
		new void Awake()
		{
			InitCamera();
		}

		public void Initialize(BattleResultVO battleResultVO, List<BaseUnitDef> cardUnits)
		{
			cachedTransform = base.transform;
			this.battleResultVO = battleResultVO;
			this.cardUnits = cardUnits;
			
			InitUI();
		}

		private void InitUI()
		{
			contentAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/SequenceWidget");
			contentAnimEventDispatcher = GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(cachedTransform, "Content/SequenceWidget");
			contentAnimEventDispatcher.AnimatorEvent += OnAnimationEvent;
			
			sweetenerAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/LargeSweetenerTextWidget/Content");
			
			TextMeshProUGUI resultText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/LargeSweetenerTextWidget/Content/Text");
			resultText.text = battleResultVO.WonBattle ? Localization.Get("mission_successful") : Localization.Get("mission_failed");
			
			bossImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/SequenceWidget/Enemy/Unit");
			// The image is hidden and emptied until the requested sprite arrives, so no stale
			// picture shows in the meantime.
			bossImage.enabled = false;
			bossImage.sprite = null;
			bossSpriteProxy = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(UnitManager.GetEnemyUnitDef(battleResultVO.MissionDef.BossEnemyUnitId).AssetKey), OnBossImageLoaded);
			
			backgroundImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/SequenceWidget/Environment");
			backgroundImage.enabled = false;
			backgroundImage.sprite = null;
			backgroundSpriteProxy = SpriteManager.GetSprite(battleResultVO.MissionDef.ImageAssetKey, OnBackgroundImageLoaded);
			
			for(int i = 1; i <= 5; i++)
			{
				UICard card = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "Content/SequenceWidget/Card" + i + "/UICard");
				// Card1 to Card5 take cardUnits[0] to cardUnits[4], so the list needs at least
				// five entries.
				card.Init(cardUnits[i - 1]);
				cards.Add(card);
			}
			
			// Playing on layer 0 at normalized time 0 holds both animators at the start of IdleOff
			// until OnVisible runs.
			contentAnimator.Play("IdleOff", 0, 0);
			sweetenerAnimator.Play("IdleOff", 0, 0);
		}

		private void OnBossImageLoaded(SpriteManager.SpriteProxy spriteProxy)
		{
			// Dispose sets bossImage to null, so a sprite that arrives after disposal is ignored.
			// Only the boss image is resized to its native size.
			if(bossImage != null)
			{
				bossImage.sprite = spriteProxy.Sprite;
				bossImage.SetNativeSize();
				bossImage.enabled = true;
			}
		}

		private void OnBackgroundImageLoaded(SpriteManager.SpriteProxy spriteProxy)
		{
			if(backgroundImage != null)
			{
				backgroundImage.sprite = spriteProxy.Sprite;
				backgroundImage.enabled = true;
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			for(int i = 0; i < cards.Count; i++)
			{
				cards[i].Dispose();
			}

			cards.Clear();

			if(bossImage != null)
			{
				bossImage.sprite = null;
				bossImage = null;
			}

			if(bossSpriteProxy != null)
			{
				SpriteManager.FreeSprite(bossSpriteProxy);
			}

			if(backgroundImage != null)
			{
				backgroundImage.sprite = null;
				backgroundImage = null;
			}

			if(backgroundSpriteProxy != null)
			{
				SpriteManager.FreeSprite(backgroundSpriteProxy);
			}

			if(contentAnimEventDispatcher != null)
			{
				// Unsubscribing stops further animator events from reaching this disposed screen.
				contentAnimEventDispatcher.AnimatorEvent -= OnAnimationEvent;
			}
		}

		private void OnAnimationEvent(string eventName)
		{
			switch(eventName)
			{
			case "entered":
				contentAnimator.Play(battleResultVO.WonBattle ? "Success" : "Fail", 0, 0);
				sweetenerAnimator.Play("Enter", 0, 0);
				
				if(battleResultVO.WonBattle)
					AudioManager.PlayAudio("ID_WIN_STINGER");
				else
					AudioManager.PlayAudio("ID_LOSE_STINGER");
				break;
			case "complete":
				// OnComplete runs after a delay of 1 through DelayedCallController, which leaves
				// the result on screen before the post-game state.
				DelayedCallController.DelayCall(1, OnComplete);
				break;
			default:
				// Any other animator event name is passed to AudioManager as an audio id.
				AudioManager.PlayAudio(eventName);
				break;
			}
		}

		private void OnComplete()
		{
			GameStateController.Instance.ShowPostGameState(battleResultVO, false);
		}

		public void OnVisible()
		{
			contentAnimator.Play("Enter", 0, 0);
		}
	}
}
