/*
 * Stand-in for the Unity engine: UnityEngine.EventSystems, pointer events without a pointer.
 * The host's clicks and drags are delivered with ExecuteEvents (see Player.Click, Player.Drag);
 * EventSystem keeps the current one and the selected object; raycasts find nothing (nothing is
 * drawn).
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IInitializePotentialDragHandler : IEventSystemHandler
	{
		void OnInitializePotentialDrag(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual void Reset()
		{
			m_Used = false;
		}

		public virtual void Use()
		{
			m_Used = true;
		}

		public virtual bool used
		{
			get { return m_Used; }
		}
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem system;

		public BaseEventData(EventSystem eventSystem)
		{
			system = eventSystem;
		}

		public BaseInputModule currentInputModule
		{
			get { return system == null ? null : system.currentInputModule; }
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public float distance { get; set; }
		public int depth { get; set; }
		public Vector3 worldPosition { get; set; }
		public Vector2 screenPosition { get; set; }

		/// <summary>
		/// In this stub a result is valid whenever it has a gameObject; Unity also requires the
		/// result's raycaster module to be set.
		/// </summary>
		public bool isValid
		{
			get { return gameObject != null; }
		}

		public void Clear()
		{
			this = new RaycastResult();
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public Vector2 pressPosition { get; set; }
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public Camera pressEventCamera { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public virtual Camera eventCamera
		{
			get { return null; }
		}

		public virtual int sortOrderPriority
		{
			get { return int.MinValue; }
		}

		/// <summary>
		/// Appends nothing in this stub, so no raycaster ever reports a hit; in Unity each
		/// raycaster adds the objects under the pointer to the list.
		/// </summary>
		public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public virtual void Process()
		{
		}
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject selected;

		public BaseInputModule currentInputModule
		{
			get { return GetComponent<BaseInputModule>(); }
		}

		public bool alreadySelecting { get; private set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (current == null)
			{
				current = this;
			}
		}

		protected override void OnDisable()
		{
			// In this stub current becomes null even while another EventSystem stays enabled;
			// Unity then makes another enabled EventSystem current.
			if (current == this)
			{
				current = null;
			}
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A call made while a selection is in progress returns silently in this stub; Unity
			// logs an error for it before returning.
			if (alreadySelecting || selected == this.selected)
			{
				return;
			}
			alreadySelecting = true;
			ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
			this.selected = selected;
			ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
			alreadySelecting = false;
		}

		/// <summary>
		/// Both overloads are always false in this stub; Unity asks the current input module
		/// whether the pointer is over an object.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T result = data as T;
			if (result == null)
			{
				throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
			}
			return result;
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler
		{
			get { return (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler
		{
			get { return (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDragHandler
		{
			get { return (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IBeginDragHandler> beginDragHandler
		{
			get { return (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IDragHandler> dragHandler
		{
			get { return (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IEndDragHandler> endDragHandler
		{
			get { return (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IDropHandler> dropHandler
		{
			get { return (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<ISelectHandler> selectHandler
		{
			get { return (h, d) => h.OnSelect(d); }
		}

		public static EventFunction<IDeselectHandler> deselectHandler
		{
			get { return (h, d) => h.OnDeselect(d); }
		}

		static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (target == null || !target.activeInHierarchy)
			{
				return handlers;
			}
			foreach (Component c in target.GetComponents<Component>())
			{
				Behaviour b = c as Behaviour;
				if (c is T && (b == null || b.isActiveAndEnabled))
				{
					handlers.Add((T)(object)c);
				}
			}
			return handlers;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return Handlers<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (CanHandleEvent<T>(t.gameObject))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null)
			{
				Execute(handler, eventData, callbackFunction);
			}
			return handler;
		}
	}
}
