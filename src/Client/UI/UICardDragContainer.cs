/*
 * Carries a UICard, found under "Content/UICard", around the table. MoveTo sets a destination that
 * LateUpdate approaches every frame with SmoothDamp, while SnapToTransform and JumpToTransform
 * hand motion to iTween and pause LateUpdate. Each move turns overlay touch off, and
 * OnArrivedAtDestination turns it back on and raises ReachedDestinationEvent. ForceReturnedHome
 * and the Content animator's "complete" event also raise that event. Create builds a container
 * matching a source rect, and Init binds a unit and remembers the source as home for ReturnHome.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Client.UI
{
    public class UICardDragContainer : MonoBehaviour
    {
        private UICard card;
        private RectTransform rectTransform;
        /// <summary>
        /// Target for LateUpdate. The Position setter sets it equal to the position, so placing the
        /// container causes no motion.
        /// </summary>
        private Vector3 destination = Vector3.zero;
        private Vector2 initialSizeDelta = Vector2.zero;
        private float slowDragCardSmoothTime;
        private float fastDragCardSmoothTime;
        private float dragCardSmoothTime;
        private RectTransform homeRectTransform;
        /// <summary>
        /// Set only by MoveTo, so a SmoothDamp arrival raises the event once per move.
        /// </summary>
        private bool dispatchMoveCompleteEvent;
        private Vector3 offset = new Vector3(0f, 8f, 0f);
        /// <summary>
        /// False while iTween owns the position, so LateUpdate does not pull the container back
        /// toward a stale destination.
        /// </summary>
        private bool updatePosition = true;
        private float snapToTransformTime = 0.2f;
        private float alpha = 1f;
        private Animator contentAnimator;
        private Hashtable tweenParams = new Hashtable();

        public event EventDelegate ReachedDestinationEvent;
        public event EventDelegate MovedEvent;

        private void Awake()
        {
            rectTransform = transform as RectTransform;
            // The slow smoothing time of 0.03 s is the default until MoveTo chooses the faster
            // 0.02 s.
            slowDragCardSmoothTime = 0.03f;
            dragCardSmoothTime = slowDragCardSmoothTime;
            fastDragCardSmoothTime = 0.02f;
            contentAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "Content");
            // Subscribed here and removed in Dispose, so Dispose must run before the container is
            // discarded.
            GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(transform, "Content").AnimatorEvent += OnAnimationEvent;
        }

        private void EnableTouch(bool enabled)
        {
            OverlayUI.EnableAllGraphicRaycasters(enabled);
        }

        public void Dispose()
        {
            AnimatorEventDispatcher aed = GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(transform, "Content");
            if (aed != null)
            {
                aed.AnimatorEvent -= OnAnimationEvent;
            }
            ReachedDestinationEvent = null;
            MovedEvent = null;
        }

       
        private void LateUpdate()
        {
            if (!updatePosition)
            {
                return;
            }

            // A squared distance under 0.0001 means the container is within 0.01 units, which
            // counts as arrival.
            if (Vector3.SqrMagnitude(rectTransform.position - destination) < 0.0001f)
            {
                if (dispatchMoveCompleteEvent)
                {
                    OnArrivedAtDestination();
                }
                dispatchMoveCompleteEvent = false;
                return;
            }

            // Velocity restarts at zero each frame rather than carrying over, so every frame
            // covers a fraction of the remaining gap set by the smoothing time.
            Vector3 velocity = Vector3.zero;
            rectTransform.position = Vector3.SmoothDamp(rectTransform.position, destination, ref velocity, dragCardSmoothTime);

            if (MovedEvent != null)
            {
                MovedEvent(this);
            }
        }

        void OnDrawGizmos()
        {
            RectTransformUtils.DrawCorners(rectTransform, Color.yellow, 1f);
        }

        public static UICardDragContainer Create(RectTransform parent, RectTransform sourceRect)
        {
            UICardDragContainer instance = ObjectManager.Instantiate("UI/Card/UICardDragContainer").GetComponent<UICardDragContainer>();
            RectTransform instanceRectTransform = instance.transform as RectTransform;
            // The prefab size is recorded before reparenting so Init can restore it after earlier
            // snaps have resized the container.
            instance.initialSizeDelta = instanceRectTransform.sizeDelta;
            instanceRectTransform.SetParent(parent, true);
            // Making it the last sibling draws it above the parent's other children.
            instanceRectTransform.SetAsLastSibling();
            // Reading Card here also fills the cached card field that MoveTo and the snap methods
            // use directly.
            instance.Card.UpdateRotationBasedOnVelocity = true;
            instanceRectTransform.localScale = sourceRect.localScale;
            instanceRectTransform.rotation = sourceRect.rotation;
            // Places the container at the source with destination equal to the position, so it
            // stays there.
            instance.Position = sourceRect.position;
            return instance;
        }

        public void Init(RectTransform sourceRect, PlayerUnitVO playerUnitVO)
        {
            Card.Init(playerUnitVO.PlayerUnitDef);
            homeRectTransform = sourceRect;
            rectTransform.sizeDelta = initialSizeDelta;
            // Restarts the Idle state from its first frame, cancelling a running AddToInventory
            // animation.
            contentAnimator.Play("Idle", 0, 0);
            this.Position = sourceRect.position;
            
            gameObject.SetActive(true);
        }

        public void MoveTo(Vector3 destination, bool useThumbOffset, bool slowAndSmooth)
        {
            EnableTouch(false);
            updatePosition = true;
            card.UpdateRotationBasedOnVelocity = true;
            dragCardSmoothTime = slowAndSmooth ? slowDragCardSmoothTime : fastDragCardSmoothTime;
            // With the thumb offset on, the target sits 8 units above the point. For example,
            // (100,50,0) becomes (100,58,0).
            this.destination = destination + (useThumbOffset ? offset : Vector3.zero);
            dispatchMoveCompleteEvent = true;
        }

        /// <summary>
        /// Starts three tweens of equal length: position and size on the container, and rotation on
        /// the card. Only the rotation tween reports completion, which stands for all three
        /// finishing.
        /// </summary>
        public void SnapToTransform(RectTransform destinationTransform)
        {
            EnableTouch(false);
            updatePosition = false;
            card.UpdateRotationBasedOnVelocity = false;
            tweenParams.Clear();
            tweenParams.Add("time", snapToTransformTime);
            tweenParams.Add("position", destinationTransform.position);
            tweenParams.Add("easeType", iTween.EaseType.easeInQuint);
            iTween.MoveTo(gameObject, tweenParams);
            tweenParams.Clear();
            tweenParams.Add("time", snapToTransformTime);
            tweenParams.Add("from", rectTransform.sizeDelta);
            tweenParams.Add("to", destinationTransform.rect.size);
            tweenParams.Add("easeType", iTween.EaseType.easeInQuint);
            tweenParams.Add("onupdate", "OnUpdateSizeDelta");
            tweenParams.Add("onupdatetarget", gameObject);
            iTween.ValueTo(gameObject, tweenParams);
            // Opacity is restored at once rather than tweened.
            if (Alpha < 1f)
            {
                Alpha = 1f;
            }
            tweenParams.Clear();
            tweenParams.Add("time", snapToTransformTime);
            tweenParams.Add("rotation", destinationTransform.rotation.eulerAngles);
            tweenParams.Add("oncomplete", "OnArrivedAtDestination");
            tweenParams.Add("oncompletetarget", gameObject);
            iTween.RotateTo(card.gameObject, tweenParams);
        }

        private void OnUpdateSizeDelta(Vector2 sizeDelta)
        {
            rectTransform.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Moves along a three-point arc whose middle point is 10 units above the higher end. For
        /// example, from (0,0) to (20,4) the midpoint is (10,14). Unlike SnapToTransform, the
        /// rotation here is applied to the container itself.
        /// </summary>
        public void JumpToTransform(RectTransform destinationTransform)
        {
            EnableTouch(false);
            updatePosition = false;
            card.UpdateRotationBasedOnVelocity = false;
            Vector3[] path = new Vector3[3];
            path[0] = transform.position;
            path[2] = destinationTransform.position;
            Vector3 mid = (path[0] + path[2]) * 0.5f;
            mid.y = Mathf.Max(path[0].y, path[2].y) + 10f;
            path[1] = mid;
            float time = 0.3f;
            tweenParams.Clear();
            tweenParams.Add("time", time);
            tweenParams.Add("position", destinationTransform.position);
            tweenParams.Add("path", path);
            tweenParams.Add("easeType", iTween.EaseType.easeInSine);
            iTween.MoveTo(gameObject, tweenParams);
            tweenParams.Clear();
            tweenParams.Add("time", time);
            tweenParams.Add("from", rectTransform.sizeDelta);
            tweenParams.Add("to", destinationTransform.sizeDelta);
            tweenParams.Add("onupdate", "OnUpdateSizeDelta");
            tweenParams.Add("onupdatetarget", gameObject);
            iTween.ValueTo(gameObject, tweenParams);
            tweenParams.Clear();
            tweenParams.Add("time", time);
            tweenParams.Add("rotation", destinationTransform.rotation.eulerAngles);
            tweenParams.Add("oncomplete", "OnArrivedAtDestination");
            tweenParams.Add("oncompletetarget", gameObject);
            tweenParams.Add("easeType", iTween.EaseType.easeInExpo);
            iTween.RotateTo(gameObject, tweenParams);
        }

        private void OnArrivedAtDestination()
        {
            EnableTouch(true);
            if (ReachedDestinationEvent != null)
            {
                ReachedDestinationEvent(this);
            }
        }


        /// <summary>
        /// Uses the home rect stored by Init, so Init must run first.
        /// </summary>
        public void ReturnHome()
        {
            SnapToTransform(homeRectTransform);
        }

        public void ForceReturnedHome()
        {
            EnableTouch(true);
            // Setting the destination to the current position stops any pending SmoothDamp move
            // from continuing.
            destination = rectTransform.position;
            dispatchMoveCompleteEvent = false;
            if (ReachedDestinationEvent != null)
            {
                ReachedDestinationEvent(this);
            }
        }

        public void AnimateCardToInventory()
        {
            contentAnimator.Play("AddToInventory", 0, 0);
        }

        //Listener
        private void OnAnimationEvent(string eventName)
        {
            // Only "complete" is handled, and other animation events are ignored. Like
            // ForceReturnedHome, it halts SmoothDamp movement and reports arrival.
            switch (eventName)
            {
                case "complete":
                    destination = rectTransform.position;
                    dispatchMoveCompleteEvent = false;
                    if (ReachedDestinationEvent != null)
                    {
                        ReachedDestinationEvent(this);
                    }
                    break;
            }
        }

        private void OnUpdateAlpha(float alpha)
        {
            Alpha = alpha;
        }

        public Vector3 Position
        {
            set
            {
                destination = rectTransform.position = value;
                dispatchMoveCompleteEvent = false;
            }
        }

        public float Alpha
        {
            get { return alpha; }
            set
            {
                alpha = value;
                // Covers every Image under the card, inactive ones included, so images activated
                // later keep the same alpha.
                foreach (Image img in card.GetComponentsInChildren<Image>(true) as Image[])
                {
                    Color c = img.color;
                    c.a = value;
                    img.color = c;
                }
            }
        }

        /// <summary>
        /// The card is looked up lazily on first access and cached in the card field.
        /// </summary>
        public UICard Card
        {
            get
            {
                if (card == null)
                {
                    card = GameObjectUtils.FindChildComponent<UICard>(transform, "Content/UICard");
                }
                return card;
            }
        }

        public delegate void EventDelegate(UICardDragContainer cardDragContainer);
    }
}
