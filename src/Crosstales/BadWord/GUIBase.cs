/*
 * The base of the filter's demo GUIs: a text field and a status line, time counters that pace the
 * demo's buttons, and the check and replace coroutines, which run the text through BadWordFilter.
 */
using System.Collections;
using UnityEngine;

namespace Crosstales.BadWord
{
    /// <summary>Base of the demo GUIs.</summary>
    public class GUIBase : MonoBehaviour
    {
        /// <summary>Seconds between two checks.</summary>
        public float IntervalCheck = 0.5f;

        /// <summary>Seconds between two replacements.</summary>
        public float IntervalReplace = 0.5f;

        protected float elapsedTimeCheck;
        protected float elapsedTimeReplace;
        protected string textFieldString = string.Empty;
        protected string labelStatus = string.Empty;

        protected virtual void Update()
        {
            elapsedTimeCheck += Time.deltaTime;
            elapsedTimeReplace += Time.deltaTime;
        }

        public virtual void OnGUI()
        {
            textFieldString = GUI.TextField(new Rect((Screen.width - 400) / 2, (Screen.height - 200) / 2, 400, 60), textFieldString);
            GUI.Label(new Rect((Screen.width - 400) / 2, (Screen.height - 120) / 2, 400, 24), labelStatus);
        }

        protected IEnumerator checkBadWords()
        {
            yield return null;
            labelStatus = BadWordFilter.Contains(textFieldString)
                ? "Bad words: " + string.Join(", ", BadWordFilter.GetAll(textFieldString).ToArray())
                : "Bad words: no bad words detected :-)";
        }

        protected IEnumerator replaceBadWords()
        {
            yield return null;
            textFieldString = BadWordFilter.ReplaceAll(textFieldString);
        }
    }
}
