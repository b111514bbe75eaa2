/*
 * Presents one enemy on the battlefield and sends its animation milestones on to listeners. Awake
 * caches the sprite renderers and collider. Init sets the sprite from the asset manager, fits the
 * BoxCollider to the sprite, hides the object and builds a stat view under the battle UI.
 * PlayAnimation drives the Animator, and the animation clips call the public AnimationEvent_
 * methods, which return to Idle and raise the matching event. The position properties are all
 * worked out from the sprite renderer's world bounds. Init must follow Awake, and PlayAnimation
 * needs Init because the animator is assigned there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.FX;

using Poker.Client.Audio;

namespace Poker.Client.GameStates.Battle {
    /// <summary>
    /// RequireComponent makes Unity add a BoxCollider and an Animator, so the GetComponent calls in
    /// Awake and Init always find one.
    /// </summary>
    [RequireComponent(typeof(BoxCollider), typeof(Animator))]
    public class EnemyUnitView : MonoBehaviour {
        /// <summary>
        /// Animator state names, passed to PlayAnimation as the animation name and hashed there
        /// with Animator.StringToHash.
        /// </summary>
        public const string NoneState = "None";
        public const string IntroState = "Intro";
        public const string AttackState = "Attack";
        public const string DamageState = "Damage";
        public const string DeathState = "Death";
        public const string IdleState = "Idle";

        public static string LOG_CATEGORY = "Enemy Unit View";

        [HideInInspector]
        public EnemyUnitModel EnemyUnitModel;

        private EnemyStatView statView;

        /// <summary>
        /// Tracked apart from the Animator so that PlayAnimation can skip a request for the state
        /// that is already playing.
        /// </summary>
        public enum Animations {
            None,
            Intro,
            Attack,
            Damage,
            Death,
            Idle
        };

        /// <summary>
        /// Starts at None, the enum's default value, so the first request for any state always
        /// plays.
        /// </summary>
        private Animations animationState;

        public delegate void AnimationCompleteEvent(EnemyUnitView enemyUnitView);

        /// <summary>
        /// A public delegate field rather than an event, and Dispose does not clear it.
        /// </summary>
        public AnimationCompleteEvent IntroAnimComplete;

        private Animator animator;

        private BoxCollider cachedBoxCollider;

        private EnemyAttackAction currentEnemyAttack;

        private SpriteRenderer characterSpriteRenderer;
        private SpriteRenderer shadowSpriteRenderer;

        private FXActionController fxActionController;

        private Transform groundEffectMarker;

		#region Events
		public event AttackEventHandler Attack;
		public event AttackCompleteEventHandler AttackComplete;
		public event DamageCompleteEventHandler DamageComplete;
		public event DeathCompleteEventHandler DeathComplete;
		public event CollectChipsAndCoinsHandler CollectChipsAndCoins;
        #endregion Events

		#region Init
		private void Awake() {
			cachedBoxCollider = GetComponent<BoxCollider>();
			characterSpriteRenderer = transform.FindChild ("Sprite").GetComponent<SpriteRenderer>();
            shadowSpriteRenderer = transform.FindChild ("ShadowSprite").GetComponent<SpriteRenderer>();
            fxActionController = new FXActionController ();
		}

        /// <summary>
        /// Initializes a new instance of <see cref="EnemyUnitView"/> class.
        /// </summary>
        public void Init(EnemyUnitModel enemyUnitModel) {
            this.EnemyUnitModel = enemyUnitModel;

            // update our sprite
            characterSpriteRenderer.sprite = AssetManager.GetObject (UnitManager.GetUnitFullAssetId(this.EnemyUnitModel.VO.UnitDef.AssetKey)) as Sprite;
            shadowSpriteRenderer.sprite = characterSpriteRenderer.sprite;

            Bounds spriteRenderBounds = characterSpriteRenderer.bounds;
            // The sprite bounds are in world space, so the object's position is subtracted to get
            // the collider's center relative to the object. For example, with bounds centered at
            // (2,3,0) and the object at (2,1,0), the collider center is (0,2,0).
            cachedBoxCollider.center = spriteRenderBounds.center - transform.position;
            cachedBoxCollider.size = spriteRenderBounds.size;

            animator = GetComponent<Animator>();

            // The unit stays inactive after setup and is not visible until it is activated again.
            gameObject.SetActive(false);
            transform.localScale = Vector3.one;

            // The marker is where AnimationEvent_OnPlayGroundEffect spawns the entry effect.
            groundEffectMarker = transform.FindChild ("EntryEffectMarker");

            // initialize the status view
            this.CreateStatView();
        }

        private void OnDestroy() {
            characterSpriteRenderer.sprite = null;
        }

        public void UpdateBattlePosition() {
            Bounds bounds = this.Bounds;

            // Rays go straight down and slightly to the left and right of down, so a gap in the
            // ground directly below can still be found by a tilted ray.
            List<Vector3> rayDirections = new List<Vector3>() { Vector3.down, new Vector3(-5, -1000, 0), new Vector3(5, -1000, 0) };
            rayDirections.ForEach(src => src.Normalize());

            foreach (Vector3 rayDirection in rayDirections) {
                Ray ray = new Ray(bounds.center, rayDirection);
                var hitInfo = new RaycastHit();
                // Only colliders on the BattlefieldGround layer within 100 units count. The first
                // ray that hits wins, and if none hit, the position stays unchanged.
                if (Physics.Raycast(ray, out hitInfo, 100.0f, 1 << LayerMask.NameToLayer("BattlefieldGround"))) {
                    var newPosition = new Vector3(bounds.center.x, hitInfo.point.y, bounds.center.z);
                    // The parent is moved, not this object, to the hit height, keeping the x and z
                    // of the sprite's center.
                    transform.parent.position = newPosition;

                    return;
                }
            }
        }

        public void CreateStatView() {
            // load in the status view prefab
            this.statView = Core.ObjectManager.Instantiate("UI/Battle/EnemyStatView/EnemyStatView").GetComponent<EnemyStatView>();
            this.statView.transform.SetParent (BattleController.Instance.BattleUI.transform);
            // Being the first sibling puts the stat view first in the battle UI's draw order, so
            // it renders behind the other UI elements there.
            this.statView.transform.SetAsFirstSibling ();
            // The transform is reset after reparenting, so the prefab's local offsets do not carry
            // over under the new parent.
            GameObjectUtils.ResetTransform (this.statView.gameObject);
            
            this.statView.Init(this, EnemyUnitModel);
        }
        
        public void ShowStatView() {
            if (statView != null) {
                statView.PositionAndShow();
            }
        }
        #endregion Init
		#region Cleanup
		/// <summary>
		/// Clears the death, damage and loot listeners. Dropping statView makes the null-checked
		/// stat view calls below do nothing from then on.
		/// </summary>
		public void Dispose() {
			Logger.Log(LOG_CATEGORY, "Disposing");

			DeathComplete = null;
			DamageComplete = null;
			CollectChipsAndCoins = null;
            statView = null;
		}
        #endregion Cleanup




        /// <summary>
        /// Plays an animation.
        /// </summary>
        /// <param name="animationState">The animation state constant.</param>
        /// <param name="animationName">Animation name.</param>
        public void PlayAnimation(Animations animationState, string animationName) {
            // Damage is unique in that it can stack itself, in the case of a multihit attack
            // So allow the animation to be rewound and played from the start again.
            // Otherwise, check if the animation is already playing and just don't do animations again
            if (animationState != Animations.Damage && animationState == this.animationState) {
                // Requesting any state other than Damage while it is already current has no effect
                // at all, including none of the side effects in the switch below.
                return;
            }

            if (animator.layerCount == 0) {
                Logger.LogError(LOG_CATEGORY, "Enemy unit view " + name + " has no layers within animator component");
                return;
            }

            // Playing on layer 0 at normalized time 0 restarts the clip from its start, which is
            // what lets a repeated Damage play again.
            animator.Play(Animator.StringToHash(animationName), 0, 0);
            this.animationState = animationState;

            switch (animationState) {
                case Animations.Damage:
                    // update the stat view
                    statView.UpdateHP();
                    break;

                case Animations.Death:
					AudioManager.PlayAudio ("ID_ENEMY_DEATH");
                    // hide the stat view
                    this.HideAndDestroyStatView();
                    break;

                case Animations.Attack:
                    break;

                default:
                    break;
            }

            // Force the animator to update each time through so events get set off correctly
            animator.Update(Time.smoothDeltaTime);
            animator.Update(Time.smoothDeltaTime);
        }

        /// <summary>
        /// True only after the unit has last been sent to Idle, which every completion handler
        /// below does.
        /// </summary>
        public bool IsIdle {
            get {
                return (this.animationState == Animations.Idle);
            }
        }
        #region Animation Events
        public void AnimationEvent_OnPlayGroundEffect() {
            // Spawned at the ground marker through the battle controller's FX controller rather
            // than this view's own, and aimed at the battlefield camera.
            FXAction fxAction = BattleController.Instance.FxActionController.PlayFXAction(groundEffectMarker, false, new PropertyList(), "Units/Enemy/FXActions/UnitEntry_Normal");
            fxAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;
        }

		/// <summary>
		/// Animation clips call these public methods by name. Each one switches to Idle first, so
		/// listeners already see IsIdle as true when they are called.
		/// </summary>
		public void AnimationEvent_OnIntroComplete() {

            PlayAnimation(Animations.Idle, IdleState);

            if (IntroAnimComplete != null) {
				IntroAnimComplete(this);
			}
		}

		public void AnimationEvent_OnDamageComplete() {

            PlayAnimation(Animations.Idle, IdleState);

            if (DamageComplete != null) {
				DamageComplete(this);
			}
		}

		/// <summary>
		/// Even after death the view returns to the Idle state before DeathComplete is raised.
		/// </summary>
		public void AnimationEvent_OnDeathComplete() {
            PlayAnimation(Animations.Idle, IdleState);

            if (DeathComplete != null) {
                DeathComplete(this);
            }
        }

        /// <summary>
        /// Unlike the completion handlers, this one leaves the animation state unchanged.
        /// </summary>
        public void AnimationEvent_CollectChipsAndCoins() {
            if (CollectChipsAndCoins != null) {
                CollectChipsAndCoins(this);
            }
        }

		public void AnimationEvent_OnAttackComplete() {
            PlayAnimation(Animations.Idle, IdleState);

            if (AttackComplete != null) {
				AttackComplete(this);
			}
		}

		/// <summary>
		/// Raised partway through the attack clip so listeners can apply the hit, while
		/// AttackComplete comes only when the clip ends.
		/// </summary>
		public void AnimationEvent_Attack() {
            if (Attack != null) {
				Attack(this);
			}
		}

        #endregion

        /// <summary>
        /// All the stat view helpers do nothing when there is no stat view, for example after
        /// Dispose.
        /// </summary>
        public void SetStatusIcon(string buffIconPath) {
            if (statView != null) {
                statView.SetStatusIcon (buffIconPath);
            }
        }

        public void EnableStatusIcon(bool enable) {
            if (statView != null) {
                statView.UpdateStatusIcon (enable);
            }
        }

        /// <summary>
        /// Updates the stat view.
        /// </summary>
        /// <remarks>
        /// Used externally, used when a power has set off a this unit to have their stat updated.
        /// </remarks>
        public void UpdateStatView() {
            if (statView != null) {
                statView.UpdateHP();
            }
        }

        /// <summary>
        /// Hides the and destroy stat view.
        /// </summary>
        /// <remarks>
        /// Hide and destroy the associated stat view nested gameobject.
        /// </remarks>
		public void HideAndDestroyStatView() {
			// Passing true to PlayExit is what, per this method's name and remarks, also destroys
			// the stat view once it has hidden.
			if (statView != null) {
				statView.PlayExit(true);
			}
		}

        #region Properties
        public EnemyAttackAction CurrentEnemyAttack {
            get { return currentEnemyAttack; }
            set { currentEnemyAttack = value; }
        }

        public BoxCollider BoxCollider {
            get { return cachedBoxCollider; }
        }

        public Vector3 Center {
            get { return this.Bounds.center; }
        }
        
        /// <summary>
        /// Half the vertical extent is a quarter of the full height. For a sprite 4 units tall,
        /// extents.y is 2, so this point is 1 unit above the center.
        /// </summary>
        public Vector3 UpperMiddleLocation { 
            get {
                Bounds bounds = this.Bounds;
                Vector3 topCenter = bounds.center;
                topCenter.y += bounds.extents.y * 0.5f;
                return topCenter;
            }
        }
        public Vector3 LowerMiddleLocation {
            get {
                Bounds bounds = this.Bounds;
                Vector3 lowerCenter = bounds.center;
                lowerCenter.y -= bounds.extents.y * 0.5f;
                return lowerCenter;
            }
        }
        /// <summary>
        /// The full vertical extent reaches the bottom edge of the sprite bounds: 2 units below the
        /// center for a sprite 4 units tall.
        /// </summary>
        public Vector3 Bottom {
            get {
                Bounds bounds = this.Bounds;
                Vector3 bottom = bounds.center;
                bottom.y -= bounds.extents.y * 1.0f;
                return bottom;
            }
        }

        /// <summary>
        /// Left and Right sit a quarter of the sprite's width either side of the center, not at its
        /// edges.
        /// </summary>
        public Vector3 Left {
            get {
                Bounds bounds = this.Bounds;
                Vector3 left = bounds.center;
                left.x -= bounds.extents.x * 0.5f;
                return left;
            }
        }

        
        public Vector3 Right {
            get {
                Bounds bounds = this.Bounds;
                Vector3 right = bounds.center;
                right.x += bounds.extents.x * 0.5f;
                return right;
            }
        }

        public delegate void AttackEventHandler(EnemyUnitView enemyUnitView);
		public delegate void AttackCompleteEventHandler(EnemyUnitView enemyUnitView);
		public delegate void DamageCompleteEventHandler(EnemyUnitView enemyUnitView);
		public delegate void DeathCompleteEventHandler(EnemyUnitView enemyUnitView);
		public delegate void CollectChipsAndCoinsHandler(EnemyUnitView enemyUnitView);

        public FXActionController FXActionController {
            get { return fxActionController; }
        }

        /// <summary>
        /// These are the world-space bounds of the sprite renderer, so every position property
        /// follows the sprite as it moves or changes.
        /// </summary>
        public Bounds Bounds {
            get { return this.characterSpriteRenderer.bounds; }
        }
        #endregion

    } // end of class EnemyUnitView
} // end of namespace
