/*
 * Drives two image fill meters, either instantly or by tweening each fill with iTween from its
 * current amount to a target over a set time. Either image may be unassigned, and each path skips
 * a null image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.UI {
    public class DualMeterTweener : MonoBehaviour {
        public Image ActualValue;
        public Image PotentialValue;

        public void TweenValues(float actual, float potential, float actualTime, float potentialTime) {
            if (ActualValue != null) {
                TweenValue(ActualValue, actual, actualTime, "SetActual");
            }
            if (PotentialValue != null) {
                TweenValue(PotentialValue, potential, potentialTime, "SetPotential");
            }
        }

        /// <summary>
        /// Stopping first means a new call replaces any running tween on the image instead of
        /// racing it. Each update calls the method named by updateName on this object, so that
        /// string must match SetActual or SetPotential.
        /// </summary>
        private void TweenValue(Image image, float value, float time, string updateName) {
            iTween.Stop(image.gameObject);
            iTween.ValueTo(image.gameObject, new Hashtable() {
                {"from", image.fillAmount},
                {"to", value},
                {"time", time },
                {"onupdatetarget", gameObject},
                {"onupdate", updateName}
            });
        }

        // Set instantly
        public void SetValues(float actual, float potential) {
            // This does not stop a running tween, which keeps writing its own values on later
            // updates.
            SetActual(actual);
            SetPotential(potential);
        }

        public void SetActual(float actual) {
            if (ActualValue == null) { return; }
            ActualValue.fillAmount = actual;
        }

        public void SetPotential(float potential) {
            if (PotentialValue == null) { return; }
            PotentialValue.fillAmount = potential;
        }
    }
}
