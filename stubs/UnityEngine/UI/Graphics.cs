/*
 * Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Image,
 * RawImage, Text, Mask, RectMask2D, Shadow, Outline). Nothing is drawn: they keep the state the
 * code sets (colour, sprite, fill, text) for the host to show.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }

		public virtual Texture mainTexture
		{
			get { return null; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer r = gameObject.GetComponentNoAdd<CanvasRenderer>();
				return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		public int depth
		{
			get { return -1; }
		}

		public virtual void SetNativeSize()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		float fill = 1f;

		public Sprite sprite { get; set; }
		public Type type { get; set; }

		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get { return sprite == null ? null : sprite.texture; }
		}

		public override void SetNativeSize()
		{
			if (sprite != null && rectTransform != null)
			{
				rectTransform.sizeDelta = sprite.rect.size;
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public override Texture mainTexture
		{
			get { return texture; }
		}
	}

	public class Text : MaskableGraphic
	{
		string content = string.Empty;

		public virtual string text
		{
			get { return content; }
			set { content = value ?? string.Empty; }
		}

		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
		public float lineSpacing { get; set; } = 1f;

		public float preferredWidth
		{
			// These sizes are estimates, not Unity's font measurements: a character counts as half
			// the font size and a line as fontSize times lineSpacing, so "abc" at 14 is 21 wide
			// and 14 high.
			get { return content.Length * fontSize * 0.5f; }
		}

		public float preferredHeight
		{
			get { return (content.Split('\n').Length) * fontSize * lineSpacing; }
		}
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}
	}

	public class Shadow : BaseMeshEffect
	{
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		int priority = int.MinValue;

		/// <summary>
		/// This is always int.MinValue here, while Unity returns the canvas sortingOrder for a
		/// screen-space overlay canvas.
		/// </summary>
		public override int sortOrderPriority
		{
			get { return priority; }
		}

		public override Camera eventCamera
		{
			get
			{
				Canvas c = GetComponent<Canvas>();
				return c == null ? null : c.worldCamera;
			}
		}
	}
}
