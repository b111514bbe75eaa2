/*
 * Declares a key-value store that checks, gets, sets and deletes values by name or clears them
 * all, with events for low and available storage.
 */
using System;

using UnityEngine;

using gs.services;

namespace gs.store
{
	
    public interface Store
    {

        event EventHandler OnStorageLow;

        event EventHandler OnStorageAvailable;

        /**
         * Checks for record with key. Returns true if a value was found at name.
         */
        bool HasValue( string name );

        object GetValue( string name );

        void SetValue( string name, object val );

        void DelValue( string name );

        void Clear();

    }
}
