/*
 * Generic base for states that own one UI of type UIClass. On initialize it loads the prefab at
 * GetUIPath from Resources and instantiates it. It then hands itself to the UI's public State
 * property and calls the UI's Init. On exit it disposes the UI and destroys it.
 */
using System.Collections;
using Core;
using Poker.Client.Audio;
using UnityEngine;

namespace Poker.Client.GameStates
{
    public abstract class GameState< UIClass > : BaseGameState
    where UIClass : BaseUI
    {
        public GameState( 
            GameStateController targetObject, Hashtable stateData ) 
            : base( targetObject, stateData )
        {
        }
        public override void OnPreloadAssets(
            string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
        {
            base.OnPreloadAssets( lastStateName, lastStateData, stateMachine );
        }

        public override void OnInitialize( 
            string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
        {
            base.OnInitialize( lastStateName, lastStateData, stateMachine );
            LoadUI();
        }

        /// <summary>
        /// State is set before Init because UI setup reads from the state, as GachaStoreUI does
        /// with ActiveGachaDefs. A null path skips the UI entirely.
        /// </summary>
        protected virtual void LoadUI()
        {
            var uiPath = GetUIPath();
            
            if( uiPath != null )
            {
                this.ui = ObjectManager.Instantiate(Resources.Load(uiPath) as GameObject).GetComponent<UIClass>();
                
                if( ui == null )
                {
                    Debug.LogError( "Unable to load UI class " + typeof(UIClass).Name + 
                                           "for state class " + GetType().Name );
                }

                // The property is found by reflection, so every UIClass must have a public
                // instance property named State that accepts this state.
                var stateProperty = typeof(UIClass).GetProperty("State", 
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.GetProperty);

                if (stateProperty == null)
                {
                    Debug.LogError("Unable to locate property 'State' on class " + ui.GetType().Name);
                }

                stateProperty.SetValue(ui, this, null);
                ui.Init();
            }
        }

        public override void OnExit()
        {
            // Dispose runs before the GameObject is destroyed, so the UI can unhook its listeners
            // while its children still exist.
            if( this.ui != null )
            {
                ui.Dispose();
                GameObject.Destroy( ui.gameObject );
            }

            base.OnExit();
        }

        /// <summary>
        /// Returns the Resources path of the UI prefab, or null for a state that has no UI.
        /// </summary>
        public abstract string GetUIPath();


        protected UIClass ui;
    }
}
