/*
 * Switches a fortress character icon between two child images, On and Off, by activating one and
 * deactivating the other. Init must find both images before Toggle or Dispose can be used.
 */
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EditFortressCharacterIcon : MonoBehaviour
    {
        private Image stateOn;
        private Image stateOff;

        public void Init()
        {
            stateOn = this.gameObject.transform.FindChild("On").GetComponent<Image>();
            stateOff = this.gameObject.transform.FindChild("Off").GetComponent<Image>();

            Toggle(false);
        }

        public void Toggle(bool on)
        {
            stateOn.gameObject.SetActive(on);
            stateOff.gameObject.SetActive(!on);
        }

        public void Dispose()
        {
            stateOn.sprite = null;
            stateOff.sprite = null;
        }
    }
}
