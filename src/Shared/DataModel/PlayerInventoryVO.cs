/*
 * Keeps the player's owned units in a dictionary keyed by unique id, together with a collection
 * history and the counter used to mint new ids. Adding a unit stores it and records its unit id in
 * the history. Removing a unit only takes it out of the dictionary, so the history keeps its
 * counts. Lookups return null for unknown ids, and each list query scans every stored unit. Ids
 * supplied by callers move the counter, so later generated ids continue after them.
 */
using Core.JSON;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
  public sealed class PlayerInventoryVO
  {
    #region Properties
    [SerializeJSON]
    public Dictionary<string, PlayerUnitVO> Units = new Dictionary<string, PlayerUnitVO>();
    [SerializeJSON]
    public PlayerUnitHistoryVO UnitHistoryVO = new PlayerUnitHistoryVO();
    [SerializeJSON]
    int nextUnitId = -1;
    #endregion Properties
    #region Operations
    public void Clear()
    {
      // Only the units are cleared; the history and the id counter are kept, so generated ids do
      // not restart.
      Units.Clear();
    }

    public PlayerUnitVO GetUnit(string uniqueUnitId)
    {
      PlayerUnitVO playerUnitVO;
      // TryGetValue leaves the result null when the id is absent, so a missing unit yields null
      // rather than an exception.
      Units.TryGetValue(uniqueUnitId, out playerUnitVO);
      return playerUnitVO;
    }

    /// <summary>
    /// Return a list of all PlayerUnits with matching unitIds
    /// </summary>
    public PlayerUnitVO.List GetUnits(string unitId)
    {
      PlayerUnitVO.List playerUnits = new PlayerUnitVO.List();
      foreach (PlayerUnitVO playerUnit in Units.Values)
      {
        if (playerUnit.UnitId == unitId)
        {
          playerUnits.Add(playerUnit);
        }
      }
      return playerUnits;
    }

    /// <summary>
    /// Return a list of all PlayerUnits with matching unitIds
    /// </summary>
    public PlayerUnitVO.List GetUnits(string unitId, int level)
    {
      PlayerUnitVO.List playerUnits = new PlayerUnitVO.List();
      foreach (PlayerUnitVO playerUnit in Units.Values)
      {
        if (playerUnit.UnitId == unitId && playerUnit.Level == level)
        {
          playerUnits.Add(playerUnit);
        }
      }
      return playerUnits;
    }

    public PlayerUnitVO.List GetAllUnits()
    {
      PlayerUnitVO.List playerUnits = new PlayerUnitVO.List();
      foreach (PlayerUnitVO playerUnit in Units.Values)
      {
        // Units reporting IsEmpty are left out here and in the ignore-list query, but the GetUnits
        // overloads that take a unit id include them.
        if (!playerUnit.IsEmpty)
          playerUnits.Add(playerUnit);
      }
      return playerUnits;
    }

    public PlayerUnitVO.List GetUnits(PlayerUnitVO.List ignoreList)
    {
      PlayerUnitVO.List playerUnits = new PlayerUnitVO.List();
      foreach (PlayerUnitVO playerUnit in Units.Values)
      {
        // Exclusion goes through ignoreList.Contains, so whether a unit is matched follows
        // PlayerUnitVO equality.
        if (!playerUnit.IsEmpty && !ignoreList.Contains(playerUnit))
          playerUnits.Add(playerUnit);
      }
      return playerUnits;
    }

    /// <summary>
    /// Adds a unit
    /// If uniqueId is null or empty, one is generated: "u" + nextUnitId
    /// Otherwise the next generated id continues after the given one
    /// </summary>
    /// <param name="unitId"></param>
    /// <param name="uniqueId"></param>
    /// <returns></returns>
    public string AddUnit(string unitId, string uniqueId = "")
    {
      if (string.IsNullOrEmpty(uniqueId))
      {
        // Generated ids are "u" followed by the counter; e.g. counter 5 gives "u5" and leaves the
        // counter at 6.
        uniqueId = "u" + nextUnitId;
        nextUnitId++;
      }
      else
      {
        // "uEmpty" is stored as given and leaves the counter untouched.
        if (uniqueId != "uEmpty")
        {
          // Removes the first "u" and parses the rest; e.g. "u41" sets the counter to 42. An id
          // that does not parse, such as "ux", leaves the counter as it was, and so does a parsed
          // value that would not move the counter forward.
          int index = uniqueId.IndexOf("u");

          if (index != -1)
          {
            string s = uniqueId.Remove(index, 1);

            int parsedUID = 0;

            if (int.TryParse(s, out parsedUID) && parsedUID + 1 > nextUnitId)
            {
              nextUnitId = parsedUID + 1;
            }
          }

        }
      }

      PlayerUnitVO playerUnitVO = new PlayerUnitVO(uniqueId, unitId);
      AddUnit(playerUnitVO);

      return uniqueId;
    }

    public void AddUnit(PlayerUnitVO unitVO)
    {
      // Dictionary.Add throws on a duplicate key, so adding an existing unique id fails before the
      // history is updated.
      Units.Add(unitVO.Id, unitVO);

      // History is keyed by the unit's type id, not its unique id, so every copy of one unit type
      // raises the same record.
      UnitHistoryVO.AddUnitToHistory(unitVO.UnitId);
    }

    public PlayerUnitVO RemoveUnit(string uniqueId)
    {
      PlayerUnitVO playerUnit = GetUnit(uniqueId);
      if (playerUnit != null)
      {
        // The history is left alone here, so collected counts never go down when units are
        // removed.
        Units.Remove(uniqueId);
      }
      return playerUnit;
    }

    public PlayerUnitVO RemoveUnit(PlayerUnitVO unitVO)
    {
      return RemoveUnit(unitVO.Id);
    }

    public void RemoveUnits(PlayerUnitVO.List unitVOs)
    {
      foreach (PlayerUnitVO unitVO in unitVOs)
      {
        RemoveUnit(unitVO.Id);
      }
    }

    public void RemoveUnits(StringList playerUnitIds)
    {
      foreach (string id in playerUnitIds)
      {
        RemoveUnit(id);
      }
    }
    #endregion Operations
    #region Accessors
    public int UnitCount
    {
      // One is subtracted from the stored count, so an inventory holding 5 entries reports 4.
      get { return Units.Count - 1; }
    }
    #endregion Accessors
  }
}
