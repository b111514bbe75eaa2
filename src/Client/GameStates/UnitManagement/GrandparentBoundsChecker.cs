/*
 * Switches this object's children off while its horizontal span lies outside a left and right
 * limit and back on when it returns. The activated flag means SetActive is called only when the
 * in-bounds result changes, not every frame. The limits are set in OnTransformParentChanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Poker.Client.GameStates.UnitManagement {
    public class GrandparentBoundsChecker : UIBehaviour {

        private RectTransform cachedRectTransform;
        private RectTransform parentRectTransform;
        private float parentLeft;
        private float parentRight;
        private bool activated = true;

        protected override void Awake() {
            base.Awake();
            cachedRectTransform = this.transform as RectTransform;
        }

        protected override void OnTransformParentChanged() {
            if (cachedRectTransform == null) {
                cachedRectTransform = this.transform as RectTransform;
            }

            // Without a parent there is nothing to measure, so the previous limits stay.
            if (cachedRectTransform.parent == null) {
                return;
            }

            parentRectTransform = cachedRectTransform.parent.parent as RectTransform;
            if (parentRectTransform != null) {
                parentLeft = parentRectTransform.position.x - parentRectTransform.sizeDelta.x * 0.5f;
                parentRight = parentRectTransform.position.x + parentRectTransform.sizeDelta.x * 0.5f;
            } else {
                parentLeft = -100f;
                parentRight = 1000f;
            }
        }

        /// <summary>
        /// The span is position.x plus or minus half sizeDelta.x, and partial overlap counts as in
        /// bounds: x 50 and width 40 give 30 to 70, shown while 70 is above the left limit and 30
        /// below the right one.
        /// </summary>
        void Update() {
            float left = cachedRectTransform.position.x - cachedRectTransform.sizeDelta.x * 0.5f;
            float right = cachedRectTransform.position.x + cachedRectTransform.sizeDelta.x * 0.5f;
            bool inBounds = right > parentLeft && left < parentRight;

            if (activated && !inBounds) {
                foreach (Transform child in transform) {
                    child.gameObject.SetActive(false);
                }
                activated = false;
            } else if (!activated && inBounds) {
                foreach (Transform child in transform) {
                    child.gameObject.SetActive(true);
                }
                activated = true;
            }
        }
    }
}
