/*
 * Keeps loading-screen tips keyed by tip id, read from either a JSON text asset or a prebuilt tip
 * manifest, and returns them as localized text. GetTip looks up one tip. GetNextRandomTip deals
 * from a shuffled queue of the string ids of active tips, rebuilding and reshuffling it whenever
 * it runs out. Both return an empty string for unknown, inactive or untranslated tips.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
	public static class GameTipManager
	{
		public  const string LOG_CATEGORY = "Game Tip Manager";
		private static GameTipManifest gameTipManifest = null;

		// Key = Tip String Id, Value = Game Tip Def
		private static Dictionary<string, GameTipDef> gameTipMap = new Dictionary<string, GameTipDef>();
		private static StringList randomTipIdList = new StringList();
		private static string prevRandomLastId = string.Empty;

		public static void Init(UnityEngine.Object data)
		{
			Dispose();
			Core.TimerUtils.Mark("Loading Game Tips");

			// Support both manifests and JSON files.
			TextAsset jsonText = data as TextAsset;
			// A text asset is wrapped in a new manifest instance, so both kinds of input are read
			// through the same GameTipDefs loop below.
			if (jsonText != null)
			{
				JSONObject jsonObject = new JSONObject(jsonText.text);
				gameTipManifest = ScriptableObject.CreateInstance<GameTipManifest>();
				gameTipManifest.Init( new List<JSONObject>{ jsonObject } );
			}
			else
			{
				// Assume this is a manifest
				gameTipManifest = data as GameTipManifest;
			}

			foreach (GameTipDef gameTipDef in gameTipManifest.GameTipDefs)
			{
				if (gameTipMap.ContainsKey(gameTipDef.Id))
				{
					Core.Logger.LogError(LOG_CATEGORY, "Key already exists in game tip map: " + gameTipDef.Id);
					continue;
				}

				Core.Logger.Log(LOG_CATEGORY, "Loaded game tip: " + gameTipDef.ToString());
				gameTipMap.Add(gameTipDef.Id, gameTipDef);
			}

			Core.TimerUtils.Record(string.Empty);
		}

		public static void Dispose()
		{
			gameTipMap.Clear();
			randomTipIdList.Clear();
		}

		public static string GetTip(string tipId)
		{
			GameTipDef gameTip;
			if (gameTipMap.TryGetValue(tipId, out gameTip))
			{
				if (gameTip.Active)
				{
					string tip = Localization.Get(gameTip.StringId);

					// Localization will return the id in the event your translation can't be found.
					return tip == gameTip.StringId ? string.Empty : tip;
				}
				return string.Empty;
			}
			return string.Empty;
		}

		public static string GetNextRandomTip()
		{
			if (randomTipIdList == null || randomTipIdList.Count == 0)
			{
				// Try refreshing
				RefreshRandomTipIdList();
			}

			// Still empty, so return
			if (randomTipIdList != null && randomTipIdList.Count > 0)
			{
				string tip = Localization.Get(randomTipIdList[0]);

				// Translation could still be null
				string retVal =  tip == randomTipIdList[0] ? string.Empty : tip;
				// Removing the dealt entry means each active tip is shown once before the queue is
				// rebuilt.
				randomTipIdList.RemoveAt(0);
				return retVal;
			}

			return string.Empty;
		}

		private static void RefreshRandomTipIdList()
		{
			randomTipIdList = new StringList();
			foreach (GameTipDef tip in gameTipMap.Values)
			{
				if (tip.Active) {
					randomTipIdList.Add(tip.StringId);
				}
			}
			TryRandomizeTipList();
		}

		// Approach is to create a copy of the list, and randomly pull from that instead.
		private static void TryRandomizeTipList()
		{
			if (randomTipIdList != null && randomTipIdList.Count > 1)
			{
				int count = randomTipIdList.Count;
				StringList randomList = new StringList();
				randomList.AddRange(randomTipIdList);
				randomTipIdList.Clear();

				// Draws without replacement from the copy, which gives a uniformly random order of
				// the same ids.
				for (int i = 0; i < count; i++)
				{
					int randomIndex = UnityEngine.Random.Range(0, randomList.Count);
					randomTipIdList.Add(randomList[randomIndex]);
					randomList.RemoveAt(randomIndex);
				}

				// Keeps a tip from showing twice in a row across refills. For example, if the
				// previous queue ended with B and the new shuffle is [B, A, C], the swap gives [C,
				// A, B].
				if (randomTipIdList[0] == prevRandomLastId)
				{
					// Swap last and first entries.
					string temp = randomTipIdList[0];
					randomTipIdList[0] = randomTipIdList[randomTipIdList.Count - 1];
					randomTipIdList[randomTipIdList.Count - 1] = temp;
				}

				// Remembered for the next refill. With zero or one tip the shuffle is skipped and
				// this value is left unchanged.
				prevRandomLastId = randomTipIdList[randomTipIdList.Count - 1];
			}
		}
	}
}
