/*
 * Drives a test scroll list. Awake calls Initialize(10, 0) on the scroll rect, and InitElement
 * labels each item with its one-based index.
 */
namespace Poker.Client.Testing
{
    using Core;
    using Poker.Shared.DataModel;
    using UnityEngine;
    using UnityEngine.UI;

    public class TestingScroller : MonoBehaviour
    {
        public DALVEROOptimizedScrollRect ScrollRect;

        private void Awake ()
        {
            if ( this.ScrollRect == null )
            {
                return;
            }

            this.ScrollRect.Initialize( 10, 0 );
        }

        public void InitElement ( IFRGOptimizedScrollRectItem item, int index )
        {
            // Expects the item to be a MonoBehaviour with a child named Text that has a Text
            // component. Otherwise the cast or lookup yields null and this line throws. Index 0
            // shows "1".
            Text text =((item as MonoBehaviour)).transform.FindChild( "Text" ).GetComponent<Text>();
            text.text = ( index + 1 ).ToString();
        }
    }
}
