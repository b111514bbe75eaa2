/*
 * A playing card backed by a battle unit: suit and face value identify the card, while Init builds
 * its passive and progressive skills from the unit definition and its stats from the unit data.
 * Init must be called after construction, with PlayerUnitBattleModel set, before any skill or stat
 * member is used. Each change to the progression count raises ProgressionCountChanged.
 * StoreCardState and RestoreCardState snapshot and then roll back the suit, face and unit, so a
 * card can be altered temporarily.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// A bare suit and face pair with no unit; the deck matches it against cards by those two
	/// fields.
	/// </summary>
	public class CardIdentifier {
		
		public readonly Suits Suit;
		public readonly FaceValues FaceValue;

		public CardIdentifier(Suits suit, FaceValues faceValue) {
			Suit = suit;
			FaceValue = faceValue;
		}

		public override string ToString()
		{
			return "Card " + FaceValue + " of " + Suit;
		}
	}

	[Serializable]
	public class CardModel
	{
		public const string LOG_CATEGORY = "Card Model";

		public Suits Suit;
		public FaceValues FaceValue;
		public PlayerBattleUnitModel PlayerUnitBattleModel;

		/// <summary>
		/// Named list type so hands and decks can be typed as CardModel.List; GetRange is
		/// redeclared to wrap the base range in this type.
		/// </summary>
		[Serializable]
		public class List : List<CardModel>
		{
			public List() : base() { }
			public List(int capacity) : base(capacity) { }
			public List(IEnumerable<CardModel> other) : base(other) { }

			public CardModel.List GetRange(int index, int count) { return new CardModel.List(base.GetRange(index, count)); }
		}
		
		/// <summary>
		/// Assigned only by the parameterless constructor, from a static counter shared by all
		/// cards.
		/// </summary>
		public int UniqueId;
		static int nextId = 0;
		public CardModel()
		{
			UniqueId = nextId;
			nextId++;
		}

		public CardModel(Suits suit, FaceValues faceValue, PlayerBattleUnitModel playerBattleUnitModel)
		{
			Suit = suit;
			FaceValue = faceValue;
			PlayerUnitBattleModel = playerBattleUnitModel;
			
			// A card built with the Joker face starts flagged as a joker; the Joker property can
			// later change the flag independently of FaceValue.
			if(faceValue == FaceValues.Joker)
			{
				joker = true;
			}
		}

		/// <summary>
		/// Snapshot written by StoreCardState and read back by RestoreCardState.
		/// </summary>
		Suits originalSuit;
		FaceValues originalFaceValue;
		PlayerBattleUnitModel originalPlayerUnitBattleModel;
		List<SkillModel> passiveSkills = new List<SkillModel>();
	
		BattleStatContainer battleStats;
		SkillModel progressiveSkillModel;

		/// <summary>
		/// Steps gained toward the progressive skill; IncProgressiveCount never takes it past
		/// ProgressionMax.
		/// </summary>
		int progressionCount;

		bool joker = false;

		public delegate void ProgressionCountChangedHandler(CardModel cardModel);

		public event ProgressionCountChangedHandler ProgressionCountChanged;

		/// <summary>
		/// Skill ids that are empty or the literal none are skipped, and a skill that fails to
		/// create is logged and left out.
		/// </summary>
		public void Init()
		{
			foreach (string passiveSkillId in PlayerUnitBattleModel.PlayerUnitDef.PassiveSkillIds) {
				if (string.IsNullOrEmpty(passiveSkillId) || passiveSkillId == "none") {
					continue;
				}

				SkillModel passiveModel = SkillManager.CreateSkill(passiveSkillId);

				if (passiveModel == null) {
					Logger.LogError (LOG_CATEGORY, "Unable to create passive skill " + passiveSkillId + " for unit " + PlayerUnitBattleModel.PlayerUnitVO.UnitDef.Id);
				} else {
					// Each skill gets a back-reference to this card under the cardmodel key.
					passiveModel.PropertyList["cardmodel"] = this;
					passiveSkills.Add (passiveModel);
				}
			}

			if (PlayerUnitBattleModel.PlayerUnitDef.ProgressiveSkillItem != null) {
				string progressiveSkillId = PlayerUnitBattleModel.PlayerUnitDef.ProgressiveSkillItem.SkillId;

				if (!string.IsNullOrEmpty(progressiveSkillId) && progressiveSkillId != "none") {
					progressiveSkillModel = SkillManager.CreateSkill (progressiveSkillId);

					if (progressiveSkillModel != null) {
						progressiveSkillModel.PropertyList["cardmodel"] = this;
					} else {
						Logger.LogError (LOG_CATEGORY, "Unable to create progressive ability " + progressiveSkillId  + " for unit " + PlayerUnitBattleModel.PlayerUnitVO.UnitDef.Id);
					}
				}
			}

			battleStats = PlayerUnitBattleModel.PlayerUnitVO.CreateBattleStatContainer();
			battleStats.List();
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Does nothing without a progressive skill or once the count equals ProgressionMax; with a
		/// max of 3 the count goes 0, 1, 2, 3 and further calls are ignored. The event fires only
		/// when the count actually rises.
		/// </summary>
		public void IncProgressiveCount()
		{
			if (!HasProgressiveSkill)
			{
				return;
			}

			if (progressionCount == ProgressionMax)
			{
				return;
			}

			progressionCount++;

			if (ProgressionCountChanged != null)
			{
				ProgressionCountChanged(this);
			}
		}

		/// <summary>
		/// Equality uses only suit and face, ignoring the unit, the joker flag and UniqueId; List
		/// Contains, IndexOf and Remove on the deck rely on this.
		/// </summary>
		public override bool Equals(object obj)
        {
			if (!(obj is CardModel))
            {
                return false;
            }

			CardModel otherCard = obj as CardModel;

			return Suit == otherCard.Suit && FaceValue == otherCard.FaceValue;
        }

		public override int GetHashCode()
        {
            return base.GetHashCode();
        }

		public void StoreCardState()
		{
			originalSuit = Suit;
			originalFaceValue = FaceValue;
			originalPlayerUnitBattleModel = PlayerUnitBattleModel;
		}

		public void RestoreCardState()
		{
			Suit = originalSuit;
			FaceValue = originalFaceValue;
			PlayerUnitBattleModel = originalPlayerUnitBattleModel;
		}

		public int ProgressionMax
		{
			get
			{
				if (!HasProgressiveSkill)
				{
					return 0;
				}
				return PlayerUnitBattleModel.PlayerUnitDef.ProgressiveSkillItem.ProgressionCount;
			}
		}

		/// <summary>
		/// The setter does not apply the ProgressionMax cap, and it raises the event even when the
		/// value is unchanged.
		/// </summary>
		public int ProgressionCount
		{
			get
			{
				return progressionCount;
			}
			set
			{
				progressionCount = value;

				if (ProgressionCountChanged != null)
				{
					ProgressionCountChanged(this);
				}
			}
		}

		public bool HasProgressiveSkill
		{
			get
			{
				return progressiveSkillModel != null;
			}
		}

		public BattleStatContainer Stats
		{
			get
			{
				return battleStats;
			}
		}

		public List<SkillModel> PassiveSkills
		{
			get
			{
				return passiveSkills;
			}
		}

		/// <summary>
		/// Assigning a skill rewrites the unit definition's progressive item to need one step and
		/// to name the new skill's id, then resets the count to 0; the value must not be null.
		/// </summary>
		public SkillModel ProgressiveSkillModel
		{
			get
			{
				return progressiveSkillModel;
			}
			set
			{
				progressiveSkillModel = value;
				PlayerUnitBattleModel.PlayerUnitDef.ProgressiveSkillItem.ProgressionCount = 1;
				PlayerUnitBattleModel.PlayerUnitDef.ProgressiveSkillItem.SkillId = progressiveSkillModel.Def.Id;
				progressionCount = 0;

				progressiveSkillModel.PropertyList["cardmodel"] = this;
			}
		}

		/// <summary>
		/// With a ProgressionMax of 3, this is true only for counts 0 and 1; it is false at 2, one
		/// step away, and at 3, maxed.
		/// </summary>
		public bool IsProgressiveSkillMoreThanOneAwayFromMaxed
		{
			get
			{
				if (progressiveSkillModel == null)
				{
					return false;
				}

				return ProgressionCount < (ProgressionMax - 1);
			}
		}

		/// <summary>
		/// Uses equality, so a count set above the max through ProgressionCount does not read as
		/// maxed.
		/// </summary>
		public bool IsProgressiveSkillMaxed
		{
			get
			{
				if (progressiveSkillModel == null)
				{
					return false;
				}

				return ProgressionCount == (ProgressionMax);
			}
		}

		public bool Joker
		{
			get
			{
				return joker;
			}
			set
			{
				joker = value;
			}
		}
	}
}
