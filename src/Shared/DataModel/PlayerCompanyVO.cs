/*
 * Holds one named deck and forwards slot lookups, affinity counts and the combined stat totals to
 * it, so callers reach deck data through the company. The deck and the name are the
 * JSON-serialized state. The deck object is created once and never reassigned, while the name
 * starts from localized text and can be changed through Name. GetUnitsInDeck walks the face
 * values, casts each to a deck slot and asks the deck for that slot's unit.
 */
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
  public sealed class PlayerCompanyVO
  {
    /// <summary>
    /// How many units can be scrapped into one upgrade: the upgrade screen's scrap slots.
    /// </summary>
    public const int MAX_NUM_UPGRADE_SLOTS = 5;

    /// <summary>
    /// Created eagerly so Deck and the stat properties have an object to read on a newly
    /// constructed instance.
    /// </summary>
    [SerializeJSON] private PlayerDeckVO deck = new PlayerDeckVO();

    /// <summary>
    /// Starts as the localized "my_deck" text; the Name setter replaces it.
    /// </summary>
    [SerializeJSON] string name = Localization.Get("my_deck");

    #region Decks

    public PlayerUnitVO GetUnit(int index)
    {
      return Deck.GetUnit(index);
    }

    /// <summary>
    /// The face value is cast straight to a slot index, so face value numbering and slot numbering
    /// must line up.
    /// </summary>
    public PlayerUnitVO GetUnit(FaceValues faceValue)
    {
      return GetUnit((int)faceValue);
    }

    public int GetUnitIndex(PlayerUnitVO playerUnitVO)
    {
      return Deck.GetUnitIndex(playerUnitVO);
    }

    public int GetUnitIndex(string playerUnitId)
    {
      return Deck.GetUnitIndex(playerUnitId);
    }

    public FaceValues GetUnitFaceValue(PlayerUnitVO playerUnitVO)
    {
      return Deck.GetUnitFaceValue(playerUnitVO);
    }

    public int GetAffinityCount(AffinityGroups affinityGroup)
    {
      return Deck.GetAffinityCount(affinityGroup);
    }

    /// <summary>
    /// Return all units in the deck, optionally including empty ones
    /// </summary>
    /// <param name="includeEmpty"></param>
    /// <returns></returns>
    public PlayerUnitVO.List GetUnitsInDeck(bool includeEmpty)
    {
      PlayerUnitVO.List playerUnits = new PlayerUnitVO.List();
      PlayerUnitVO playerUnit;
      // FaceValues are enumerated through EnumUtils with Joker passed in a separate list, and each
      // value is then used as a slot by Deck.GetUnit.
      foreach (FaceValues faceValue in Core.EnumUtils.GetValues<FaceValues>(new System.Collections.Generic.List<FaceValues>() { FaceValues.Joker }))
      {
        playerUnit = Deck.GetUnit(faceValue);
        // With includeEmpty true every visited slot is added, empty units included, so the list
        // keeps slot order.
        if (!includeEmpty && playerUnit.IsEmpty) continue;

        playerUnits.Add(playerUnit);
      }
      return playerUnits;
    }

    #endregion Decks

    #region CombinedDeckStats

    /// <summary>
    /// Each stat reads through to the deck, which recomputes the sum over all thirteen slots on
    /// every read, so nothing here is cached.
    /// </summary>
    public int PowerRating
    {
      get { return deck.PowerRating; }
    }

    public int Attack
    {
      get { return deck.Attack; }
    }

    public int HP
    {
      get { return deck.HP; }
    }

    public int XP
    {
      get { return deck.XP; }
    }

    public int Cost
    {
      get { return deck.Cost; }
    }

    public int Defense
    {
      get { return deck.Defense; }
    }

    public int Recovery
    {
      get { return deck.Recovery; }
    }
    #endregion CombinedDeckStats

    #region Accessors

    /// <summary>
    /// The deck itself, not to be confused with deckHand which is exclusive to dealer
    /// </summary>
    public PlayerDeckVO Deck
    {
      get { return deck; }
    }

    /// <summary>
    /// Name of Company
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    #endregion Accessors
  }
}
