/*
 * Stand-in for the Unity engine: the UnityEngine.UI controls (Selectable, Button, Toggle,
 * ToggleGroup, Slider, Scrollbar, InputField, ScrollRect). They keep their state and raise
 * their UnityEvents as Unity does when the value changes or when the host's click arrives
 * through the pointer handlers; nothing is drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white,
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None = 0,
			ColorTint = 1,
			SpriteSwap = 2,
			Animation = 3
		}

		bool interactableValue = true;

		public bool interactable
		{
			get { return interactableValue; }
			set { interactableValue = value; }
		}

		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic { get; set; }

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		public Animator animator
		{
			get { return GetComponent<Animator>(); }
		}

		public virtual bool IsInteractable()
		{
			if (!interactableValue)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.gameObject.GetComponentNoAdd<CanvasGroup>();
				if (group != null && group.enabled)
				{
					if (!group.interactable)
					{
						return false;
					}
					if (group.ignoreParentGroups)
					{
						break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Always false here; Unity's is true while the pointer is held down on the active control.
		/// </summary>
		protected bool IsPressed()
		{
			return false;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		/// <summary>
		/// Empty pointer and selection handlers: no press, hover or transition state changes, and
		/// pointer down does not select the control as it does in Unity.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return clicked; }
			set { clicked = value; }
		}

		void Press()
		{
			if (IsActive() && IsInteractable())
			{
				clicked.Invoke();
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Press();
			}
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		bool m_IsOn;
		ToggleGroup toggleGroup;

		public ToggleEvent onValueChanged = new ToggleEvent();
		public Graphic graphic;

		public ToggleGroup group
		{
			get { return toggleGroup; }
			set
			{
				if (toggleGroup != null)
				{
					toggleGroup.UnregisterToggle(this);
				}
				toggleGroup = value;
				if (toggleGroup != null)
				{
					toggleGroup.RegisterToggle(this);
					if (m_IsOn)
					{
						toggleGroup.NotifyToggleOn(this);
					}
				}
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		/// <summary>
		/// Unlike Unity, turning a toggle off never turns it back on when its group disallows
		/// switch-off and no other toggle is on.
		/// </summary>
		internal void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (toggleGroup != null && m_IsOn && IsActive())
			{
				toggleGroup.NotifyToggleOn(this);
			}
			if (graphic != null)
			{
				graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
			}
			if (sendCallback)
			{
				onValueChanged.Invoke(m_IsOn);
			}
		}

		void Flip()
		{
			if (!IsActive() || !IsInteractable())
			{
				return;
			}
			if (m_IsOn && toggleGroup != null && !toggleGroup.allowSwitchOff)
			{
				return;
			}
			isOn = !m_IsOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Flip();
			}
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Flip();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (toggleGroup != null)
			{
				toggleGroup.RegisterToggle(this);
			}
		}

		protected override void OnDisable()
		{
			if (toggleGroup != null)
			{
				toggleGroup.UnregisterToggle(this);
			}
			base.OnDisable();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized]
		readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		public void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		public void UnregisterToggle(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		/// <summary>
		/// Unity's throws when the toggle is null or not in the group; this one skips that check.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in toggles.ToArray())
			{
				if (t != toggle)
				{
					t.isOn = false;
				}
			}
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			return toggles.FindAll(t => t.isOn);
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float minimum;
		float maximum = 1f;
		float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public bool wholeNumbers { get; set; }

		public float minValue
		{
			get { return minimum; }
			set
			{
				minimum = value;
				Set(current, true);
			}
		}

		public float maxValue
		{
			get { return maximum; }
			set
			{
				maximum = value;
				Set(current, true);
			}
		}

		public virtual float value
		{
			get { return wholeNumbers ? Mathf.Round(current) : current; }
			set { Set(value, true); }
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, Math.Min(minimum, maximum), Math.Max(minimum, maximum));
			if (wholeNumbers)
			{
				v = Mathf.Round(v);
			}
			if (current == v)
			{
				return;
			}
			current = v;
			if (sendCallback)
			{
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable, ISubmitHandler
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string content = string.Empty;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public int characterLimit { get; set; }
		[SerializeField]
		Text m_TextComponent;

		public Graphic placeholder { get; set; }

		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; }
		}

		public string text
		{
			get { return content; }
			set
			{
				string v = value ?? string.Empty;
				if (characterLimit > 0 && v.Length > characterLimit)
				{
					v = v.Substring(0, characterLimit);
				}
				if (v == content)
				{
					return;
				}
				content = v;
				if (textComponent != null)
				{
					textComponent.text = v;
				}
				onValueChanged.Invoke(v);
			}
		}

		/// <summary>
		/// Unity's submit focuses the field, and onEndEdit fires when editing ends; this raises
		/// onEndEdit at once, with no active or interactable check.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			onEndEdit.Invoke(content);
		}
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		Vector2 position = new Vector2(0f, 1f);
		[SerializeField]
		RectTransform m_Content;
		[SerializeField]
		RectTransform m_Viewport;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public Vector2 normalizedPosition
		{
			get { return position; }
			// Unlike Unity, setting this only stores the clamped value and raises the event; the
			// content does not move.
			set
			{
				Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
				if (v == position)
				{
					return;
				}
				position = v;
				onValueChanged.Invoke(position);
			}
		}

		public float verticalNormalizedPosition
		{
			get { return position.y; }
			set { normalizedPosition = new Vector2(position.x, value); }
		}

		public virtual void StopMovement()
		{
			velocity = Vector2.zero;
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content != null)
			{
				Vector2 delta = eventData.delta;
				SetContentAnchoredPosition(content.anchoredPosition + new Vector2(horizontal ? delta.x : 0f, vertical ? delta.y : 0f));
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (content != null)
			{
				SetContentAnchoredPosition(content.anchoredPosition - data.scrollDelta * scrollSensitivity);
			}
		}

		/// <summary>
		/// Unity's keeps the content's current x or y when horizontal or vertical is off; this sets
		/// both, so scrolling moves a disabled axis.
		/// </summary>
		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (content != null)
			{
				content.anchoredPosition = position;
			}
		}

		/// <summary>
		/// Empty: no inertia, elastic movement or clamping of the content happens here.
		/// </summary>
		protected virtual void LateUpdate()
		{
		}
	}
}
