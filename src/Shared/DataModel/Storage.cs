/*
 * Turns a value into text for logs and error messages: its JSON form, such as [10,20] for a list
 * of costs or the error fields of a server response.
 */
using Newtonsoft.Json;

namespace Poker.Shared.DataModel
{
	public static class Storage
	{
		public static string SerializeToString(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
