/*
 * One entry of the asset manifest: the asset's key, the bundle that holds it and its path inside
 * that bundle.
 */
using System;

namespace Core.Assets
{
	[Serializable]
	public class AssetDef
	{
		public string Key;
		public string BundleId;
		public string Path;
	}
}
