/*
 * Stand-in for the Unity engine: renderers, the camera, canvases and their groups. Nothing is
 * drawn; they keep the values the code sets. The camera maps world to screen as an
 * orthographic camera one world unit per pixel centred on the screen.
 */
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material materialValue;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }

		public Material material
		{
			get
			{
				if (materialValue == null)
				{
					materialValue = new Material();
				}
				return materialValue;
			}
			set { materialValue = value; }
		}

		public Material sharedMaterial
		{
			// sharedMaterial and material are one object here, while Unity's material getter gives
			// this renderer its own copy of the shared material.
			get { return material; }
			set { material = value; }
		}

		public Material[] materials
		{
			// Only one material is kept: the getter gives a one-element array and the setter keeps
			// the first entry, unlike Unity's renderer, which holds one material per submesh.
			get { return new Material[] { material }; }
			set { material = value != null && value.Length > 0 ? value[0] : null; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		public override Bounds bounds
		{
			get
			{
				Vector3 size = sprite == null ? Vector3.zero : Vector3.Scale(sprite.bounds.size, transform.lossyScale);
				return new Bounds(transform.position, size);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Object o in Player.SceneObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		public static Camera current
		{
			get { return main; }
		}

		public int cullingMask = -1;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			return new Vector3(local.x + Screen.width / 2f, local.y + Screen.height / 2f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.TransformPoint(new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }

		public static void ForceUpdateCanvases()
		{
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color colorValue = Color.white;

		public void SetColor(Color color)
		{
			colorValue = color;
		}

		public Color GetColor()
		{
			return colorValue;
		}

		public void SetAlpha(float alpha)
		{
			colorValue.a = alpha;
		}
	}

	public enum ColorSpace
	{
		Uninitialized = -1,
		Gamma = 0,
		Linear = 1
	}

	public enum LightmapsMode
	{
		NonDirectional = 0,
		CombinedDirectional = 1,
		Single = 0
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}

	public sealed class LightmapSettings : Object
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
		public static LightmapsMode lightmapsMode { get; set; }
		public static ColorSpace bakedColorSpace { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;

		public static bool Button(Rect position, string text)
		{
			// Never reports a click here, unlike Unity, which returns true when the button is
			// clicked.
			return false;
		}

		public static void Label(Rect position, string text)
		{
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return value;
		}

		public static void Box(Rect position, string text)
		{
		}

		public static string TextField(Rect position, string text)
		{
			return text;
		}
	}
}
