/*
 * One font of the font table: its name, as the texts ask for it, and the font asset to use for
 * each language code (an asset key, or a Resources path when it holds a '/').
 */
using System.Collections.Generic;

namespace Core.Font
{
	public class FontMapEntry : IJSONInitializable
	{
		public string Name;

		private Dictionary<string, string> assetKeys = new Dictionary<string, string>();

		public void InitFromJSON(JSONObject srcJson)
		{
			Name = JSONUtils.String(srcJson, "name", string.Empty);

			for (int i = 0; i < srcJson.keys.Count; i++)
			{
				if (srcJson.keys[i] != "name" && srcJson.list[i].IsString)
				{
					assetKeys[srcJson.keys[i].ToLower()] = srcJson.list[i].str;
				}
			}
		}

		/// <summary>
		/// The font asset for the language, or null when the table names none for it.
		/// </summary>
		public string GetFontAssetKey(string languageCode)
		{
			string assetKey;
			return languageCode != null && assetKeys.TryGetValue(languageCode.ToLower(), out assetKey) ? assetKey : null;
		}
	}
}
