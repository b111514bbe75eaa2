/*
 * Stand-in for Amazon Mobile Analytics' custom event: an event type with the attributes and
 * metrics added to it; it prints as one log line.
 */
using System.Collections.Generic;

namespace Amazon.MobileAnalyticsManager.Event
{
	public class AmazonMobileAnalyticsEvent
	{
		private readonly string eventType;
		private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
		private readonly Dictionary<string, double> metrics = new Dictionary<string, double>();

		public AmazonMobileAnalyticsEvent(string eventType)
		{
			this.eventType = eventType;
		}

		public void AddAttribute(string name, string value)
		{
			attributes[name] = value;
		}

		public void AddMetric(string name, double value)
		{
			metrics[name] = value;
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> pair in attributes)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			foreach (KeyValuePair<string, double> pair in metrics)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return eventType + " {" + string.Join(", ", parts) + "}";
		}
	}
}
