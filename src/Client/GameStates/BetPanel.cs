/*
 * Runs the in-battle bet controls on top of a shared PokerModel. Init caches the four buttons and
 * picks the animator state suffix. Show, Hide and the bet handlers all depend on Init having run
 * first. Each bet handler changes the model by one BetAmount step with clamping, raises BetChanged
 * with the signed delta and calls UpdateView to refresh the buttons. OnDeal fires Deal first and
 * then reads the model to log one or two analytics events.
 */
using UnityEngine;
using UnityEngine.UI;

using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.Analytics;

namespace Poker.Client.GameStates
{
    public class BetPanel : MonoBehaviour
    {
		const string STATE_ENTER = "BetPanel_Enter";
		const string STATE_EXIT = "BetPanel_Exit";
		const string STATE_IDLE = "BetPanel_StaticIdle";

		public delegate void BetChangedDelegate(int delta);
		public event BetChangedDelegate BetChanged;
		public event System.Action Deal;

		/// <summary>
		/// Starts as null, so the state names are the plain ones such as "BetPanel_Enter"; after
		/// the "_NoBet" append they become, for example, "BetPanel_Enter_NoBet".
		/// </summary>
		string statePostfix;

		Button betMax;
		Button betLess;
		Button betMore;
		Button deal;

		Animator animator;
		PokerModel pokerModel;

		Transform cachedTransform;

		public void Init(PokerModel pokerModel)
		{
			this.pokerModel = pokerModel;

			cachedTransform = this.transform;

			// Every later use of these button fields checks for null first, so a container without
			// its button does not break the panel.
			betMax = Core.GameObjectUtils.FindChildComponent<Button>(cachedTransform, "BetMaxContainer/Button");
			betMore = Core.GameObjectUtils.FindChildComponent<Button>(cachedTransform, "BetMoreContainer/Button");
			betLess = Core.GameObjectUtils.FindChildComponent<Button>(cachedTransform, "BetLessContainer/Button");
			deal = Core.GameObjectUtils.FindChildComponent<Button>(cachedTransform, "DealButtonContainer/Button");

			// The requirement is read only here, so the chosen state set stays fixed until Init
			// runs again.
			if (!PlayerRequirementManager.CheckRequirement("enable_betting"))
			{
				statePostfix += "_NoBet";
			}

			animator = GetComponent<Animator>();
		}

		public void Dispose()
		{

		}

		public void Show()
		{
			UpdateView();
			// Passing normalized time 0 restarts the state from its start, even when it is already
			// playing.
			animator.Play(STATE_ENTER + statePostfix, 0, 0);
			AudioManager.PlayAudio("ID_WHOOSH_1");
		}

		public void Hide(bool animate)
		{
			if (animate)
			{
				animator.Play(STATE_EXIT + statePostfix, 0, 0);
				AudioManager.PlayAudio("ID_WHOOSH_1");
			}
			else
			{
				 // The non-animated path jumps straight to the idle state and plays no sound.
				 animator.Play(STATE_IDLE + statePostfix, 0, 0);
			}
		}

		void DisableAll()
		{
			if (betMax != null)
			{
				betMax.interactable = false;
			}

			if (betMore != null)
			{
				betMore.interactable = false;
			}

			if (betLess != null)
			{
				betLess.interactable = false;
			}

			if (deal != null)
			{
				deal.interactable = false;
			}
		}

		public void UpdateView()
		{
			//update button state
			if (betMax != null)
			{
				// Max and More share one rule: both are enabled while the bet is below MaxBet and
				// chips remain. Less is enabled whenever something is bet, and Deal is always
				// enabled.
				betMax.interactable = pokerModel.CurrentBet < pokerModel.MaxBet && pokerModel.ChipCount > 0;
			}

			if (betMore != null)
			{
				betMore.interactable = pokerModel.CurrentBet < pokerModel.MaxBet && pokerModel.ChipCount > 0;
			}

			if (betLess != null)
			{
				betLess.interactable = pokerModel.CurrentBet > 0;
			}

			if (deal != null)
			{
				deal.interactable = true;
			}
		}

		/// <summary>
		/// With no Deal listener nothing happens, not even analytics. The listeners run before the
		/// model is read, so the logged values are those left after dealing.
		/// </summary>
		public void OnDeal()
		{
			if (Deal != null)
			{
				Deal();

				// This check is independent of the next one, so ChipCount 0 together with
				// CurrentBet 0 logs both "no chips" and "no bet".
				if (pokerModel.ChipCount == 0)
				{
					GameEventTracker.RecordGameEventImmediate("gameplay.bet.no chips", "player level", PlayerModel.Instance.Level.ToString());
				}

				// After the zero-bet case, the max-bet event is logged when BetAmount equals
				// ChipCount or MaxBet, and the some-bet event in every other case.
				if (pokerModel.CurrentBet == 0)
				{
					GameEventTracker.RecordGameEventImmediate("gameplay.bet.no bet", "player level", PlayerModel.Instance.Level.ToString());
				}
				else if (pokerModel.BetAmount == pokerModel.ChipCount || pokerModel.BetAmount == pokerModel.MaxBet)
				{
					GameEventTracker.RecordGameEventImmediate("gameplay.bet.max bet", "player level", PlayerModel.Instance.Level.ToString());
				}
				else
				{
					GameEventTracker.RecordGameEventImmediate("gameplay.bet.some bet", "player level", PlayerModel.Instance.Level.ToString());
				}
			}
		}

		/// <summary>
		/// Steps down by BetAmount, clamped so the bet never goes below zero. Example: CurrentBet
		/// 30 with BetAmount 50 gives amount 30, so AdjustBet(-30) and BetChanged(-30).
		/// </summary>
		public void OnBetLess()
		{
			if (pokerModel.CurrentBet <= 0)
			{
				return;
			}

			int amount = pokerModel.BetAmount;

			if (amount > pokerModel.CurrentBet)
			{
				amount = pokerModel.CurrentBet;
			}

			pokerModel.AdjustBet(-amount);

			if (BetChanged != null)
			{
				BetChanged(-amount);
			}

			UpdateView();
		}

		/// <summary>
		/// The step is first limited by the chips owned. If it would still pass MaxBet, the whole
		/// step is refused rather than shortened. Example: CurrentBet 90, MaxBet 100, BetAmount 20
		/// and 50 chips gives amount 20; 110 is more than 100, so nothing changes.
		/// </summary>
		public void OnBetMore()
		{
			//no chip
			if (pokerModel.ChipCount <= 0)
			{
				return;
			}

			int ownChip = pokerModel.ChipCount;
			int amount = pokerModel.BetAmount;
			if (ownChip < amount)
			{
				amount = ownChip;
			}

			if ((pokerModel.CurrentBet + amount) > pokerModel.MaxBet)
			{
				return;
			}
			
			pokerModel.AdjustBet(amount);

			if (BetChanged != null)
			{
				BetChanged(amount);
			}

			UpdateView();
		}

		/// <summary>
		/// Fills the bet up to MaxBet, limited by the chips owned. Example: MaxBet 100, CurrentBet
		/// 40 and 25 chips gives amount 25. When nothing is left to add, it still calls
		/// AdjustBet(0) and raises BetChanged(0).
		/// </summary>
		public void OnBetMax()
		{
			int amount = pokerModel.MaxBet - pokerModel.CurrentBet;

			if (amount > pokerModel.ChipCount)
			{
				amount = pokerModel.ChipCount;
			}
			
			pokerModel.AdjustBet(amount);

			if (BetChanged != null)
			{
				BetChanged(amount);
			}

			UpdateView();
		}

		/// <summary>
		/// Marking the FTUE event complete right after showing the popup makes the dialog appear
		/// only on the first entry that finds the event pending.
		/// </summary>
		public void OnEnterComplete()
		{
			if (FTUEManager.CheckEvent("SHOW_BETTING_ENABLED_DIALOG"))
			{
				FTUEEvent fteEvent = FTUEManager.FindEvent("SHOW_BETTING_ENABLED_DIALOG");

				OverlayUI.Instance.ShowFTUEPopup
				(
					fteEvent,
					null,
					null,
					null
				);

				FTUEManager.MarkFTUEEventComplete("SHOW_BETTING_ENABLED_DIALOG");
			}
		}

		/// <summary>
		/// Counterpart for the "_NoBet" state set; it shows no popup.
		/// </summary>
		public void OnEnterComplete_NoBet()
		{
		}

	}
}
