/*
 * Shows a glow coloured by the unit's affinity when the unit is ready to promote. Init finds the
 * four child images every time it is called, turns them all off and plays IdleOff. For a ready
 * unit it then turns on the one image matching the unit's affinity and plays Idle. A null unit, or
 * one not ready, leaves everything off.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    public class PromotionHighlightHandler : MonoBehaviour
    {
        // Instances
        Image highlightNeutral;
        Image highlightPaper;
        Image highlightRock;
        Image highlightScissors;

        Animator highlightAnimator;

        Transform cachedTransform;

        /// <summary>
        /// Repeats the lookups on every call, so it needs no separate setup step. A missing
        /// animator or image is tolerated through the null checks below.
        /// </summary>
        public void Init(PlayerUnitVO playerUnitVO)
        {
            cachedTransform = transform;
            highlightAnimator = cachedTransform.GetComponent<Animator>();

            highlightNeutral = cachedTransform.FindChildComponent<Image>("Highlight_Neutral");
            highlightPaper = cachedTransform.FindChildComponent<Image>("Highlight_Paper");
            highlightRock = cachedTransform.FindChildComponent<Image>("Highlight_Rock");
            highlightScissors = cachedTransform.FindChildComponent<Image>("Highlight_Scissors");

            // Resets first, so a unit that is no longer ready to promote keeps no leftover glow
            // from an earlier call.
            ToggleHighlights(false, false, false, false);

            if (highlightAnimator != null)
            {
                highlightAnimator.Play(Animator.StringToHash("IdleOff"), 0, 0.0f);
            }

            if (playerUnitVO != null && playerUnitVO.IsReadyToPromote)
            {
                ToggleHighlights(playerUnitVO.PlayerUnitDef.AffinityGroup);

                if (highlightAnimator != null)
                {
                    highlightAnimator.Play(Animator.StringToHash("Idle"), 0, 0.0f);
                }
            }
        }

        /// <summary>
        /// Clears the sprites and drops the references; a later Init finds the images again.
        /// </summary>
        public void Dispose()
        {
            if (highlightNeutral != null)
            {
                highlightNeutral.sprite = null;
                highlightNeutral = null;
            }

            if (highlightPaper != null)
            {
                highlightPaper.sprite = null;
                highlightPaper = null;
            }

            if (highlightRock != null)
            {
                highlightRock.sprite = null;
                highlightRock = null;
            }

            if (highlightScissors != null)
            {
                highlightScissors.sprite = null;
                highlightScissors = null;
            }
        }

        /// <summary>
        /// Exactly one image is shown per affinity, and None uses the neutral image. Any other
        /// affinity value shows no image.
        /// </summary>
        void ToggleHighlights(AffinityGroups affinity)
        {
            switch (affinity)
            {
                case AffinityGroups.None:
                    ToggleHighlights(true, false, false, false);
                    break;

                case AffinityGroups.Paper:
                    ToggleHighlights(false, true, false, false);
                    break;

                case AffinityGroups.Rock:
                    ToggleHighlights(false, false, true, false);
                    break;

                case AffinityGroups.Scissors:
                    ToggleHighlights(false, false, false, true);
                    break;

                default:
                    ToggleHighlights(false, false, false, false);
                    break;
            }
        }

        /// <summary>
        /// These tests use the UnityEngine.Object bool conversion, which is false for a null or
        /// destroyed object.
        /// </summary>
        void ToggleHighlights(bool neutral, bool paper, bool rock, bool scissors)
        {
            if (highlightNeutral)
            {
                highlightNeutral.gameObject.SetActive(neutral);
            }

            if (highlightPaper)
            {
                highlightPaper.gameObject.SetActive(paper);
            }

            if (highlightRock)
            {
                highlightRock.gameObject.SetActive(rock);
            }

            if (highlightScissors)
            {
                highlightScissors.gameObject.SetActive(scissors);
            }
        }
    }
}
