/*
 * Marks an inventory area as a drop target for card drags: it registers with the drag manager,
 * whose over, out and drop calls turn a Highlight child on and off. Init must run first, since it
 * stores the manager and finds the highlight the other methods use.
 */
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement {
    public class EditDeckInventoryDragTarget : MonoBehaviour, IUICardDropHandler {
        private GameObject highlightGO;

        private UICardDragManager dragManager;


        /// <summary>
        /// Registers straight away, so the target takes drops until EnableDrop(false) or Dispose;
        /// the highlight starts hidden.
        /// </summary>
        public void Init(UICardDragManager dragManager) {
            this.dragManager = dragManager;
            this.dragManager.RegisterDropHandler(this);

            this.highlightGO = this.transform.FindChild("Highlight").gameObject;
            ShowHighlight(false);
        }

        public void EnableDrop(bool enabled) {
            if (enabled) {
                dragManager.RegisterDropHandler(this);
            } else {
                dragManager.UnregisterDropHandler(this);
            }
        }

        /// <summary>
        /// The null check makes disposing before Init do nothing.
        /// </summary>
        public void Dispose() {
            if (dragManager != null) {
                dragManager.UnregisterDropHandler(this);
            }
        }

        /// <summary>
        /// Draws the target's rect corners in red in the editor.
        /// </summary>
        void OnDrawGizmos() {
            Core.RectTransformUtils.DrawCorners(this.transform as RectTransform, Color.red, 1f);
        }

        public void ShowHighlight(bool show) {
            this.highlightGO.gameObject.SetActive(show);
        }

        /// <summary>
        /// A drop ends the hover, so the highlight is cleared.
        /// </summary>
        public void OnDrop(UICardDragManager.DropParameters dropParameters) {
            ShowHighlight(false);
        }
        public void OnOver(UICardDragManager.OverOutParameters overOutParameters) {
            ShowHighlight(true);
        }
        public void OnOut(UICardDragManager.OverOutParameters overOutParameters) {
            ShowHighlight(false);
        }
    }
}
