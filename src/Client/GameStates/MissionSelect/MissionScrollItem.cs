/*
 * Builds one row of the mission list from a MissionDef and drives its intro animation, first-time
 * tip and click. Init must run first: it caches the transform, fills the row's texts, colour
 * toggles and mastery chip, and hides the row when it should animate in. The owner then calls
 * TryPlayNewAnimation, which either reveals the row after a short delay or goes straight to the
 * tip check. OnClicked completes the pending tip event before handing the row back through the
 * callback stored by Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Poker.Client;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Core;
using TMPro;

namespace Poker.Client.GameStates.MissionSelect
{
	public class MissionScrollItem : MonoBehaviour
	{
		//components:
		Action<MissionScrollItem> missionSelectedCallback;

		//data:
		MissionDef missionDef;
		/// <summary>
		/// True only when the caller asked for it, the mission belongs to a Normal set and the
		/// player model still marks it new.
		/// </summary>
		bool playNewAnimation;

		/// <summary>
		/// Set from InitialChipDelta being positive; it only changes the sprite of an earned
		/// mastery chip.
		/// </summary>
		bool useBlackChip;

		//cache:
		Transform cachedTransform;

		#region Init

		/// <summary>
		/// Every later method depends on cachedTransform, which is only assigned here.
		/// </summary>
		public void Init(MissionDef missionDef, Action<MissionScrollItem> missionSelectedCallback, int missionDefOrder, bool currentProgressionMission, bool playNewAnimation)
		{
			this.missionDef = missionDef;
			this.missionSelectedCallback = missionSelectedCallback;

			cachedTransform = this.transform;

			if (!string.IsNullOrEmpty(missionDef.MissionSetDef.MissionItemHexColor))
			{
				Image backing = cachedTransform.FindChildComponent<Image>("Content/Backing");
				if (backing != null) backing.color = ColorUtils.HexToColor(missionDef.MissionSetDef.MissionItemHexColor);
			}

			cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/TitleContainer/Title").text = missionDef.Name;
			// The wave count is passed as the single argument of the localized "waves_count"
			// string.
			cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/Layout/Waves").text = Localization.Get("waves_count", new StringList() { missionDef.WaveCount.ToString() });

			this.useBlackChip = PlayerModel.Instance.InitialChipDelta > 0;

			if (missionDef.MissionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Normal)
			{
				// For example, missionDefOrder 3 and MissionIndex 2 give the label "3-2"; other
				// set types hide the label instead.
				cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/TitleContainer/Number").text = missionDefOrder.ToString() + "-" + missionDef.MissionIndex.ToString();
			}
			else
			{
				cachedTransform.FindChild("Content/TitleContainer/Number").gameObject.SetActive(false);
			}

			this.playNewAnimation = playNewAnimation && missionDef.MissionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Normal && PlayerModel.Instance.IsMissionNew(missionDef.Id);

			if (currentProgressionMission)
			{
				cachedTransform.FindChild("Content/Indicator").gameObject.SetActive(true);
				PlayAnimation("IdleActive");
			}
			else
			{
				PlayAnimation("Idle");
				cachedTransform.FindChild("Content/Indicator").gameObject.SetActive(false);
			}

			// Each colour toggle is shown only when its group is in ActiveAffinityGroups: Rock
			// turns on Red, Scissors Green, Paper Blue.
			cachedTransform.FindChild("Content/Layout/Red").gameObject.SetActive(Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Rock) != -1);
			cachedTransform.FindChild("Content/Layout/Green").gameObject.SetActive(Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Scissors) != -1);
			cachedTransform.FindChild("Content/Layout/Blue").gameObject.SetActive(Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Paper) != -1);

			ChipMasteryDef chipMasteryDef = MissionManager.GetChipMasteryDef(missionDef.Id);
			int chipMasterChipCount = PlayerModel.Instance.GetChipMasterChipCount(missionDef.Id);

			// Three cases: an invalid mastery def hides the icon, a count at or above
			// ChipsRequired shows On (for example 3 of 3), and anything lower shows Off.
			if (!ChipMasteryManager.IsChipMasteryValid(chipMasteryDef))
			{
				cachedTransform.FindChild("Content/Layout/ChipMasteryIcon").gameObject.SetActive(false);
			}
			else if (chipMasterChipCount >= chipMasteryDef.ChipsRequired)
			{
				GameObject chipOn = cachedTransform.FindChild("Content/Layout/ChipMasteryIcon/On").gameObject;
				chipOn.SetActive(true);
				cachedTransform.FindChild("Content/Layout/ChipMasteryIcon/Off").gameObject.SetActive(false);
				
				if (useBlackChip)
					chipOn.transform.FindChild("Chip").GetComponent<Image>().sprite = ResourceManager<Sprite>.LoadAndGet("UI/Battle/ChipSprites/icon_chip_black");
			}
			else
			{
				cachedTransform.FindChild("Content/Layout/ChipMasteryIcon/Off").gameObject.SetActive(true);
				cachedTransform.FindChild("Content/Layout/ChipMasteryIcon/On").gameObject.SetActive(false);
			}

			// The row starts hidden so it cannot be seen before its Enter animation.
			if (this.playNewAnimation)
			{
				this.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// When animating, the tip check is left to OnNewNewAnimationComplete rather than run here.
		/// </summary>
		public void TryPlayNewAnimation()
		{
			if (playNewAnimation)
			{
				DelayedCallController.DelayCall(.1f, OnDelayedPlayNewAnimationComplete);
			}
			else
			{
				TryShowSecondMissionFTUE();
			}
		}

		public void EnableInteractibility(bool enabled)
		{
			Button[] buttons = cachedTransform.GetAllComponentsInChildren<Button>();
			foreach (Button button in buttons)
				button.interactable = enabled;
		}

		void OnDelayedPlayNewAnimationComplete()
		{
			// Unity reports a destroyed object as null, so a row removed during the 0.1 second
			// delay is skipped.
			if (this.gameObject == null)
				return;

			this.gameObject.SetActive(true);
			PlayAnimation("Enter");
			AudioManager.PlayAudio("ID_WHOOSH_1", 0f);
		}

		void PlayAnimation(string animation)
		{
			// Restarts the named state on layer 0 from normalized time 0, even if it is already
			// playing.
			cachedTransform.GetComponent<Animator>().Play(Animator.StringToHash(animation), 0, 0);
		}

		void OnNewNewAnimationComplete()
		{
			TryShowSecondMissionFTUE();
		}

		void TryShowSecondMissionFTUE()
		{
			//if this is the next mission FTUE, do it now!
			if (FTUEManager.CheckEvent("FTUE_SELECT_SECOND_MISSION", false))
			{
				FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_SELECT_SECOND_MISSION");
				// Only the row whose mission id matches the event's "mission_id" data shows the
				// tip; a missing id falls back to an empty string.
				if (ftueEvent != null && this.missionDef.Id == ftueEvent.GetActionDataString("mission_id", string.Empty))
				{
					RectTransform rectTransform = this.transform as RectTransform;
					int tipWidth = ftueEvent.GetActionDataInt("tip_size", 250);
					FTUETip.Sides tipSide = EnumUtils.StringToEnum<FTUETip.Sides>(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);

					// The tip is anchored at the row's position converted to screen space through
					// the UI camera, with defaults of width 250, side Top and no hand tap.
					FTUETip.Show(UIContainer.Instance.UICamera.WorldToScreenPoint(rectTransform.position), tipWidth, tipSide, ftueEvent.BodyStringId, ftueEvent.GetActionDataBool("show_hand_tap", false));

					//make sure the content button is interactable for the ftue!
					rectTransform.FindChildComponent<Button>("Content").interactable = true;
				}
			}
		}

		/// <summary>
		/// After this, clicks still complete a pending tip event but reach no callback.
		/// </summary>
		public void Dispose()
		{
			missionSelectedCallback = null;
		}

		public void OnClicked()
		{
			// Any row clicked while the event is pending completes it, not only the row that shows
			// the tip.
			if (FTUEManager.CheckEvent("FTUE_SELECT_SECOND_MISSION", false))
			{
				FTUETip.Hide();
				FTUEManager.MarkFTUEEventComplete("FTUE_SELECT_SECOND_MISSION");
			}

			if (missionSelectedCallback != null)
			{
				missionSelectedCallback(this);
			}
		}
		#endregion

		public MissionDef MissionDef
		{
			get { return missionDef; }
		}
	}
}
