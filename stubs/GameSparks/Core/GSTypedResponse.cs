/*
 * Stands in for the GameSparks SDK's response base: the whole reply as JSON text, its scriptData
 * (what the server's event script returned) and its error object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public class GSTypedResponse
	{
		protected readonly JObject response;

		public GSTypedResponse(JObject response)
		{
			this.response = response ?? new JObject();
		}

		public string JSONString
		{
			get { return response.ToString(Formatting.None); }
		}

		/// <summary>
		/// Null when the reply carries no scriptData.
		/// </summary>
		public GSData ScriptData
		{
			get { return Field("scriptData"); }
		}

		/// <summary>
		/// Null when the reply carries no error.
		/// </summary>
		public GSData Errors
		{
			get { return Field("error"); }
		}

		public bool HasErrors
		{
			get { return Errors != null; }
		}

		private GSData Field(string name)
		{
			JObject value = response[name] as JObject;
			return value == null ? null : new GSData(value);
		}
	}
}
