/*
 * The font table, read from the "Fonts" array of its JSON data.
 */
using System.Collections.Generic;

namespace Core.Font
{
	public class FontManifest : BundleObject
	{
		private FontMapEntry[] fontMapEntries = new FontMapEntry[0];

		public override void Init(List<JSONObject> jsonObjects)
		{
			foreach (JSONObject json in jsonObjects)
			{
				LoadItems(json, "Fonts", ref fontMapEntries);
			}
		}

		public FontMapEntry[] FontMapEntries
		{
			get
			{
				return fontMapEntries;
			}
		}
	}
}
