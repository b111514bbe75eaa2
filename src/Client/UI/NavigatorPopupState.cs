/*
 * Shows one of three navigator popups, chosen by a required "navigatorType" entry, and acts only
 * after the popup has finished hiding. A click records the deep-link category picked and completes
 * the state. When the popup is hidden, a category of Unknown runs the optional continue callback,
 * and any other category is passed to DeepLinkManager.FollowLink.
 */
using UnityEngine;
using Core;
using System.Collections;
using System.Collections.Generic;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.UI
{

	public class NavigatorPopupState : BasePopupState
	{
		// Data
		private System.Action continueCallback;
		/// <summary>
		/// Set only by OnClick and read in OnPopupHidden; without a click it keeps the enum's
		/// default value.
		/// </summary>
		Managers.DeepLinkManager.Categories selectedCategory;
		// Constructor \ Public
		public NavigatorPopupState( OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{


		}

		// Methods
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{

			base.OnEnter(lastStateName, lastStateData, stateMachine);
			AssertStateData(new List<StateDataValidator>()
			{
				new StateDataValidator("navigatorType",typeof(NavigatorPopup.NavigatorTypes))

			});
			// Get continue callback (Optional)
			if( ValidateStateDataEntry(new StateDataValidator("continueCallback",typeof(System.Action))))
			{
				// If the entry is missing or has the wrong type, the callback stays null and
				// OnPopupHidden skips it.
				continueCallback = stateData["continueCallback"] as System.Action;
			}

			NavigatorPopup.NavigatorTypes navigatorType = (NavigatorPopup.NavigatorTypes)stateData["navigatorType"];

			//Create popup

			NavigatorPopup popup = (NavigatorPopup)TargetObject.CreatePopup( GetPath( navigatorType ) );
			RegisterPopup( popup );

			popup.Initialize( OnClick);
			// The created popup object may arrive inactive, so it is switched on before Show is
			// called.
			if( !popup.gameObject.activeSelf)popup.gameObject.SetActive( true);
			popup.Show();
		}

		void OnClick(Managers.DeepLinkManager.Categories deepLinkCategory)
		{
			selectedCategory = deepLinkCategory;
			// The deep link is not followed here; OnPopupHidden follows it once the popup has
			// hidden.
			Complete();
		}

		protected override void OnPopupHidden( Popup popup)
		{
			base.OnPopupHidden(popup);
			if (Managers.DeepLinkManager.Categories.Unknown == selectedCategory){
				if(null != continueCallback){ continueCallback(); }
			}
			else{
				Managers.DeepLinkManager.FollowLink(selectedCategory, null);
			}
		}

		public string GetPath(NavigatorPopup.NavigatorTypes navigatorType)
		{
			switch(navigatorType)
			{
			case NavigatorPopup.NavigatorTypes.NotEnoughCoins:
				return "UI/Popup/Navigators/NotEnoughCoinsNavigator";
			case NavigatorPopup.NavigatorTypes.OverCapacity:
				return "UI/Popup/Navigators/OverCapacityNavigator";
			case NavigatorPopup.NavigatorTypes.PostGame:
				return "UI/Popup/Navigators/PostGameNavigator";
			default:
				// Any navigator type not listed above yields an empty path.
				return string.Empty;
			}
		}
	}
}
