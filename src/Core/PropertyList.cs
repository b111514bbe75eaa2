/*
 * A string-keyed store of loosely typed values, backed by a dictionary of Property objects. Values
 * can be supplied as alternating key and value arguments to Create, or through a collection
 * initializer, which works because the class is enumerable and has Add(object). Reads through the
 * indexer or Get<T> return null for missing keys, and writes through the indexer either add or
 * overwrite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class PropertyList : IEnumerable<PropertyList.Property>
    {
        public const string LOG_CATEGORY = "Property Container";
        private string key;
        private Dictionary<string, Property> propertyMap = new Dictionary<string, Property>();
        /// <summary>
        /// Add(object) flips this after each accepted argument, so arguments alternate key, value.
        /// </summary>
        private bool isKey = true;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return propertyMap.Values.GetEnumerator();
        }

        /// <summary>
        /// For example, Create("hp", 10, "level", 3) yields two properties; an odd count leaves the
        /// last key pending for the next Add(object).
        /// </summary>
        public static PropertyList Create(params object[] keyValuePairs)
        {
            PropertyList list = new PropertyList();
            for (int i = 0; i < keyValuePairs.Length; ++i)
            {
                list.Add(keyValuePairs[i]);
            }
            return list;
        }

        public void Add(object src)
        {
            // A rejected key leaves the flag unchanged, so the next argument is tried as a key
            // again: 5, "hp", 10 drops 5 and stores hp = 10.
            if (isKey && !(src is string))
            {
                Logger.LogError(LOG_CATEGORY, "Please specify a string for key in initializer list");
                return;
            }

            if (isKey)
                key = src as string;
            else
                Add(new Property(key, src));

            isKey = !isKey;
        }

        public void Add(Property property)
        {
            // Dictionary.Add throws on a duplicate key, unlike the indexer setter, which
            // overwrites.
            propertyMap.Add(property.Key, property);
        }

        public void Add(string key, object value)
        {
            Property property = new Property(key, value);
            Add(property);
        }

        public Property FindProperty(string key)
        {
            Property property = null;
            propertyMap.TryGetValue(key, out property);
            return property;
        }

        public IEnumerator<Property> GetEnumerator()
        {
            return propertyMap.Values.GetEnumerator();
        }

        public void List()
        {
            Logger.Log(LOG_CATEGORY, "List properties");
            foreach (var property in propertyMap.Values)
            {
                Logger.Log(LOG_CATEGORY, property.ToString());
            }
        }


        /// <summary>
        /// An as cast means a value of the wrong type also yields null. Because T must be a class,
        /// boxed numbers have to be read through the indexer instead.
        /// </summary>
        public T Get<T>(string key)
            where T : class
        {
            object property = this[key];
            if (property == null)
                return (T)(object)null;

            return property as T;
        }

        public object this[string key]
        {
            get 
            {
                var property = FindProperty(key);
                if (property == null)
                    return null;
                    
                return property.Value; 
            }
            set 
            { 
                Property property = FindProperty(key);
                if (property == null) 
                {
                    property = new Property(key, value);
                    propertyMap.Add(key, property);
                } 
                else
                    property.Value = value;
            }
        }

        public class Property
        {
            public readonly string Key;
            public object Value;

            public Property(string key, object value)
            {
                Key = key;
                Value = value;
            }

            public override string ToString()
            {
                return "Key:" + Key + " Value:" + Value.ToString();
            }
        }
    }
}
