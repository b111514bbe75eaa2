/*
 * A TweeningIntegerTextMesh that shows its value against a fixed maximum through the localized
 * "percentage" format (for example "120/500"). Init sets the maximum along with the tween speed or
 * duration and the starting value.
 */
namespace Core
{
	public class TweeningPercentageTextMesh : TweeningIntegerTextMesh
	{
		protected int maxValue;

		public void Init(float speedOrTime, int startingValue, int maxValue, bool useSpeed)
		{
			this.maxValue = maxValue;
			Init(speedOrTime, startingValue, useSpeed);
			Text = FormatValue(startingValue);
		}

		protected override void OnUpdateValue(int value)
		{
			base.OnUpdateValue(value);
			Text = FormatValue(value);
		}

		private string FormatValue(int value)
		{
			return Localization.Get("percentage", new StringList() { value.ToString(), maxValue.ToString() });
		}
	}
}
