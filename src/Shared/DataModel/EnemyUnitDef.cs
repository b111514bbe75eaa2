/*
 * Builds an enemy unit's definition from a JSON unit model: the base class reads the shared stat
 * ranges, and this class adds the attack counter, the XP and coin yield ranges, the drop unit id,
 * the skill id, the PvP weight range, the width and the intro type id. The attack-counter option
 * string is split by the static ParseAttackCounterOptions, which the constructor calls first.
 * After Unity deserialization, a non-empty static SkillOverride replaces the Skill of every def.
 * EnemyUnitVO reads these values and layers spawn-entry overrides on top of them.
 */
using UnityEngine;
using System;
using System.Text;
using Core;

using Poker.Shared.Managers;
using Poker.Client.GameStates.Battle;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// A definition used to initialize EnemyUnitVOs, which are essentially immutable instances of the
	/// definition values.
	/// </summary>
	[Serializable]
	public class EnemyUnitDef : BaseUnitDef, ISerializationCallbackReceiver
	{
		public override string ToString() {
			
			string s = "EnemyUnitVO " + this.Id;
			s += "\nAttributes :";
			
			s += "\n\tDisplay Name Id: " + DisplayNameId;
			s	+= "\n\tAttack Counter: " + AttackCounter;
			
			s += "\nRanged Attributes :";
			s += "\n\t" + AttackRange.ToString();
			s += "\n\t" + DefenseRange.ToString();
			s += "\n\t" + HPRange.ToString();
			s += "\n\t" + RecoveryRange.ToString();
			s += "\n\t" + LevelRange.ToString();
			
			return s;
		}
		
		[SerializeField]
		public int AttackCounter;
		[SerializeField]
		public RangedAttribute InitialAttackCounterRange;
		/// <summary>
		/// Each read rolls a new value from InitialAttackCounterRange and rounds it, so two reads
		/// can differ when Min and Max differ; a range of 2..2 always gives 2.
		/// </summary>
		public int InitialAttackCounter { get { return Mathf.RoundToInt(InitialAttackCounterRange.RandomValue()); } }
		
		[SerializeField]
		public string UnitMaterialType;
		[SerializeField]
		public RangedAttribute XPYieldRange;
		[SerializeField]
		public RangedAttribute CoinYieldRange;
		[SerializeField]
		public string UnitDropId;
		[SerializeField]
		public string Skill;
		[SerializeField]
		public RangedAttribute PvPWeightRange;
		[SerializeField]
		public int Width;
		
		//STATIC PROPERTIES		-------------------------------------------
		
		[SerializeField]
		public static string SkillOverride;
		[SerializeField]
		public static string TexturePathOverride; 

		[SerializeField]
		public string UnitIntroTypeId;

		//-------------------------------------------------------------------
		
		public EnemyUnitDef() {
		}
		
		/// <summary>
		/// Constructs a unit def based on the given unitModelJson
		/// </summary>
		public EnemyUnitDef(JSONObject unitModelJson) : base(unitModelJson) {
			
			// Attack Counter
			ParseAttackCounterOptions(JSONUtils.String(unitModelJson, "attackcounter", "0" ), out AttackCounter, out InitialAttackCounterRange);
			
			// Absent keys fall back to empty strings or zero ranges, so a bare JSON object still
			// yields a usable def.
			UnitMaterialType = JSONUtils.GetString(unitModelJson, "unitmaterialtype", string.Empty);
			
			// The yield bounds are read as integers and widened to float; when both keys are
			// absent the range is 0..0, and the enemy gives no XP.
			XPYieldRange = new RangedAttribute( "XP-Yield-Range",
												(float) JSONUtils.Integer(unitModelJson, "exp-yield-min", 0),
												(float) JSONUtils.Integer(unitModelJson, "exp-yield-max", 0)
										);
			
			CoinYieldRange = new RangedAttribute( "Coin-Yield-Range",
												  (float) JSONUtils.Integer(unitModelJson, "coin-yield-min", 0),
												  (float) JSONUtils.Integer(unitModelJson, "coin-yield-max", 0)
											);
			
			UnitDropId = JSONUtils.String(unitModelJson, "dropunitid", string.Empty);
			
			Skill = JSONUtils.String(unitModelJson, "skill", string.Empty);
			
			// Unlike the yields, the PvP weights are read as floats, so fractional bounds are
			// kept.
			PvPWeightRange = new RangedAttribute("PvP-Weight-Range",
													JSONUtils.Float(unitModelJson, "pvpweightmin", 0),
													JSONUtils.Float(unitModelJson, "pvpweightmax", 0) );
			// Width defaults to 1 when absent; EnemyUnitVO.WidthString only maps 1 to 3 to size
			// names.
			Width = JSONUtils.Integer(unitModelJson, "width", 1);
			
			UnitIntroTypeId = JSONUtils.String(unitModelJson, "unitintrotypeid", String.Empty);
		}

		public void OnBeforeSerialize() {
		}
		
		/// <summary>
		/// Runs on every def that Unity deserializes, so a set SkillOverride swaps the skill on all
		/// enemies at once; EnemyUnitVO.Skill also checks the same static at read time.
		/// </summary>
		public void OnAfterDeserialize() {
			
			//If there's an override defined, replace the skill with it.
			if ( !string.IsNullOrEmpty(SkillOverride) ) {
				this.Skill = SkillOverride;
			}
		}

		/// <summary>
		/// Accepts "counter", "counter:initial" or "counter:low:high"; for example "3" gives
		/// counter 3 and range 3..3, "3:1" gives 3 and 1..1, and "3:1:4" gives 3 and 1..4. Any
		/// other number of pieces keeps the range at counter..counter. Unparseable initial pieces
		/// fall back to the counter, and negative initial values are raised to 0.
		/// </summary>
		public static void ParseAttackCounterOptions(string optionString, out int attackCounter, out RangedAttribute initialAttackCounterRange) {
			string[] splitString = optionString.Split(':');

			// split the string:string:string
			// the first piece is the attack counter
			// the second piece is the initial counter low value
			// the last piece is the initial counter max value

			// parse the first string value
			// string to int
			string attackCounterString = splitString[0];
			if (!int.TryParse(attackCounterString, out attackCounter)) {
				// A non-numeric first piece, such as "x:1", falls back to a counter of 2 and logs
				// a warning; the optional pieces are still parsed against that 2.
				attackCounter = 2;
				Core.Logger.LogWarning(LOG_CATEGORY, "Could not parse attack counter from option string: " + optionString);
			}

			// initialize the counter range with the attack counter
			initialAttackCounterRange = new RangedAttribute(
				"INITIAL-ATTACK-COUNTER-RANGE",
				attackCounter,
				attackCounter);

			// check to see how many elements the attack counter string split has
			if (splitString.Length == 3) {
				// looks like we got a low and a high value defined
				int initialAttackCounterLow;
				int initialAttackCounterHigh;

				// convert the string to an int
				if (!int.TryParse(splitString[1], out initialAttackCounterLow)) {
					initialAttackCounterLow = attackCounter;
					Core.Logger.LogWarning(LOG_CATEGORY, "Could not parse attack counter low random initial value: " + optionString + ".Setting to default attack counter value of: " + attackCounter);
				}

				// make sure we aren't going less than 0
				initialAttackCounterLow = Mathf.Max(0, initialAttackCounterLow);

				// convert the high to an int, same as above
				if (!int.TryParse(splitString[2], out initialAttackCounterHigh)) {
					initialAttackCounterHigh = attackCounter;
					Core.Logger.LogWarning(LOG_CATEGORY, "Could not parse attack counter high random initial value: " + optionString + ".Setting to default attack counter value of: " + attackCounter);
				}

				// make sure we aren't going less than 0
				initialAttackCounterHigh = Mathf.Max(0, initialAttackCounterHigh);

				// assign them into the initial attack counter range
				initialAttackCounterRange.Min = initialAttackCounterLow;
				// Low and high are clamped separately, so "3:-2:5" gives the range 0..5.
				initialAttackCounterRange.Max = initialAttackCounterHigh;
			}
			else if (splitString.Length == 2) {
				// only got one value defined it looks like
				// same as above
				int initialAttackCounter;

				if (!int.TryParse(splitString[1], out initialAttackCounter)) {
					initialAttackCounter = attackCounter;
					Core.Logger.LogWarning(LOG_CATEGORY, "Could not parse attack counter initial value: " + optionString + ".Setting to default attack counter value of: " + attackCounter);
				}

				initialAttackCounter = Mathf.Max(0, initialAttackCounter);

				initialAttackCounterRange.Min = initialAttackCounter;
				// A single initial value pins both ends, so every read of InitialAttackCounter
				// returns it.
				initialAttackCounterRange.Max = initialAttackCounter;
			}
		}
	}
}
