/*
 * Applies one change, chosen by the def's effect string, to the player's company stats or to each
 * target card's stats. The change can be to current or base ATK, DEF or RCV, to coin bonuses, to
 * crit and affinity multipliers, or a direct heal or damage. Changes are recorded keyed by this
 * effect; Deactivate removes the stat and coin changes and leaves the HP changes in place.
 * Afterwards PlayDefaultCardFX plays an FX per target card or one screen FX, and the effect
 * completes when no FX plays or when a visual FX finishes.
 */
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
    [SkillEffectClass( "PlayerStatMod" )]
    public class PlayerStatMod : PlayerSkillEffect
    {
        public const string HP_ADDS = "HP-Adds";
        public const string DEF_ADDS = "DEF-Adds";
        public const string ATK_ADDS = "ATK-Adds";
        public const string RCV_ADDS = "RCV-Adds";
        public const string BASEATK_ADDS = "BaseATK-Adds";
        public const string BASERCV_ADDS = "BaseRCV-Adds";
        public const string BASEDEF_ADDS = "BaseDEF-Adds";
        public const string COIN_ADDS = "COIN-Adds";
        public const string CRIT_DMG_ADDS = "CRITDMG-Adds";
        public const string CRIT_CHANCE_ADDS = "CRITCHANCE-Adds";
        public const string ADD_CARD_HP_PERC_TO_PLAYER = "AddCardHPPercToPlayer";
        public const string AFFINITY_BOOST_MULT_ADDS = "AffinityBoostMult-Adds";
        public const string CARD_RCV_HP_ADDS = "CardRCV-HP-Adds";
        public const string PLAYER_RCV_HP_ADDS = "PlayerRCV-HP-Adds";
        public const string CARD_DEF_DEF_ADDS = "CardDEF-DEF-Adds";

        public PlayerStatMod( SkillModel owner, SkillEffectDef abilityEffectDef )
            : base( owner, abilityEffectDef )
        {
        }

        public override void Init()
        {
            //  Do nothing
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override bool CanActivate( SkillDef.TriggerLocations trigger )
        {
            // Unless the owning skill is over-time, the effect refuses once activated; over-time
            // skills may apply again on each tick.
            if ( !owner.Def.IsOverTime && IsActivated() )
                return false;

            return base.CanActivate( trigger );
        }

        public override void Activate( SkillDef.TriggerLocations trigger, SkillDef skillDef )
        {
            base.Activate( trigger, skillDef );

            int fxActionCount = 0;
            float value = GetSkillEffectValue();

            switch ( skillEffectDef.Effect )
            {
                case HP_ADDS:
                    BattleStatContainer playerStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    // Percentage heals and damage scale by the player's base HP: base 500 and
                    // value 0.1 give 50.
                    float final = IsSkillEffectValuePercentage() ? playerStats[ "HP" ].BaseValue * value : value;

                    if ( value < 0 )
                    {
                        //  - Play the damaged effect
                        float dmgToPlay = final;
                        // Negative amounts round toward zero. A final of -12.4 becomes -12, the
                        // damage effect receives 12 for both arguments, and -12 is recorded.
                        // Positive amounts are recorded unrounded.
                        int finalInt = Mathf.CeilToInt( dmgToPlay );
                        BattleController.Instance.BattlefieldView.ShowPlayerTakeDamageEffect( -Mathf.CeilToInt( dmgToPlay ), -finalInt );
                        playerStats[ "HP" ].RecordDelta( this, finalInt );
                    }
                    else
                    {
                        playerStats[ "HP" ].RecordDelta( this, final );
                    }

                    //  Delay for a half second to let the effect play out
                    DelayedCallController.DelayCall( 0.5f, RaiseActivated );

                    break;

                case ADD_CARD_HP_PERC_TO_PLAYER:
                    // value is used as a fraction of each target card's unit HP whatever the
                    // percentage flag says. Cards with 200 and 300 HP and a value of 0.1 add 50 HP
                    // to the player.
                    float playerFinalHp = 0;
                    foreach ( CardModel targetCardModel in GetTargetCardModels() )
                        playerFinalHp += targetCardModel.PlayerUnitBattleModel.PlayerUnitVO.HP * value;

                    //  Apply Health
                    BattleStatContainer playerStatContainer = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    playerStatContainer[ "HP" ].RecordDelta( this, playerFinalHp );

                    // As with HP_ADDS, RaiseActivated fires half a second later rather than at
                    // once.
                    DelayedCallController.DelayCall( 0.5f, RaiseActivated );

                    break;

                case ATK_ADDS:
                    foreach ( var targetCardModel in GetTargetCardModels() )
                    {
                        // Percentage scales the rounded current ATK: an ATK of 99.6 rounds to 100,
                        // and a value of 0.2 adds 20.
                        float startingValue = targetCardModel.Stats[ "ATK" ].ValueRounded;
                        final = IsSkillEffectValuePercentage() ? startingValue * value : value;
                        targetCardModel.Stats[ "ATK" ].RecordDelta( this, final );

                        // FX: Show ATK in the middle of the card!
                        CardView cardView = BattleController.Instance.PokerView.GetCardView( targetCardModel );
                        if ( cardView != null )
                        {
                            PropertyList statFXActionPropertyList = new PropertyList();
                            // The stat FX receives the ATK Value and the value including this
                            // effect's delta, which was recorded just above.
                            statFXActionPropertyList.Add( "startingValue", Mathf.RoundToInt( targetCardModel.Stats[ "ATK" ].Value ) );
                            statFXActionPropertyList.Add( "endingValue", Mathf.RoundToInt( targetCardModel.Stats[ "ATK" ].GetValueWithDelta( this ) ) );
                            statFXActionPropertyList.Add( "color", Color.white );

                            // Use the original FXAction
                            FXAction fxAction = PlayFx( cardView.FxActionController, 0, cardView.transform, statFXActionPropertyList, false, false );
                            if ( fxAction != null )
                                ++fxActionCount;

                            // Show Attack Value
                            float fullValue = targetCardModel.Stats[ "ATK" ].GetValueWithoutDelta( BattleController.Instance.BattleModel.PokerModel );
                            PropertyList attackFXActionPropertyList = new PropertyList();
                            attackFXActionPropertyList.Add( "value", Mathf.CeilToInt( fullValue ) );
                            attackFXActionPropertyList.Add( "color", Color.white );
                            cardView.FxActionController.PlayFXAction( cardView.transform, false, attackFXActionPropertyList, "Card/FXActions/CardHandResult/CardHandResult", null );
                        }
                    }
                    break;

                case BASEATK_ADDS:
                    foreach ( var targetCardModel in GetTargetCardModels() )
                    {
                        float startingValue = targetCardModel.Stats[ "ATK" ].BaseValue;
                        final = IsSkillEffectValuePercentage() ? startingValue * value : value;
                        // Base ATK changes play no extra FX here; PlayDefaultCardFX supplies the
                        // only visual.
                        targetCardModel.Stats[ "ATK" ].RecordBaseValueDelta( this, final );
                    }
                    break;

                case RCV_ADDS:
                    BattleStatContainer playerBattleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    // RCV_ADDS scales by the player's current RCV; BASERCV_ADDS below scales by
                    // base RCV.
                    final = IsSkillEffectValuePercentage() ? playerBattleStats[ "RCV" ].Value * value : value;
                    playerBattleStats[ "RCV" ].RecordDelta( this, final );                   
                    break;

                case BASERCV_ADDS:
                    BattleStatContainer playerBaseRCVBattleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    final = IsSkillEffectValuePercentage() ? playerBaseRCVBattleStats[ "RCV" ].BaseValue * value : value;
                    playerBaseRCVBattleStats[ "RCV" ].RecordBaseValueDelta( this, final );
                    break;

                case DEF_ADDS:
                    BattleStatContainer playerDEFBattleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    final = IsSkillEffectValuePercentage() ? playerDEFBattleStats[ "DEF" ].Value * value : value;
                    playerDEFBattleStats[ "DEF" ].RecordDelta( this, final );

                    //  Delay for a half second to let the effect play out
                    DelayedCallController.DelayCall( 0.5f, RaiseActivated );

                    break;

                case BASEDEF_ADDS:
                    BattleStatContainer playerBaseDEFBattleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    final = IsSkillEffectValuePercentage() ? playerBaseDEFBattleStats[ "DEF" ].BaseValue * value : value;
                    playerBaseDEFBattleStats[ "DEF" ].RecordBaseValueDelta( this, final );

                    //  Delay for a half second to let the effect play out
                    DelayedCallController.DelayCall( 0.5f, RaiseActivated );

                    break;

                case COIN_ADDS:
                    BattleStatContainer b = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    // The percentage flag only picks which stat key receives value, and value is
                    // recorded unscaled. Deactivate picks the key the same way, so the flag
                    // decides the key at both times.
                    if ( IsSkillEffectValuePercentage() )
                        b[ "COIN_ADD_PERCENTAGE" ].RecordDelta( this, value );
                    else
                        b[ "COIN_ADD" ].RecordDelta( this, value );

                    // Coin changes also delay RaiseActivated by half a second.
                    DelayedCallController.DelayCall( 0.5f, RaiseActivated );
                    break;

                // The crit chance, crit damage and affinity cases follow one pattern: a percentage
                // scales the card stat's current Value, and each target card gets its own delta.
                case CRIT_CHANCE_ADDS:
                    foreach ( var targetCardModel in GetTargetCardModels() )
                    {
                        BattleStatContainer stats = targetCardModel.Stats;
                        final = IsSkillEffectValuePercentage() ? stats[ "CRIT_CHANCE" ].Value * value : value;
                        stats[ "CRIT_CHANCE" ].RecordDelta( this, final );
                    }
                    break;

                case CRIT_DMG_ADDS:
                    foreach ( var targetCardModel in GetTargetCardModels() )
                    {
                        BattleStatContainer stats = targetCardModel.Stats;
                        final = IsSkillEffectValuePercentage() ? stats[ "CRIT_DAMAGE" ].Value * value : value;
                        stats[ "CRIT_DAMAGE" ].RecordDelta( this, final );
                    }
                    break;

                case AFFINITY_BOOST_MULT_ADDS:
                    foreach ( var targetCardModel in GetTargetCardModels() )
                    {
                        BattleStatContainer stats = targetCardModel.Stats;
                        final = IsSkillEffectValuePercentage() ? stats[ "AFFINITY_BOOST_MULTIPLIER" ].Value * value : value;
                        stats[ "AFFINITY_BOOST_MULTIPLIER" ].RecordDelta( this, final );
                    }
                    break;

                case CARD_RCV_HP_ADDS:
                    // When the owner stores no card model, this case changes nothing, though
                    // PlayDefaultCardFX still runs.
                    CardModel cm = owner.PropertyList.Get<CardModel>( "cardmodel" );
                    if ( cm != null )
                    {
                        //  Apply Health
                        BattleStatContainer playerRcvStatContainer = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                        // The heal uses the card's current RCV: an RCV of 40 with a percentage
                        // value of 1.5 heals 60.
                        float cardRCVStat = cm.Stats[ "RCV" ].Value;
                        final = IsSkillEffectValuePercentage() ? cardRCVStat * value : value;
                        playerRcvStatContainer[ "HP" ].RecordDelta( this, final );
                    }
                    break;

                case PLAYER_RCV_HP_ADDS:
                {
                    //  Apply Health
                    BattleStatContainer playerStats2 = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    // Heals by the player's own RCV rather than a card's.
                    final = IsSkillEffectValuePercentage() ? playerStats2[ "RCV" ].Value * value : value;
                    playerStats2[ "HP" ].RecordDelta( this, final );
                }
                break;

                case CARD_DEF_DEF_ADDS:
                    // Reuses cm declared in the CARD_RCV_HP_ADDS section; C# switch sections share
                    // one scope, so the variable is only assigned again here.
                    cm = owner.PropertyList.Get<CardModel>( "cardmodel" );
                    if ( cm != null )
                    {
                        BattleStatContainer playerStats2 = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                        float cardDEFStat = cm.Stats["DEF"].Value;
                        final = IsSkillEffectValuePercentage() ? cardDEFStat * value : value;
                        playerStats2["DEF"].RecordDelta( this, final );
                    }
                break;
            }

            // Runs for every case and continues the count started by the ATK_ADDS FX.
            PlayDefaultCardFX( fxActionCount );
        }

        /// <summary>
        /// Plays the def's first FX on each target card that has a view. With no target cards at
        /// all, it plays a single FX from the poker camera's transform and renders it with the
        /// battlefield camera. When nothing played, including FX counted by the caller, it
        /// completes the effect at once.
        /// </summary>
        protected void PlayDefaultCardFX( int curFXActionCount = 0 )
        {
            int fxActionCount = curFXActionCount;
            foreach ( CardModel targetCardModel in GetTargetCardModels() )
            {
                CardView targetCardView = BattleController.Instance.PokerView.GetCardView( targetCardModel );
                if ( targetCardView == null )
                    continue;

                FXAction cardFxAction = PlayFx( targetCardView.FxActionController, 0, targetCardView.transform, null );
                if ( cardFxAction != null )
                    ++fxActionCount;
            }

            // Target cards that exist but lack views do not trigger this fallback, so they can end
            // with no FX and an immediate Complete.
            if ( GetTargetCardModels().Count == 0 )
            {
                FXAction fxAction = PlayFx( BattleController.Instance.FxActionController, 0, BattleController.Instance.PokerView.PokerCamera.transform, null );
                if ( fxAction != null )
                {
                    ++fxActionCount;
                    fxAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;
                }
            }

            if ( fxActionCount == 0 )
                Complete();
        }

        protected override void OnVisualFxComplete( FXAction fxAction )
        {
            // Completes on every finished visual FX without calling the base handler.
            Complete();
        }

        public override void Deactivate( bool reset = false )
        {
            // Each removal takes out only this effect's keyed change. The HP-type effect strings
            // have empty cases, so heals and damage persist after deactivation.
            switch ( skillEffectDef.Effect )
            {
                case HP_ADDS:
                case ADD_CARD_HP_PERC_TO_PLAYER:
                    break;

                case ATK_ADDS:
                    {
                        foreach ( var v in GetTargetCardModels() )
                            v.Stats[ "ATK" ].RemoveDelta( this );
                        break;
                    }

                case BASEATK_ADDS:
                    {
                        foreach ( var v in GetTargetCardModels() )
                            v.Stats[ "ATK" ].RemoveBaseValueDelta( this );
                        break;
                    }

                case RCV_ADDS:                    
                    BattleStatContainer playerStatBattleStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    playerStatBattleStats[ "RCV" ].RemoveDelta( this );                    
                    break;

                case BASERCV_ADDS:
                    BattleStatContainer playerStatBattleBaseRCVStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    playerStatBattleBaseRCVStats[ "RCV" ].RemoveBaseValueDelta( this );
                    break;

                case DEF_ADDS:
                    BattleStatContainer playerStatBattleDEFStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    playerStatBattleDEFStats[ "DEF" ].RemoveDelta( this );
                    break;

                case BASEDEF_ADDS:
                    BattleStatContainer playerStatBattleBaseDEFStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    playerStatBattleBaseDEFStats[ "DEF" ].RemoveBaseValueDelta( this );
                    break;

                case COIN_ADDS:
                    BattleStatContainer bc = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                    // Picks the coin key exactly as Activate did, so the removal hits the stat
                    // that received the delta.
                    string statKey = IsSkillEffectValuePercentage() ? "COIN_ADD_PERCENTAGE" : "COIN_ADD";
                    bc[ statKey ].RemoveDelta( this );
                    break;

                case CRIT_CHANCE_ADDS:
                    {
                        foreach ( var v in GetTargetCardModels() )
                            v.Stats[ "CRIT_CHANCE" ].RemoveDelta( this );
                        break;
                    }

                case CRIT_DMG_ADDS:
                    {
                        foreach ( var v in GetTargetCardModels() )
                            v.Stats[ "CRIT_DAMAGE" ].RemoveDelta( this );
                        break;
                    }

                case AFFINITY_BOOST_MULT_ADDS:
                    {
                        foreach ( var v in GetTargetCardModels() )
                            v.Stats[ "AFFINITY_BOOST_MULTIPLIER" ].RemoveDelta( this );
                        break;
                    }

                case CARD_RCV_HP_ADDS:
                    break;

                case PLAYER_RCV_HP_ADDS:
                    break;

                case CARD_DEF_DEF_ADDS:
                    {
                        BattleStatContainer playerStatBattleCardDEFStats = BattleController.Instance.BattleModel.PlayerCompanyBattleModel.BattleStats;
                        // CARD_DEF_DEF_ADDS recorded its change on the player's DEF, not on the
                        // card, so it is removed there.
                        playerStatBattleCardDEFStats["DEF"].RemoveDelta(this);
                    }
                    break;
            }

            // base.Deactivate runs after all keyed changes are removed.
            base.Deactivate( reset );
        }
    }
}
