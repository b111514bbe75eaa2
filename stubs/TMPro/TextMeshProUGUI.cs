/*
 * Stand-in for TextMeshPro's TextMeshProUGUI, the text component of the UI canvas.
 */
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
