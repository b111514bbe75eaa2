/*
 * Stands in for the GameSparks SDK's GSData: a JSON object from a response (script data, errors).
 * The game reads it as JSON text or one string field at a time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public class GSData
	{
		protected readonly JObject data;

		public GSData(JObject data)
		{
			this.data = data ?? new JObject();
		}

		public string JSON
		{
			get { return data.ToString(Formatting.None); }
		}

		/// <summary>
		/// The field as text, or null when it is absent or null.
		/// </summary>
		public string GetString(string name)
		{
			JToken token = data[name];
			if (token == null || token.Type == JTokenType.Null)
			{
				return null;
			}
			return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
		}

		public override string ToString()
		{
			return JSON;
		}
	}
}
