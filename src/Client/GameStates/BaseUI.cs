/*
 * MonoBehaviour root of every screen. Init parents it under the UIContainer as the first sibling,
 * and the click handlers raise PlayClicked or BackClicked when anything is subscribed.
 */
using UnityEngine;
using Poker.Client.UI;

namespace Poker.Client.GameStates
{
	public class BaseUI : MonoBehaviour 
	{
        public delegate void ClickNotifDelegate();

        public event ClickNotifDelegate PlayClicked;

		public event ClickNotifDelegate BackClicked;

		public BaseUI()
		{
		}

		public virtual void Init()
		{
            this.transform.SetParent(UIContainer.Instance.transform);

            RectTransform myTransform = this.transform as RectTransform;
            // As the first sibling it is drawn before, and so behind, the container's other
            // children.
            myTransform.SetAsFirstSibling();
        }
		
		public virtual void Dispose()
		{
		}

		public virtual void OnClickPlay()
		{
			if(this.PlayClicked != null)
				this.PlayClicked();
		}
		
		public virtual void OnClickBack()
		{
			if(this.BackClicked != null)
				this.BackClicked();
		}
	}
}
