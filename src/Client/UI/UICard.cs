/*
 * Shows one unit card: Init takes a unit definition, requests its portrait through a sprite proxy,
 * sets the back sprite and an optional skill icon, and hides the whole object when there is no
 * unit. Each FixedUpdate works out from the card's facing which of front, back, skill images and
 * load spinner to show. When velocity tilt is on, it also eases the rotation toward an angle
 * derived from how far the card moved since the previous step. PlayAppearEffect and
 * PlayDisappearEffect drive the scale through iTween, which calls OnUpdateSize on every tick and
 * then runs a one-shot callback. The card owns its sprite proxy, and Dispose or a re-init with
 * removeExisting frees it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
    /// <summary>
    /// Awake also runs on instances in the editor, so the mask Image and Mask components added by
    /// InitializeUI are created at edit time too.
    /// </summary>
    [ExecuteInEditMode]
    public class UICard : MonoBehaviour
    {
        private RectTransform rectTransform;
        private BaseUnitDef unitDef;
        private Image front;
        private Image back;
        private GameObject loadSpinner;
        private bool updateRotationBasedOnVelocity;
        private bool currentlyUpdatingRotation;
        /// <summary>
        /// Handle to the requested portrait. While it is non-null the request is outstanding and
        /// must be released with FreeSprite.
        /// </summary>
        private Core.SpriteManager.SpriteProxy spriteProxy;
        private Image skillBacking;
        private Image skillIcon;
        /// <summary>
        /// True only when InitSkill found and loaded an icon sprite. FixedUpdate toggles the skill
        /// images only while it holds.
        /// </summary>
        private bool skillIconActive;
        /// <summary>
        /// One-shot flag read by the next InitUnitSprite call. While it is set, a portrait that is
        /// not already cached is not requested and only the spinner is shown.
        /// </summary>
        private bool delaySpriteLoad;
        private System.Action appearEffectComplete;
        private System.Action disappearEffectComplete;
        /// <summary>
        /// Shared by both scale effects and cleared before each use, so only one effect's
        /// parameters exist at a time.
        /// </summary>
        private Hashtable tweenParams = new Hashtable();
        private Vector3 positionLastFrame = Vector3.zero;
        /// <summary>
        /// Selects the small portrait asset, adds the clipping mask and hides cards whose unit is
        /// the configured empty unit.
        /// </summary>
        public bool UseSmallPortrait = true;

        /// <summary>
        /// These settings are static, so they are read once for all cards. The defaults are 5, 10
        /// degrees and 20.
        /// </summary>
        private static float angularVelocityScalar = GameSettings.GetFloat("Poker", "card_angular_velocity_scalar", 5f);
        private static float maxAbsAngularRotation = GameSettings.GetFloat("UnitManagement", "card_max_absolute_rotation", 10f);
        private static float slerpSpeed = GameSettings.GetFloat("Poker", "card_rotational_slerp_speed", 20f);

        private void Awake()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            // The later child lookups and scale changes assume the card is a UI element with a
            // RectTransform.
            rectTransform = transform as RectTransform;
            front = Core.GameObjectUtils.FindChildComponent<Image>(rectTransform, "Front");
            back = Core.GameObjectUtils.FindChildComponent<Image>(rectTransform, "Back");
            skillBacking = Core.GameObjectUtils.FindChildComponent<Image>(rectTransform, "Skill/Skill");
            skillIcon = Core.GameObjectUtils.FindChildComponent<Image>(rectTransform, "Skill/SkillIcon");
            loadSpinner = rectTransform.FindChild("Loader").gameObject;

            if (UseSmallPortrait)
            {
                //add the sprite we use for masking it
                if (gameObject.GetComponent<Image>() == null)
                {
                    Image maskImage = gameObject.AddComponent<Image>();
                    maskImage.sprite = Core.ResourceManager<Sprite>.LoadAndGet("Card/UICardMask");
                }
                if (gameObject.GetComponent<Mask>() == null)
                {
                    //We need a mask
                    Mask m = gameObject.AddComponent<Mask>();
                    // The mask image clips the children to the card shape but is not drawn itself.
                    m.showMaskGraphic = false;
                }
            }
        }

        public void EnableAll(bool enabled)
        {
            if (gameObject.activeSelf != enabled)
            {
                gameObject.SetActive(enabled);
            }
        }

        /// <summary>
        /// Can run before Awake, for example on an object that has never been active, so the UI
        /// lookups are repeated when they are missing.
        /// </summary>
        public void Init(BaseUnitDef unitDef)
        {
            if (rectTransform == null)
            {
                InitializeUI();
            }

            if (unitDef == null)
            {
                EnableAll(false);
                return;
            }

            // Resets the scale to one on every valid call, which undoes a finished disappear
            // effect that left the scale at zero.
            OnUpdateSize(Vector3.one);

            // If the unit is the same and a portrait is already shown, reloading is skipped.
            // OnDisappearEffectComplete clears unitDef so that this check does not skip later.
            if (unitDef == this.unitDef && front.sprite != null)
            {
                return;
            }

            EnableAll(true);
            this.unitDef = unitDef;

            InitUnitSprite(true);
            InitBackSprite();
            InitSkill();
        }

        public void InitUnitSprite(bool removeExisting)
        {
            if (unitDef == null)
            {
                return;
            }

            if (UseSmallPortrait && unitDef.Id == PlayerSettingsManager.GetSetting("empty_unit_id"))
            {
                EnableAll(false);
                return;
            }

            // removeExisting only counts when there is a proxy to free. For example, true with no
            // proxy becomes false, but initSprite stays true, so a fresh request is made. False
            // with an existing proxy leaves both false and does nothing.
            removeExisting &= spriteProxy != null;

            bool initSprite = removeExisting || spriteProxy == null;
            if (removeExisting)
            {
                // The listener is removed before freeing so that a late load callback does not
                // land on this card.
                spriteProxy.RemoveLoadedListener(OnSpriteLoaded);
                Core.SpriteManager.FreeSprite(spriteProxy);
                spriteProxy = null;
            }

            if (initSprite)
            {
                front.enabled = false;
                // On the delayed path the sprite is reused only if it is already cached. Otherwise
                // spriteProxy stays null and the spinner shows, so the next call with initSprite
                // true does the real request. The flag is cleared so that call loads normally.
                if (delaySpriteLoad)
                {
                    if (Core.SpriteManager.IsSpriteLoaded(AssetKey))
                    {
                        spriteProxy = Core.SpriteManager.GetSprite(AssetKey, OnSpriteLoaded);
                    }
                    else
                    {
                        loadSpinner.SetActive(true);
                    }
                    delaySpriteLoad = false;
                }
                else
                {
                    spriteProxy = Core.SpriteManager.GetSprite(AssetKey, OnSpriteLoaded);
                    // front.enabled can only be true here if OnSpriteLoaded already ran inside
                    // GetSprite. Otherwise the spinner covers the wait.
                    if (!front.enabled)
                    {
                        loadSpinner.SetActive(true);
                    }
                }
            }
        }

        //get the unit backing sprite
        private void InitBackSprite()
        {
            // The prefab's back sprite stays unless a PlayerUnitDef names a back asset that
            // resolves to a Sprite.
            Sprite backingSprite = null;
            PlayerUnitDef playerUnitDef = unitDef as PlayerUnitDef;
            if (playerUnitDef != null && !string.IsNullOrEmpty(playerUnitDef.CardBackAssetKey))
            {
                backingSprite = Core.AssetManager.GetObject(playerUnitDef.CardBackAssetKey) as Sprite;
            }
            if (backingSprite != null)
            {
                back.sprite = backingSprite;
            }
        }

        private void InitSkill()
        {
            // Any failed step in the lookup chain below leaves this false, and the block at the
            // end then hides both skill images.
            skillIconActive = false;
            if (skillIcon != null)
            {
                PlayerUnitDef playerUnitDef = unitDef as PlayerUnitDef;
                if (playerUnitDef != null && playerUnitDef.ProgressiveSkillItem != null && !string.IsNullOrEmpty(playerUnitDef.ProgressiveSkillItem.SkillId))
                {
                    SkillDef skillDef = SkillManager.FindSkillDef(playerUnitDef.ProgressiveSkillItem.SkillId);
                    if (skillDef != null)
                    {
                        string skillIconAssetID = SkillManager.FindSkillIconPath(skillDef.SkillIcon);
                        if (!string.IsNullOrEmpty(skillIconAssetID))
                        {
                            Sprite s = Resources.Load<Sprite> (skillIconAssetID);
                            if (s != null)
                            {
                                skillIcon.sprite = s;
                                skillIconActive = true;
                                skillIcon.enabled = true;
                                skillBacking.enabled = true;
                            }
                        }
                    }
                }
                if (!skillIconActive) {
                    skillIcon.enabled = false;
                    skillBacking.enabled = false;
                }
            }
        }

        /// <summary>
        /// A proxy with no sprite changes nothing, so the spinner stays up. If front no longer
        /// exists, the proxy is released here instead of being shown.
        /// </summary>
        private void OnSpriteLoaded(Core.SpriteManager.SpriteProxy sp)
        {
            if (sp.Sprite != null)
            {
                if (front != null)
                {
                    front.sprite = sp.Sprite;
                    front.enabled = true;
                    loadSpinner.SetActive(false);
                }
                else
                {
                    Core.SpriteManager.FreeSprite(sp);
                }
            }
        }

        /// <summary>
        /// Clears the shown portrait and releases the proxy. The card can be re-initialized
        /// afterwards because a null proxy makes the next InitUnitSprite request again.
        /// </summary>
        public void Dispose()
        {
            if (front != null)
            {
                front.sprite = null;
            }

            if (spriteProxy != null)
            {
                Core.SpriteManager.FreeSprite(spriteProxy);
                spriteProxy = null;
            }
        }

        private void FixedUpdate()
        {
            // The back side counts as showing when the card's forward axis points toward -z. For
            // example, a y rotation of 180 gives forward (0,0,-1) and a dot of 1, so the back
            // shows. No rotation gives -1, so the front shows.
            bool showingBackSide = Vector3.Dot(rectTransform.forward, Vector3.forward * -1) > 0;

            // Visibility is only rewritten when it disagrees with the side. The front stays hidden
            // until the proxy reports Loaded, and the spinner covers an unloaded front.
            if (showingBackSide != back.enabled ||
                showingBackSide == front.enabled)
            {
                front.enabled = showingBackSide == false && spriteProxy != null && spriteProxy.State == Core.SpriteManager.SpriteProxy.States.Loaded;
                back.enabled = showingBackSide;
                if (skillIconActive) {
                    skillIcon.enabled = !showingBackSide;
                    skillBacking.enabled = !showingBackSide;
                }
                loadSpinner.SetActive((spriteProxy == null || (spriteProxy != null && spriteProxy.State != Core.SpriteManager.SpriteProxy.States.Loaded)) && !showingBackSide);
            }


            Vector3 position = rectTransform.position;
            if (updateRotationBasedOnVelocity)
            {
                // Tilt comes from displacement per second: x is negated and both axes are scaled
                // by 5. For example, moving 0.1 right in 0.02 s gives force.x = -0.5 / 0.02 = -25,
                // which is clamped to -10, so the target Euler angles are (0,-10,-10). With no
                // movement the target is flat, so the card eases back.
                Vector3 force = position - positionLastFrame;

                force.x *= -angularVelocityScalar;
                force.y *= angularVelocityScalar;

                force /= Time.deltaTime;
                float x = Mathf.Clamp(force.y, -maxAbsAngularRotation, maxAbsAngularRotation);
                float y = Mathf.Clamp(force.x, -maxAbsAngularRotation, maxAbsAngularRotation);
                float z = Mathf.Clamp(force.x, -maxAbsAngularRotation, maxAbsAngularRotation);
                Quaternion forceRotation = Quaternion.Euler(new Vector3(x, y, z));

                // Reaching the target angle clears CurrentlyUpdatingRotation. Each step otherwise
                // moves 20 * deltaTime of the way there.
                if (Mathf.Approximately(Quaternion.Angle(rectTransform.rotation, forceRotation), 0))
                {
                    currentlyUpdatingRotation = false;
                }
                else
                {
                    rectTransform.rotation = Quaternion.Slerp(rectTransform.rotation, forceRotation, slerpSpeed * Time.deltaTime);
                    currentlyUpdatingRotation = true;
                }
            }
            // Recorded even while tilt is off, so turning tilt on does not produce a jump from a
            // stale position.
            positionLastFrame = position;
        }

        public bool UpdateRotationBasedOnVelocity
        {
            get { return updateRotationBasedOnVelocity; }
            set { updateRotationBasedOnVelocity = value; }
        }

        public bool CurrentlyUpdatingRotation
        {
            get { return currentlyUpdatingRotation; }
        }


        /// <summary>
        /// The target scale is read into tweenParams before the scale is zeroed below, so the card
        /// grows back to its current size. Stopping existing tweens keeps an appear and a disappear
        /// from fighting over the scale.
        /// </summary>
        public void PlayAppearEffect(System.Action completeCallback)
        {
            appearEffectComplete = completeCallback;
            iTween.Stop(gameObject);
            tweenParams.Clear();
            tweenParams.Add("from", Vector3.zero);
            tweenParams.Add("to", rectTransform.localScale);
            tweenParams.Add("time", 0.3f);
            tweenParams.Add("onupdatetarget", gameObject);
            tweenParams.Add("onupdate", "OnUpdateSize");
            tweenParams.Add("oncompletetarget", gameObject);
            tweenParams.Add("oncomplete", "OnAppearEffectComplete");
            tweenParams.Add("easetype", iTween.EaseType.easeInQuint);

            rectTransform.localScale = Vector2.zero;
            gameObject.SetActive(true);
            iTween.ValueTo(this.gameObject, tweenParams);
        }

        /// <summary>
        /// iTween calls this by name with each interpolated scale. Init also calls it directly to
        /// reset the scale.
        /// </summary>
        private void OnUpdateSize(Vector3 scale)
        {
            rectTransform.localScale = scale;
        }

        private void OnAppearEffectComplete()
        {
            if (appearEffectComplete != null)
            {
                // The callback is copied and cleared before it is invoked, so it can start a new
                // effect with its own callback without that callback being wiped.
                System.Action cb = appearEffectComplete;
                appearEffectComplete = null;
                cb();
            }
        }

        /// <summary>
        /// Shrinks from the current scale to zero in 0.1 s. The object is activated so the tween
        /// runs, and it is not deactivated at the end.
        /// </summary>
        public void PlayDisappearEffect(System.Action completeCallback)
        {
            disappearEffectComplete = completeCallback;
            iTween.Stop(gameObject);
            tweenParams.Clear();
            tweenParams.Add("from", rectTransform.localScale);
            tweenParams.Add("to", Vector3.zero);
            tweenParams.Add("time", 0.1f);
            tweenParams.Add("onupdatetarget", gameObject);
            tweenParams.Add("onupdate", "OnUpdateSize");
            tweenParams.Add("oncompletetarget", gameObject);
            tweenParams.Add("oncomplete", "OnDisappearEffectComplete");
            tweenParams.Add("easetype", iTween.EaseType.easeInQuint);

            gameObject.SetActive(true);
            iTween.ValueTo(this.gameObject, tweenParams);
        }

        private void OnDisappearEffectComplete()
        {
            // Forgetting the unit makes the next Init with the same unit reload the card instead
            // of short-circuiting; it is forgotten before the callback, which may Init the card.
            unitDef = null;

            if (disappearEffectComplete != null)
            {
                System.Action cb = disappearEffectComplete;
                disappearEffectComplete = null;
                cb();
            }
        }

        private void EnableMonobehaviour(MonoBehaviour monobehaviour, bool enabled)
        {
            if (monobehaviour != null && monobehaviour.enabled != enabled)
            {
                monobehaviour.enabled = enabled;
            }
        }

        /// <summary>
        /// Toggles the GameObjects, separately from the Image.enabled flags set by InitSkill and
        /// FixedUpdate. The icon shows only when both are on.
        /// </summary>
        public void ShowSkillIcon(bool show)
        {
            skillBacking.gameObject.SetActive(show);
            skillIcon.gameObject.SetActive(show);
        }

        /// <summary>
        /// Empty when no unit is set. Otherwise it is the small or full portrait id derived from
        /// the unit's AssetKey, chosen by UseSmallPortrait.
        /// </summary>
        private string AssetKey
        {
            get
            {
                if (unitDef == null)
                {
                    return string.Empty;
                }

                if (UseSmallPortrait)
                {
                    return UnitManager.GetUnitPortraitSmallAssetId(unitDef.AssetKey);
                }
                else {
                    return UnitManager.GetUnitPortraitAssetId(unitDef.AssetKey);
                }
            }
        }

        public BaseUnitDef UnitDef { get { return unitDef; } }
        /// <summary>
        /// Must be set before Init or InitUnitSprite to take effect, and it resets itself after one
        /// use.
        /// </summary>
        public bool DelaySpriteLoad { get { return delaySpriteLoad; } set { delaySpriteLoad = value; } }
    }
}
