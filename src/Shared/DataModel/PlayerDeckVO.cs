/*
 * Stores a deck as thirteen unique unit ids, one per slot. Each lookup resolves the id to a unit
 * through the inventory held by PlayerModel.Instance. The combined stats are not cached: each
 * property walks every slot and sums the resolved units' values, so the totals reflect the
 * inventory at the moment they are read. Every index passes through ValidateIndex. An index
 * outside 0 to 12 is logged, getters return null and setters do nothing.
 */
using UnityEngine;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
  public sealed class PlayerDeckVO
  {
    #region Constants
    private const string LOG_CATEGORY = "Player Deck";
    /// <summary>
    /// Slot count; also the bound checked by ValidateIndex and the loop limit for every sum and
    /// count below.
    /// </summary>
    public const int MAX_UNITS = 13;
    #endregion Constants

    #region Properties
    /// <summary>
    /// Only the ids are serialized; unit data lives in the inventory, so an id with no inventory
    /// entry resolves to null.
    /// </summary>
    [SerializeJSON]
    private string[] unitIds;
    #endregion Properties

    #region Constructor
    public PlayerDeckVO()
    {
      // Every slot starts null until SetUnit fills it.
      unitIds = new string[MAX_UNITS];
    }
    #endregion Constructor

    #region Operations
    /// <summary>
    /// Deep copy
    /// </summary>
    /// <returns></returns>
    public PlayerDeckVO Clone()
    {
      // Copies only the id strings into a fresh array, so the clone's slots can change
      // independently while both decks still resolve units through the same inventory.
      PlayerDeckVO vo = new PlayerDeckVO();
      for (int i = 0; i < unitIds.Length; i++)
      {
        vo.SetUnit(i, unitIds[i]);
      }
      return vo;
    }
    #endregion Operations
    #region CombinedDeckStats
    public int PowerRating
    {
      get
      {
        // Sums the four per-unit totals; e.g. Attack 120, HP 300, Defense 50 and Recovery 30 give
        // 500. Rounding a whole-number float leaves it unchanged.
        float powerRating = Attack + HP + Defense + Recovery;
        return Mathf.RoundToInt(powerRating);
      }
    }

    public int Attack
    {
      get
      {
        int attackSum = 0;
        for (int i = 0; i < MAX_UNITS; i++)
        {
          // Each unit's attack is cast to int before adding, so fractions are dropped per unit;
          // e.g. 10.7 and 10.7 add up to 20, not 21.
          attackSum += (int)GetUnit(i).Attack;
        }
        return attackSum;
      }
    }

    public int Cost
    {
      get
      {
        int costSum = 0;

        for (int i = 0; i < MAX_UNITS; i++)
        {
          // Cost comes from the unit's definition rather than the unit itself.
          costSum += GetUnit(i).PlayerUnitDef.Cost;
        }

        return costSum;
      }
    }

    public int Recovery
    {
      get
      {
        int recoverySum = 0;

        for (int i = 0; i < MAX_UNITS; i++)
        {
          recoverySum += (int)GetUnit(i).Recovery;
        }

        return recoverySum;
      }
    }

    public int XP
    {
      get
      {
        int xpSum = 0;

        for (int i = 0; i < MAX_UNITS; i++)
        {
          // XP is added without a cast.
          xpSum += GetUnit(i).XP;
        }
        return xpSum;
      }
    }

    public int HP
    {
      get
      {
        int hpSum = 0;

        for (int i = 0; i < MAX_UNITS; i++)
        {
          hpSum += (int)GetUnit(i).HP;
        }
        return hpSum;
      }
    }

    public int Defense
    {
      get
      {
        int defenseSum = 0;

        for (int i = 0; i < MAX_UNITS; i++)
        {
          defenseSum += (int)GetUnit(i).Defense;
        }
        return defenseSum;
      }
    }

    #endregion CombinedDeckStats
    #region Accessor
    public bool HasUnit(string uniqueId)
    {
      foreach (string id in unitIds)
      {
        // Plain string equality, so a null uniqueId matches any unfilled slot.
        if (id == uniqueId) return true;
      }
      return false;
    }

    public PlayerUnitVO GetUnit(int index)
    {
      if (!ValidateIndex(index)) return null;

      // Looked up in the global inventory on every call; the deck itself holds no unit objects.
      return PlayerModel.Instance.Inventory.GetUnit(unitIds[index]);
    }

    public PlayerUnitVO GetUnit(FaceValues faceValue)
    {
      return GetUnit((int)faceValue);
    }

    public string GetUnitId(FaceValues faceValue)
    {
      int index = (int)faceValue;
      if (!ValidateIndex(index)) return null;

      return unitIds[index];
    }

    /// <summary>
    /// Sets the unit id at the given index in the deck
    /// If uniqueId is null, the unit will be removed from the deck
    /// </summary>
    /// <param name="index"></param>
    /// <param name="uniqueId"></param>
    public void SetUnit(int index, string uniqueId)
    {
      if (!ValidateIndex(index)) return;

      // Neither existence in the inventory nor uniqueness across slots is checked here, so the
      // same id can sit in two slots.
      unitIds[index] = uniqueId;
    }

    public void SetUnit(FaceValues faceValue, string uniqueId)
    {
      SetUnit((int)faceValue, uniqueId);
    }

    public int GetUnitIndex(PlayerUnitVO playerUnitVO)
    {
      return Radical.IndexOf<string>(unitIds, playerUnitVO.Id);
    }

    public int GetUnitIndex(string playerUnitId)
    {
      return Radical.IndexOf<string>(unitIds, playerUnitId);
    }

    public FaceValues GetUnitFaceValue(PlayerUnitVO playerUnitVO)
    {
      // The slot index is cast directly to FaceValues, the inverse of GetUnit(FaceValues).
      return (FaceValues)(GetUnitIndex(playerUnitVO));
    }

    public int GetAffinityCount(AffinityGroups affinityGroup)
    {
      int count = 0;
      for (int i = 0; i < MAX_UNITS; i++)
      {
        PlayerUnitVO playerUnit = GetUnit(i);
        // IsEmpty is checked first so an empty unit's definition is never counted toward an
        // affinity.
        if (!playerUnit.IsEmpty && playerUnit.PlayerUnitDef.AffinityGroup == affinityGroup)
        {
          count++;
        }
      }
      return count;
    }
    #endregion Accessor
    #region Utility
    private bool ValidateIndex(int index)
    {
      // Logs under the "Player Deck" category instead of throwing, so callers must cope with a
      // null result or a skipped write.
      if (index < 0 || index >= MAX_UNITS)
      {
        Core.Logger.LogError(LOG_CATEGORY, "Index " + index + " is out of range");
        return false;
      }
      return true;
    }
    #endregion Utility
  }
}
