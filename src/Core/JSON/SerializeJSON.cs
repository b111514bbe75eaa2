/*
 * Marks a field or property that JSONSerializer writes and reads. The JSON key is the given name,
 * or the member's own name when none is given. The class carries no "Attribute" suffix because
 * the code also names it through a type alias, as SerializeJSON.
 */
using System;

namespace Core.JSON
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeJSON : Attribute
	{
		public readonly string Name;

		public SerializeJSON()
		{
		}

		public SerializeJSON(string name)
		{
			Name = name;
		}
	}
}
