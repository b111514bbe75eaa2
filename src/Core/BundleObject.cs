/*
 * Base class for ScriptableObject data types that subclasses fill from JSON in Init; LoadItems
 * turns one JSON array under a key into a typed array by making each element and letting it read
 * its own JSON.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public abstract class BundleObject : ScriptableObject
	{
		protected string assetPath;
		
		protected string bundlePath;
		
		public abstract void Init(List<JSONObject> jsonObjects);
		
		/// <summary>
		/// Leaves array unchanged when the key is missing or its list is empty; otherwise replaces
		/// it with a new array of the list's length. Reference types get a new T per item, and
		/// value types start from default(T).
		/// </summary>
		protected void LoadItems<T>(JSONObject src, string path, ref T[] array) where T : IJSONInitializable, new()
		{
			JSONObject items = src[path];
			
			if(items == null || items.list.Count == 0) { return; }
		
			array = new T[items.list.Count];
			
			int index = 0;
			
			foreach(JSONObject item in items.list)
			{				
				T obj = default(T) == null ? new T() : default(T);
				
				obj.InitFromJSON(item);
				
				array[index++] = obj;		
			}
		}
	}
}
