/*
 * UI behaviour for the campaign screen, driven by its game state. It sets up its camera in Awake
 * and hides the title bar's close button in Init. Back clicks are forwarded to the state, which
 * owns the escape listener and pops itself.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class SonyCampaignUI : BaseGameStateUI<SonyCampaignState>
    {
        /// <summary>
        /// Called only once when UI is loaded
        /// </summary>
        public void Awake()
        {            
            InitCamera();
        }

        public void OnVisible()
        {
        }

        public override void Init()
        {
            // The close button is hidden only after base setup has run, which leaves back as the
            // way out.
            base.Init();

            // disable top-right close button
            transform.FindChild("Content/TitleBar/CloseButton").gameObject.SetActive(false);
        }

        public void InitUI()
        {
        }

        /// <summary>
        /// Called when back button is clicked
        /// </summary>
        public void OnClickBack()
        {
            // send back to state
            state.OnClickBack();
        }

        public void OnClickClaim()
        {
        }
    }
}
