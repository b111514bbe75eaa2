/*
 * Relays a string from an animation event to subscribers of AnimatorEvent. With no subscribers the
 * call does nothing.
 */
namespace Poker.Client.UI
{
    using UnityEngine;

    public class AnimatorEventDispatcher : MonoBehaviour
    {
        public event AnimatorEventDelegate AnimatorEvent;
        public delegate void AnimatorEventDelegate ( string data );

        public void DispatchEvent ( string data )
        {
            if ( this.AnimatorEvent != null )
            {
                this.AnimatorEvent ( data );
            }
        }
    }
}
