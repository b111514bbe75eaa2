/*
 * Runs the chip mastery reward sequence. Initialize wires up the child widgets and animator
 * events, and BeginSequence resets the meter and plays the Enter animation. From there, animator
 * events drive the flow: with extra chips, fifteen chip icons fly along a curved path from the
 * boost icon to the chipstack, and the first arrival starts the meter label tween. When that tween
 * finishes, either the reward is revealed or the Tease animation plays. Tease ends by invoking
 * ChipMasteryComplete, while a granted reward ends by showing the tap-to-continue button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Client.GameStates.Battle
{
    public class ChipMasteryView : MonoBehaviour
    {
        /// <summary>
        /// Dispose sets all four delegates to null, so the owner must assign them again before
        /// reusing this view.
        /// </summary>
        public System.Action<System.Action> TopHudCoinLabelUpdate;
        public System.Action<System.Action> TopHudCrateLabelUpdate;
        public System.Action<int> ChipMasteryChipLabelUpdate;
        public System.Action ChipMasteryComplete;

        /// <summary>
        /// Seconds the meter label takes to tween to a new value; passed to the label in
        /// Initialize.
        /// </summary>
        float sliderValueTweenTime = 1.2f;
        /// <summary>
        /// Seconds after the first chip lands before the reward reveal sound plays.
        /// </summary>
        float rewardRevealSoundStartDelay = 0.6f;

        ChipMasteryModel chipMasteryModel;

        Transform cachedTransform;
        Animator animator;
        AnimatorEventDispatcher chipMasteryAnimatorEventDispatcher;
        DALVEROParticleAnimator particleAnimator;

        Slider chipCountSlider;
        TweeningPercentageTextMesh accumulatedChipsLabel;

        RectTransform boostChipsIcon;

        RectTransformTweener rewardIconTweener;

        Button tapToContinueButton;

        /// <summary>
        /// Set for each sequence in BeginSequence; selects the black chipstack icon, the black chip
        /// sprite and the black fountain effect.
        /// </summary>
        bool useBlackChip;

        /// <summary>
        /// Must run before BeginSequence. It caches children by path under this object and hooks
        /// the label and animator events that drive the sequence. The label starts at the initial
        /// chip count out of the mastery requirement, and every value it reports during a tween is
        /// copied into the slider, so the label and slider move together.
        /// </summary>
        public void Initialize(ChipMasteryModel chipMasteryModel)
        {
            this.chipMasteryModel = chipMasteryModel;

            cachedTransform = transform;

            chipCountSlider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "Content/Meter/Fill");

            accumulatedChipsLabel = GameObjectUtils.FindChildComponent<TweeningPercentageTextMesh>(cachedTransform, "Content/Meter/Text");
            accumulatedChipsLabel.Init(sliderValueTweenTime, chipMasteryModel.InitialAccumulatedExtraChips, chipMasteryModel.ChipsRequiredForMastery, false);
            accumulatedChipsLabel.OnUpdate += UpdateChipCountSlider;

            animator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content");

            chipMasteryAnimatorEventDispatcher = animator.gameObject.GetComponent<AnimatorEventDispatcher>();
            chipMasteryAnimatorEventDispatcher.AnimatorEvent += OnAnimatorEvent;

            particleAnimator = GameObjectUtils.FindChildComponent<DALVEROParticleAnimator>(cachedTransform, "Content");

            tapToContinueButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/TapToContinue");
        }

        /// <summary>
        /// Detaches every handler added by Initialize or OnFirstChipArrived; removing Complete
        /// covers a sequence torn down while the meter tween is still running.
        /// </summary>
        public void Dispose()
        {
            chipMasteryAnimatorEventDispatcher.AnimatorEvent -= OnAnimatorEvent;
            accumulatedChipsLabel.OnUpdate -= UpdateChipCountSlider;
            accumulatedChipsLabel.Complete -= OnBoostChipsTweenedToMasteryUI;

            TopHudCoinLabelUpdate = null;
            TopHudCrateLabelUpdate = null;
            ChipMasteryChipLabelUpdate = null;
            ChipMasteryComplete = null;
        }

        /// <summary>
        /// Sets the slider range to 0..ChipsRequiredForMastery, so the slider value is a raw chip
        /// count rather than a fraction. The label and slider are reset to the initial count before
        /// Enter plays, and the completion event of Enter continues the sequence.
        /// </summary>
        public void BeginSequence(RectTransform boostChipsIcon, RectTransform topHudCoinIcon, RectTransform topHudCrateIcon, bool useBlackChip)
        {
            this.boostChipsIcon = boostChipsIcon;
            this.useBlackChip = useBlackChip;

            cachedTransform.FindChild("Content/Chipstack/ChipstackIcon").gameObject.SetActive(!useBlackChip);
            cachedTransform.FindChild("Content/Chipstack/ChipstackIcon_Black").gameObject.SetActive(useBlackChip);

            chipCountSlider.minValue = 0;
            chipCountSlider.maxValue = chipMasteryModel.ChipsRequiredForMastery;

            accumulatedChipsLabel.Text = Localization.Get("percentage", new StringList { chipMasteryModel.InitialAccumulatedExtraChips.ToString(), chipMasteryModel.ChipsRequiredForMasteryString });
            UpdateChipCountSlider(chipMasteryModel.InitialAccumulatedExtraChips);

            PlayAnimation("Enter");

            AudioManager.PlayAudio("ID_WHOOSH_1");
        }

        void UpdateChipCountSlider(int chipValue)
        {
            chipCountSlider.value = chipValue;
        }

        #region Animator Events
        /// <summary>
        /// Animation events set the order: Enter completes, then either chips fly or Tease plays
        /// after 0.5 s; Tease completing ends the sequence 0.5 s later; GrantReward completing
        /// shows the tap-to-continue button. Other event names are ignored.
        /// </summary>
        void OnAnimatorEvent(string data)
        {
            switch (data)
            {
                case "chip_mastery_enter_complete":

                    if (!chipMasteryModel.PlayerHasExtraChips())
                    {
                        StartCoroutine(DelayedPlayAnimation("Tease", 0.5f));
                    }
                    else 
                    {
                        TweenBoostChipsToMasteryUI();
                    }
                    break;
                case "chip_mastery_tease_complete":
                    DelayedCallController.DelayCall(0.5f, SequenceComplete);
                    break;
                case "chip_mastery_reward_grant_complete":
                    EnableTapToContinueButton(true);
                    break;
            }
        }
        #endregion

        #region Hard-Coded Chip Travel
        /// <summary>
        /// Spawns 15 chip icons at the boost icon and tweens each one to the chipstack, each
        /// delayed by a further 0.08 s, so the last chip starts 14 × 0.08 = 1.12 s after the first.
        /// </summary>
        void TweenBoostChipsToMasteryUI()
        {
            Vector3 chipsTopTargetPosition = cachedTransform.FindChild("Content/Chipstack").position;

            int numChips = 15;
            int minScale = 85;
            int maxScale = 58;
            float delayInterval = 0.08f;
            int tweenTime = 215;

            Vector3 iconSize = new Vector2(21, 15);
            Vector3 iconPivot = new Vector2(.5f, .5f);
            
            // All chips share one path: QuadBez.Interp sampled at t = 0, 0.1 … 0.9 between the
            // boost icon and the chipstack, with a third point at the boost icon's x and 10 units
            // above the chipstack.
            int numUnitChipRibbonPoints = 10;
            Vector3 chipRibbonPoint = new Vector3(boostChipsIcon.position.x, chipsTopTargetPosition.y + 10f, chipsTopTargetPosition.z);
            Vector3[] points = new Vector3[numUnitChipRibbonPoints];
            for (int i = 0; i < numUnitChipRibbonPoints; i++)
            {
                points[i] = QuadBez.Interp(boostChipsIcon.position, chipsTopTargetPosition, chipRibbonPoint, (float)i / (float)numUnitChipRibbonPoints);
            }

            for (int i = 0; i < numChips; i++)
            {
                var tweener = ObjectManager.Instantiate("UI/Misc/PokerChipIcon").GetComponent<RectTransformTweener>();
                if (useBlackChip)
                {
                    // Black chips swap in the black sprite; otherwise the prefab keeps its own
                    // sprite.
                    tweener.GetComponent<Image>().sprite = ResourceManager<Sprite>.LoadAndGet("UI/Battle/ChipSprites/icon_chip_black");
                }
                // The chip is parented under this view before its transform is reset, so the size,
                // pivot and start position that follow apply within this canvas.
                tweener.RectTransform.SetParent(transform);
                GameObjectUtils.ResetTransform(tweener.gameObject);
                tweener.RectTransform.sizeDelta = iconSize;
                tweener.RectTransform.pivot = iconPivot;
                tweener.RectTransform.position = boostChipsIcon.position;

                RectTransformTweener.TweenCompleteDelegate callback = null;
                // Only the first chip resets the chip label to 0 when spawned and gets the
                // callback that starts the meter tween; it has zero delay, so it starts first.
                if (i == 0)
                {
                    if (ChipMasteryChipLabelUpdate != null)
                    {
                        ChipMasteryChipLabelUpdate(0);
                    }

                    callback = OnFirstChipArrived;
                }
                else
                {
                    callback = OnChipArrived;
                }

                tweener.TweenTo(chipsTopTargetPosition, false, 1, 0, tweenTime, true, i * delayInterval, iTween.EaseType.easeInSine, minScale, maxScale, callback, points);
            }
        }

        /// <summary>
        /// Every chip, the first included, is destroyed on arrival and triggers a fountain burst in
        /// the matching chip color plus a random bet sound.
        /// </summary>
        void OnChipArrived(RectTransformTweener tweener)
        {
            Destroy(tweener.gameObject);

            string fountainFX = useBlackChip ? "FX_ChipFountain_Black" : "FX_ChipFountain";

            particleAnimator.PlayParticeSystem(fountainFX);
            AudioManager.PlayRandomAudio("GID_BET_MORE_BUTTON");
        }

        /// <summary>
        /// The meter starts filling as soon as the first chip lands, while the rest are still
        /// flying. The Complete handler is attached before the tween starts so it is in place when
        /// the tween finishes. The reveal sound is scheduled 0.6 s later, only when a reward will
        /// be granted.
        /// </summary>
        void OnFirstChipArrived(RectTransformTweener tweener)
        {
            OnChipArrived(tweener);

            accumulatedChipsLabel.Complete += OnBoostChipsTweenedToMasteryUI;
            accumulatedChipsLabel.TweenToValue(chipMasteryModel.FinalAccumulatedExtraChips);

            if (chipMasteryModel.ShouldGrantReward())
            {
                StartCoroutine(DelayedPlayAudio("ID_CARD_REVEAL", rewardRevealSoundStartDelay));
            }
        }
        #endregion

        /// <summary>
        /// Detaches itself first, so it runs once per sequence. With a reward, it shows the reward
        /// icon child named after RewardType (skipped if no such child exists), sets the quantity
        /// text, e.g. "+3" for a quantity of 3, and plays GrantReward. Without a reward it plays
        /// Tease after 0.5 s, which in turn leads to SequenceComplete.
        /// </summary>
        void OnBoostChipsTweenedToMasteryUI()
        {
            accumulatedChipsLabel.Complete -= OnBoostChipsTweenedToMasteryUI;

            if (chipMasteryModel.ShouldGrantReward())
            {
                rewardIconTweener = GameObjectUtils.FindChildComponent<RectTransformTweener>(cachedTransform, "Content/RewardContainer/" + chipMasteryModel.RewardType.ToString());
                if (rewardIconTweener != null)
                {
                    rewardIconTweener.gameObject.SetActive(true);
                }

                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/RewardContainer/Value").text = "+" + chipMasteryModel.RewardQuantity;

                PlayAnimation("GrantReward");
            }            
            else
            {
                StartCoroutine(DelayedPlayAnimation("Tease", 0.5f));
            }
        }


        void PlayAnimation(string animation)
        {
            animator.Play(Animator.StringToHash(animation));
        }

        /// <summary>
        /// The 0.5 s Tease delay and the reward sound delay run as coroutines on this component, so
        /// they stop if this GameObject is deactivated first.
        /// </summary>
        IEnumerator DelayedPlayAnimation(string animation, float delay)
        {
            yield return new WaitForSeconds(delay);
            PlayAnimation(animation);
        }

        IEnumerator DelayedPlayAudio(string audioId, float delay)
        {
            yield return new WaitForSeconds(delay);
            AudioManager.PlayAudio(audioId);
        }

        /// <summary>
        /// Does nothing when Initialize found no TapToContinue button.
        /// </summary>
        public void EnableTapToContinueButton(bool enable)
        {
            if (tapToContinueButton != null)
            {
                tapToContinueButton.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// ChipMasteryComplete fires only here in this class, and it is reached only from the Tease
        /// completion event.
        /// </summary>
        void SequenceComplete()
        {
            if (ChipMasteryComplete != null)
            {
                ChipMasteryComplete();
            }
        }


    }
}
