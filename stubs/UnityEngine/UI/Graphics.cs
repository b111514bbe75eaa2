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
		public static Material defaultGraphicMaterial { get; } = new Material { name = "Default UI Material" };

		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public virtual bool raycastTarget { get; set; } = true;

		public virtual Texture mainTexture
		{
			get { return null; }
		}

		public Material materialForRendering
		{
			get { return material ?? defaultGraphicMaterial; }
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

		public virtual void SetAllDirty()
		{
		}

		public virtual void SetLayoutDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetMaterialDirty()
		{
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			canvasRenderer.SetColor(targetColor);
		}

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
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

		public enum FillMethod
		{
			Horizontal = 0,
			Vertical = 1,
			Radial90 = 2,
			Radial180 = 3,
			Radial360 = 4
		}

		float fill = 1f;

		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool fillCenter { get; set; } = true;
		public bool preserveAspect { get; set; }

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
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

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
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public float lineSpacing { get; set; } = 1f;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }

		public float preferredWidth
		{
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

		public virtual bool MaskEnabled()
		{
			return IsActive() && graphic != null;
		}
	}

	public class RectMask2D : UIBehaviour
	{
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
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow
	{
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		public enum BlockingObjects
		{
			None = 0,
			TwoD = 1,
			ThreeD = 2,
			All = 3
		}

		int priority = int.MinValue;

		public bool ignoreReversedGraphics { get; set; } = true;
		public BlockingObjects blockingObjects { get; set; }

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

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ConstantPixelSize = 0,
			ScaleWithScreenSize = 1,
			ConstantPhysicalSize = 2
		}

		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public float matchWidthOrHeight { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}
}
