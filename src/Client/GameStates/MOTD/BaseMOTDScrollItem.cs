/*
 * Base behaviour for one news (MOTD) card in a scroll list. Init stores the entry definition and
 * the click callback, and it loads a TMP shader once into a static field that subclasses apply to
 * their labels. InitCountdownTimer attaches a countdown to a label and records that label as the
 * key, which Dispose later uses to remove the countdown. MarkAsSeen logs a one-time view action,
 * and HandleCTAClick forwards the entry's CTA action and data to the callback and records an
 * analytics event.
 */
using System;
using Core;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Poker.Client.GameStates.MOTD
{
	public class BaseMOTDScrollItem : MonoBehaviour
	{
		#region Constants

		private const string LOG_CATEGORY = "Base MOTD Scroll Item";

		#endregion

		#region Variables

		protected MOTDEntryDef motdEntryDef;

		private bool hasBeenSeen;

		/// <summary>
		/// Set only when InitCountdownTimer actually creates a countdown, so Dispose removes
		/// nothing when no countdown exists.
		/// </summary>
		private TextMeshProUGUI countdownKey = null;

		protected CTAClickedDelegate onCTAClicked;

        #endregion

        #region Shaders

        /// <summary>
        /// Static, so Shader.Find runs at most once for all cards, not once per card.
        /// </summary>
        protected static Shader textShader = null;

        #endregion

        #region Init  

        public virtual bool Init(MOTDEntryDef motdEntryDef, CTAClickedDelegate onCTAClicked)
		{
			this.motdEntryDef = motdEntryDef;
			this.onCTAClicked = onCTAClicked;

            if (textShader == null)
            {
                textShader = Shader.Find("TMPro/Mobile/Distance Field");
            }

			return true;
		}

        public virtual void Dispose()
        {
            if (countdownKey != null)
            {
                CountdownController.DestroyCountdown(countdownKey);
                countdownKey = null;
            }
		}

        #endregion

        #region Public Functions

		public bool HasBeenSeen
		{
			get
			{
				return hasBeenSeen;
			}
		}

		/// <summary>
		/// A card is tracked at most once per instance, stamped with server time, however often it
		/// scrolls into view.
		/// </summary>
		public void MarkAsSeen()
		{
			if (!hasBeenSeen)
			{
				LocalActionTracker.TrackAction(motdEntryDef.ID, ServerTimestampManager.Now);
				hasBeenSeen = true;
			}
		}

		#endregion

		#region Helper Functions
        
        /// <summary>
        /// If the calendar group or entry is active, the countdown runs to its end. If it is not
        /// active, it runs to its start, and endTime then holds the start time. When no date can be
        /// found, no countdown is created.
        /// </summary>
        protected void InitCountdownTimer(TextMeshProUGUI timerLabel, CountdownController.UpdateTimeDelegate updateCallback, CountdownController.CompleteDelegate completeCallback)
        {
            if (motdEntryDef != null && !string.IsNullOrEmpty(motdEntryDef.CountdownCalendarGroupOrEntryID))
            {
                DateTime endTime;
                if (CalendarEntryManager.IsActive(motdEntryDef.CountdownCalendarGroupOrEntryID))
                {
                    if (CalendarEntryManager.TryGetEndDateTime(motdEntryDef.CountdownCalendarGroupOrEntryID, out endTime))
                    {
                        countdownKey = timerLabel;
                        CountdownController.CreateCountdown(timerLabel, endTime, updateCallback, completeCallback);
                    }
                }
                else
                {
					if (CalendarEntryManager.TryGetStartDateTime(motdEntryDef.CountdownCalendarGroupOrEntryID, out endTime))
					{
						countdownKey = timerLabel;
						CountdownController.CreateCountdown(timerLabel, endTime, updateCallback, completeCallback);
                    }
                }
            }  
        }

        void OnDrawGizmos()
        {
            // Displaying the cached RectTransform.rect rectangle.
            RectTransformUtils.DrawCorners(transform as RectTransform, Color.yellow, 5f);
        }

		/// <summary>
		/// With no callback registered, the click does nothing and no analytics event is recorded.
		/// The event name ends with the entry ID and carries the player's level.
		/// </summary>
		protected void HandleCTAClick()
		{
			if (onCTAClicked != null)
			{
				onCTAClicked.Invoke(motdEntryDef.MOTDData["ctaaction"].str, motdEntryDef.MOTDData["ctadata"].str);

				GameEventTracker.RecordGameEventImmediate("gameplay.motdaction." + motdEntryDef.ID, "player level", PlayerModel.Instance.Level.ToString());
			}
		}

		#endregion

		#region Delegates

		public delegate void CTAClickedDelegate(string ctaAction, string ctaData);

		#endregion
	}
}
