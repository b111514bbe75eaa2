/*
 * Shows one blocking overlay while the network is down and removes it when the connection returns.
 * Init subscribes OnNetworkConnectionLost to NetworkConnectionManager.NoConnectionFoundEvent. Show
 * loads the "UI/NetworkConnectivityCanvas" prefab from Resources, fills its text and build info,
 * then asks NetworkConnectionManager.WaitForConnection to call OnNetworkReconnected, which
 * destroys the overlay through Hide. The static instance field is the only shared state, and Show
 * and Hide both check it, so a loss while the overlay is already up creates no second copy.
 */
using UnityEngine;
using System;
using TMPro;
using Core;

namespace Poker.Client.UI
{
  public  class NetworkConnectivityCanvas : MonoBehaviour
    {

        /// <summary>
        /// The overlay currently on screen, or null when none is shown; it is set only in Show and
        /// cleared only in Hide.
        /// </summary>
        private static NetworkConnectivityCanvas instance;

        public void InitUI()
        {
            TextMeshProUGUI tx = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "InfoWidget/Text");

            // Both the child text and localization must be ready; if either is not, the prefab's
            // own text stays as it is.
            if (tx != null && Localization.Initialized)
            {     //Here we check to see the language was aready initialized, otherwise we just keep the text  empty
                tx.text = Localization.Get("no_internet_connection");

            }
            //Fill in the app and build version IDs
            InitBuildInfo();
         }

        private void InitBuildInfo()
        {
            string EnvironmentDescr = "";
            // Outside Prod the environment name is put before the version, for example an
            // environment X with version V gives "X: V"; Prod shows the version alone.
            if (Core.Environment.Instance.CurrentEnvironment != Core.Environment.Environments.Prod)
                EnvironmentDescr += Core.Environment.Instance.CurrentEnvironment.ToString() + ": ";

            //now we add the client version
            EnvironmentDescr += Core.Environment.Instance.LatestClientVersion.ToString();

            TextMeshProUGUI teBuildInfo = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "BuildInfo");
            teBuildInfo.text = EnvironmentDescr;
        }

        public static void Init()
        {
            // Only connection loss is subscribed here; the reconnect hook is registered again on
            // every showing, inside Show.
            NetworkConnectionManager.NoConnectionFoundEvent += new System.Action(OnNetworkConnectionLost);

        }


        private static void OnNetworkConnectionLost()
        {
            Show();

        }



        private static void OnNetworkReconnected()
        {
            Hide();
        }


        private static void Show()
        {

            // Further loss events while the overlay is visible do nothing.
            if (instance != null)
            {
                return;

            }

            instance = ObjectManager.Instantiate(Resources.Load("UI/NetworkConnectivityCanvas") as GameObject).GetComponent<NetworkConnectivityCanvas>();

            instance.InitUI();

            // Registered after instance is assigned, so the reconnect handler's Hide always finds
            // the overlay to destroy.
            NetworkConnectionManager.WaitForConnection(OnNetworkReconnected);

        }



        private static void Hide()
        {

            if (instance == null)
            {
                return;
            }

            MonoBehaviour.Destroy(instance.gameObject);
            // Clearing the field lets the next connection loss create a fresh overlay.
            instance = null;
        }

    }
}
