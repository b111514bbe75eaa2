/*
 * A scroll list item type for tests whose Dispose does nothing.
 */
namespace Poker.Client.Testing
{
    using Core;

    public class TestingScrollerItem : IFRGOptimizedScrollRectItem
    {
        #region IFRGOptimizedScrollRect implementation

        public void Dispose ()
        {
        }

        #endregion
    }
}
