/*
 * Heals the player on every activation by an amount fixed on the first activation from the owning
 * card's RCV, and shows that amount as "+N" text.
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    [SkillEffectClass( "PlayerHOT" )]
    public class PlayerHOT : PlayerSkillEffect
    {
        /// <summary>
        /// -1 marks the heal as not yet computed; if CalcOutput itself returns exactly -1, the
        /// amount is computed again on the next activation.
        /// </summary>
        float hpToApply = -1;

        public PlayerHOT( SkillModel owner, SkillEffectDef skillEffectDef )
            : base( owner, skillEffectDef )
        {
        }

        public override void Init()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override bool CanActivate( SkillDef.TriggerLocations trigger )
        {
            return base.CanActivate( trigger );
        }

        public override void Activate( SkillDef.TriggerLocations trigger, SkillDef skillDef )
        {
            base.Activate( trigger, skillDef );

            // Calculate once on first tick
            if ( hpToApply == -1 )
            {
                // Needs a CardModel stored under "cardmodel" in the owner's property list. The RCV
                // read on the first tick is kept for every later tick, so later RCV changes do not
                // alter the heal.
                float cardRcvValue = owner.PropertyList.Get<CardModel>( "cardmodel" ).Stats[ "RCV" ].Value;
                hpToApply = SkillEffectDef.CalcOutput( cardRcvValue, value1 );                
            }

            //  Apply Health
            BattleStatContainer stats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
            // Each activation records hpToApply on the player's HP, keyed by this effect.
            stats[ "HP" ].RecordDelta( this, hpToApply );

            // The text truncates toward zero, so a heal of 12.8 shows as +12.
            PropertyList fxPropertyList = new PropertyList { { "value", "+" + ( (int)hpToApply ).ToString() } };

            // With no FX to wait for, the effect completes at once; otherwise OnVisualFxComplete
            // completes it.
            if ( PlayFx( BattleController.Instance.FxActionController, 0, null, fxPropertyList ) == null )
                Complete();
        }

        protected override void OnVisualFxComplete( Poker.Client.FX.FXAction fxAction )
        {
            Complete();
        }

        public override void Deactivate( bool reset = false )
        {
            base.Deactivate( reset );
        }
    }
}
