/*
 * Marks the battle as won, turns off the home button and bumps the player's attribute counters.
 * PvP battles bump the PvP mission counter. A battle whose mission belongs to a Normal mission set
 * bumps the normal mission counter, and also the progress counter the first time that mission is
 * cleared. After 1.5 seconds the controller is told the battle is complete.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Client.Analytics;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

// Handle Battle Final Trigger and player wins battle
// STATE: BATTLE - PlayerWonBattleState
namespace Poker.Client.GameStates.Battle
{
    public class PlayerWonBattleState : BaseBattleState
    {
        public PlayerWonBattleState( BattleController targetObject, Hashtable stateData = null ) : base( targetObject, stateData ) { }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            TargetObject.EnableHomeButton( false );
            TargetObject.BattleModel.BattleResultVO.WonBattle = true;

            if ( TargetObject.BattleModel.BattleResultVO.BattleInfo.IsPvP )
            {
                // Track Attribute Counter
                PlayerModel.Instance.TrackUserAttribute( PlayerModel.AttributeCounters.TotalPvPMissions );
            }
            else
            {
                // Track Attribute Counter
                MissionDef missionDef = MissionManager.FindMissionDef( TargetObject.BattleInfo.MissionId );
                // If no mission definition is found, or its set type is not Normal, no counter is
                // tracked at all.
                if ( missionDef != null && missionDef.MissionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Normal )
                {
                    PlayerModel.Instance.TrackUserAttribute( PlayerModel.AttributeCounters.TotalNormalMissions );
                    // Progress only counts when IsMissionNew is set, so replaying a cleared
                    // mission bumps TotalNormalMissions but not NormalMissionProgress.
                    if ( TargetObject.BattleInfo.IsMissionNew )
                    {
                        PlayerModel.Instance.TrackUserAttribute( PlayerModel.AttributeCounters.NormalMissionProgress );
                    }
                }
            }

            // Delay call - let the "Wave Complete" stuff happen for awhile
            DelayedCallController.DelayCall( 1.5f, TargetObject.BattleComplete );
        }
    }
}
