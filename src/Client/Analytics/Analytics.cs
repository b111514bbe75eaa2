/*
 * Scene component that holds the analytics app ID, exposes itself as Instance once Start runs, and
 * survives scene loads. Each frame it drains the AnalyticsManager queue. It pauses or resumes
 * analytics sessions as the app loses or regains focus, but only after AnalyticsManager reports it
 * is initialized.
 */
using Core;
using UnityEngine;

namespace Poker.Client.Analytics
{
    [ExecuteInEditMode]
    public class Analytics : MonoBehaviour
    {
        public string AppID;

        public static Analytics Instance;

        private void Start()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            AnalyticsManager.ProcessQueue();
        }

        private void OnApplicationFocus(bool focus)
        {
            if (!AnalyticsManager.Initialized)
                return;

            if (focus)
            {
                AnalyticsManager.ResumeSession();
            }
            else
            {
                AnalyticsManager.PauseSession();
            }
        }
    }
}
