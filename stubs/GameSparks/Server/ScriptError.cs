/*
 * Part of the game-server stand-in: an error an event script reports, sent back as the reply's
 * error object, usually {"error": "<code>"} (what GameSparks cloud code sets as a script error).
 */
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class ScriptError : Exception
	{
		public readonly JObject Errors;

		public ScriptError(string code) : this(new JObject { ["error"] = code })
		{
		}

		public ScriptError(JObject errors) : base(errors.ToString())
		{
			Errors = errors;
		}
	}
}
