/*
 * Marks a field or property that must never be written to or read from JSON, even where the
 * surrounding class is otherwise serialized.
 */
using System;

namespace Core
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotSerializeAttribute : Attribute
	{
	}
}
