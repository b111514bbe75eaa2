/*
 * Holds the interface camera for other scripts. On Start it finds the child named UICamera,
 * deactivates that camera's object, destroys any object named Dev Canvas, and publishes itself
 * through the static Instance, which stays null until Start has run.
 */
using UnityEngine;

namespace Poker.Client.UI
{
    public class UIContainer : MonoBehaviour
    {
        static UIContainer instance;
        Camera uiCamera;

        void Start ()
        {
            uiCamera = transform.FindChild ("UICamera").GetComponent<Camera>();
            uiCamera.gameObject.SetActive (false);

            GameObject devCanvas = GameObject.Find ("Dev Canvas");
            if (devCanvas != null)
            {
                GameObject.Destroy (devCanvas);
            }

            instance = this;
        }

        public Camera UICamera
        {
            get { return uiCamera; }
        }

        public static UIContainer Instance
        {
            get { return instance; }
        }
    }
}
