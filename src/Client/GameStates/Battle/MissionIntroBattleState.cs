/*
 * Plays the mission intro effect on the battlefield camera, passing the mission definition's name
 * under the "value" property. The state then completes straight away without waiting for the
 * effect to end.
 */
using Core;
using Poker.Client.FX;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Collections;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class MissionIntroBattleState : BaseBattleState
    {
        public MissionIntroBattleState (BattleController targetObject, Hashtable stateData = null) : base (targetObject, stateData)
        {
        }


        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);

            // The mission is looked up by the id held in the controller's battle info.
            MissionDef missionDef = MissionManager.FindMissionDef (TargetObject.BattleInfo.MissionId);

            PropertyList properties = new PropertyList {
                {"value", missionDef.Name }
            };

            Transform cameraTransform = TargetObject.BattlefieldView.BattlefieldCamera.transform;
            FXAction fxAction = TargetObject.FxActionController.PlayFXAction (cameraTransform,
                                  false,
                                  properties,
                                  "Battle/FXActions/MissionIntro/MissionIntro",
                                  null, true);

            // The effect is started at the camera's transform and is also handed the camera
            // itself.
            fxAction.TargetCamera = TargetObject.BattlefieldView.BattlefieldCamera;

            Complete ();
        }


        private void OnIntroFxActionComplete (FXAction fxAction)
        {
            Complete ();
        }
    }
}
