/*
 * Stand-in for the Unity engine: the asset types. TextAsset holds a file's text and bytes;
 * sprites, textures, audio clips, materials, shaders, fonts and meshes are blank placeholders
 * that keep only their names and the few values the code sets (missing art is blank).
 */
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];

		public TextAsset()
		{
		}

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			data = bytes;
		}

		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D() : this(1, 1)
		{
		}

		/// <summary>
		/// Any non-empty array counts as success and the texture keeps its size and pixels; Unity
		/// decodes PNG or JPG data, takes the image's size and returns false when decoding fails.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			return data != null && data.Length > 0;
		}

		public void Apply()
		{
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
		public Vector2 pivot { get; internal set; }
		/// <summary>
		/// The box is the rect's size in pixels, unlike Unity, whose sprite bounds are in world
		/// units (the rect divided by pixels per unit, 100 by default).
		/// </summary>
		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0f)); }
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "Sprite" : texture.name };
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot);
		}
	}

	public sealed class AudioClip : Object
	{
		public float length
		{
			get { return 0f; }
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Never null here; Unity returns null for a shader name it does not know.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			if (source != null)
			{
				shader = source.shader;
				color = source.color;
				name = source.name;
			}
		}

		public Shader shader { get; set; } = new Shader();
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }

		public bool HasProperty(string name)
		{
			return name == "_Color" || name == "_MainTex";
		}

		public void SetColor(string name, Color value)
		{
			if (name == "_Color")
			{
				color = value;
			}
		}

		public Color GetColor(string name)
		{
			return color;
		}

		public void SetFloat(string name, float value)
		{
		}

		public float GetFloat(string name)
		{
			return 0f;
		}
	}

	public class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}

		public Material material { get; set; }
		public int fontSize { get; set; }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }

		public void Clear()
		{
			vertices = new Vector3[0];
			colors = new Color[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}
	}
}
