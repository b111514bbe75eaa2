/*
 * The scroll view with sides to align its content to.
 */
namespace Core
{
	public class DALVEROScrollRectNew : DALVEROScrollRect
	{
		public enum Alignment
		{
			Top,
			Bottom,
			Left,
			Right
		}
	}
}
