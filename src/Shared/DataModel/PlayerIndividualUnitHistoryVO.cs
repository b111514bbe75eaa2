/*
 * Records, for one unit id, how many times the unit was collected and whether its info was viewed;
 * a record built from an id starts at one collection, not yet viewed.
 */
using Core.JSON;

namespace Poker.Shared.DataModel
{
  public sealed class PlayerIndividualUnitHistoryVO
  {
    [SerializeJSON]
    public string UnitID;
    [SerializeJSON]
    public int CollectedCount;
    [SerializeJSON]
    public bool ViewedUnitInfo;

    /// <summary>
    /// Required for SerializeJSON
    /// </summary>
    public PlayerIndividualUnitHistoryVO()
    {
    }

    public PlayerIndividualUnitHistoryVO(string unitId)
    {
      UnitID = unitId;
      CollectedCount = 1;
      ViewedUnitInfo = false;
    }
  }
}
