/*
 * Asks the player to spend premium currency to enlarge the inventory, taking the cost and amount
 * from game settings, then calls the inventory API and shows a result popup. All raycasters stay
 * disabled for the duration of the request. Either callback re-enables them before the next popup
 * state is shown. Cancelling simply completes the state.
 */
using Core;
using Poker.Client.API;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using System.Collections;
using UISystem;

namespace Poker.Client.UI
{
	public class ExpandArsenalPopupState : BasePopupState
	{
		private ExpandArsenalPopup popup;

		public ExpandArsenalPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			popup = TargetObject.CreatePopup(ExpandArsenalPopup.UniqueID) as ExpandArsenalPopup;
			this.RegisterPopup(popup);

			// Both settings default to 0 when absent. The plural currency word is used only for a
			// cost above 1, so cost 5 reads as plural while costs of 1 or 0 read as singular.
			int cost = GameSettings.GetInt("ProductBuy", "expand_arsenal_cost", 0);
			string hardCurrencyStr = cost > 1 ? Localization.Get("hard_currency_plural") : Localization.Get("hard_currency_singular");
			string popupTitle, powerupAmtStr;
			int powerupAmt = GameSettings.GetInt("ProductBuy", "expand_arsenal_amt", 0);
			powerupAmtStr = powerupAmt.ToString();
			popupTitle = Localization.Get("spend_to_expand_arsenal", new StringList { cost.ToString(), hardCurrencyStr, powerupAmtStr });

			popup.Initialize(popupTitle, OnCancelClick, OnExpandArsenalClick);
			popup.Show();
		}

		private void OnExpandArsenalClick()
		{
			OverlayUI.EnableAllGraphicRaycasters(false);
			InventoryAPI.Instance.ExpandInventory(OnExpandArsenalSuccess, OnExpandArsenalFailure);
		}

		private void OnExpandArsenalSuccess(JSONObject repsonse)
		{
			OverlayUI.EnableAllGraphicRaycasters(true);
			// On success this state is replaced by the notice. The failure branches below push the
			// notice on top instead, leaving this prompt underneath.
			this.TargetObject.PopupStateMachine.ChangeState(new SimpleNotif1BtnPopupState(this.TargetObject, new Hashtable
			{
				{"text", Localization.Get("arsenal_expanded") },
				{"btnText", Localization.Get("ok")}
			}));
		}

		private void OnExpandArsenalFailure(string response)
		{
			OverlayUI.EnableAllGraphicRaycasters(true);
			switch(response)
			{
				case "insufficient-funds":
					this.TargetObject.PopupStateMachine.PushState(new InsufficientFundsPopupState(this.TargetObject, null));
					break;
				default:
					this.TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(this.TargetObject, new Hashtable
					{
						{"text", Localization.Get("arsenal_not_expanded") },
						{"btnText", Localization.Get("ok")}
					}));
					break;
			}
		}

		private void OnCancelClick()
		{
			Complete();
		}
	}
}
