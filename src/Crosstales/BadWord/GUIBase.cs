/*
 * The Bad Word Filter demo GUI's base, written for the demo scene GUIManual builds on: a text field
 * to test, a status line, and the check and replace coroutines the demo buttons start, each run
 * through BadWordFilter and reported in the status line. The elapsed-time counters grow each frame
 * so a demo button can wait out its interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Crosstales.BadWord
{
	public class GUIBase : MonoBehaviour
	{
		public float IntervalCheck = 0.5f;
		public float IntervalReplace = 0.5f;

		protected string textFieldString = string.Empty;
		protected string labelStatus = "Bad words: no bad words detected :-)";
		protected float elapsedTimeCheck;
		protected float elapsedTimeReplace;

		public virtual void Update()
		{
			elapsedTimeCheck += Time.deltaTime;
			elapsedTimeReplace += Time.deltaTime;
		}

		public virtual void OnGUI()
		{
			textFieldString = GUI.TextField(new Rect(16, Screen.height / 2 - 12, Screen.width - 32, 24), textFieldString);
			GUI.Label(new Rect(16, Screen.height - 140, Screen.width - 32, 24), labelStatus);
		}

		protected IEnumerator checkBadWords()
		{
			yield return null;

			List<string> badWords = BadWordFilter.GetAll(textFieldString);
			labelStatus = badWords.Count == 0 ? "Bad words: no bad words detected :-)" : "Bad words: " + string.Join(", ", badWords.ToArray());
		}

		protected IEnumerator replaceBadWords()
		{
			yield return null;

			textFieldString = BadWordFilter.ReplaceAll(textFieldString);
		}
	}
}
