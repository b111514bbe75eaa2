/*
 * Stand-in for the Unity engine: the small value types of text and layout (RectOffset,
 * TextAnchor, FontStyle, wrap modes).
 */
using System;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		[SerializeField]
		int m_Left;
		[SerializeField]
		int m_Right;
		[SerializeField]
		int m_Top;
		[SerializeField]
		int m_Bottom;

		public int left
		{
			get { return m_Left; }
			set { m_Left = value; }
		}

		public int right
		{
			get { return m_Right; }
			set { m_Right = value; }
		}

		public int top
		{
			get { return m_Top; }
			set { m_Top = value; }
		}

		public int bottom
		{
			get { return m_Bottom; }
			set { m_Bottom = value; }
		}

		public int horizontal
		{
			get { return left + right; }
		}

		public int vertical
		{
			get { return top + bottom; }
		}
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}
}
