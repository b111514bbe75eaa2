/*
 * The asset manifest: which bundle holds each asset key, and the bundles themselves. It is stored
 * as a serialized asset with its two lists; once read, AssetMap and BundleMap index them by asset
 * key and bundle id, both regardless of letter case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Assets
{
	public class AssetManifest : ScriptableObject, ISerializationCallbackReceiver
	{
		public List<AssetDef> Assets = new List<AssetDef>();
		public List<BundleDef> Bundles = new List<BundleDef>();

		[NonSerialized]
		private Dictionary<string, AssetDef> assetMap;
		[NonSerialized]
		private Dictionary<string, BundleDef> bundleMap;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			assetMap = null;
			bundleMap = null;
		}

		public BundleDef FindBundleDef(string bundleId)
		{
			BundleDef bundleDef;
			return bundleId != null && BundleMap.TryGetValue(bundleId, out bundleDef) ? bundleDef : null;
		}

		public Dictionary<string, AssetDef> AssetMap
		{
			get
			{
				if (assetMap == null)
				{
					assetMap = new Dictionary<string, AssetDef>(StringComparer.OrdinalIgnoreCase);

					foreach (AssetDef assetDef in Assets)
					{
						assetMap[assetDef.Key] = assetDef;
					}
				}

				return assetMap;
			}
		}

		public Dictionary<string, BundleDef> BundleMap
		{
			get
			{
				if (bundleMap == null)
				{
					bundleMap = new Dictionary<string, BundleDef>(StringComparer.OrdinalIgnoreCase);

					foreach (BundleDef bundleDef in Bundles)
					{
						bundleMap[bundleDef.Id] = bundleDef;
					}
				}

				return bundleMap;
			}
		}
	}
}
