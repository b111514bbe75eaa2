/*
 * Stand-in for TextMeshPro's TMP_Text, the base of its text components: keeps the text and the
 * font material it is given (state only; colour and the rest come from the UI Graphic base).
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		[SerializeField] private string m_text = string.Empty;
		private Material m_sharedMaterial;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// The material of the font, made on first use; callers change its shader.
		/// </summary>
		public Material fontSharedMaterial
		{
			get
			{
				if (m_sharedMaterial == null)
				{
					m_sharedMaterial = new Material(Shader.Find("TMPro/Distance Field"));
				}
				return m_sharedMaterial;
			}
			set { m_sharedMaterial = value; }
		}
	}
}
