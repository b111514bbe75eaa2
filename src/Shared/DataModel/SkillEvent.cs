/*
 * Base for skill events that carry an optional list of extra properties.
 */
using Core;

namespace Poker.Shared.DataModel
{
  public abstract class SkillEvent
  {
    public readonly PropertyList ExtraData;

    public SkillEvent(PropertyList extraData)
    {
      ExtraData = extraData;
    }
  }
}
