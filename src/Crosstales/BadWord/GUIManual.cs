/*
 * Adds the manual-check controls to the base demo GUI. It draws a title, a toggle that writes
 * straight into the static BadWordFilter.FuzzyMode, a button that loads scene 0, and two buttons
 * that start the check or replace coroutines.
 */
using UnityEngine;

namespace Crosstales.BadWord
{
    /// <summary>Simple demo GUI for manual checks.</summary>
    public class GUIManual : GUIBase
    {
        #region Overridden methods

        public override void OnGUI ()
        {               
            // Drawn first so these controls sit on top of the shared layout.
            base.OnGUI();

            GUI.Label(new Rect((Screen.width - 90) / 2, 36, 90, 24), "Manual check");
            // The toggle reads the static and writes it back every frame, so it also shows changes
            // made elsewhere.
            BadWordFilter.FuzzyMode = GUI.Toggle (new Rect ((Screen.width - 140) / 2, 72, 140, 24), BadWordFilter.FuzzyMode, "Fuzzy recognition");

            if (GUI.Button(new Rect(Screen.width - 166, 16, 150, 30), "Switch to automatic"))
            {
                Application.LoadLevel(0);
            }

            // Presses are ignored until elapsedTimeCheck exceeds IntervalCheck. The counter is
            // reset only when a check actually starts, so an empty text field does not use up the
            // interval.
            if (GUI.Button (new Rect ((Screen.width - 200) / 2, (Screen.height - 96), 200, 30), "Test for bad words") && elapsedTimeCheck > IntervalCheck) {
                if (!string.IsNullOrEmpty (textFieldString)) {
                    StartCoroutine (checkBadWords ());
                    elapsedTimeCheck = 0;
                } else {
                    labelStatus = "Bad words: no bad words detected :-)";
                }
            }

            if (GUI.Button (new Rect ((Screen.width - 200) / 2, (Screen.height - 46), 200, 30), "Replace all bad words") && elapsedTimeReplace > IntervalReplace) {
                if (!string.IsNullOrEmpty (textFieldString)) {
                    StartCoroutine (replaceBadWords ());
                    elapsedTimeReplace = 0;
                }
                labelStatus = "Bad words: no bad words detected :-)";
            }
        }

        #endregion
    }
}
