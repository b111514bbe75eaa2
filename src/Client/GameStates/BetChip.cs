/*
 * Drives one chip of a bet stack through iTween animations. The chip drops in when the bet rises,
 * slides out when it falls, drops in as winnings, jumps and falls away on a win, and shakes then
 * scatters on a loss. Every chip works out its rest position from two static values shared by all
 * chips, so the stack must set those before any chip is reset or animated. The chip object and its
 * "Glow" child run separate tweens, so each new sequence stops the tweens it would clash with.
 * Sequences that report back to the stack end in OnActionComplete, which fires a one-shot callback
 * stored on the chip.
 */
using Core;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class BetChip : MonoBehaviour
    {
        /// <summary>
        /// Half-width of the random horizontal jitter in anchored units: cloned chips and vibration
        /// targets land between -4.5 and 4.5.
        /// </summary>
        private const float MAX_ABS_X_DELTA = 4.5f;

        /// <summary>
        /// Shared by every chip of every stack. The stack sets these from its first two authored
        /// chips and only ever sets the y of PerChipOffset, so rest positions differ by index only
        /// vertically, and x comes from initialX.
        /// </summary>
        public static Vector2 FirstChipAnchoredPosition = Vector2.zero;
        public static Vector2 PerChipOffset = Vector2.zero;

        /// <summary>
        /// True from the moment an add animation starts until a remove or Reset. The stack reads it
        /// to find the run of shown chips, which it treats as unbroken from index 0.
        /// </summary>
        public bool Added { get { return added; } }

        // animation.
        private static float animateAddTweenInTime = 0.1f;
        /// <summary>
        /// Height above the rest spot where a normal add starts, and so the distance the chip then
        /// drops.
        /// </summary>
        private static float RevealOffsetY = 120.0f;
        private static float animatedInForAddAlphaFlashOutTime = 0.1f;
        private static float animatedInForAddDropTime = 0.2f;

        /// <summary>
        /// Smaller start height and drop used when winnings are added.
        /// </summary>
        private static float RevealWinOffsetY = 20.0f;

        private static float RemoveOffsetX = 100.0f;
        private static float animateRemoveMoveLeftTime = 0.2f;
        private static float animateRemoveAlphaOutTime = 0.2f;

        private static float animatePreWinJumpTweenTime = 0.08f;
        private static float PreWinJumpAnimationOffsetY = 30.0f;

        private static float animateWinTweenTime = 0.5f;
        /// <summary>
        /// Distance a winning chip falls, downward, in AnimateWin.
        /// </summary>
        private static float WinOffsetY = 1000.0f;

        /// <summary>
        /// These are iTween speeds rather than durations, so each shake lasts distance divided by
        /// speed. The speed ramps from the first value to the second over
        /// loseVibrateIterationsToMaxSpeed shakes.
        /// </summary>
        private static float loseVibrateStartingSpeed = 200.0f;
        private static float loseVibrateEndingTweenSpeed = 800.0f;
        private static int loseVibrateIterationsToMaxSpeed = 10;

        private static float animateLossOffsetX = 30.0f;
        private static float animateLossOffsetY = 50.0f;
        private static float animateLossTweenTime = 0.4f;
        /// <summary>
        /// Degrees of spin applied while a lost chip scatters.
        /// </summary>
        private static float animateLossRotation = 30.0f;

        /// <summary>
        /// Set by the animate methods that take a callback and used up once by OnActionComplete. A
        /// newer call overwrites any callback still pending.
        /// </summary>
        private Action actionCompleteCallback;

        /// <summary>
        /// Position in the stack, multiplied by PerChipOffset to give the rest height.
        /// </summary>
        private int chipIndex;

        private RectTransform cachedTransform;
        /// <summary>
        /// Rest x. Reset and both add animations reuse it, which undoes any sideways drift left by
        /// vibration or removal.
        /// </summary>
        private float initialX;

        private GameObject glowGameObject;
        private Image chipImage;
        private Image glowImage;

        private bool added = false;

        /// <summary>
        /// Must run before any other member, since they all use the references cached here. Needs a
        /// child named "Glow", and leaves both the chip and its glow hidden.
        /// </summary>
        public void Initialize(int chipIndex)
        {
            this.chipIndex = chipIndex;
            cachedTransform = transform as RectTransform;
            initialX = cachedTransform.anchoredPosition.x;

            chipImage = GetComponent<Image>();

            glowGameObject = ((RectTransform)cachedTransform.FindChild("Glow")).gameObject;
            glowImage = glowGameObject.GetComponent<Image>();
            glowGameObject.SetActive(false);         

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Clones all start at the same authored spot. A random x within ±4.5 keeps them from
        /// lining up perfectly, and Reset then moves the chip to the rest height for its index.
        /// Call this after the chip has been parented, because anchored positions are relative to
        /// the parent.
        /// </summary>
        public void InitializeInstantiatedVersion()
        {
            initialX = UnityEngine.Random.Range(-MAX_ABS_X_DELTA, MAX_ABS_X_DELTA);

            Reset();
        }

        public void SetSprite(Sprite sprite)
        {
            // chipImage is only set by Initialize, so this check lets a sprite be assigned earlier
            // without throwing.
            if (chipImage != null)
            {
                chipImage.sprite = sprite;
            }
        }

        public void Dispose()
        {
            chipImage.sprite = null;
        }

        /// <summary>
        /// Returns the chip to hidden, not added, unrotated and at its rest spot. For example, with
        /// FirstChipAnchoredPosition (0, -100), PerChipOffset (0, 6) and index 3, the chip sits at
        /// (initialX, -82). Alpha is not restored here, because each add animation sets it
        /// explicitly.
        /// </summary>
        public void Reset()
        {
            added = false;

            gameObject.SetActive(false);
            glowImage.gameObject.SetActive(true);

            // reset the position.
            Vector2 anchoredPosition = FirstChipAnchoredPosition + (PerChipOffset * chipIndex);
            anchoredPosition.x = initialX;
            cachedTransform.anchoredPosition = anchoredPosition;
            cachedTransform.rotation = Quaternion.identity;
        }

        public void AnimateAdd(float delay)
        {
            // sanity.
            added = true;

            // stop anything currently happening.
            iTween.Stop(gameObject);
            // The glow tweens run on the glow object, so stopping only the chip would leave an
            // earlier flash running.
            iTween.Stop(glowGameObject);

            // determine start position.
            Vector2 anchoredPosition = FirstChipAnchoredPosition + (PerChipOffset*chipIndex);
            anchoredPosition.x = initialX;
            // The chip starts RevealOffsetY above its rest spot and falls back that far once the
            // glow has flashed.
            anchoredPosition.y += RevealOffsetY;
            cachedTransform.anchoredPosition = anchoredPosition;
            // Both images start invisible. The glow fades in first, so the chip appears as a flash
            // before its own image is shown.
            SetAlpha(chipImage, 0);
            SetAlpha(glowImage, 0);

            // show the chip.
            gameObject.SetActive(true);
            glowGameObject.SetActive(true);
            Hashtable hashtable = new Hashtable();            
            hashtable.Add("time", animateAddTweenInTime);
            hashtable.Add("from", 0.0f);
            hashtable.Add("to", 1.0f);
            // Only the glow fade-in is delayed. The stack staggers these delays so that chips
            // added together appear one after another, and the drop waits for this tween to
            // complete.
            hashtable.Add("delay", delay);
            hashtable.Add("onupdate", "UpdateGlowAlpha");
            hashtable.Add("onupdatetarget", gameObject);
            hashtable.Add("oncomplete", "OnAnimatedInForAdd");
            hashtable.Add("oncompletetarget", gameObject);
            iTween.ValueTo(glowGameObject, hashtable);
        }

        /// <summary>
        /// Runs when the glow reaches full alpha. The chip turns fully opaque at once, the glow
        /// fades back out and is then deactivated, and at the same time the chip falls back to its
        /// rest height with easeInExpo, speeding up into place.
        /// </summary>
        private void OnAnimatedInForAdd()
        {
            // fade the chip image and glow out.
            SetAlpha(chipImage, 1.0f);
            Hashtable hashtable = new Hashtable();
            hashtable.Add("time", animatedInForAddAlphaFlashOutTime);
            hashtable.Add("from", 1.0f);
            hashtable.Add("to", 0.0f);
            hashtable.Add("onupdate", "UpdateGlowAlpha");
            hashtable.Add("onupdatetarget", gameObject);
            hashtable.Add("oncomplete", "OnGlowImageAnimatedOut");
            hashtable.Add("oncompletetarget", gameObject);
            iTween.ValueTo(glowGameObject, hashtable);

            // position animation.
            Vector2 toAnchoredPosition = cachedTransform.anchoredPosition;
            toAnchoredPosition.y -= RevealOffsetY;
            hashtable.Clear();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", toAnchoredPosition);
            hashtable.Add("time", animatedInForAddDropTime);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("easetype", iTween.EaseType.easeInExpo);
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// Same pattern as AnimateAdd, but the chip starts only RevealWinOffsetY high, the glow
        /// phase takes 0.05 s, and the end of the drop calls completeCallback. The stack passes a
        /// non-null callback to only one chip in each batch.
        /// </summary>
        public void AnimateWinAdd(float delay, Action completeCallback)
        {
            actionCompleteCallback = completeCallback;
            added = true;

            // stop anything currently happening.
            iTween.Stop(gameObject);
            iTween.Stop(glowGameObject);

            // determine start position.
            Vector2 anchoredPosition = FirstChipAnchoredPosition + (PerChipOffset * chipIndex);
            anchoredPosition.x = initialX;
            anchoredPosition.y += RevealWinOffsetY;
            cachedTransform.anchoredPosition = anchoredPosition;
            SetAlpha(chipImage, 0);
            SetAlpha(glowImage, 0);

            // show the chip.
            gameObject.SetActive(true);
            glowGameObject.SetActive(true);
            float glowPhaseInTime = 0.05f;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("time", glowPhaseInTime);
            hashtable.Add("from", 0.0f);
            hashtable.Add("to", 1.0f);
            hashtable.Add("delay", delay);
            hashtable.Add("onupdate", "UpdateGlowAlpha");
            hashtable.Add("onupdatetarget", gameObject);
            hashtable.Add("oncomplete", "OnAnimatedInForWinAdd");
            hashtable.Add("oncompletetarget", gameObject);
            iTween.ValueTo(glowGameObject, hashtable);
        }

        /// <summary>
        /// Unlike a normal add, the glow is hidden at once instead of fading out. The 0.2 s drop
        /// ends in OnActionComplete, which reports back to the stack.
        /// </summary>
        private void OnAnimatedInForWinAdd()
        {
            float quickDropTime = 0.2f;

            SetAlpha(chipImage, 1.0f);
            glowImage.gameObject.SetActive(false);

            // position animation.
            Vector2 toAnchoredPosition = cachedTransform.anchoredPosition;
            toAnchoredPosition.y -= RevealWinOffsetY;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", toAnchoredPosition);
            hashtable.Add("time", quickDropTime);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("easetype", iTween.EaseType.easeInExpo);
            hashtable.Add("oncomplete", "OnActionComplete");
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// Receives each interpolated Vector2 from the position tweens. iTween finds it by name, so
        /// the name must match the onupdate strings.
        /// </summary>
        private void OnUpdatePosition(Vector2 anchoredPosition)
        {
            cachedTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Color is a struct, so the copy is changed and then written back.
        /// </summary>
        private void SetAlpha(Image image, float alpha)
        {
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }

        private void UpdateGlowAlpha(float alpha)
        {
            SetAlpha(glowImage, alpha);
        }

        private void UpdateChipAlpha(float alpha)
        {
            SetAlpha(chipImage, alpha);
        }

        /// <summary>
        /// Finishes the glow fade-out started in OnAnimatedInForAdd.
        /// </summary>
        private void OnGlowImageAnimatedOut()
        {
            glowImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fades the chip out while sliding it RemoveOffsetX to the left over 0.2 s. The chip stays
        /// active but transparent until a later AnimateAdd or Reset repositions it. Only the chip
        /// object's and glow object's tweens are stopped here, and the glow is hidden.
        /// </summary>
        public void AnimateRemove()
        {
            // sanity.
            added = false;

            // kill anything currently happening.
            iTween.Stop(gameObject);
            iTween.Stop(glowGameObject);
            glowGameObject.SetActive(false);

            // alpha out.
            Hashtable hashtable = new Hashtable();
            hashtable.Add("time", animateRemoveAlphaOutTime);
            hashtable.Add("from", 1.0f);
            hashtable.Add("to", 0.0f);
            hashtable.Add("onupdate", "UpdateChipAlpha");
            hashtable.Add("onupdatetarget", gameObject);
            iTween.ValueTo(gameObject, hashtable);

            // position animation.
            Vector2 toAnchoredPosition = cachedTransform.anchoredPosition;
            toAnchoredPosition.x -= RemoveOffsetX;
            hashtable.Clear();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", toAnchoredPosition);
            hashtable.Add("time", animateRemoveMoveLeftTime);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("easetype", iTween.EaseType.easeInExpo);
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// Lifts the chip PreWinJumpAnimationOffsetY in 0.08 s and leaves it there. AnimateWin then
        /// starts its fall from this raised spot.
        /// </summary>
        public void AnimatePreWinJump(Action completeCallback)
        {
            actionCompleteCallback = completeCallback;

            // position animation.
            Vector2 toAnchoredPosition = cachedTransform.anchoredPosition;
            toAnchoredPosition.y += PreWinJumpAnimationOffsetY;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", toAnchoredPosition);
            hashtable.Add("time", animatePreWinJumpTweenTime);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("oncomplete", "OnActionComplete");
            hashtable.Add("easetype", iTween.EaseType.easeOutSine);
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// Drops the chip WinOffsetY below its current position over 0.5 s after the given delay.
        /// Running tweens are not stopped, so this is started once the jump has finished.
        /// </summary>
        public void AnimateWin(float delay, Action completeCallback)
        {
            actionCompleteCallback = completeCallback;

            // position animation.
            Vector2 toAnchoredPosition = cachedTransform.anchoredPosition;
            toAnchoredPosition.y -= WinOffsetY;
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", toAnchoredPosition);
            hashtable.Add("time", animateWinTweenTime);
            hashtable.Add("delay", delay);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("oncomplete", "OnActionComplete");
            hashtable.Add("easetype", iTween.EaseType.easeInExpo);
            iTween.ValueTo(gameObject, hashtable);
        }

        /// <summary>
        /// Sends the chip to the mirror image of its current x. On completion it calls itself with
        /// the next index, so the chip keeps shaking until its tweens are stopped, which
        /// AnimateLoss does. Speed example: index 0 gives 200, index 5 gives Lerp(200, 800, 0.5) =
        /// 500, and index 10 or more clamps to 800.
        /// </summary>
        public void BeginAnimateLoseVibrate(int iterationIndex)
        {
            // stop anything currently happening.
            iTween.Stop(gameObject);

            // vibrate.
            float speed = Mathf.Lerp(loseVibrateStartingSpeed, loseVibrateEndingTweenSpeed, Mathf.Clamp01((float)iterationIndex / (float)loseVibrateIterationsToMaxSpeed));
            Vector2 vibratePos = cachedTransform.anchoredPosition;
            // At x zero the mirror image is the same spot and the chip would not move, so a random
            // offset within ±4.5 is picked first.
            if (Mathf.Approximately(vibratePos.x, 0.0f))
            {
                vibratePos.x = UnityEngine.Random.Range(-MAX_ABS_X_DELTA, MAX_ABS_X_DELTA);
            }
            vibratePos.x *= -1.0f;                
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedTransform.anchoredPosition);
            hashtable.Add("to", vibratePos);
            hashtable.Add("speed", speed);
            hashtable.Add("onupdate", "OnUpdatePosition");
            hashtable.Add("oncomplete", "BeginAnimateLoseVibrate");
            // Becomes the iterationIndex of the next call.
            hashtable.Add("oncompleteparams", iterationIndex + 1);
            iTween.ValueTo(gameObject, hashtable);
        }

        // direction is either -1 or 1.
        public void AnimateLoss(float direction, Action completeCallback)
        {
            // Stops the shaking and starts four parallel tweens of equal length: x moves
            // animateLossOffsetX toward direction, y drops animateLossOffsetY, the chip fades out,
            // and it spins. Only the x tween carries the callback, which is enough because all
            // four share animateLossTweenTime.
            actionCompleteCallback = completeCallback;

            // stop anything currently happening.
            iTween.Stop(gameObject);

            // x pos.
            Hashtable hashtable = new Hashtable();
            hashtable.Add("from", cachedTransform.anchoredPosition.x);
            hashtable.Add("to", cachedTransform.anchoredPosition.x + (animateLossOffsetX * direction));
            hashtable.Add("time", animateLossTweenTime);
            hashtable.Add("onupdate", "OnUpdateX");
            hashtable.Add("oncomplete", "OnActionComplete");
            // Easing x out and y in makes a curved fall, sideways first and then down.
            hashtable.Add("easetype", iTween.EaseType.easeOutSine);
            iTween.ValueTo(gameObject, hashtable);

            // y pos.
            hashtable.Clear();
            hashtable.Add("from", cachedTransform.anchoredPosition.y);
            hashtable.Add("to", cachedTransform.anchoredPosition.y - animateLossOffsetY);
            hashtable.Add("time", animateLossTweenTime);
            hashtable.Add("onupdate", "OnUpdateY");
            hashtable.Add("easetype", iTween.EaseType.easeInSine);
            iTween.ValueTo(gameObject, hashtable);

            // alpha.
            hashtable.Clear();
            hashtable.Add("time", animateLossTweenTime);
            hashtable.Add("from", 1.0f);
            hashtable.Add("to", 0.0f);
            hashtable.Add("onupdate", "UpdateChipAlpha");
            hashtable.Add("onupdatetarget", gameObject);
            iTween.ValueTo(gameObject, hashtable);

            // rotation.
            hashtable.Clear();
            hashtable.Add("time", animateLossTweenTime);
            // RotateBy takes its amount in whole turns, so 30/360 gives 30 degrees. Negating
            // direction tips the chip toward the side it moves to, so direction 1 gives -30
            // degrees about z.
            hashtable.Add("z", (animateLossRotation / 360.0f) * -direction);
            iTween.RotateBy(gameObject, hashtable);
        }

        /// <summary>
        /// Each of these updates a single axis, so the separate x and y tweens in AnimateLoss can
        /// run together without overwriting each other.
        /// </summary>
        public void OnUpdateX(float x)
        {
            Vector2 anchoredPosition = cachedTransform.anchoredPosition;
            anchoredPosition.x = x;
            cachedTransform.anchoredPosition = anchoredPosition;
        }

        public void OnUpdateY(float y)
        {
            Vector2 anchoredPosition = cachedTransform.anchoredPosition;
            anchoredPosition.y = y;
            cachedTransform.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// The field is cleared before the call, so a callback that starts another animation with a
        /// new callback doesn't have that new callback wiped afterwards. An empty field makes this
        /// a no-op, which is why chips given no callback can still use this completion.
        /// </summary>
        private void OnActionComplete()
        {
            if (actionCompleteCallback != null)
            {
                Action localCompleteCallback = actionCompleteCallback;
                actionCompleteCallback = null;

                localCompleteCallback();
            }
        }
    }
}
