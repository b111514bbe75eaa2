/*
 * Base for unit management screens: parents the view under the UI container and turns the Content
 * animator's entered and exited events into EnterCompleteEvent and ExitCompleteEvent. Showing
 * waits for the end of the frame, then enables the canvas and registers the escape-key back
 * handler; hiding and exit completion disable it and unregister. Back, from the button or the
 * escape key, raises ReturnToSelectorEvent when CanExit allows. Subclasses supply HelpMenuLocation
 * and may override the hooks, calling base to keep this wiring.
 */
using UnityEngine;
using Core;

using Poker.Shared.DataModel;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.FTUE;

namespace Poker.Client.GameStates.UnitManagement
{
	public abstract class BaseUnitManagementView : MonoBehaviour
	{
		public delegate void CompleteDelegate(BaseUnitManagementView view);
		public event CompleteDelegate EnterCompleteEvent;
		public event CompleteDelegate ExitCompleteEvent;
		public event CompleteDelegate ReturnToSelectorEvent;
		
		public const string ENTERED_EVENT_DATA = "entered";
		public const string EXITED_EVENT_DATA = "exited";
		
		protected PlayerCompanyEditVO playerCompanyEditVO;
		
		protected Canvas canvas;
		protected RectTransform content;
		
		//Animation
		protected Animator viewAnimator;
		private AnimatorEventDispatcher animatorEventDispatcher;
		protected Animator helpButtonAnimator;
		
		//State
		protected BaseUnitManagementState state;
		
		//Every subsclass needs to override this in order to work
		public abstract FTUEHelpMenuDef.Locations HelpMenuLocation { get; }

		/// <summary>
		/// The view is placed first among UIContainer's children; the animator event hook is added
		/// only when both the animator and its dispatcher exist on Content.
		/// </summary>
		public virtual void Init(PlayerCompanyEditVO playerCompanyEditVO)
		{
			this.playerCompanyEditVO = playerCompanyEditVO;
			
			transform.SetParent(UIContainer.Instance.transform, false);
			transform.SetAsFirstSibling();
			
			content = transform.FindChildComponent<RectTransform>("Content");
			
			//Retrieve animation components
			viewAnimator = content.GetComponent<Animator>();
			if (viewAnimator != null) 
			{
				animatorEventDispatcher = viewAnimator.GetComponent<AnimatorEventDispatcher>();
				if (animatorEventDispatcher != null)
				{
					animatorEventDispatcher.AnimatorEvent += OnAnimatorEvent;
				}
			}
		}

		/// <summary>
		/// Undoes the escape listener and animator event subscription made by OnShow and Init.
		/// </summary>
		public virtual void Dispose()
		{
			RemoveESCBackButtonListener();
			
			if (animatorEventDispatcher != null)
			{
				animatorEventDispatcher.AnimatorEvent -= OnAnimatorEvent;
			}
		}
		
		public virtual void UpdateView()
		{
		}

		/// <summary>
		/// DelayedCallController defers OnShow to the end of the current frame.
		/// </summary>
		public virtual void Show()
		{
			DelayedCallController.WaitForEndOfFrame(OnShow);
		}
		
		protected virtual void OnShow()
		{
			Enable(true);
			AddESCBackButtonListener();
		}
		
		public virtual void Hide()
		{
			Enable(false);
			RemoveESCBackButtonListener();
		}
		
		/// <summary>
		/// ForceUpdateCanvases refreshes layout so the target's position is current before the UI
		/// camera converts it to screen space. Tip size defaults to 300 and the side to Top when
		/// the event's action data lacks them.
		/// </summary>
		protected void ShowFTUETip(string eventId, Transform targetTransform)
		{
			Canvas.ForceUpdateCanvases();
			
			FTUEEvent ev = FTUEManager.FindEvent(eventId);
			int tipSize = ev.GetActionDataInt("tip_size", 300);
			FTUETip.Sides side = ev.GetActionDataString("tip_side", string.Empty).StringToEnum(FTUETip.Sides.Top);
			FTUETip.Show(UIContainer.Instance.UICamera.WorldToScreenPoint(targetTransform.position), tipSize, side, ev.BodyStringId, ev.GetActionDataBool("show_hand_tap", false));
		}
		
		protected virtual void OnAnimatorEvent(string data)
		{
			switch (data)
			{
				case ENTERED_EVENT_DATA:
					EnterComplete();
					break;
				case EXITED_EVENT_DATA:
					ExitComplete();
					break;
			}
		}
		
		protected virtual void EnterComplete()
		{
			if (EnterCompleteEvent != null)
			{
				EnterCompleteEvent.Invoke(this);
			}
		}
		
		/// <summary>
		/// Subscribers run before the view is disabled and unregistered.
		/// </summary>
		protected virtual void ExitComplete()
		{
			if (ExitCompleteEvent != null)
			{
				ExitCompleteEvent.Invoke(this);
			}
			Enable(false);
			RemoveESCBackButtonListener();
		}
		
		//Disables drawing and raycasting
		public void Enable(bool enable)
		{
			// Canvas.enabled and the layer change together here, while EnableDrawing below swaps
			// only the layer.
			if (enable)
			{
				Canvas.enabled = true;
				Canvas.gameObject.layer = LayerMask.NameToLayer("UI");
			}
			else
			{
				Canvas.enabled = false;
				Canvas.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}
		
		//Only disable drawing, allow raycasting
		public void EnableDrawing(bool enable)
		{
			// Canvas.enabled is left as it is; only the layer moves between UI and Default.
			if (enable)
			{
				Canvas.gameObject.layer = LayerMask.NameToLayer("UI");
			}
			else
			{
				Canvas.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}
		
		protected void PlayHelpAttentionAnimation()
		{
			if (helpButtonAnimator != null) helpButtonAnimator.Play("NoticeMe", 0, 0.0f);
		}

		public void ShowHelpMenu()
		{
			OverlayUI.Instance.ShowHelpMenu(HelpMenuLocation, OnHelpMenuClosed);
		}
		
		protected virtual void OnHelpMenuClosed() 
		{ 
		}

		/// <summary>
		/// When CanExit is false nothing happens and the escape listener stays registered;
		/// otherwise it is removed before ReturnToSelectorEvent fires, so further escape presses no
		/// longer reach this view.
		/// </summary>
		public virtual void OnClickedBack()
		{
			if (!CanExit) return;
			
			RemoveESCBackButtonListener();
			
			if (ReturnToSelectorEvent != null)
			{
				ReturnToSelectorEvent(this);
			}
		}
		
		protected virtual bool CanExit
		{
			get { return ESCKeyHandler.CanExitState; }
		}
		
		/// <summary>
		/// Paired with RemoveESCBackButtonListener across OnShow, Hide, ExitComplete, OnClickedBack
		/// and Dispose.
		/// </summary>
		public void AddESCBackButtonListener()
		{
			ESCKeyHandler.AddListener(OnClickedBack);
		}
	    
		public void RemoveESCBackButtonListener()
		{
			ESCKeyHandler.RemoveListener(OnClickedBack);
		}
		
		public BaseUnitManagementState State
		{
			get { return state; }
			set { state = value; }
		}
		
		protected Canvas Canvas
		{
			get
			{
				// The Canvas on this object is fetched and given the UI camera on first access
				// only.
				if (canvas == null)
				{
					canvas = GetComponent<Canvas>();
					canvas.worldCamera = UIContainer.Instance.UICamera;
				}
				return canvas;
			}
		}
	}
}
