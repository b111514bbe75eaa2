/*
 * The shared model through the game's own code: PokerManager ranks the hand a PokerModel holds
 * (a pair, a flush, straights with the Ace high and low, a full house, and a joker that turns
 * itself into the card that makes the best hand), and BuildHandAttack sends only the poker hand's
 * cards to attack; a round deals the first cards and three selections from the company's deck,
 * a held selection card comes back in its place, and the hand's multiplier raises the attacking
 * cards; a passive skill read from skill data is created by SkillManager on a unit's
 * card, activated at battle setup, and raises the card's ATK through its effect class; a PvP event
 * read from the server's JSON finds the current player's entry and rank, and reads back from its
 * cached copy as previously completed; a card's heal is critical only when its chance rolls it; an
 * inventory whose saved ids come out of order still generates ids that are new.
 */
using System;
using System.IO;
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the "Engine" collection run one after another rather than in parallel. That matters
/// because they share the game's statics (PokerManager's rules, SkillManager's skills, the player
/// model), which each engine test resets through NewProcess.Begin.
/// </summary>
[Collection("Engine")]
public class ModelTests
{
	/// <summary>
	/// This is a reduced rules table of eleven hands. The rank number falls as the multiplier
	/// rises. A pair of kings should map to jacks_or_better (1.1) and a pair of tens to
	/// 10s_or_worse (1.0).
	/// </summary>
	const string POKER_RULES = @"{""Hands"": [
		{""name"": ""five_of_a_kind"", ""testid"": ""five_of_a_kind"", ""rank"": ""1"", ""multiplier"": ""6.0"", ""active"": ""true""},
		{""name"": ""straight_flush"", ""testid"": ""straight_flush"", ""rank"": ""3"", ""multiplier"": ""4.0"", ""active"": ""true""},
		{""name"": ""four_of_a_kind"", ""testid"": ""four_of_a_kind"", ""rank"": ""4"", ""multiplier"": ""3.5"", ""active"": ""true""},
		{""name"": ""full_house"", ""testid"": ""full_house"", ""rank"": ""5"", ""multiplier"": ""3.0"", ""active"": ""true""},
		{""name"": ""flush"", ""testid"": ""flush"", ""rank"": ""6"", ""multiplier"": ""2.5"", ""active"": ""true""},
		{""name"": ""straight"", ""testid"": ""straight"", ""rank"": ""7"", ""multiplier"": ""2.25"", ""active"": ""true""},
		{""name"": ""three_of_a_kind"", ""testid"": ""three_of_a_kind"", ""rank"": ""11"", ""multiplier"": ""1.5"", ""active"": ""true""},
		{""name"": ""two_pair"", ""testid"": ""two_pair"", ""rank"": ""12"", ""multiplier"": ""1.35"", ""active"": ""true""},
		{""name"": ""jacks_or_better"", ""testid"": ""jacks_or_better"", ""rank"": ""14"", ""multiplier"": ""1.1"", ""active"": ""true""},
		{""name"": ""10s_or_worse"", ""testid"": ""10s_or_worse"", ""rank"": ""15"", ""multiplier"": ""1.0"", ""active"": ""true""},
		{""name"": ""high_card"", ""testid"": ""high_card"", ""rank"": ""16"", ""multiplier"": ""1.0"", ""active"": ""true""}
	]}";

	/// <summary>
	/// The third constructor argument is null, so these cards carry no unit. The tests built from
	/// them check only the hand result and which cards attack, never stats.
	/// </summary>
	static CardModel Card(FaceValues faceValue, Suits suit)
	{
		return new CardModel(suit, faceValue, null);
	}

	static PokerModel Hand(params CardModel[] cards)
	{
		// The rules are reloaded on every call. Otherwise a hand's result would depend on which
		// rules an earlier test, such as the round test loading data_pokerrules, left in
		// PokerManager.
		PokerManager.DeserializeData(new TextAsset(POKER_RULES));
		PokerModel pokerModel = new PokerModel();
		// The cards go straight into Hand, with no deck or deal. DetermineHandResult runs
		// afterwards, so it sees all of them.
		pokerModel.Hand.AddRange(cards);
		pokerModel.DetermineHandResult();
		return pokerModel;
	}

	[Fact]
	public void PokerHandsAreRankedFromTheModelsHand()
	{
		CardModel king1 = Card(FaceValues.King, Suits.Spades);
		CardModel king2 = Card(FaceValues.King, Suits.Hearts);
		// The kings sit at positions 0 and 2, with unrelated cards between them. A pair is still
		// found when its cards are not adjacent.
		PokerModel pair = Hand(king1, Card(FaceValues.Seven, Suits.Diamonds), king2, Card(FaceValues.Four, Suits.Clubs), Card(FaceValues.Two, Suits.Spades));
		Assert.Equal("jacks_or_better", pair.CurrentHandResult.HandDef.Name);

		// Only the pair attacks; the other three cards are left out of the attack.
		pair.BuildHandAttack();
		// The counts must add up: 2 attacking cards plus 3 non-attacking cards gives the 5 in
		// FinalHand.
		Assert.Equal(2, pair.AllAttackCards.Count);
		Assert.Contains(king1, pair.AllAttackCards);
		Assert.Contains(king2, pair.AllAttackCards);
		Assert.Equal(3, pair.NonAttackCards.Count);
		Assert.Equal(5, pair.FinalHand.Count);

		// Tens fall below the jacks_or_better cut, so this pair takes the lower 10s_or_worse
		// entry.
		Assert.Equal("10s_or_worse", Hand(Card(FaceValues.Ten, Suits.Spades), Card(FaceValues.Ten, Suits.Hearts), Card(FaceValues.Seven, Suits.Diamonds), Card(FaceValues.Four, Suits.Clubs), Card(FaceValues.Two, Suits.Spades)).CurrentHandResult.HandDef.Name);
		Assert.Equal("flush", Hand(Card(FaceValues.Two, Suits.Hearts), Card(FaceValues.Five, Suits.Hearts), Card(FaceValues.Nine, Suits.Hearts), Card(FaceValues.Jack, Suits.Hearts), Card(FaceValues.King, Suits.Hearts)).CurrentHandResult.HandDef.Name);
		// Five to nine are dealt out of order and in mixed suits. The result must be a plain
		// straight, not a straight flush.
		Assert.Equal("straight", Hand(Card(FaceValues.Nine, Suits.Spades), Card(FaceValues.Six, Suits.Hearts), Card(FaceValues.Eight, Suits.Diamonds), Card(FaceValues.Five, Suits.Clubs), Card(FaceValues.Seven, Suits.Spades)).CurrentHandResult.HandDef.Name);
		// This case counts the Ace low (A-2-3-4-5). The next line counts it high (10-J-Q-K-A).
		// Both must rank as straight.
		Assert.Equal("straight", Hand(Card(FaceValues.Ace, Suits.Spades), Card(FaceValues.Two, Suits.Hearts), Card(FaceValues.Three, Suits.Diamonds), Card(FaceValues.Four, Suits.Clubs), Card(FaceValues.Five, Suits.Spades)).CurrentHandResult.HandDef.Name);
		Assert.Equal("straight", Hand(Card(FaceValues.Ten, Suits.Spades), Card(FaceValues.Jack, Suits.Hearts), Card(FaceValues.Queen, Suits.Diamonds), Card(FaceValues.King, Suits.Clubs), Card(FaceValues.Ace, Suits.Spades)).CurrentHandResult.HandDef.Name);

		// Eights and fours are interleaved. CardsInvolved must hold all five cards: three eights
		// plus two fours.
		PokerModel fullHouse = Hand(Card(FaceValues.Eight, Suits.Spades), Card(FaceValues.Four, Suits.Clubs), Card(FaceValues.Eight, Suits.Hearts), Card(FaceValues.Four, Suits.Spades), Card(FaceValues.Eight, Suits.Diamonds));
		Assert.Equal("full_house", fullHouse.CurrentHandResult.HandDef.Name);
		Assert.Equal(5, fullHouse.CurrentHandResult.CardsInvolved.Count);
	}

	[Fact]
	public void AJokerBecomesTheCardThatMakesTheBestHand()
	{
		CardModel joker = Card(FaceValues.Joker, Suits.Spades);
		// Three queens plus a joker could make three_of_a_kind (rank 11) or four_of_a_kind (rank
		// 4). Four queens is the better result.
		PokerModel pokerModel = Hand(Card(FaceValues.Queen, Suits.Spades), Card(FaceValues.Queen, Suits.Hearts), joker, Card(FaceValues.Queen, Suits.Diamonds), Card(FaceValues.Three, Suits.Clubs));

		Assert.Equal("four_of_a_kind", pokerModel.CurrentHandResult.HandDef.Name);
		// The joker's FaceValue is rewritten in place to Queen. Its Joker flag stays true, so it
		// can still be told apart from a real queen and counted in JokersInHand.
		Assert.Equal(FaceValues.Queen, joker.FaceValue);
		Assert.True(joker.Joker);
		Assert.Single(pokerModel.JokersInHand);
	}

	[Fact]
	public void APokerRoundDealsTheSelectionsAndKeepsAHeldCardInItsPlace()
	{
		// Each engine test gets its own temporary run folder, so it starts as a new player's save.
		string run = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid().ToString("N"));
		NewProcess.Begin(run);
		const string DATA = "Local/android/Bundles/data/";
		PlayerSettingsManager.Init(Resources.Load<TextAsset>(DATA + "data_playersettings"));
		UnitManager.Init(Resources.Load(DATA + "data_unitmanifest"));
		SkillManager.Init(Resources.Load(DATA + "data_skillmanifest"));
		foreach (Type effectClass in new[] { typeof(DamageToPlayerMod), typeof(DirectDMGToEnemy), typeof(DirectDMGToPlayer), typeof(EnemyStatMod), typeof(PlayerHOT), typeof(PlayerStatMod), typeof(EnemyTurnCounterMod) })
		{
			SkillManager.RegisterSkillEffectClass(effectClass.Name, effectClass);
		}
		PokerManager.DeserializeData(Resources.Load<TextAsset>(DATA + "data_pokerrules"));
		PlayerModel.Instance = new PlayerModel();
		PlayerModel.Instance.Initialize(new PlayerDefaultsDef(new JSONObject(Resources.Load<TextAsset>("Data/PlayerDefaults").text)));
		PlayerCompanyBattleModel company = new PlayerCompanyBattleModel(PlayerModel.Instance.ActiveCompanyVO);
		company.Init(new BattleInfo());

		PokerModel pokerModel = new PokerModel();
		pokerModel.Init(company);
		int deckSize = pokerModel.Deck.CardModels.Count;
		pokerModel.PerformInitialDeal();
		Assert.Equal(2, pokerModel.Hand.Count);

		// Round 0: the third selection card is held, the first is chosen.
		pokerModel.PerformCardSelectionDeal();
		Assert.Equal(3, pokerModel.SelectionCards.Count);
		// The card at selection index 2 is held. The one at index 0 is appended to the hand,
		// because Hand.Count is passed as the position. Only the held card then remains in
		// SelectionCards, and the unchosen card at index 1 drops out.
		CardModel held = pokerModel.SelectionCards[2];
		pokerModel.HoldCard(held);
		pokerModel.SelectCard(pokerModel.SelectionCards[0], pokerModel.Hand.Count);
		Assert.Equal(3, pokerModel.Hand.Count);
		Assert.Equal(new[] { held }, pokerModel.SelectionCards.ToArray());

		// Round 1: the held card comes back in its place, next to two new cards, and its hold
		// runs out as the selection is shown.
		pokerModel.PerformCardSelectionDeal();
		// The next deal keeps the held card at its old index 2 and fills indexes 0 and 1 with new
		// cards. The new card at index 0 must not come from the hand.
		Assert.Same(held, pokerModel.SelectionCards[2]);
		Assert.DoesNotContain(pokerModel.SelectionCards[0], pokerModel.Hand);
		// A single decrement clears the hold. The hold therefore lasts exactly one selection
		// round.
		pokerModel.DecrementHoldCounters();
		Assert.False(pokerModel.AreCardsHeld);
		pokerModel.SelectCard(held, pokerModel.Hand.Count);
		pokerModel.PerformCardSelectionDeal();
		pokerModel.SelectCard(pokerModel.SelectionCards[1], pokerModel.Hand.Count);
		Assert.Equal(5, pokerModel.Hand.Count);

		// The poker hand's cards attack, raised by the hand's multiplier.
		pokerModel.SortHand();
		pokerModel.DetermineHandResult();
		pokerModel.BuildHandAttack();
		Assert.Equal(pokerModel.CurrentHandResult.CardsInvolved.Count, pokerModel.AllAttackCards.Count);
		Assert.Equal(5, pokerModel.AllAttackCards.Count + pokerModel.NonAttackCards.Count);
		// The ATK stat object is kept and read before and after ApplyHandBonus. The comparison
		// allows two decimal places. For example, 100 ATK with a 1.5 multiplier must read 150.
		BattleStat atk = pokerModel.AllAttackCards[0].Stats["ATK"];
		float before = atk.Value;
		pokerModel.ApplyHandBonus();
		Assert.Equal(before * pokerModel.CurrentHandResult.Multiplier, atk.Value, 2);

		// The next hand starts from the whole deck again; the played hand stays readable.
		pokerModel.DiscardHand();
		pokerModel.PerformInitialDeal();
		// After DiscardHand, LastHand still holds the five cards that were played. Hand restarts
		// at the two cards of the initial deal.
		Assert.Equal(5, pokerModel.LastHand.Count);
		Assert.Equal(2, pokerModel.Hand.Count);
		Assert.Equal(deckSize, pokerModel.Deck.CardModels.Count);
		// Dispose clears SkillManager's state for whichever test runs next.
		SkillManager.Dispose();
	}

	/// <summary>
	/// Skill data defines one passive skill that fires at BattleSetup. Its PlayerStatMod effect
	/// adds 50% to ATK on the card it is bound to. The other tables are left empty.
	/// </summary>
	const string SKILL_DATA = @"{
		""Skills"": [{""skillid"": ""test_atk_up"", ""bufftype"": """", ""duration"": -1, ""announcetype"": """", ""titlestringid"": ""test_atk_up_title"",
			""descriptionstringid"": ""test_atk_up_desc"", ""usagerestriction"": """", ""skilleffect1"": ""test_atk_adds"", ""se1value1"": ""50%"", ""se1value2"": """",
			""displayicon"": """", ""displayvalue"": ""50%"", ""skilltype"": ""Passive"", ""trigger"": ""Always"", ""triggerlocation"": ""BattleSetup""}],
		""Skill Effects"": [{""id"": ""test_atk_adds"", ""effectclass"": ""PlayerStatMod"", ""effect"": ""ATK-Adds"", ""trigger"": ""Immediate"", ""targetcriteria1"": ""test_this_card""}],
		""VisualFX"": [], ""Announce"": [], ""Skill Icons"": [], ""Skill Categories"": [], ""Buff Types"": [], ""Skill Trigger Criteria"": [],
		""Skill Effect Target Criteria"": [{""id"": ""test_this_card"", ""criteriatarget1"": ""Card"", ""criteriatype1"": ""All"", ""criteria1"": """"}]
	}";

	[Fact]
	public void ASkillFromSkillDataRaisesTheCardsAttack()
	{
		string run = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid().ToString("N"));
		NewProcess.Begin(run);
		// InitForValidation loads only the unit and curve tables. A card's base stats need nothing
		// more.
		UnitManager.InitForValidation(Resources.Load<TextAsset>("Local/android/Bundles/data/data_units"), Resources.Load<TextAsset>("Local/android/Bundles/data/data_unitcurves"));

		SkillManager.Init(new TextAsset(SKILL_DATA));
		SkillManager.RegisterSkillEffectClass("PlayerStatMod", typeof(PlayerStatMod));

		GameObject battle = new GameObject("Battle");
		BattleController battleController = battle.AddComponent<BattleController>();
		battleController.PokerView = battle.AddComponent<PokerView>();

		string unitId = UnitManager.GetPlayerUnitDefs()[0].Id;
		CardModel card = new CardModel(Suits.Hearts, FaceValues.Ace, new PlayerBattleUnitModel(new PlayerUnitVO("u1", unitId)));
		card.Init();
		float atk = card.Stats["ATK"].Value;
		Assert.True(atk > 0);

		SkillModel skill = SkillManager.CreateSkill("test_atk_up");
		// The "cardmodel" property binds the skill to this card. The "test_this_card" target
		// criteria then point at it.
		skill.PropertyList["cardmodel"] = card;
		// Announcing BattleSetup activates skills whose triggerlocation is BattleSetup. The skill
		// should join ActiveSkills and apply its effect immediately.
		SkillManager.NotifyTriggerLocation(SkillDef.TriggerLocations.BattleSetup, new PropertyList());

		Assert.Contains(skill, SkillManager.ActiveSkills);
		// The effect's "50%" becomes a factor of 1.5. For example, an ATK of 200 should read 300.
		Assert.Equal(atk * 1.5f, card.Stats["ATK"].Value, 2);

		SkillManager.Dispose();
	}

	[Fact]
	public void ACardsHealIsCriticalOnlyWhenItsChanceRollsIt()
	{
		string run = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid().ToString("N"));
		NewProcess.Begin(run);
		UnitManager.InitForValidation(Resources.Load<TextAsset>("Local/android/Bundles/data/data_units"), Resources.Load<TextAsset>("Local/android/Bundles/data/data_unitcurves"));
		CardModel card = new CardModel(Suits.Hearts, FaceValues.Ace, new PlayerBattleUnitModel(new PlayerUnitVO("u1", UnitManager.GetPlayerUnitDefs()[0].Id)));
		card.Init();

		// A crit chance of 0 must never roll a critical, and a chance of 1 must always roll one.
		// Either way the outcome is fixed.
		card.Stats["CRIT_CHANCE"].RecordValue(this, 0f);
		MedkitUsedAction heal = new MedkitUsedAction(card, 40);
		Assert.False(heal.IsCriticalHit);
		// A heal that is not critical recovers exactly the amount given.
		Assert.Equal(40, heal.RecoveryDelta);

		card.Stats["CRIT_CHANCE"].RecordValue(this, 1f);
		heal = new MedkitUsedAction(card, 40);
		Assert.True(heal.IsCriticalHit);
		// A critical heal scales by CRIT_DAMAGE and rounds up. With a CRIT_DAMAGE of 1.33, 40 ×
		// 1.33 = 53.2, which becomes 54.
		Assert.Equal(Mathf.CeilToInt(40 * card.Stats["CRIT_DAMAGE"].Value), heal.RecoveryDelta);
	}

	[Fact]
	public void AnInventoryLoadedOutOfOrderStillGeneratesNewUnitIds()
	{
		NewProcess.Begin(Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid().ToString("N")));
		UnitManager.InitForValidation(Resources.Load<TextAsset>("Local/android/Bundles/data/data_units"), Resources.Load<TextAsset>("Local/android/Bundles/data/data_unitcurves"));
		string unitId = UnitManager.GetPlayerUnitDefs()[0].Id;
		PlayerInventoryVO inventory = new PlayerInventoryVO();
		// The ids are added as u10 and then u3. The next id must be one above the highest, u11,
		// not one above the last added, which would be u4.
		inventory.AddUnit(unitId, "u10");
		inventory.AddUnit(unitId, "u3");
		Assert.Equal("u11", inventory.AddUnit(unitId));
	}

	[Fact]
	public void APvPEventFindsThePlayersRankAndIsCachedAsPreviouslyCompleted()
	{
		// Setting the profile id to player2 makes it the current player that FindUser looks up.
		PlayerProfileManager.UpdateProfile(new JSONObject(@"{""id"": ""player2"", ""name"": ""Me"", ""xp"": 0}"), true);
		JSONObject eventJson = new JSONObject(@"{""id"": ""week12"", ""expiration"": 1700000000, ""completed"": true, ""users"": [
			{""id"": ""player1"", ""name"": ""First"", ""score"": 900, ""rank"": 1},
			{""id"": ""player3"", ""name"": ""Third"", ""score"": 100, ""rank"": 3},
			{""id"": ""player2"", ""name"": ""Me"", ""score"": 450, ""rank"": 2}]}");

		// The false flag means the event is read from the server rather than from a cached copy.
		PvPEvent pvpEvent = new PvPEvent(eventJson, false);
		PvPEvent.PvPEventUser user = pvpEvent.FindUser();
		Assert.Equal("Me", user.Name);
		Assert.Equal("2", user.RankText);
		Assert.Equal(450, user.Score);
		Assert.True(pvpEvent.Completed);
		// The users are listed in rank order (1, 3, 2) but come back sorted as player1, player2,
		// player3.
		Assert.Equal(new[] { "player1", "player2", "player3" }, pvpEvent.EventUsers.ConvertAll(u => u.Id).ToArray());

		// The event is rebuilt from its own source JSON with the cached flag set. It now reports
		// PreviouslyCompleted rather than Completed, and it keeps the player's rank.
		PvPEvent cached = new PvPEvent(new JSONObject(pvpEvent.SourceJsonString), true);
		Assert.True(cached.PreviouslyCompleted);
		Assert.False(cached.Completed);
		Assert.Equal("2", cached.FindUser().RankText);
	}
}
