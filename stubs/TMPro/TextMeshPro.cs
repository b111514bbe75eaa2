/*
 * Stand-in for TextMeshPro's TextMeshPro, the text component drawn in the world: it keeps its
 * sorting order.
 */
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
		public int sortingOrder { get; set; }
	}
}
