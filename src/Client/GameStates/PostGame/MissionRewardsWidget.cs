/*
 * Fills the post-match rewards panel with coins, either PvP or social currency, and XP, then
 * animates the XP bar from the pre-match total up to the player's current XP. Init must run first:
 * it derives the pre-match XP, caches the slider, level text and Animator, and draws the bar at
 * that starting value. The owner drives the panel through ChangeState. OnFirstEntryComplete
 * switches to Idle and starts an iTween value tween that repaints the bar through UpdateXPUI, and
 * EntryComplete is raised only when that tween ends. OnExitComplete and OnReenterComplete pass
 * their moments on to ExitComplete and ReentryComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;
using UnityEngine.UI;

using Core;

using Poker.Client.Audio;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.PostGame
{
	public class MissionRewardsWidget : MonoBehaviour
	{
		/// <summary>
		/// Seconds of XP-bar tween for each level crossed; Init scales the total by the level
		/// count.
		/// </summary>
		private const float xpTweenPerLevelTime = 0.7f;

		public event Action EntryComplete;
		public event Action ExitComplete;

		public event Action ReentryComplete;

		private BattleResultVO battleResultsVO;

		/// <summary>
		/// Player XP before this match, taken as the current XP minus the XP earned; the bar and
		/// the tween start here.
		/// </summary>
		private int initialPlayerXP;

		private Animator animator;

		private Slider xpSlider;
		private TextMeshProUGUI levelText;

		private float xpTweenTime;

		private PlayerLevelDef startingPlayerLevelDef;

		/// <summary>
		/// Shared argument list for Localization.Get. It starts with one empty entry, so the label
		/// lookups in Init get a single argument. UpdateXPUI grows it to two entries and overwrites
		/// both slots, so later lookups see the XP values.
		/// </summary>
		private StringList localizationReplacements = new StringList() { string.Empty };

		public void Init( BattleResultVO battleResultsVO )
		{
			this.battleResultsVO = battleResultsVO;
			initialPlayerXP = PlayerModel.Instance.XP - this.battleResultsVO.XpEarned;

			if ( !gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}

			var levelBeforeBattle = PlayerSettingsManager.GetLevelFromXP( PlayerModel.Instance.XP );
			var levelAfterBattle = PlayerSettingsManager.GetLevelFromXP( initialPlayerXP );
			// Counts the levels between the pre-match XP and the current XP, with a floor of 1 so
			// the tween never lasts zero seconds. Example: going from level 3 to level 5 gives 2
			// levels and a 1.4 second tween; with no level-up the count is 0, raised to 1, so the
			// tween takes 0.7 seconds.
			Int32 levelChanges = levelBeforeBattle - levelAfterBattle;
			levelChanges = Mathf.Max( 1, levelChanges );
			xpTweenTime = levelChanges * xpTweenPerLevelTime;

			Transform rewardsLayout = transform.FindChild( "RewardsLayoutGroup" );
			animator = GetComponent<Animator>();

			xpSlider = GameObjectUtils.FindChildComponent<Slider>( rewardsLayout,
			                                                    "XPBar/Fill" );

			levelText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout,
			                                                              "XPBar/LevelText" );

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "CoinContainer/Label" ).text = Localization.Get( "coin_label",
			                                                                                                                 localizationReplacements );
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "CoinContainer/Value" ).text = battleResultsVO.CoinsEarned.ToString();

			// PVP has two currencies for the rewards, and so the UI display can change.
			if ( battleResultsVO.BattleInfo.IsPvP ) {
				rewardsLayout.FindChild( "SocialCurrencyContainer" ).gameObject.SetActive( false );
				rewardsLayout.FindChild( "PVPCurrencyContainer" ).gameObject.SetActive( true );
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "PVPCurrencyContainer/Label" ).text = Localization.Get( "pvp_currency_label",
				                                                                                                                      localizationReplacements );
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "PVPCurrencyContainer/Value" ).text = battleResultsVO.PvPCurrencyEarned.ToString();
			}
			else {
				rewardsLayout.FindChild( "PVPCurrencyContainer" ).gameObject.SetActive( false );
				rewardsLayout.FindChild( "SocialCurrencyContainer" ).gameObject.SetActive( true );
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "SocialCurrencyContainer/Label" ).text = Localization.Get( "social_currency_label",
				                                                                                                                          localizationReplacements );
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "SocialCurrencyContainer/Value" ).text = battleResultsVO.SocialCurrencyEarned.ToString();
			}

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "XPContainer/Label" ).text = Localization.Get( "xp_label",
			                                                                                                              localizationReplacements );
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>( rewardsLayout, "XPContainer/Value" ).text = battleResultsVO.XpEarned.ToString();

			// Draws the bar at the pre-match XP so the later tween starts from what the player had
			// before the match.
			UpdateXPUI( initialPlayerXP );
		}

		public void Dispose()
		{
			// Clearing the events drops every subscriber, so later animation callbacks reach no
			// earlier listener.
			EntryComplete = null;
			ExitComplete = null;
			ReentryComplete = null;
		}

		#region State Management

		public enum AnimationStates
		{
			Enter,
			Reenter,
			Exit,
			Idle,
			IdleOff
		}

		public void ChangeState( AnimationStates state )
		{
			switch ( state ) {
			case AnimationStates.Enter:
				// Each state restarts its clip on layer 0 from normalized time 0, so replaying a
				// state starts it over. Only Enter, Exit and Reenter play the whoosh sound.
				animator.Play( "Enter", 0, 0.0f );
                AudioManager.PlayAudio("ID_WHOOSH_1");
				break;
			case AnimationStates.Exit:
				animator.Play( "Exit", 0, 0.0f );
                AudioManager.PlayAudio("ID_WHOOSH_1");
				break;
			case AnimationStates.Idle:
				animator.Play( "Idle", 0, 0.0f );
				break;
			case AnimationStates.IdleOff:
				animator.Play( "IdleOff", 0, 0.0f );
				break;
			case AnimationStates.Reenter:
				animator.Play("Reenter", 0, 0.0f);
                AudioManager.PlayAudio("ID_WHOOSH_1");
				break;
			}
		}

		public void OnFirstEntryComplete()
		{
			ChangeState( AnimationStates.Idle );
			// EntryComplete is not raised here; it waits until the XP tween finishes in
			// OnXPUIUpdateComplete.
			PlayXPAnimation();
		}

		public void OnExitComplete()
		{
			if ( ExitComplete != null ) {
				ExitComplete();
			}
		}

		public void OnReenterComplete()
		{
			ChangeState( AnimationStates.Idle );
			if ( ReentryComplete != null ) {
				ReentryComplete();
			}
		}
		#endregion

		private void PlayXPAnimation()
		{
			startingPlayerLevelDef = PlayerSettingsManager.GetLevelDefFromXP( initialPlayerXP );

			// iTween calls UpdateXPUI on every step and OnXPUIUpdateComplete at the end, by method
			// name on this GameObject, so renaming either method breaks the tween callbacks.
			Hashtable tweenArgs = new Hashtable();
			tweenArgs.Add( "from", initialPlayerXP );
			tweenArgs.Add( "to", PlayerModel.Instance.XP );
			tweenArgs.Add( "time", xpTweenTime );
			tweenArgs.Add( "onupdate", "UpdateXPUI" );
			tweenArgs.Add( "onupdatetarget", gameObject );
			tweenArgs.Add( "oncomplete", "OnXPUIUpdateComplete" );
			tweenArgs.Add( "oncompletetarget", gameObject );
			iTween.ValueTo( gameObject, tweenArgs );
		}

		private void UpdateXPUI( Int32 xp )
		{
			var playerLevelDef = PlayerSettingsManager.GetLevelDefFromXP( xp );
			// Works out progress within the current level. Example: a level spanning XP 100 to 199
			// has a range of 100, so at 150 XP the bar shows 50/100 = 0.5 and the text reports 50
			// XP until the next level.
			Single levelXPRange = ( playerLevelDef.XPRange.Max - playerLevelDef.XPRange.Min ) + 1f;
			Single currentLevelXP = xp - playerLevelDef.XPRange.Min;

			xpSlider.value = Mathf.Clamp01( currentLevelXP / (Single)levelXPRange );

			if ( startingPlayerLevelDef != playerLevelDef ) {
				startingPlayerLevelDef = playerLevelDef;
			}

			// Show the text if they aren't at the max level yet
			if ( playerLevelDef.Level == PlayerSettingsManager.MaxLevel) {
				levelText.text = string.Empty;
			}
			else {
				// The first call below max level adds the second slot; after that the list stays
				// at two entries.
				if ( localizationReplacements.Count < 2 ) {
					localizationReplacements.Add( string.Empty );
				}
				localizationReplacements[0] = ( levelXPRange - currentLevelXP ).ToString();
				localizationReplacements[1] = (playerLevelDef.Level + 1).ToString();

				levelText.text = Localization.Get( "xp_until_level",
				                                   localizationReplacements );
			}
		}

		/// <summary>
		/// End of the XP tween, the point at which the owner learns that the entry sequence is
		/// done.
		/// </summary>
		private void OnXPUIUpdateComplete()
		{
			if ( EntryComplete != null ) {
				EntryComplete();
			}
		}
	}
}
