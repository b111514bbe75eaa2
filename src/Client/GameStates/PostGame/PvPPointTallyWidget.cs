/*
 * Shows the versus points breakdown and holds it on screen until the player taps. Init fills the
 * labels and computes wave, enemy, win-or-consolation and total points from GameSettings values
 * and the battle result. ChangeState plays the named Animator state and its sound.
 * OnFirstEntryComplete moves to Idle and arms the touch wait; after that, Update needs a touch to
 * begin and then end before it plays Exit and raises Exiting.
 */
using UnityEngine;
using TMPro;

using Poker.Client.UI;
using Poker.Shared.DataModel;
using Core;
using Poker.Client.Audio;


namespace Poker.Client.GameStates.PostGame
{
    /// <summary>
    /// Guarantees the Animator that Init fetches and every ChangeState uses.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class PvPPointTallyWidget : MonoBehaviour
    {
        public event System.Action EntryComplete;
        public event System.Action ExitComplete;
        /// <summary>
        /// Raised as soon as the player's release starts the exit, before ExitComplete; PostGameUI
        /// starts the rewards from it.
        /// </summary>
        public event System.Action Exiting;

        public enum AnimationStates
        {
            Enter,
			Reenter,
            Exit,
            Idle,
            IdleOff
        }

        //components
        private Animator animator;

        //data
        private bool waitingForTouch;
        /// <summary>
        /// Set only after a new touch began while waiting, so releasing a touch that was already
        /// down when the tally went idle does not dismiss it.
        /// </summary>
        private bool waitingForRelease;

        //cached references
        private Transform cachedTransform;

        //-------------------------------------------------------------
        public void Init( BattleResultVO battleResultsVO )
        {
            // The widget may be saved inactive, and it has to be active for the Animator to play.
            if( gameObject.activeSelf == false )
            {
                gameObject.SetActive( true );
            }
            cachedTransform = transform;

            animator = GetComponent<Animator>();

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "RewardsLayoutGroup/Title/Content/Label" ).text = Localization.Get( "pvp_event_score_label" );
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "RewardsLayoutGroup/WavesDefeated/Content/Label" ).text = Localization.Get( "pvp_waves_defeated_label" );
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "RewardsLayoutGroup/EnemiesDefeated/Content/Label" ).text = Localization.Get( "pvp_enemies_defeated_label" );
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "RewardsLayoutGroup/MissionComplete/Content/Label" ).text = battleResultsVO.WonBattle ? Localization.Get( "victory_label" ) : Localization.Get( "pvp_consolation_label" );
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "RewardsLayoutGroup/Total/Content/Label" ).text = Localization.Get( "total_label" );

            // These defaults apply when PvPSettings lacks the keys.
            int wavePts = GameSettings.GetInt("PvPSettings", "pvp_attacker_wave_pts", 15);
            int enemyPts = GameSettings.GetInt("PvPSettings", "pvp_attacker_enemy_pts", 5);
            int winPts = GameSettings.GetInt("PvPSettings", "pvp_attacker_win_pts", 200);
            int consolationPts = GameSettings.GetInt("PvPSettings", "pvp_attacker_participation_pts", 10);

            int wavePtsTotal = wavePts * battleResultsVO.WavesDefeated;
            int enemyPtsTotal = enemyPts * battleResultsVO.EnemiesDefeated;
            // A win earns the consolation points plus the win points; a loss earns only the
            // consolation points. With the defaults, 3 waves, 8 enemies and a win give 45 + 40 +
            // 210 = 295 points, and the same battle lost gives 95.
            int winPtsTotal = battleResultsVO.WonBattle ? (consolationPts + winPts) : consolationPts;
            // The list is reused: entries 0 and 1 are added once and then overwritten. The
            // pts_postfix lines set only entry 0, so entry 1 still holds enemyPts.
            StringList stringList = new StringList();

            stringList.Add(battleResultsVO.WavesDefeated.ToString());
            stringList.Add(wavePts.ToString());
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "RewardsLayoutGroup/WavesDefeated/Content/Value").text = Localization.Get("multiplier_points_value", stringList);

            stringList[0] = battleResultsVO.EnemiesDefeated.ToString();
            stringList[1] = enemyPts.ToString();
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "RewardsLayoutGroup/EnemiesDefeated/Content/Value").text = Localization.Get("multiplier_points_value", stringList);

            stringList[0] = (winPtsTotal).ToString();
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "RewardsLayoutGroup/MissionComplete/Content/Value").text = Localization.Get("pts_postfix", stringList);

            // The total is the sum of the three displayed parts, so it always matches the rows
            // above.
            stringList[0] = (wavePtsTotal + enemyPtsTotal + winPtsTotal).ToString();
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "RewardsLayoutGroup/Total/Content/Value").text = Localization.Get("pts_postfix", stringList);
        }

        //-------------------------------------------------------------
        private void Update()
        {
            //PointTallyWidget is waiting for user input, wait for touch end
            if( waitingForTouch == true && TouchTracker.HasTouchPhaseOccurred( TouchPhase.Began ) == true )
            {
                // First phase: a touch has begun, so now wait for it to end.
                waitingForRelease = true;
                waitingForTouch = false;
            }
            else if ( waitingForRelease == true && TouchTracker.HasTouchPhaseOccurred( TouchPhase.Ended ) == true )
            {
                waitingForRelease = false;
                // waitingForRelease is cleared first, so Exit and Exiting happen once per arming.
                ChangeState( PvPPointTallyWidget.AnimationStates.Exit );
                AudioManager.PlayAudio( "ID_WHOOSH_1" );
                if ( Exiting != null )
                {
                    Exiting();
                }
            }
        }

        //-------------------------------------------------------------
        public void Dispose()
        {
            // Exiting is left for its subscribers to remove, as PostGameUI does in
            // OnPvPTallyExiting and Dispose.
            EntryComplete = null;
            ExitComplete = null;
        }

        //-------------------------------------------------------------
        public void ChangeState(AnimationStates state)
        {		
            // Each state plays its Animator clip from the first frame. Enter, Exit and Reenter
            // also play the whoosh, while Idle and IdleOff are silent.
            switch( state )
            {
                case AnimationStates.Enter:
                    animator.Play( Animator.StringToHash( "Enter" ), 0, 0.0f );
                    AudioManager.PlayAudio( "ID_WHOOSH_1" );
                    break;
                case AnimationStates.Exit:
                    animator.Play( Animator.StringToHash( "Exit" ), 0, 0.0f );
                    AudioManager.PlayAudio( "ID_WHOOSH_1" );
                    break;
                case AnimationStates.Idle:
                    animator.Play( Animator.StringToHash( "Idle" ), 0, 0.0f );
                    break;
                case AnimationStates.IdleOff:
                    animator.Play( Animator.StringToHash( "IdleOff" ), 0, 0.0f );
                    break;
				case AnimationStates.Reenter:
					animator.Play( Animator.StringToHash( "Reenter" ), 0, 0.0f );
                    AudioManager.PlayAudio( "ID_WHOOSH_1" );
					break;
			}
        }

		//-------------------------------------------------------------
		public void OnFirstEntryComplete()
		{
			ChangeState( PvPPointTallyWidget.AnimationStates.Idle );
			// Only the first entry arms the touch wait; Update ignores input until this point.
			waitingForTouch = true;
		}

		//-------------------------------------------------------------
		public void OnExitComplete()
        {	
			if( ExitComplete != null )
			{
				ExitComplete();
			}
		}

		//-------------------------------------------------------------
		public void OnReenterComplete()
		{	
            // A re-entered tally idles without arming the touch wait, so a tap does not dismiss it
            // a second time.
            ChangeState( PvPPointTallyWidget.AnimationStates.Idle );
		}
	}
}
