/*
 * Shows the current bet as a stack of chips plus a tweened amount label, and plays the stack's win
 * and loss sequences. Init gathers the authored chips, clones more up to the cap and collects the
 * anchors. After that, UpdateBet adds or removes chips to match the model's bet, ChangeState gates
 * which Animator clip may play next, and Move slides the whole stack to the anchor for the current
 * card count. Win and loss run as callback chains: the top shown chip finishing one phase starts
 * the next, and the last phase resets every chip before calling the caller's callback. All of this
 * assumes shown chips form an unbroken run from index 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.Audio;

namespace Poker.Client.GameStates
{
    public class BetChipStack : MonoBehaviour
    {
        /// <summary>
        /// Animator state names played on layer 0; each must match a state in this object's
        /// controller.
        /// </summary>
        private const string STATE_ENTER = "BetStack_Enter";
        private const string STATE_EXIT = "BetStack_Exit";
        private const string STATE_IDLE_EMPTY = "BetStack_Idle";

        private const string STATE_ADD_FIRST_CHIP = "BetStack_AddFirstChip";
        private const string STATE_ADD_CHIP = "BetStack_AddChip";

        private const string STATE_WIN = "BetStack_Win";
        private const string STATE_EXIT_WIN = "BetStack_ExitWin";

        private const string STATE_LOSE = "BetStack_Lose";
        private const string STATE_EXIT_LOSE = "BetStack_ExitLose";

        /// <summary>
        /// Cap on shown chips, each standing for ten bet units. A bet of 1250 therefore shows 120
        /// chips, not 125.
        /// </summary>
        private const int MAX_CHIPS = 120;
        private const int VALUE_PER_CHIP = 10;

        /// <summary>
        /// Stored by ShowWinAnimation; each is cleared just before it is invoked, so it fires at
        /// most once per sequence.
        /// </summary>
        private Action winAnimationComplete;
        private Action winAnimationUpdateChipsCallback;

        private Action loseAnimationComplete;

        /// <summary>
        /// Stack positions for two to five cards, indexed by card count minus two.
        /// </summary>
        private List<RectTransform> anchors = new List<RectTransform>();
        private List<BetChip> chips = new List<BetChip>();

        private Animator animator;
    
        private TweeningIntegerTextMesh betAmountLabel;

        private RectTransform cachedRectTransform;

        private PokerModel pokerModel;

        /// <summary>
        /// None is, besides the three exit states, the only state from which Enter is accepted.
        /// </summary>
        private States currentState = States.None;

        /// <summary>
        /// Must run before any other member. Takes the authored chips "Chip000" to "Chip014" under
        /// "ChipStack", reads their spacing, clones the first chip until the list reaches the cap,
        /// and leaves the whole stack hidden until Show.
        /// </summary>
        public void Init(PokerModel pokerModel)
        {
            this.pokerModel = pokerModel;

            // get animator.
            cachedRectTransform = transform as RectTransform;
            animator = GetComponent<Animator>();

            // generate chips.
            RectTransform chipStack = GameObjectUtils.FindChildComponent<RectTransform>(cachedRectTransform, "ChipStack");
            if (chipStack != null)
            {
                chipStack.gameObject.SetActive(true);

                for (int chipIndex = 0; chipIndex < 15; ++chipIndex)
                {
                    BetChip chip = GameObjectUtils.FindChildComponent<BetChip>(chipStack, "Chip" + chipIndex.ToString("D3"));

                    chip.Initialize(chipIndex);
                    chips.Add(chip);

                    // Once the first two chips exist their spacing is known, and from then on
                    // these static values give every chip, authored or cloned, its rest height by
                    // index.
                    if (chipIndex == 1)
                    {
                        RectTransform firstChipRectTransform = chips[0].transform as RectTransform;
                        RectTransform secondChipRectTransform = chips[1].transform as RectTransform;
                        BetChip.FirstChipAnchoredPosition = firstChipRectTransform.anchoredPosition;
                        BetChip.PerChipOffset.y = secondChipRectTransform.anchoredPosition.y - BetChip.FirstChipAnchoredPosition.y;                        
                    }
                }

                // instantiate additional chips.
                for (int i = chips.Count - 1; i < MAX_CHIPS; ++i) 
                {
                    // Cloning chips[0] copies its Glow child, which the clone's Initialize needs.
                    GameObject instance = UnityEngine.Object.Instantiate(chips[0].gameObject) as GameObject;
                    BetChip betChip = instance.GetComponent<BetChip>();
                    betChip.Initialize(i);
                    instance.name = "Chip" + i.ToString("D3");
                    chips.Add(betChip);

                    // Reparenting and resetting the transform must come first, because the Reset
                    // inside InitializeInstantiatedVersion writes an anchored position that only
                    // has meaning under chipStack.
                    instance.transform.SetParent(chipStack);
                    GameObjectUtils.ResetTransform(instance);

                    betChip.InitializeInstantiatedVersion();
                }
            }

            // get bet amount label.
            betAmountLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedRectTransform, "BetAmount");
            betAmountLabel.Init(0.5f, 0, false);

            // get anchors.
            anchors.Add(GameObjectUtils.FindChildComponent<RectTransform>(cachedRectTransform.parent, "BetStackAnchorContainer/TwoCard"));
            anchors.Add(GameObjectUtils.FindChildComponent<RectTransform>(cachedRectTransform.parent, "BetStackAnchorContainer/ThreeCard"));
            anchors.Add(GameObjectUtils.FindChildComponent<RectTransform>(cachedRectTransform.parent, "BetStackAnchorContainer/FourCard"));
            anchors.Add(GameObjectUtils.FindChildComponent<RectTransform>(cachedRectTransform.parent, "BetStackAnchorContainer/FiveCard"));

            gameObject.SetActive(false);
        }

        public void Dispose()
        {
            anchors = null;
        }

        /// <summary>
        /// Plays the enter clip from the first anchor. It has no effect unless the stack is hidden
        /// or exiting.
        /// </summary>
        public void Show(bool animate)
        {
            ChangeState(States.Enter);
        }

        /// <summary>
        /// Moves on to the empty idle clip, which is accepted only from Enter, AddFirstChip or
        /// AddSubsequentChip.
        /// </summary>
        public void OnEnterPlayed()
        {
            ChangeState(States.Idle_Empty);
        }

        /// <summary>
        /// Can only switch every chip to the black sprite; a false flag leaves the current sprites
        /// as they are.
        /// </summary>
        public void UpdateChipStyle(bool useBlack)
        {
            if (useBlack == false
            || chips == null 
            || chips.Count == 0)
            {
                return;
            }
            
            Sprite sprite = ResourceManager<Sprite>.LoadAndGet("UI/Battle/ChipSprites/icon_chip_black");
            
            for (int i = 0; i < chips.Count; ++i)
            {
                chips[i].SetSprite(sprite);
            }
        }

        /// <summary>
        /// Picks the exit clip that matches the current clip, so a stack left in Win or Lose plays
        /// its own exit.
        /// </summary>
        public void Hide(bool animate)
        {
            switch (currentState)
            {
                case States.Win:
                    ChangeState(States.ExitWin);
                    break;
                case States.Lose:
                    ChangeState(States.ExitLose);
                    break;
                default:
                    ChangeState(States.Exit);
                    break;
            }
        }

        /// <summary>
        /// Each case accepts only certain current states. A rejected change returns early and
        /// leaves both currentState and the playing clip untouched, while an accepted change
        /// restarts its clip from time zero.
        /// </summary>
        private void ChangeState(States state)
        {
            switch (state)
            {
                case States.Enter:
                {
                    if (currentState != States.Exit
                        && currentState != States.ExitWin
                        && currentState != States.ExitLose
                        && currentState != States.None)
                    {
                        return;
                    }
                    // set initial data.  
                    cachedRectTransform.anchoredPosition = anchors[0].anchoredPosition;

                    if (gameObject.activeSelf == false)
                    {
                        gameObject.SetActive(true);
                    }
                    animator.Play(STATE_ENTER, 0, 0.0f);
                    break;
                }
                case States.Exit:
                {
                    if (currentState != States.Enter
                        && currentState != States.Idle_Empty
                        && currentState != States.AddFirstChip
                        && currentState != States.AddSubsequentChip)                
                    {
                        return;
                    }
                    animator.Play(STATE_EXIT, 0, 0.0f);
                    break;
                }
                case States.Idle_Empty:
                {
                    if (currentState != States.Enter
                        && currentState != States.AddFirstChip
                        && currentState != States.AddSubsequentChip)    
                    {
                        return;
                    }
                    animator.Play(STATE_IDLE_EMPTY, 0, 0.0f);
                    break;
                }
                case States.AddFirstChip:
                {
                    if (currentState != States.Enter
                        && currentState != States.Idle_Empty)
                    {
                        return;
                    }
                    animator.Play(STATE_ADD_FIRST_CHIP, 0, 0.0f);
                    break;
                }
                case States.AddSubsequentChip:
                {
                    // Accepted only from AddFirstChip, so a raise while already in
                    // AddSubsequentChip does not restart the clip and the state stays the same.
                    if (currentState != States.AddFirstChip)
                    {
                        return;
                    }
                    animator.Play(STATE_ADD_CHIP, 0, 0.0f);
                    break;
                }
                case States.Win:
                {
                    // Win and Lose are accepted only from the add states, so the stack must have
                    // entered an add clip in this round.
                    if (currentState != States.AddFirstChip
                        && currentState != States.AddSubsequentChip)    
                    {
                        return;
                    }
                    AudioManager.PlayAudio("ID_COINDROP_2", 0.0f);
                    animator.Play(STATE_WIN, 0, 0.0f);
                    break;
                }
                case States.ExitWin:
                {
                    if (currentState != States.Win)
                    {
                        return;
                    }
                    animator.Play(STATE_EXIT_WIN, 0, 0.0f);
                    break;
                }
                case States.Lose:
                {
                    if (currentState != States.AddFirstChip
                        && currentState != States.AddSubsequentChip)    
                    {
                        return;
                    }
                    AudioManager.PlayAudio("ID_COINDROP_1", 0.0f);
                    animator.Play(STATE_LOSE, 0, 0.0f);
                    break;
                }
                case States.ExitLose:
                {
                    if (currentState != States.Lose)
                    {
                        return;
                    }
                    animator.Play(STATE_EXIT_LOSE, 0, 0.0f);
                    break;
                }
            }

            // Reached only when the case above accepted the change.
            currentState = state;
        }

        /// <summary>
        /// Always tweens the label. When the bet differs from LastBetAmount it also picks a clip (a
        /// zero bet goes to empty idle, a first bet from zero to first chip, anything else to
        /// subsequent chip) and syncs the chips to bet / VALUE_PER_CHIP, clamped to 0..MAX_CHIPS.
        /// </summary>
        public void UpdateBet()
        {
            betAmountLabel.TweenToValue(pokerModel.CurrentBet);

            if (pokerModel.CurrentBet == pokerModel.LastBetAmount)
            {
                return;
            }

            // update animator state.
            if (pokerModel.CurrentBet == 0)
            {
                ChangeState(States.Idle_Empty);
            }
            else if (pokerModel.LastBetAmount == 0)
            {
                ChangeState(States.AddFirstChip);
            }
            else
            {
                ChangeState(States.AddSubsequentChip);
            }

            // chip management.
            int chipCount = Mathf.Clamp(pokerModel.CurrentBet / VALUE_PER_CHIP, 0, MAX_CHIPS);
            // Example: as the bet rises from 20 to 50, chips 0 and 1 are already added, so chips
            // 2, 3 and 4 animate in with delays 0, 0.06 and 0.12. Only chips that actually animate
            // in advance the delay. When the bet falls from 50 to 20, chips 2 to 4 are removed at
            // once.
            float maxDelay = 0.06f;
            float romdomDelay = 0.0f;

            for (int i = 0; i < chips.Count; ++i)
            {
                if (i < chipCount)
                {
                    if (chips[i].Added == false)
                    {
                        chips[i].AnimateAdd(romdomDelay);
                        romdomDelay += maxDelay;
                    }
                }
                else
                {
                    if (chips[i].Added)
                    {
                        chips[i].AnimateRemove();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the earned chips on top of the current bet, one chip per ten earned and at least
        /// one, each staggered by a configurable delay. The last of them calls OnChipsEarnedShown,
        /// which starts the jump, and with nothing earned the jump starts at once. The label tweens
        /// to totalChips straight away, apart from the chips.
        /// </summary>
        public void ShowWinAnimation(int chipsEarned, int totalChips, Action completeCallback, Action animateChipsCallback)
        {
            winAnimationComplete = completeCallback;
            winAnimationUpdateChipsCallback = animateChipsCallback;

            if (chipsEarned == 0)
            {
                OnChipsEarnedShown();
            }
            else
            {
                float perChipDelay = GameSettings.GetFloat("Poker", "bet_win_per_chip_add_delay", 0.02f);
                float delay = 0.0f;
                // Example: a bet of 30 with 25 earned gives startIndex 3 and addCount 2, so chips
                // 3 and 4 drop in and chip 4 carries the callback.
                int startIndex = Mathf.Clamp(pokerModel.CurrentBet / VALUE_PER_CHIP, 0, MAX_CHIPS);
                int addCount = Mathf.Max(chipsEarned / VALUE_PER_CHIP, 1);
                int endIndex = startIndex + addCount;	                
                for (int i = startIndex; i < endIndex; ++i)
                {
                    if (i >= chips.Count)
                    {
                        break;
                    }

                    Action onCompleteAction = null;
                    // If the run would go past the end of the list, the final chip carries the
                    // callback instead, so the chain still continues.
                    if (i == chips.Count - 1 || i == endIndex - 1)
                    {
                        onCompleteAction = OnChipsEarnedShown;
                    }
                    chips[i].AnimateWinAdd(delay, onCompleteAction);
                    delay += perChipDelay;
                }
            }

            betAmountLabel.TweenToValue(totalChips);
        }

        /// <summary>
        /// Enters Win and lifts every shown chip. The callback goes to the top chip of the run,
        /// which is the one whose next neighbour isn't added, or the last chip. Checking i ==
        /// chips.Count - 1 first keeps chips[i + 1] in range.
        /// </summary>
        private void OnChipsEarnedShown()
        {
            ChangeState(States.Win);

            for (int i = 0; i < chips.Count; ++i)
            {
                Action onCompleteAction = null;
                if (i == chips.Count - 1 || chips[i + 1].Added == false)
                {
                    onCompleteAction = OnChipsWonJumpAnimationComplete;
                }

                if (chips[i].Added)
                {
                    chips[i].AnimatePreWinJump(onCompleteAction);
                }
            }
        }

        /// <summary>
        /// Calls the caller's chip-update callback once, then drops the shown chips bottom to top.
        /// Each chip's delay grows by a random 0 to 0.008 s, and the label tweens to zero at the
        /// same time. The top chip's fall ends the sequence.
        /// </summary>
        private void OnChipsWonJumpAnimationComplete()
        {
            if (winAnimationUpdateChipsCallback != null)
            {
                Action localUpdateChipsAction = winAnimationUpdateChipsCallback;
                winAnimationUpdateChipsCallback = null;

                localUpdateChipsAction();
            }

            float randomDelayFrom = 0.0f;
            float randomDelayTo = 0.008f;
            float delay = 0.0f;
            for (int i = 0; i < chips.Count; ++i)
            {
                Action onCompleteAction = null;
                if (i == chips.Count - 1 || chips[i + 1].Added == false)
                {
                    onCompleteAction = OnWinAnimationComplete;
                }
                if (chips[i].Added)
                {
                    chips[i].AnimateWin(delay, onCompleteAction);
                    delay += UnityEngine.Random.Range(randomDelayFrom, randomDelayTo);
                }
                else
                {
                    // The run is unbroken, so the first chip that isn't shown ends it.
                    break;
                }
            }

            betAmountLabel.TweenToValue(0);
        }

        /// <summary>
        /// The chips are reset before the caller's callback runs, so the caller sees an empty stack
        /// with a zero label.
        /// </summary>
        private void OnWinAnimationComplete()
        {
            ResetChips();

            if (winAnimationComplete != null)
            {
                Action localCompleteAction = winAnimationComplete;
                winAnimationComplete = null;

                localCompleteAction();
            }
        }

        /// <summary>
        /// Enters Lose and shakes every shown chip. After a configurable wait, 0.5 s by default, it
        /// scatters them, and the top chip's scatter finishes the sequence.
        /// </summary>
        public void ShowLoseAnimation(Action completeCallback)
        {
            ChangeState(States.Lose);

            loseAnimationComplete = completeCallback;

            foreach (BetChip chip in chips)
            {
                if (chip.Added)
                {
                    chip.BeginAnimateLoseVibrate(0);
                }
                else
                {
                    break;
                }
            }

            float vibrateTime = GameSettings.GetFloat("Poker", "bet_lose_stack_vibrate_time", 0.5f);
            // This wait is what ends the shaking, because AnimateLoss stops each chip's vibration
            // tweens before it scatters the chip.
            DelayedCallController.DelayCall(vibrateTime, () =>
            {
                float direction = 1.0f;
                for (int i = 0; i < chips.Count; ++i)
                {
                    Action onCompleteAction = null;
                    if (i == chips.Count - 1 || chips[i + 1].Added == false)
                    {
                        onCompleteAction = OnLoseAnimationComplete;
                    }
                    if (chips[i].Added)
                    {
                        chips[i].AnimateLoss(direction, onCompleteAction);
                        // Alternating the direction sends neighbouring chips to opposite sides: 1,
                        // -1, 1 and so on.
                        direction *= -1.0f;
                    }
                    else
                    {
                        break;
                    }
                }
            });
        }

        private void OnLoseAnimationComplete()
        {
            ResetChips();

            if (loseAnimationComplete != null)
            {
                Action localCompleteAction = loseAnimationComplete;
                loseAnimationComplete = null;

                localCompleteAction();
            }
        }

        /// <summary>
        /// Hides every chip, not only the shown run, and sets the label value directly instead of
        /// tweening it.
        /// </summary>
        private void ResetChips()
        {
            foreach (BetChip chip in chips)
            {
                chip.Reset();
            }

            betAmountLabel.CurrentValue = 0;
        }

        /// <summary>
        /// Slides the stack to the anchor for the card count; for example, 3 cards gives index 1,
        /// the ThreeCard anchor. Counts outside 2 to 5 leave the stack where it is. Any slide still
        /// running is stopped first, so a quick second change starts from the current spot.
        /// </summary>
        public void Move(int activeCardCount)
        {
            int anchorIndex = activeCardCount - 2;
            if (anchorIndex < 0 || anchorIndex >= anchors.Count)
            {
                return;
            }

            // stop anything currently happening.
            iTween.Stop(gameObject);

            // position animation.
            float time = 0.2f;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedRectTransform.anchoredPosition);
            hashtable.Add("to", anchors[anchorIndex].anchoredPosition);
            hashtable.Add("time", time);
            hashtable.Add("ease", iTween.EaseType.easeInOutSine);
            hashtable.Add("onupdate", "UpdateAnchoredPosition");
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// iTween calls this by name as the onupdate target of Move.
        /// </summary>
        private void UpdateAnchoredPosition(Vector2 anchoredPosition)
        {
            cachedRectTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Mirrors the Animator clips. ExitWin and ExitLose are the only exits ChangeState accepts
        /// from Win and Lose, which is why Hide chooses between them.
        /// </summary>
        private enum States
        {
            None = 0,
            Enter = 1,
            Exit = 2,
            Idle_Empty = 3,
            AddFirstChip = 4,
            AddSubsequentChip = 5,
            Win = 6,
            ExitWin = 7,
            Lose = 8,
            ExitLose = 9,
        }
    }
}
