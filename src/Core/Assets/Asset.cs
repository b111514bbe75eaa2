/*
 * Wraps one loaded Unity object and hands out clones of it, recording every clone so Unload can
 * destroy them all together and drop the source object. Release takes a clone off that list
 * without destroying it, so Unload no longer touches it. Get returns the source object itself
 * rather than a copy.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Assets
{
    public class Asset
    {
        public const string LOG_CATEGORY = "Asset";
        public readonly AssetDef Def;
        /// <summary>
        /// The loaded object that clones are made from; it becomes null after Unload, after which
        /// Instantiate and Get log an error and return null.
        /// </summary>
        private Object instantiationObject;
        private List<Object> instantiatedObjects = new List<Object>();
		
		public Asset(AssetDef def, Object instantiationObject)
		{
			Def = def;
            this.instantiationObject = instantiationObject;
		}

        /// <summary>
        /// Clones the source with Object.Instantiate and records the clone. If the clone is not a
        /// T, the caller gets null but the clone is still recorded and will be destroyed by Unload.
        /// </summary>
        public T Instantiate<T>() where T : UnityEngine.Object
        {
            if(instantiationObject == null)
            {
                Logger.LogError(LOG_CATEGORY, "Cannot instantiate null object for asset key " + Def.Key);
                return null;
            }
            UnityEngine.Object unknownInstantiatedObject = UnityEngine.Object.Instantiate(instantiationObject);
            
            if(unknownInstantiatedObject == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to instantiate new instance of asset " + Def.Key);
                return null;
            }

            instantiatedObjects.Add(unknownInstantiatedObject);
            return unknownInstantiatedObject as T;
        }

        //probably not really that useful. you really should be using Instantiate instead (loads a new instance and gives it to you)
        public T Get<T>() where T : class
        {
            if (instantiationObject == null)
            {
                Logger.LogError(LOG_CATEGORY, "Instantiation object for " + Def.Key + " is null");
                return null;
            }

            return instantiationObject as T;
        }

        /// <summary>
        /// Returns at once when already unloaded. Otherwise it destroys every recorded clone and
        /// then drops the source reference, so the asset cannot hand out objects again.
        /// </summary>
        public void Unload()
        {
            if (instantiationObject == null) { return; }
            
            Logger.Log(LOG_CATEGORY, "Unloading asset with bundle id: " + Def.BundleId);
            foreach(UnityEngine.Object uo in instantiatedObjects)
            {
                UnityEngine.Object.Destroy(uo);
                Logger.Log(LOG_CATEGORY, "Destroying instantiated object in asset with bundle id: " + Def.BundleId);
            }
            instantiatedObjects.Clear();

            instantiationObject = null;
        }

        /// <summary>
        /// After this, the caller is responsible for destroying the object.
        /// </summary>
        public void Release(Object instantiatedObject)
        {
            instantiatedObjects.Remove(instantiatedObject);
        }
	}
}
