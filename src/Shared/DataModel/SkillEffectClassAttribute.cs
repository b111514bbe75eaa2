/*
 * Marks a SkillEffect subclass with the effect class name the skill data uses for it; the name is
 * the one the class is registered under with SkillManager.RegisterSkillEffectClass.
 */
using System;

namespace Poker.Shared.DataModel
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class SkillEffectClassAttribute : Attribute
	{
		public readonly string Name;

		public SkillEffectClassAttribute(string name)
		{
			Name = name;
		}
	}
}
