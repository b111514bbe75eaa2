/*
 * A place a dragged card can be dropped on. UICardDragManager tells the handler under the card
 * when the card comes over it and leaves it, and the one it was released over that it was dropped.
 */
namespace Poker.Client.UI
{
	public interface IUICardDropHandler
	{
		void OnDrop(UICardDragManager.DropParameters dropParameters);

		void OnOver(UICardDragManager.OverOutParameters overOutParameters);

		void OnOut(UICardDragManager.OverOutParameters overOutParameters);
	}
}
