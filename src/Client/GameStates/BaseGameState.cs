/*
 * Abstract base for game states that runs a fixed lifecycle. OnPreloadAssets ends in
 * AssetsPreloadedEvent, and OnInitialize ends when a subclass calls OnInitializeComplete, which
 * raises StateInitializedEvent. OnEnter leads to OnVisible, and OnExit frees whatever the preload
 * loaded. Subclasses choose loader and audio behaviour through the abstract properties. The
 * protected assetLoadProxy links each preload to its unload on exit.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Client.UI;
using UnityEngine;
using System.Collections.Generic;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates
{
	public abstract class BaseGameState : State<GameStateController>
	{
        protected AssetManager.AssetLoadProxy assetLoadProxy;

        public delegate void AssetsPreloadedDelegate(BaseGameState state);

        public event AssetsPreloadedDelegate AssetsPreloadedEvent;

		public delegate void StateInitializedDelegate(BaseGameState state);

		public event StateInitializedDelegate StateInitializedEvent;

		public abstract bool ShowLoadingDoors { get; }
		public abstract bool ShowSimpleLoader { get; }
		public abstract AudioDef.LoadPreferences AudioLoadPreference { get; }
		public abstract bool ForceInternetConnectionCheck { get; }
		public abstract bool HandlesDataRefresh { get; }
        
        public BaseGameState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
		
		public virtual void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
            OnPreloadAssetsComplete();
		}
        
        protected AssetManager.AssetLoadProxy PreloadAssetManagerAssets(StringList assetKeys, Action<AssetManager.AssetLoadProxy> callback = null)
		{
			// Audio assets are added only when the preference is neither None nor the enum's zero
			// value.
			if(AudioLoadPreference != AudioDef.LoadPreferences.None && AudioLoadPreference != 0)
			{
				assetKeys.AddRange(AudioManager.GetAssetsToLoad(AudioLoadPreference));
			}
			
			// With nothing to load, completion runs synchronously and null is returned, so
			// assetLoadProxy stays null and OnExit skips unloading.
			if(assetKeys.Count == 0)
			{
				if(callback == null)
                    OnAssetManagerPreloadComplete(null);
				else
					callback(null);
				return null;
			}

			// A supplied callback replaces OnAssetManagerPreloadComplete, so AssetsPreloadedEvent
			// then fires only if that callback leads to it.
			return AssetManager.PreloadAssets(assetKeys, callback != null ? callback : OnAssetManagerPreloadComplete, true);
		}

        protected virtual void OnAssetManagerPreloadComplete(AssetManager.AssetLoadProxy assetLoadProxy)
		{
            OnPreloadAssetsComplete();
		}

        protected virtual void OnPreloadAssetsComplete()
        {
            if(this.AssetsPreloadedEvent != null)
                this.AssetsPreloadedEvent(this);
        }

        public virtual void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
		}

		protected virtual void OnInitializeComplete()
		{
			if(this.StateInitializedEvent != null)
			{
				this.StateInitializedEvent(this);
			}
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			TimerUtils.StartSingleInstanceTimer("GameState." + this.GetType().Name + ".IdleInState");

			// LoadingState skips the overlay update.
			if(!(this is Loading.LoadingState))
			{
				TargetObject.Overlay.UpdateState();
			}

			if (ShowLoadingDoors)
			{
				// The handler is subscribed before the panel is hidden so the event is not missed.
				// OnVisible unsubscribes itself, so it runs once per entry.
				TargetObject.Overlay.LoadingPanelHidden += OnVisible;
				TargetObject.Overlay.HideLoadingDoors();
			}
			else if(ShowSimpleLoader)
			{
				TargetObject.Overlay.LoadingPanelHidden += OnVisible;
				TargetObject.Overlay.HideOpaqueSimpleLoadingPanel();
			}
			else
			{
				OnVisible();
			}
		}

		public override void OnExit()
		{
            ResourceManager<Sprite>.ClearResources();
			SpriteManager.PruneUnused();

            if (this.assetLoadProxy != null)
            {
                AssetManager.UnloadAssets(this.assetLoadProxy.LoadHandle);
                this.assetLoadProxy = null;
            }

			// The shared quick-view restore stack is emptied on every exit, so its entries never
			// carry into the next state.
			QuickViewPopup.RestoreStates.Clear();

			TimerUtils.EndSingleInstanceTimer("GameState." + this.GetType().Name + ".IdleInState");

			base.OnExit();

            // The coroutine is started on MonoBehaviourProxy.Instance so the cleanup keeps running
            // after this state has exited.
            MonoBehaviourProxy.Instance.StartCoroutine(DelayCleanup());
		}

        protected System.Collections.IEnumerator DelayCleanup()
        {
			TimerUtils.StartSingleInstanceTimer("GameState." + this.GetType().Name + ".DelayCleanup");

            // Unused assets are unloaded at the end of one frame, and the garbage collector runs
            // at the end of the next.
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();

            yield return new WaitForEndOfFrame();
            System.GC.Collect();

			TimerUtils.EndSingleInstanceTimer("GameState." + this.GetType().Name + ".DelayCleanup");
        }
        
        protected virtual void OnVisible()
		{
			TargetObject.Overlay.LoadingPanelHidden -= OnVisible;
			
			string stateName = "." + this.GetType().Name;
			// For AutoplayState this gives ".Autoplay", because every "State" in the name is
			// removed.
			stateName = stateName.Replace("State", string.Empty);

			Poker.Client.Analytics.AnalyticsManager.CreateEvent("ENTER_STATE", stateName, true);

			// Helpshift breadcrumbs are left only outside the editor.
			if(!Application.isEditor)
			{
				Helpshift.HelpshiftSdk.getInstance().leaveBreadCrumb("Entered state " + stateName);
			}

			if(ShouldFlushGameEventsOnVisible)
			{
				Poker.Client.Analytics.GameEventTracker.Flush();
			}
		}
		
		public virtual bool ShouldFlushGameEventsOnVisible
		{
			get {return false;}
		}
	}
}
