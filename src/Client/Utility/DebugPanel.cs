/*
 * The debug build's panel over the UI: one button per debug command and a close button. Show(true)
 * makes the panel the first time and brings it up; running a command or closing hides it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;

namespace Poker.Client.Utility
{
	public class DebugPanel : MonoBehaviour
	{
		private static DebugPanel instance;

		public static void Show(bool show)
		{
			if (instance == null)
			{
				if (!show)
				{
					return;
				}

				instance = ObjectManager.Instantiate("UI/DebugPanel").GetComponent<DebugPanel>();
				instance.transform.SetParent(UIContainer.Instance.transform, false);
				instance.Init();
			}

			instance.gameObject.SetActive(show);
			if (show)
			{
				instance.transform.SetAsLastSibling();
			}
		}

		private void Init()
		{
			Transform content = transform.Find("Content");
			foreach (KeyValuePair<string, Action> command in DebugCommands.Commands)
			{
				GameObject buttonGO = ObjectManager.Instantiate("UI/DebugPanel/CommandButton");
				buttonGO.name = command.Key;
				buttonGO.transform.SetParent(content, false);
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(buttonGO.transform, "Text").text = command.Key;

				Action run = command.Value;
				buttonGO.GetComponent<Button>().onClick.AddListener(() =>
				{
					Show(false);
					run();
				});
			}

			GameObjectUtils.FindChildComponent<Button>(transform, "CloseButton").onClick.AddListener(() => Show(false));
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
