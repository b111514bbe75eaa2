/*
 * Generic base for a screen tied to its state type. The state is assigned through State, and
 * InitCamera binds the canvas to the shared UI camera.
 */
using UnityEngine;
using Poker.Client.GameStates;
using UnityEngine.UI;
using Poker.Client.UI;

namespace Poker.Client.GameStates
{
	public class BaseGameStateUI<StateClass> : BaseUI where StateClass : Core.State<GameStateController>
	{
		protected StateClass state;
		protected Canvas canvas;

		public BaseGameStateUI()
		{
		}

		protected void InitCamera()
		{
			canvas = base.GetComponent<Canvas>();
			canvas.worldCamera = UIContainer.Instance.UICamera;
			// The camera renders only the "UI" layer; for layer 5 the mask is 1 << 5, which is 32.
			canvas.worldCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
			canvas.worldCamera.gameObject.SetActive(true);
		}
		
		public StateClass State
		{
			get{return state;}
			set{state = value;}
		}

		public Canvas Canvas
		{
			get { return canvas; }
		}
	}
}
