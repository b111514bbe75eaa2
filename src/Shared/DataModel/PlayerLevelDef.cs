/*
 * Describes one player level as loaded from JSON: the level number, the XP needed to reach it, and
 * the energy, deck cost, ally and deck limits that apply at that level. The XP range starts as 0
 * to 0 and gets its real bounds only when InitXPRange is called with the maximum XP after loading.
 * MaxXP reads the upper bound of that range.
 */
using Core;
using Core.JSON;
using UnityEngine;

namespace Poker.Shared.DataModel
{
  public class PlayerLevelDef
  {
    #region Properties
    //level this holds data for
    [SerializeJSON("level")]
    public readonly int Level;

    //min xp player needs to be this level
    //note: this must be defined before below MaxXP def
    [SerializeJSON("minxp")]
    int minXP;

    //max player energy at the specified level
    [SerializeJSON("maxenergy")]
    public readonly int MaxEnergy;

    //max player pvp energy at the specified level
    [SerializeJSON("maxpvpenergy")]
    public readonly int MaxPvPEnergy;

    //max deck cost at the specified level
    [SerializeJSON("deckcostlimit")]
    public readonly int DeckCostLimit;

    //max allies at the specified level
    [SerializeJSON("allylimit")]
    public readonly int AllyLimit;

    //max decks at the specified level
    [SerializeJSON("decksunlocked")]
    public readonly int DecksUnlocked;

    /// <summary>
    /// Not serialized; rebuilt from Level and minXP by InitXPRange.
    /// </summary>
    RangedAttribute xpRange; //note: this must be defined after above MinXP def
    #endregion Properties
    #region Constructor
    //note: ctor required for SerializeJSON()
    public PlayerLevelDef()
    {
      Level = 0;
      minXP = 0;
      MaxEnergy = 0;
      DeckCostLimit = 0;
      AllyLimit = 0;
      DecksUnlocked = 0;
      // The range is 0 to 0 until InitXPRange runs, so MaxXP returns 0 before then.
      xpRange = new RangedAttribute("PlayerLevelVO_" + 0, minXP, minXP);
    }

    public void InitXPRange(int maxXP)
    {
      // Uses the Level and minXP already loaded, so it must run after deserialization; e.g. level
      // 3 with minXP 200 and maxXP 450 yields a range of 200 to 450 named PlayerLevelVO_3.
      xpRange = new RangedAttribute("PlayerLevelVO_" + Level, minXP, maxXP);
    }
    #endregion Constructor
    #region Accessors
    public RangedAttribute XPRange
    {
      get { return xpRange; }
    }

    public int MinXP
    {
      get { return minXP; }
    }

    public int MaxXP
    {
      get
      {
        //Mathf.CeilToInt due to strange clamping inconsistencies w/ floats
        return Mathf.CeilToInt(xpRange.Max);
      }
    }
    #endregion Accessors
    #region Operations
    public override string ToString()
    {
      // MaxPvPEnergy, DecksUnlocked and MinXP are not written into this text.
      string s = "[PlayerLevelVO]";
      s += "\nLevel: " + Level;
      s += "\nMax Energy: " + MaxEnergy;
      s += "\nDeck Cost Limit: " + DeckCostLimit;
      s += "\nAlly Limit: " + AllyLimit;
      s += "\nXP Range: " + XPRange.ToString();

      return string.Format(s);
    }
    #endregion Operations
  }
}
