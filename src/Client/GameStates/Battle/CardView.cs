/*
 * Shows one card's data as a layered sprite object and animates it. Create pulls a pooled card
 * object and Initialize binds it to a CardModel: it sets the back, portrait, rarity effects, suit
 * and value or joker, and the skill charge meter, and it subscribes to the model's progression
 * event. Once per frame, LateUpdate swaps the front and back with the card's facing and tilts the
 * card from its on-screen velocity. The tween methods share one-shot callback events that fire
 * once and are then cleared. Recycle undoes the subscription, the tweens and the visual state
 * before the object goes back to the pool.
 */
using Poker.Client.FX;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Core;
using Hashtable = System.Collections.Hashtable;

namespace Poker.Client.GameStates.Battle
{

	/// <summary>
	/// Card View script. Holds references to all the data that makes up a card GameObject
	/// </summary>
	public class CardView : PoolableObject
	{
		/// <summary>
		/// The widget depth range.
		/// </summary>
		public const int WIDGET_DEPTH_RANGE = 500;

		/// <summary>
		/// The selection starting depth.
		/// </summary>
		public const int SELECTION_STARTING_DEPTH = WIDGET_DEPTH_RANGE + 100;

		/// <summary>
		/// Selection star widget depth
		/// </summary>
		public const int SELECTED_WIDGET_DEPTH = 10000;
		/// <summary>
		/// Category name used to tag log output from this view.
		/// </summary>
		public const string LOG_CATEGORY = "CardView";

		/// <summary>
		/// Every tween, flip and FX completion callback receives the card that finished, so one
		/// handler can serve many cards.
		/// </summary>
		public delegate void TweenCompleteDelegate(CardView cardView);

		#region Instance Variables

		/// <summary>
		/// Card Model
		/// </summary>
		private CardModel cardModel;

		/// <summary>
		/// Name of GameObject
		/// </summary>
		private string unitName;

		/// <summary>
		/// The front of card root, contains the front GameObjects (suit, value, unit picture)
		/// </summary>
		private GameObject frontGO;

		/// <summary>
		/// The back.
		/// </summary>
		private GameObject backGO;

		/// <summary>
		/// The front.
		/// </summary>
		private SpriteRenderer front;

		/// <summary>
		/// Reference to suit <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer suit;

		/// <summary>
		/// Reference to face value <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer faceValue;

		/// <summary>
		/// Reference to joker <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer joker;

		/// <summary>
		/// Reference to hold <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer holdIcon;

		/// <summary>
		/// Reference to the skill activate icon <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer skillActivateIcon;

		/// <summary>
		/// Reference to skill meter game object
		/// </summary>
		private GameObject skillMeterGO;
		/// <summary>
		/// Holds the five tick transforms Tick0 to Tick4 in index order, cached in Awake;
		/// InitSkillMeter moves and hides them to match the model's ProgressionMax.
		/// </summary>
		private List<Transform> skillMeterProgressTicks = new List<Transform>();
		/// <summary>
		/// The fill sprite's x scale is the meter level, from 0 for empty to 1 for full.
		/// </summary>
		private Transform skillMeterFillTransform;

		/// <summary>
		/// Reference to skill meter icon <see cref="SpriteRenderer"/>
		/// </summary>
		private SpriteRenderer skillMeterIcon;

		/// <summary>
		/// Awake replaces this with the distance from Tick0 to Tick4 in the prefab, so the default
		/// only holds until then.
		/// </summary>
		private float skillMeterWidth = 2f;
		/// <summary>
		/// Local x of Tick0, where an empty meter starts; Awake overwrites this value as well.
		/// </summary>
		private float skillMeterLeft = -1f;
		/// <summary>
		/// The progression count the meter last showed, used to decide whether a change should
		/// animate.
		/// </summary>
		private int lastProgressionPipCount;

		/// <summary>
		/// Children sprite renderers used to normalize sprit renderer depth
		/// </summary>
		private List<SpriteRenderer> spriteRenderers;

		/// <summary>
		/// Cached reference to Transform property
		/// </summary>
		private Transform myTransform;

		/// <summary>
		/// The back sprite renderer.
		/// </summary>
		private SpriteRenderer backSpriteRenderer;

		/// <summary>
		/// Shown only for cards whose unit rarity id marks them as very rare; see Initialize.
		/// </summary>
		private GameObject veryRareEffect;

		/// <summary>
		/// The face down.
		/// </summary>
		public bool FaceDown = false;

		/// <summary>
		/// The flip complete callback.
		/// </summary>
		private TweenCompleteDelegate flipCompleteCallback;

		/// <summary>
		/// The currently updating rotation.
		/// </summary>
		public bool CurrentlyUpdatingRotation = false;

		/// <summary>
		/// The min poker table y.
		/// </summary>
		private static float minPokerTableY = 0;

		/// <summary>
		/// The max poker table y.
		/// </summary>
		private static float maxPokerTableY = 0;

		/// <summary>
		/// The cached card sheen game object
		/// </summary>
		private GameObject cardSheenGO;

		/// <summary>
		/// Cached cardSheen animator reference
		/// </summary>
		private Animator cardSheenAnimator;

		/// <summary>
		/// The card shadow.
		/// </summary>
		private CardShadow cardShadow;

		/// <summary>
		/// The card drag drop.
		/// </summary>
		private CardDragDrop cardDragDrop;
		#endregion

		#region Events

		/// <summary>
		/// Occurs when tween complete.
		/// </summary>
		private event TweenCompleteDelegate TweenComplete;

		/// <summary>
		/// Occurs when move complete.
		/// </summary>
		private event TweenCompleteDelegate MoveComplete;

		/// <summary>
		/// Occurs when scale complete.
		/// </summary>
		private event TweenCompleteDelegate ScaleComplete;

		/// <summary>
		/// Occurs when rotate complete.
		/// </summary>
		private event TweenCompleteDelegate RotateComplete;
		#endregion

		#region Lifecycle Methods

		/// <summary>
		/// Caches child references and reads card settings
		/// </summary>
		private void Awake()
		{
			// MyTransform is used here, so the transform cache is filled before any other member
			// reads it.
			this.frontGO = this.MyTransform.FindChild("Front").gameObject;
			this.backGO = this.MyTransform.FindChild("Back").gameObject;

			this.front = this.frontGO.GetComponent<SpriteRenderer>();
			// The child names must match the card prefab exactly; if a child is missing, the
			// lookup fails here rather than later.
			this.suit = this.transform.FindChild("Suit").GetComponent<SpriteRenderer>();
			this.faceValue = this.transform.FindChild("Value").GetComponent<SpriteRenderer>();
			this.holdIcon = this.transform.FindChild("hold_icon").GetComponent<SpriteRenderer>();
			this.joker = this.transform.FindChild("Joker").GetComponent<SpriteRenderer>();
			this.skillActivateIcon = this.transform.FindChildComponent<SpriteRenderer>("SkillButtonContainer/SkillButton/SkillActivateIcon");
			// Hides the skill button at startup; cardModel is still null at this point, so no icon
			// sprite is loaded.
			this.ShowSkillActivateIcon(false);

			// The three tilt tunables come from game settings, and the third argument is the
			// fallback when a setting is absent; these replace the field initialisers.
			this.angularVelocityScalar = GameSettings.GetFloat("Poker", "card_angular_velocity_scalar", 5);
			this.maxAbsAngularRotation = GameSettings.GetFloat("Poker", "card_max_absolute_rotation", 15);
			this.slerpSpeed = GameSettings.GetFloat("Poker", "card_rotational_slerp_speed", 20);

			float maxDetailsScale = GameSettings.GetFloat("Poker", "max_card_details_scale", 1.4f);
			// A uniform scale vector is built from one setting, for example 1.4 gives (1.4, 1.4,
			// 1.4).
			this.maxCardDetailsScale.Set(maxDetailsScale, maxDetailsScale, maxDetailsScale);

			this.skillMeterGO = this.transform.FindChild("SkillMeter").gameObject;
			this.skillMeterIcon = this.transform.FindChildComponent<SpriteRenderer>("SkillMeter/SkillActivateIcon");
			// The meter icon stays active inside the meter; the whole meter is shown or hidden
			// through skillMeterGO instead.
			this.skillMeterIcon.gameObject.SetActive(true);
			this.skillMeterFillTransform = skillMeterGO.transform.FindChild("FillContainer/Fill");

			this.cardSheenGO = this.MyTransform.FindChild("CardSheen").gameObject;
			this.cardSheenAnimator = this.MyTransform.FindChildComponent<Animator>("CardSheen/CardAnim");

			// Caches the ticks and measures the meter from the prefab: if Tick0 sits at x -1 and
			// Tick4 at x 1, then skillMeterLeft is -1 and skillMeterWidth is 2.
			for (int i = 0; i < 5; ++i)
			{
				this.skillMeterProgressTicks.Add(skillMeterGO.transform.FindChild("FillContainer/TickMarks/Tick" + i));

				if (i == 0)
				{
					this.skillMeterLeft = skillMeterProgressTicks[0].localPosition.x;
				}
				else if (i == 4)
				{
					this.skillMeterWidth = skillMeterProgressTicks[4].localPosition.x - skillMeterLeft;
				}
			}

			// The meter starts hidden, and UpdateProgressonPips turns it on only for cards with a
			// progressive skill.
			skillMeterGO.SetActive(false);

			this.cardDragDrop = this.GetComponent<CardDragDrop>();

			this.backSpriteRenderer = this.MyTransform.FindChildComponent<SpriteRenderer>("Back");

			this.veryRareEffect = this.MyTransform.FindChild("VeryRareEffect").gameObject;
		}

		/// <summary>
		/// Wraps the FX controller call so callers get a TweenCompleteDelegate that receives this
		/// card rather than the FXAction; a null callback passes null through, and the started
		/// action is returned.
		/// </summary>
		public FXAction PlayFXAction(string fxActionPath, PropertyList data = null, bool targetIsChild = false, bool destroyOnComplete = true, TweenCompleteDelegate completeCallback = null)
		{
			FXAction.CompleteDelegate callback = null;

			if (completeCallback != null)
			{
				callback = (action) =>
				{
					completeCallback(this);
				};
			}

			// The FX is anchored on this card's transform, and targetIsChild and destroyOnComplete
			// are passed through unchanged.
			return this.fxActionController.PlayFXAction(this.transform, targetIsChild, data, fxActionPath, callback, destroyOnComplete);
		}

		/// <summary>
		/// Same callback wrapping as PlayFXAction, but the controller starts the action after delay
		/// seconds and nothing is returned.
		/// </summary>
		public void PlayFXActionDelayed(string fxActionPath, PropertyList data, bool targetIsChild, bool destroyOnComplete, TweenCompleteDelegate completeCallback, float delay = 0)
		{
			FXAction.CompleteDelegate callback = null;

			if (completeCallback != null)
			{
				callback = (action) =>
				{
					completeCallback(this);
				};
			}

			this.fxActionController.PlayFXActionDelayed(this.transform, targetIsChild, data, fxActionPath, delay, callback, destroyOnComplete);
		}

		/// <summary>
		/// Initialize this CardView with given CardModel. This should be called after a CardView has been created via <see cref="CardView.Create"/>
		/// </summary>
		/// <param name="cardModel">CardModel for Card to associate with this CardView</param>
		public void Initialize(CardModel cardModel)
		{
			// Binds a model to this view; must run before the card is shown, since the sprites,
			// meter and depth list are all set here.
			this.cardModel = cardModel;
			// Recycle removes this handler, which keeps the model and pooled view pairing
			// one-to-one; without that, a reused view would keep getting events from an old model.
			this.cardModel.ProgressionCountChanged += this.OnProgressionCountChanged;

			this.EnableHold(false);
			PlayerUnitDef playerUnitDef = cardModel.PlayerUnitBattleModel.PlayerUnitDef;

			// The card back is replaced only when the unit defines a back asset; otherwise the
			// prefab's back sprite stays.
			if (this.backSpriteRenderer != null && !string.IsNullOrEmpty(playerUnitDef.CardBackAssetKey))
			{
				this.backSpriteRenderer.sprite = AssetManager.GetObject(playerUnitDef.CardBackAssetKey) as Sprite;
			}

			// Rarity decides two effects: the very-rare effect shows for one rarity id only, and
			// the sheen shows for every rarity except common.
			this.veryRareEffect.SetActive(playerUnitDef.RarityNameId == "rid_hero_veryrare");
			this.cardSheenGO.SetActive(playerUnitDef.RarityNameId != "rid_hero_common");

			this.front.sprite = AssetManager.GetObject(UnitManager.GetUnitPortraitAssetId(playerUnitDef.AssetKey)) as Sprite;

			// A joker shows only the joker sprite; any other card shows the suit and value sprites
			// and hides the joker.
			if (this.cardModel.FaceValue == FaceValues.Joker)
			{
				this.joker.enabled = true;
				this.suit.enabled = false;
				this.faceValue.enabled = false;
			}
			else
			{
				// Sprite paths come from the enum names, for example a Hearts suit loads
				// Card/Suits/Suit_Hearts; PreCacheAssets loads the same paths ahead of time.
				this.suit.sprite = ResourceManager<Sprite>.LoadAndGet("Card/Suits/Suit_" + this.cardModel.Suit.ToString());
				this.faceValue.sprite = ResourceManager<Sprite>.LoadAndGet("Card/FaceValues/Value_" + this.cardModel.FaceValue.ToString());

				this.joker.enabled = false;
				this.suit.enabled = true;
				this.faceValue.enabled = true;
			}

			// Resetting the last count to 0 and passing false sets the fill level at once, without
			// the increment tween or the charge-up FX.
			this.lastProgressionPipCount = 0;
			this.UpdateProgressonPips(false);

			// Collects every SpriteRenderer under the card and sorts them by their prefab
			// sortingOrder, lowest first; SetDepth relies on this order to restack layers without
			// changing their relative order.
			this.spriteRenderers = Core.GameObjectUtils.GetComponents<SpriteRenderer>(this.gameObject);
			this.spriteRenderers.Sort(this.SpriteRendererSorter);

			// Loads the progressive skill's icon into the meter, keeping the prefab sprite if no
			// path or sprite is found.
			if (this.cardModel != null && this.cardModel.HasProgressiveSkill)
			{
				string skillIconPath = SkillManager.FindSkillIconPath(this.cardModel.ProgressiveSkillModel.Def.SkillIcon);

				if (!string.IsNullOrEmpty(skillIconPath))
				{
					Sprite sprite = Resources.Load<Sprite>(skillIconPath);

					if (sprite != null)
					{
						this.skillMeterIcon.sprite = sprite;
					}
				}
			}
		}

		/// <summary>
		/// Loads every suit and face value sprite once, so the first Initialize of each card does
		/// not pay the load cost; the names must match the Suits and FaceValues enum names for the
		/// paths to line up.
		/// </summary>
		public static void PreCacheAssets()
		{
			string[] suitNames = new string[] { "Clubs", "Diamonds", "Hearts", "Spades" };
			string[] nameNames = new string[] { "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King", "Ace", "Joker" };

			for (int i = 0, count = suitNames.Length; i < count; ++i)
			{
				ResourceManager<Sprite>.LoadAndGet("Card/Suits/Suit_" + suitNames[i]);
			}

			for (int i = 0, count = nameNames.Length; i < count; ++i)
			{
				ResourceManager<Sprite>.LoadAndGet("Card/FaceValues/Value_" + nameNames[i]);
			}
		}

		/// <summary>
		/// Shows the skill button for a card with a progressive skill and refreshes the meter icon
		/// from the skill definition.
		/// </summary>
		public void UpdateSkillIcon()
		{
			if (this.cardModel != null && !cardModel.HasProgressiveSkill)
			{
				this.ShowSkillActivateIcon(false);
				return;
			}

			this.ShowSkillActivateIcon(true);

			string skillIconPath = SkillManager.FindSkillIconPath(this.cardModel.ProgressiveSkillModel.Def.SkillIcon);

			if (!string.IsNullOrEmpty(skillIconPath))
			{
				Sprite sprite = ResourceManager<Sprite>.LoadAndGet(skillIconPath);

				if (sprite != null)
				{
					this.skillMeterIcon.sprite = sprite;
				}
			}
		}

		/// <summary>
		/// Runs whenever the bound model's progression count changes, and animates the meter to the
		/// new level.
		/// </summary>
		private void OnProgressionCountChanged(CardModel cardModel)
		{
			this.UpdateProgressonPips(true);
		}

		/// <summary>
		/// Keeps the meter in step with the model: hidden without a progressive skill, otherwise
		/// ticks laid out, fill set, and the count recorded for the next comparison.
		/// </summary>
		private void UpdateProgressonPips(bool tween)
		{
			if (!this.cardModel.HasProgressiveSkill)
			{
				this.skillMeterGO.SetActive(false);
				return;
			}
			else if (!this.skillMeterGO.activeSelf)
			{
				this.skillMeterGO.SetActive(true);
			}

			this.InitSkillMeter();

			// Animates only when asked to and when the count really changed; in every other case
			// the fill snaps straight to its level.
			if (tween && this.cardModel.ProgressionCount != this.lastProgressionPipCount)
			{
				this.PlayProgressiveSkillMeterIncrement();
			}
			else
			{
				Vector3 scale = this.skillMeterFillTransform.localScale;
				scale.x = this.GetProgressiveSkillMeterScale();
				this.skillMeterFillTransform.localScale = scale;
			}

			// Recording the shown count makes a repeated event with the same count a no-op on the
			// next call.
			this.lastProgressionPipCount = this.cardModel.ProgressionCount;
		}

		/// <summary>
		/// Places ProgressionMax - 1 divider ticks evenly across the meter. For example, with width
		/// 2, left -1 and max 3, the spacing is 0.667, Tick0 goes to -0.333, Tick1 to 0.333, and
		/// Tick2 to Tick4 are hidden. With max 1 or less, every tick is hidden.
		/// </summary>
		private void InitSkillMeter()
		{
			float spacing = this.skillMeterWidth / this.cardModel.ProgressionMax;

			for (int i = 0; i < 5; i++)
			{
				if (i < cardModel.ProgressionMax - 1)
				{
					Vector3 pos = skillMeterProgressTicks[i].localPosition;
					pos.x = this.skillMeterLeft + ((i + 1) * spacing);
					skillMeterProgressTicks[i].localPosition = pos;

					skillMeterProgressTicks[i].gameObject.SetActive(true);
				}
				else
				{
					skillMeterProgressTicks[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Animates the fill toward the new level and plays the charge-up FX.
		/// </summary>
		private void PlayProgressiveSkillMeterIncrement()
		{
			if (this.cardModel.ProgressionCount == this.lastProgressionPipCount)
			{
				return;
			}

			// Stops any fill tween still running, so quick repeated changes don't stack scale
			// tweens on the same object.
			iTween.Stop(this.skillMeterFillTransform.gameObject);

			float scale = this.GetProgressiveSkillMeterScale();

			Hashtable table = new Hashtable();
			table.Add("x", scale);
			// The speed key makes iTween treat the value as a rate rather than a duration, so the
			// time taken grows with the size of the change.
			table.Add("speed", 1f);

			iTween.ScaleTo(this.skillMeterFillTransform.gameObject, table);

			// The charge-up FX plays only when some charge remains; a drop to zero just shrinks
			// the bar.
			if (this.cardModel.ProgressionCount > 0)
			{
                this.PlayFXAction("Card/FXActions/CardChargeUp/CardChargeUp", null, false, true, this.OnCardChargeUpComplete);
            }
		}

		/// <summary>
		/// Fill fraction is count divided by max, for example 2 of 4 gives 0.5; a card without a
		/// progressive skill always gives 0.
		/// </summary>
		private float GetProgressiveSkillMeterScale()
		{
			if (!this.cardModel.HasProgressiveSkill)
			{
				return 0f;
			}

			return (float)this.cardModel.ProgressionCount / (float)this.cardModel.ProgressionMax;
		}

		/// <summary>
		/// Hides the meter without touching the model; a later progression event shows it again if
		/// the card has a progressive skill.
		/// </summary>
		public void DisableProgressionMeter()
		{
			this.skillMeterGO.SetActive(false);
		}

		private void OnCardChargeUpComplete(CardView cardView)
		{
		}

		/// <summary>
		/// Used to update sprites flip sides when card flips
		/// </summary>
		private void LateUpdate()
		{
			//set level sprites according to whether card is flipped
			bool isFacingDown = Vector3.Dot(this.MyTransform.forward, Vector3.forward * -1) > 0;

			// The front and back are swapped only when their active state disagrees with the
			// current facing, so SetActive and the animator restart don't run every frame. The
			// card counts as face down when its forward axis has a negative world z component.
			if (isFacingDown != this.backGO.activeSelf || isFacingDown == this.frontGO.activeSelf)
			{
				this.frontGO.SetActive(!isFacingDown);

				if (!isFacingDown)
				{
					// Each time the front appears, the sheen animation restarts at a random point,
					// so cards revealed together don't shine in sync.
					cardSheenAnimator.Play("Idle", -1, UnityEngine.Random.Range(0f, 1f));
				}

				this.backGO.SetActive(isFacingDown);

				if (isFacingDown)
				{
					// The value, suit and joker sprites are not children of the Front object, so
					// they must be hidden separately when the back shows.
					faceValue.renderer.enabled = false;
					suit.renderer.enabled = false;
					joker.renderer.enabled = false;
				}
				else
				{
					bool isJoker = CardModel.FaceValue == FaceValues.Joker;
					faceValue.renderer.enabled = !isJoker;
					suit.renderer.enabled = !isJoker;
					joker.renderer.enabled = isJoker;
				}
			}

			Vector3 position = this.MyTransform.position;

			// Tilts the card from its velocity: x movement turns around y and z, and y movement
			// turns around x.
			if (this.updateRotationBasedOnVelocity)
			{
				Vector3 deltaPosition = position - this.positionLastFrame;

				// Example: a 0.1 unit move right in a 0.02 s frame with scalar 5 gives 0.1 × -5 /
				// 0.02 = -25, which the clamp below limits to -15 at the settings default.
				deltaPosition.x *= -this.angularVelocityScalar;
				deltaPosition.y *= this.angularVelocityScalar;
				deltaPosition /= Time.deltaTime;

				float xRot = Mathf.Clamp(deltaPosition.y, -this.maxAbsAngularRotation, this.maxAbsAngularRotation);
				float yRot = Mathf.Clamp(deltaPosition.x, -this.maxAbsAngularRotation, this.maxAbsAngularRotation);
				float zRot = Mathf.Clamp(deltaPosition.x, -this.maxAbsAngularRotation, this.maxAbsAngularRotation);

				Quaternion destRotation = Quaternion.Euler(new Vector3(xRot, yRot, zRot));

				// A card marked face down keeps its back toward the viewer while tilting, by
				// adding a half turn about y.
				if (this.FaceDown)
				{
					destRotation *= Quaternion.AngleAxis(180f, Vector3.up);
				}

				// Account for floating point precision
				if (Mathf.Approximately(Quaternion.Angle(this.MyTransform.rotation, destRotation), 0))
				{
					this.currentStaticHandFrameCount++;
					if (this.currentStaticHandFrameCount >= this.StaticHandSampleSize)
					{
						this.CurrentlyUpdatingRotation = false;
						this.currentStaticHandFrameCount = 0;
					}
				}
				else
				{
					// Slerps a fraction of the way each frame, scaled by slerpSpeed and the frame
					// time, so the tilt eases in rather than snapping.
					this.MyTransform.rotation = Quaternion.Slerp(this.MyTransform.rotation, destRotation, this.slerpSpeed * Time.deltaTime);
					this.CurrentlyUpdatingRotation = true;
				}
			}
			else
			{
				this.CurrentlyUpdatingRotation = false;
				this.currentStaticHandFrameCount = 0;
			}

			// Keeps an active shadow under the same parent as the card whenever the card is
			// reparented.
			if (this.cardShadow != null && this.cardShadow.CurrentlyActive && this.cardShadow.CachedTransform.parent != this.myTransform.parent)
			{
				this.cardShadow.CachedTransform.parent = this.myTransform.parent;
			}

			// Stored last, so the next frame's delta is measured from this frame's final position.
			this.positionLastFrame = position;
		}
		#endregion

		/// <summary>
		/// Stops only the tweens on this card's own object, not on an FXAction parent that
		/// GetTweenTargetGameObject might return.
		/// </summary>
		public void StopAllTweens()
		{
			iTween.Stop(this.gameObject);
		}

		#region Tween Animations
		/// <summary>
		/// Tweens to a given transform's position, scale and rotation.
		/// </summary>
		/// <param name="destination">Transform you want to animate to.</param>
		/// <param name="translationEase">translation easing type</param>
		/// <param name="scaleEase">scaling easing type</param>
		/// <param name="rotationEase">rotation easing type.</param>
		/// <param name="callback">Callback Method</param>
		/// <param name="time">Amount of time that dictates the speed of the tween; specified as the time it should take to complete the tween in seconds.</param>
		/// <param name="delay">Amount of time to wait before tweening in seconds.</param>
		/// <param name="useTimeAsSpeed">If this is true, the time parameter is used as speed instead of the amount of time it should take to complete. In that case
		/// time value of 1 tells the tween to move at a speed of 1 unit per 1 second.</param> 
		/// <param name="updateRotationBasedOnVelocity">If true will update the card rotation based on selection velocity.</param>
		public void TweenToTransform(Transform destination, iTween.EaseType translationEase, iTween.EaseType scaleEase, iTween.EaseType rotationEase, TweenCompleteDelegate callback, float time, float delay = 0, bool useTimeAsSpeed = false, bool updateRotationBasedOnVelocity = false)
		{
			// Passes the world position, local scale and world euler angles of the destination.
			this.TweenTo(destination.position, translationEase, destination.localScale, scaleEase, destination.rotation.eulerAngles, rotationEase, callback, time, delay, useTimeAsSpeed, updateRotationBasedOnVelocity);
		}

		/// <summary>
		/// Gets the target game object.
		/// </summary>
		/// <returns>
		/// Returns either this card's gameObject or the parent FXAction
		/// if the card is parented to an FXAction (typically means
		/// it is being controlled by an FXAction).
		/// </returns>
		private GameObject GetTweenTargetGameObject()
		{
			// Walks the whole parent chain without stopping early, so when FXActions are nested
			// the outermost FXAction ancestor is the one returned; with none, the card itself is
			// returned.
			GameObject targetGameObject = this.gameObject;
			for(Transform parent = this.MyTransform.parent; parent != null; parent = parent.parent)
			{
				if(parent.gameObject.GetComponent<FXAction>() != null)
				{
					targetGameObject = parent.gameObject;
				}
			}
			return targetGameObject;
		}

		/// <summary>
		/// Tweens card to supplied destination. 
		/// </summary>
		/// <param name="destinationPosition">Destination position.</param>
		/// <param name="translationEase">translation easing type</param>
		/// <param name="destinationScale">Destination scale.</param>
		/// <param name="scaleEase">scaling easing type</param>
		/// <param name="destinationRotation">Destination rotation.</param>
		/// <param name="rotationEase">rotation easing type</param>
		/// <param name="callback">Callback on Tween End</param>
		/// <param name="time">Amount of time that dictates the speed of the tween; specified as the time it should take to complete the tween in seconds.</param>
		/// <param name="delay">Amount of time to wait before tweening in seconds.</param>
		/// <param name="useTimeAsSpeed">If this is true, the time parameter is used as speed instead of the amount of time it should take to complete. In that case
		/// time value of 1 tells the tween to move at a speed of 1 unit per 1 second.</param>
		/// <param name="updateRotationBasedOnVelocity">If true will update the card rotation based on selection velocity.</param>
		public void TweenTo(Vector3 destinationPosition, iTween.EaseType translationEase, Vector3 destinationScale, iTween.EaseType scaleEase, Vector3 destinationRotation, iTween.EaseType rotationEase, TweenCompleteDelegate callback, float time, float delay, bool useTimeAsSpeed, bool updateRotationBasedOnVelocity)
		{
			// Stored first, so LateUpdate stops or starts the velocity tilt in the same frame the
			// tween begins.
			this.updateRotationBasedOnVelocity = updateRotationBasedOnVelocity;

			GameObject targetGameObject = this.GetTweenTargetGameObject();

			// Ends any running tweens on the target, so a new destination replaces the old one
			// instead of competing with it; callbacks already queued stay subscribed and fire when
			// this tween completes.
			iTween.Stop(targetGameObject);
			this.TweenComplete += callback;

			// The same numeric value becomes either a duration or a speed; iTween reads it by key
			// name.
			string speedOrTime = useTimeAsSpeed ? "speed" : "time";

			Hashtable hashtable = new Hashtable();
			hashtable.Add(speedOrTime, time);
			hashtable.Add("delay", delay);
			hashtable.Add("scale", destinationScale);
			hashtable.Add("easetype", scaleEase);

			iTween.ScaleTo(targetGameObject, hashtable);

			// With velocity tilt on, no rotation tween runs, because LateUpdate already drives the
			// rotation and the two would fight.
			if (!updateRotationBasedOnVelocity)
			{
				hashtable = new Hashtable();
				hashtable.Add(speedOrTime, time);
				hashtable.Add("delay", delay);
				hashtable.Add("rotation", destinationRotation);
				hashtable.Add("easetype", rotationEase);

				iTween.RotateTo(targetGameObject, hashtable);
			}

			hashtable = new Hashtable();
			hashtable.Add(speedOrTime, time);
			hashtable.Add("delay", delay);
			hashtable.Add("position", destinationPosition);
			// Only the move tween reports completion, so OnTweenComplete runs when the position
			// arrives; in speed mode the scale and rotation tweens may end at other moments. The
			// complete target is this card even when the tweened object is an FXAction parent.
			hashtable.Add("oncomplete", "OnTweenComplete");
			hashtable.Add("oncompletetarget", this.gameObject);
			hashtable.Add("easetype", translationEase);

			iTween.MoveTo(targetGameObject, hashtable);
		}

		/// <summary>
		/// Called when card has completed its tween
		/// </summary>
		private void OnTweenComplete()
		{
			// After a tween, the card goes back to the default sorting depth unless a caller has
			// turned this off, for example to keep a selected card on top.
			if (this.AutoResetToDefaultDepth)
			{
				this.ReturnToDefaultDepth();
			}

			if (TweenComplete != null)
			{
				// The event is copied and cleared before it is invoked, so each callback fires
				// once, and a callback that starts a new tween can subscribe again without being
				// dropped or called twice.
				var t = this.TweenComplete;
				this.TweenComplete = null;
				t(this);
			}
		}

		/// <summary>
		/// Tweens the card to the supplied position.
		/// </summary>
		/// <param name="position">Position to Tween to</param>
		/// <param name="ease">Type of easing to use</param>
		/// <param name="callback">Callback on Tween end.</param>
		/// <param name="time">Amount of time that dictates the speed of the tween; specified as the time it should take to complete the tween in seconds.</param>
		/// <param name="delay">Amount of time to wait before tweening in seconds.</param>
		/// <param name="updateRotationBasedOnVelocity">If true will update the card rotation based on selection velocity.</param>
		public void MoveTo(Vector3 position, iTween.EaseType ease, TweenCompleteDelegate callback, float time, float delay, bool updateRotationBasedOnVelocity)
		{
			// Unlike TweenTo, this does not stop running tweens, so a position tween can run
			// alongside a scale or rotation tween started elsewhere.
			GameObject targetGameObject = this.GetTweenTargetGameObject();

			this.updateRotationBasedOnVelocity = updateRotationBasedOnVelocity;
			this.MoveComplete += callback;
			Hashtable hashtable = new Hashtable();
			hashtable.Add("time", time);
			hashtable.Add("delay", delay);
			hashtable.Add("position", position);
			hashtable.Add("oncomplete", "OnMoveComplete");
			hashtable.Add("oncompletetarget", this.gameObject);
			hashtable.Add("easetype", ease);

			iTween.MoveTo(targetGameObject, hashtable);
		}

		/// <summary>
		/// Called when tween is complete.
		/// </summary>
		private void OnMoveComplete()
		{
			if (MoveComplete != null)
			{
				// One-shot: cleared before invoking so that handlers may chain another MoveTo.
				var t = this.MoveComplete;
				this.MoveComplete = null;
				t(this);
			}
		}

		/// <summary>
		/// Tweens the card to the specified rotation. May cause updating of rotation to be ignored.
		/// </summary>
		/// <param name="rotation">Rotation to tween to</param>
		/// <param name="ease">Type of easing to apply</param>
		/// <param name="callback">Callback that is called when rotate is complete</param>
		/// <param name="time">Amount of time that dictates the speed of the tween; specified as the time it should take to complete the tween in seconds.</param>
		/// <param name="delay">Amount of time to wait before tweening in seconds.</param>
		public void RotateTo(Vector3 rotation, iTween.EaseType ease, TweenCompleteDelegate callback, float time, float delay)
		{
			GameObject targetGameObject = this.GetTweenTargetGameObject();

			// Turns the velocity tilt off so LateUpdate cannot override the tween; it stays off
			// after completion until something turns it back on.
			this.updateRotationBasedOnVelocity = false;
			this.RotateComplete += callback;
			Hashtable hashtable = new Hashtable();
			hashtable = new Hashtable();
			hashtable.Add("time", time);
			hashtable.Add("delay", delay);
			hashtable.Add("rotation", rotation);
			hashtable.Add("easetype", ease);
			hashtable.Add("oncomplete", "OnRotateComplete");
			hashtable.Add("oncompletetarget", this.gameObject);

			iTween.RotateTo(targetGameObject, hashtable);
		}

		/// <summary>
		/// When rotation tween is complete, calls the rotation callback
		/// </summary>
		private void OnRotateComplete()
		{
			if (RotateComplete != null)
			{
				// One-shot: cleared before invoking so that handlers may chain another RotateTo.
				var t = this.RotateComplete;
				this.RotateComplete = null;
				t(this);
			}
		}

		/// <summary>
		/// Tweens to the scaling specified by the destinationScale.
		/// </summary>
		/// <param name="destinationScale">The destination scale.</param>
		/// <param name="easeType">The ease for the tween to use.</param>
		/// <param name="callback">The callback that triggers when the scale has completed.</param>
		/// <param name="time">Amount of time that dictates the speed of the tween; specified as the time it should take to complete the tween in seconds.</param>
		/// <param name="delay">Amount of time to wait before tweening in seconds. </param>
		public void ScaleTo(Vector3 destinationScale, iTween.EaseType easeType, TweenCompleteDelegate callback, float time, float delay = 0)
		{
			// Only the scale is tweened; velocity tilt and any running tweens are left as they
			// are.
			GameObject targetGameObject = this.GetTweenTargetGameObject();

			this.ScaleComplete += callback;
			Hashtable hashtable = new Hashtable();
			hashtable.Add("time", time);
			hashtable.Add("delay", delay);
			hashtable.Add("scale", destinationScale);
			hashtable.Add("easetype", easeType);
			hashtable.Add("oncomplete", "OnScaleComplete");
			hashtable.Add("oncompletetarget", this.gameObject);

			iTween.ScaleTo(targetGameObject, hashtable);
		}

		/// <summary>
		/// Called when the scale tween has completed.
		/// </summary>
		private void OnScaleComplete()
		{
			if (ScaleComplete != null)
			{
				// One-shot: cleared before invoking so that handlers may chain another ScaleTo.
				var t = this.ScaleComplete;
				this.ScaleComplete = null;
				t(this);
			}
		}
		#endregion

		/// <summary>
		/// WIDGET_DEPTH_RANGE is the resting depth for every card, and SELECTION_STARTING_DEPTH
		/// sits 100 above it for a card raised over the rest.
		/// </summary>
		public void ReturnToDefaultDepth()
		{
			this.SetDepth(WIDGET_DEPTH_RANGE);
		}

		/// <summary>
		/// Returns the view to its freshly pooled state before the base class pools it, so the next
		/// Initialize starts clean.
		/// </summary>
		public override bool Recycle()
		{
			if (this.cardModel != null)
			{
				// Pairs with the subscription in Initialize; the model and its events may outlive
				// this pooled view.
				this.cardModel.ProgressionCountChanged -= this.OnProgressionCountChanged;
			}

			this.fxActionController.ClearAll();
			this.lastProgressionPipCount = 0;
			this.FaceDown = false;
			this.AutoResetToDefaultDepth = true;
			this.suit.enabled = true;
			this.faceValue.enabled = true;

			this.DisableProgressionMeter();
			this.EnableCollider(true);

			// Clears drag state, so a card recycled mid-drag does not come back still dragging.
			this.cardDragDrop.Reset();

			// Dropping pending callbacks keeps the previous owner's handlers from firing on the
			// reused card.
			this.TweenComplete = null;
			this.ScaleComplete = null;
			this.MoveComplete = null;
			this.RotateComplete = null;
			iTween.Stop(this.gameObject);
			// Depth is reset while spriteRenderers still holds this card's list from the last
			// Initialize.
			this.SetDepth(CardView.WIDGET_DEPTH_RANGE);

			if (this.cardShadow != null)
			{
				this.cardShadow.Deactivate(false);
			}

			// Clears any leftover position, rotation or scale from tweens, flips or tilt.
			GameObjectUtils.ResetTransform(this.gameObject);

			this.RecycleChildren();

			return base.Recycle();
		}

		private void RecycleChildren()
		{
			
		}

		private void RecycleChild(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			PoolableObject poolableObject = go.GetComponent<PoolableObject>();

			if (poolableObject != null)
			{
				poolableObject.Recycle();
			}
		}

		private Color GetColorFromSuit(Suits suit)
		{
			if (suit == Suits.Spades || suit == Suits.Clubs)
			{
				return Color.black;
			}

			return new Color(0.828125f, 0.04296875f, 0f, 1f);
		}

		private string GetColorNameFromSuit(Suits suit)
		{
			if (suit == Suits.Spades || suit == Suits.Clubs)
			{
				return "Black";
			}

			return "Red";
		}

		/// <summary>
		/// Set depth on all sprite renders in the order of <see cref="spriteRenderers"/>
		/// </summary>
		/// <param name="startingDepth"></param>
		public void SetDepth(int startingDepth)
		{
			if(spriteRenderers == null)
			{
				return;
			}

			int depth = startingDepth + spriteRenderers.Count * 10;

			// Walking backward lets destroyed renderers be removed from the list while looping.
			for (int i = spriteRenderers.Count - 1; i >= 0; --i)
			{
				SpriteRenderer sprite = spriteRenderers[i];

				if (sprite == null)
				{
					spriteRenderers.RemoveAt(i);
					continue;
				}

				// Depth drops by 10 before each assignment, so the highest list index takes the
				// top slot.
				sprite.sortingOrder = (depth -= 10);
			}
		}

		/// <summary>
		/// Ascending by sortingOrder; Initialize uses this to fix the layer order from the prefab.
		/// </summary>
		private int SpriteRendererSorter(SpriteRenderer a, SpriteRenderer b)
		{
			return a.sortingOrder < b.sortingOrder ? -1 : a.sortingOrder == b.sortingOrder ? 0 : 1;
		}

		private int TextMeshSorter(TextMeshPro a, TextMeshPro b)
		{
			return a.sortingOrder < b.sortingOrder ? -1 : a.sortingOrder == b.sortingOrder ? 0 : 1;
		}

		/// <summary>
		/// The shadow is created on first use and reused after that; it sits under the card's
		/// parent rather than under the card.
		/// </summary>
		public void ShowShadow()
		{
			if (this.cardShadow == null)
			{
				this.cardShadow = ObjectManager.Instantiate("Card/CardShadow").GetComponent<CardShadow>();
				this.cardShadow.Init(this);
			}

			if (this.cardShadow.CachedTransform.parent != this.myTransform.parent)
			{
				this.cardShadow.CachedTransform.parent = this.myTransform.parent;
			}

			this.cardShadow.Activate();
		}

		/// <summary>
		/// With tween true, the shadow fades out instead of vanishing at once, as far as
		/// CardShadow.Deactivate handles it.
		/// </summary>
		public void HideShadow(bool tween)
		{
			if (this.cardShadow != null)
			{
				this.cardShadow.Deactivate(tween);
			}
		}

		#region Card Flip Methods

		/// <summary>
		/// Creates a new instance of <see cref="CardView"/>
		/// </summary>
		/// <param name="cardModel">card model for new card</param>
		/// <returns>CardView instance</returns>
		public static CardView Create(CardModel cardModel)
		{
			// Takes a card from the object manager's prefab source; a null model leaves the card
			// unbound until Initialize is called.
			GameObject cardGO = ObjectManager.LoadAndGetGameObject("Card/Card", true, 7);
			CardView cardView = cardGO.GetComponent<CardView>();

			if (cardModel != null)
			{
				cardView.Initialize(cardModel);
			}

			return cardView;
		}

		/// <summary>
		/// Flips the specified time.
		/// </summary>
		/// <param name="time">Time.</param>
		/// <param name="flipCompleteCallback">Flip complete callback.</param>
		public void Flip(float time, TweenCompleteDelegate flipCompleteCallback)
		{
			// Tilt is paused during the flip; OnFlipComplete turns it back on afterwards.
			this.updateRotationBasedOnVelocity = false;
			this.flipCompleteCallback = flipCompleteCallback;

			// The target is a half turn about y from the current local angle, for example 0
			// becomes 180.
			Vector3 rotation = new Vector3(0, (this.MyTransform.localEulerAngles.y) + 180, 0);

			Hashtable hashtable = new Hashtable();
			hashtable.Add("time", time);
			hashtable.Add("delay", 0f);
			hashtable.Add("rotation", rotation);
			hashtable.Add("easetype", iTween.EaseType.easeInOutQuad);
			hashtable.Add("oncomplete", "OnFlipComplete");
			hashtable.Add("oncompletetarget", this.gameObject);

			// The flip tweens this card itself, not an FXAction parent, and it replaces any stored
			// flip callback.
			iTween.RotateTo(this.gameObject, hashtable);
		}

		/// <summary>
		/// Calls flipCompleteCallback after flip completes.
		/// </summary>
		public void OnFlipComplete()
		{
			// The callback stays stored after it fires, and velocity tilt is turned on whether or
			// not it was on before the flip.
			if (this.flipCompleteCallback != null)
			{
				this.flipCompleteCallback(this);
			}

			this.updateRotationBasedOnVelocity = true;
		}

		/// <summary>
		/// Immediately shows the back of the card.
		/// </summary>
		public void ShowBack()
		{
			Quaternion rotation;
			rotation = new Quaternion();
			// A world rotation of -180 about y points the card's forward axis toward negative z,
			// so the next LateUpdate shows the back.
			rotation.eulerAngles = new Vector3(0, -180, 0);
			this.MyTransform.rotation = rotation;
		}
		#endregion

		public void EnableHold(bool enable)
		{
			if (this.holdIcon != null)
			{
				this.holdIcon.enabled = enable;
			}

			if (enable)
			{
				// Restores full opacity, because TweenHoldOut fades the icon to alpha 0 without
				// disabling it.
				Color color = this.holdIcon.color;
				color.a = 1f;
				this.holdIcon.color = color;
				this.holdIcon.enabled = true;
				this.holdIcon.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Fades the visible hold icon to transparent over 0.25 s; a hidden icon is left untouched.
		/// </summary>
		public void TweenHoldOut()
		{
			if (this.holdIcon == null)
			{
				return;
			}

			if (!this.holdIcon.enabled)
			{
				return;
			}

			Hashtable table = new Hashtable();
			table.Add("time", 0.25f);
			table.Add("from", this.holdIcon.color);

			Color color = this.holdIcon.color;
			color.a = 0f;

			table.Add("to", color);
			table.Add("easetype", iTween.EaseType.easeInQuad);
			// iTween calls the update method by name on this card with each in-between color.
			table.Add("onupdate", "OnHoldIconColorChange");
			table.Add("onupdatetarget", this.gameObject);

			iTween.ValueTo(this.holdIcon.gameObject, table);
		}

		/// <summary>
		/// Public so iTween can reach it by name; it applies each faded color from TweenHoldOut.
		/// </summary>
		public void OnHoldIconColorChange(Color color)
		{
			this.holdIcon.color = color;
		}

		#region Card Reveal Methods
		public void Reveal()
		{
			Quaternion rotation;
			rotation = new Quaternion();
			// Zero euler angles show the front face in LateUpdate's facing test.
			rotation.eulerAngles = new Vector3(0, 0, 0);
			this.MyTransform.rotation = rotation;
		}
		#endregion

		/// <summary>
		/// Turning off the collider removes the card from any collider-based touch tests, including
		/// HitTest's card check.
		/// </summary>
		public void EnableCollider(bool enable)
		{
			this.gameObject.GetComponent<Collider>().enabled = enable;
		}

		public void UpdateChildScales()
		{
		}

		/// <summary>
		/// Toggles the whole SkillButton object and the icon renderer together, refreshing the icon
		/// sprite whenever the bound model has a progressive skill.
		/// </summary>
		public void ShowSkillActivateIcon(bool show)
		{
			this.transform.FindChild("SkillButtonContainer/SkillButton").gameObject.SetActive(show);

			if (this.cardModel != null && this.cardModel.ProgressiveSkillModel != null)
			{
				string skillIconPath = SkillManager.FindSkillIconPath(this.cardModel.ProgressiveSkillModel.Def.SkillIcon);

				if (!string.IsNullOrEmpty(skillIconPath))
				{
					Sprite sprite = Resources.Load<Sprite>(skillIconPath);

					if(sprite != null)
					{
						this.skillActivateIcon.sprite = sprite;
					}
				}
			}

			this.skillActivateIcon.enabled = show;
		}

		public void ShowSkillQueuedIcon()
		{
			// Plays the Queued state on animator layer 0 of the skill button container.
			int queuedHash = Animator.StringToHash("Queued");
			this.MyTransform.FindChildComponent<Animator>("SkillButtonContainer").Play(queuedHash, 0);
		}

		public void HideSkillQueuedIcon()
		{
			// Plays the ExitQueued state, which the container's animator is expected to run when
			// the skill leaves the queue.
			int exitHash = Animator.StringToHash("ExitQueued");
			this.MyTransform.FindChildComponent<Animator>("SkillButtonContainer").Play(exitHash, 0);
		}

		public void ShowSkillButtonContainer(bool show)
		{
			this.MyTransform.FindChild("SkillButtonContainer").gameObject.SetActive(show);
		}

		/// <summary>
		/// Tests for collision against supplied screenPosition
		/// </summary>
		/// <param name="screenPos">Screen position to test</param>
		/// <param name="includeCard">Should card collider be tested</param>
		/// <param name="includeSkillActivateIcon">Should skill icon collider be tested</param>
		/// <returns>True if given position hit any of the test colliders</returns>
		public bool HitTest(Vector2 screenPos, bool includeCard = true, bool includeSkillActivateIcon = true)
		{
			// Casts from the poker camera, so the screen position must be in that camera's screen
			// space.
			Ray ray = BattleController.Instance.PokerView.PokerCamera.ScreenPointToRay(screenPos);

			if (includeCard && TouchTracker.TouchHitObject(this.gameObject.collider, ray))
			{
				return true;
			}

			// The skill icon is checked only if the card itself missed or was excluded.
			if (includeSkillActivateIcon && TouchTracker.TouchHitObject(this.SkillActivateIcon.gameObject.collider, ray))
			{
				return true;
			}

			return false;
		}

		#region Accessors and Mutators

		public CardModel CardModel
		{
			get
			{
				return this.cardModel;
			}

			// Assigning here skips Initialize, so no event subscription or sprite refresh happens.
			set
			{
				this.cardModel = value;
			}
		}

		/// <summary>
		/// Gets the my transform.
		/// </summary>
		/// <value>My transform.</value>
		public Transform MyTransform
		{
			get
			{
				// The transform is looked up once and cached.
				if (this.myTransform == null)
				{
					this.myTransform = this.transform;
				}

				return this.myTransform;
			}
		}

		/// <summary>
		/// Gets the world bounds.
		/// </summary>
		/// <value>The world bounds.</value>
		public Bounds WorldBounds
		{
			get
			{
				// World-space bounds of the card's collider.
				return this.collider.bounds;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the card should align itself to the direction of travel in the <see cref="CardView.LateUpdate"/> function.
		/// <remarks>If this is false a transform rotation tween will need to be called to align the card.</remarks>
		/// </summary>
		/// <value><c>true</c> if [update rotation based on velocity; otherwise, <c>false</c>.</value>
		public bool UpdateRotationBasedOnVelocity
		{
			get
			{
				return updateRotationBasedOnVelocity;
			}

			// Setting this to false freezes the current tilt; a rotation tween is then needed to
			// straighten the card.
			set
			{
				this.updateRotationBasedOnVelocity = value;
			}
		}

		public FXActionController FxActionController
		{
			get
			{
				return this.fxActionController;
			}
		}

		/// <summary>
		/// Static: one value shared by every card view.
		/// </summary>
		public static float MinPokerTableY
		{
			get
			{
				return minPokerTableY;
			}

			set
			{
				minPokerTableY = value;
			}
		}

		public static float MaxPokerTableY
		{
			get
			{
				return maxPokerTableY;
			}
			set
			{
				maxPokerTableY = value;
			}
		}

		public CardDragDrop CardDragDrop
		{
			get
			{
				return this.cardDragDrop;
			}
		}

		public SpriteRenderer SkillActivateIcon 
		{
			get
			{
				return this.skillActivateIcon;
			}
		}

		#endregion

		#region Card Movement Phase
		/// <summary>
		/// The position last frame.
		/// </summary>
		private Vector3 positionLastFrame = Vector3.zero;

		/// <summary>
		/// If true will update the card rotation based on selection velocity.
		/// </summary>
		public bool updateRotationBasedOnVelocity = true;

		/// <summary>
		/// The angular velocity scalar.
		/// </summary>
		private float angularVelocityScalar = 5;

		/// <summary>
		/// The max absolute angular rotation.
		/// </summary>
		private float maxAbsAngularRotation = 20f;

		/// <summary>
		/// The slerp speed.
		/// </summary>
		private float slerpSpeed = 20f;

		/// <summary>
		/// Resets depth back to specified <see cref="WIDGET_DEPTH_RANGE"/> after tweens
		/// </summary>
		public bool AutoResetToDefaultDepth = true;
		#endregion

		#region FX Action Constants

		/// <summary>
		/// Each card owns its own controller; Recycle clears all of its FX actions.
		/// </summary>
		private FXActionController fxActionController = new FXActionController();

		#endregion

		/// <summary>
		/// The max card details scale.
		/// </summary>
		private Vector3 maxCardDetailsScale = Vector3.one;

		#region Static Hand Plugin

		/// <summary>
		/// The minimum number of frames with a near static rotation necessary to stop lerping the rotation
		/// </summary>
		public int StaticHandSampleSize = 5;

		/// <summary>
		/// The count of how many frames we've sampled and the card hasn't moved
		/// </summary>
		private int currentStaticHandFrameCount;

		#endregion
	}
}
