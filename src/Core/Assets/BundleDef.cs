/*
 * One bundle of the asset manifest: its id and the hash of its current build, which names the
 * file on the CDN.
 */
using System;

namespace Core.Assets
{
	[Serializable]
	public class BundleDef
	{
		public string Id;
		public string Hash;
	}
}
