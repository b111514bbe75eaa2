/*
 * Pooled component that counts its recycles and returns the result of ObjectManager.ReturnToPool
 * for its GameObject.
 */
using UnityEngine;

namespace Core {
	public class PoolableObject : MonoBehaviour {
		public string AssetPath;
		private int recycledCount = 0;

		public virtual void Reset() {

		}

		public virtual bool Recycle() {
			recycledCount++;
			return ObjectManager.ReturnToPool(gameObject);
		}

		public int RecycleCount {
			get {
				return recycledCount;
			}
		}
	}
}
