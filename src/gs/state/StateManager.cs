/*
 * Declares a manager for user state, shared state and the linked social account, which raises
 * OnChange and runs named operations with optional data.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using gs;
using gs.util;
using gs.worker;

namespace gs.state
{
    public interface StateManager
    {

        event EventHandler OnChange;

        void Update();

        IDictionary<string, object> UserState
        {
            get;
        }

        string SocialId
        {
            set;
            get;
        }

        IDictionary<string, object> State
        {
            get;
        }

        bool IsSocialConnected
        {
            get;
        }

        string SocialNetwork
        {
            get;
        }

        string SocialNetworkId
        {
            get;
        }

        void SyncOp(string name, IDictionary<string, object> data = null);

        /// <summary>
        /// Unlike SyncOp, reports completion through an optional callback that takes a success
        /// flag; data and callback both default to null.
        /// </summary>
        void AsyncOp(string name, IDictionary<string, object> data = null, Action<bool> callback = null);

    }
}
