/*
 * Holds one player's saved profile in the shared PlayerModel.Instance, which Deserialize fills
 * from JSON, Serialize writes back, and Initialize builds fresh from defaults. Currency setters
 * and AddCurrency/SpendCurrency change balances, raise per-currency events and report new totals
 * to Swrve and the local currency tracker. XP changes flow into UpdateLevelBasedAttributes, which
 * only ever raises the energy caps, deck cost limit, ally limit and unlocked deck count. Energy is
 * never stored as a live number: it is recomputed from the last server value plus the time passed
 * since the server timestamp, and self-rescheduling one-second timer steps raise change and
 * countdown events. Companies hold decks keyed by card face values that point at inventory units,
 * while MissionSetProgression entries record attempted and completed missions per set and decide
 * which missions and sets are open.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Core;
using Core.JSON;

using Poker.Shared.Managers;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Client.Analytics;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// Fields tagged SerializeJSON make up the saved blob; the untagged ones below, such as the
	/// last reported energy values, the regen interval caches and the user status, are not marked
	/// for saving and are rebuilt while the game runs.
	/// </summary>
	public class PlayerModel : IJSONDeserializable
	{
        /// <summary>
        /// Initialize stamps this into currentVersion, and Deserialize compares the loaded
        /// currentVersion against it; only in the Local environment does a mismatch make
        /// Deserialize return false.
        /// </summary>
        public const string BLOB_VERSION = "0.0.8";

        /// <summary>
        /// Fixed unique id of the placeholder unit that Initialize adds to the inventory;
        /// AddEmptyCompany puts it in every non-ace slot, and OnPostDeserialize keeps its unit
        /// definition in line with the empty_unit_id setting.
        /// </summary>
        public const string EMPTY_UNIT_UNIQUE_ID = "uEmpty";

        /// <summary>
        /// Number of companies Initialize builds: index 0 from the randomly chosen company
        /// definition, indices 1 to 4 as decks that hold only the ace and placeholders.
        /// </summary>
        public const int DECK_COUNT = 5;

        /// <summary>
        /// IsCheater and IsBanned compare userStatus with these two exact strings; any other
        /// status, including the default, matches neither.
        /// </summary>
        public const string USER_STATUS_CHEATER = "cheater";

        public const string USER_STATUS_BANNED = "banned";

        #region members

        // Save Properties
		[SerializeJSON] private int activeCompanyIndex;
        /// <summary>
        /// Decks the player owns, indexed by activeCompanyIndex; ActiveCompanyVO indexes into this
        /// list, so it must hold at least one company before that property or anything that reads
        /// it runs.
        /// </summary>
        [SerializeJSON] private List<PlayerCompanyVO> companies = new List<PlayerCompanyVO>();
		/// <summary>
		/// Holds the ace's unit definition id (UnitId), not the per-copy unique Id used by decks;
		/// ActiveLeaderUnitId fills it lazily when empty.
		/// </summary>
		[SerializeJSON] private string activeLeaderUnitId;
		[SerializeJSON] private PlayerInventoryVO inventory = new PlayerInventoryVO();
		[SerializeJSON] private int xp;
		[SerializeJSON] private List<MissionSetProgression> missionSetProgressions = new List<MissionSetProgression>();
		/// <summary>
		/// Starts at 30 but Initialize overwrites it from the defaults; ValidateInventoryCount
		/// accepts a unit count equal to this limit.
		/// </summary>
		[SerializeJSON] private int inventoryLimit = 30;
		[SerializeJSON] private string currentVersion;
		[SerializeJSON] private bool musicOn = true;
		[SerializeJSON] private bool soundOn = true;
		[SerializeJSON] private string lastPlayedTimestamp = string.Empty;
		[SerializeJSON] private int battleAnimationSpeedIndex;
		/// <summary>
		/// Energy as the server last reported it at lastServerEnergyTimestamp; the Energy property
		/// adds regeneration since that moment, so this field alone is not the player's current
		/// energy.
		/// </summary>
		[SerializeJSON] private float lastServerEnergyValue;
		[SerializeJSON] private float lastServerPvPEnergyValue;
		[SerializeJSON] private string lastServerEnergyTimestamp = string.Empty;
		[SerializeJSON] private string lastServerPvPEnergyTimestamp = string.Empty;
		/// <summary>
		/// Kept as a float for saving but read through MaxEnergy, which truncates to an int.
		/// </summary>
		[SerializeJSON] private float maxEnergy;
        [SerializeJSON] private float maxPvPEnergy;
		[SerializeJSON] private int deckCostLimit;
		[SerializeJSON] private int allyLimit;
		/// <summary>
		/// Count of decks opened by level; whenever it grows, the newly opened companies receive
		/// the active company's ace.
		/// </summary>
		[SerializeJSON] private int decksUnlocked;
		[SerializeJSON] private ActionTracker actionTracker = new ActionTracker();
		[SerializeJSON] private PlayerCurrencyTracker currencyTracker = new PlayerCurrencyTracker();
        /// <summary>
        /// Cached fortress, excluded from the saved blob; GetFortress returns it when present or
        /// fetches it, and DeserializeFortress replaces it.
        /// </summary>
        [DoNotSerialize] private FortressVO fortressVO = null;

        /// <summary>
        /// Last whole energy value a timer step reported; OnEnergyTimerUpdate raises
        /// EnergyChangedEvent only when the floor of Energy differs from this.
        /// </summary>
        private int lastEnergyChangedEventEnergy;
		private int lastPvPEnergyChangedEventEnergy;
        /// <summary>
        /// -1 means the interval has not been read from settings yet; EnergyRegenSeconds loads and
        /// caches it on first use.
        /// </summary>
        private float energyRegenSeconds = -1;
        private float pvpEnergyRegenSeconds = -1;
        /// <summary>
        /// Set only through SetUserStatus; not marked for saving, so a loaded profile keeps
        /// whatever status was set on the running object.
        /// </summary>
        private string userStatus = "none";

		public PlayerCurrency playerCurrency = new PlayerCurrency();
        #endregion

        #region static

        public static string LOG_CATEGORY = "Player Model";

        /// <summary>
        /// Many members below read and write through Instance rather than this, so calling them on
        /// any other PlayerModel object still changes Instance.
        /// </summary>
        public static PlayerModel Instance = new PlayerModel();

        /// <summary>
        /// Every event of this type receives the value after the change, not the difference.
        /// </summary>
        public delegate void ValueChangedDelegate(int value);

		public event ValueChangedDelegate SoftCurrencyChangedEvent;
		public event ValueChangedDelegate HardCurrencyChangedEvent;
		public event ValueChangedDelegate SocialCurrencyChangedEvent;
		public event ValueChangedDelegate PvPCurrencyChangedEvent;
		public event ValueChangedDelegate EnergyChangedEvent;
        public event ValueChangedDelegate EnergyTimerChangedEvent;
		public event ValueChangedDelegate PvPEnergyChangedEvent;
		public event ValueChangedDelegate PvPEnergyTimerChangedEvent;

		/// <summary>
		/// Swapping this object replaces all balances at once and raises none of the currency
		/// change events.
		/// </summary>
		public PlayerCurrency Currency { 
			get { 
				return playerCurrency; 
			} set{
				playerCurrency = value;
			}
		}

		public PlayerCurrencyTracker CurrencyTracker { 
			get {
				return currencyTracker; 
			} set {
				currencyTracker = value;
			}
		}

		/// <summary>
		/// Writes through to Currency and then raises SoftCurrencyChangedEvent with the stored
		/// value; the Hard, Social and PvP setters below follow the same pattern. Direct assignment
		/// skips the analytics that AddCurrency and SpendCurrency send.
		/// </summary>
		public int SoftCurrency {
			get {
				return Currency.SoftCurrency;
			}
			set {
				Currency.SoftCurrency = value;
				if (SoftCurrencyChangedEvent != null) {
					SoftCurrencyChangedEvent (Currency.SoftCurrency);
				}
			}
		}

		/// <summary>
		/// Hard currency is stored as PlayerCurrency.PremiumCurrency and reported to analytics
		/// under the name Gems.
		/// </summary>
		public int HardCurrency {
			get {
				return Currency.PremiumCurrency;
			}
			set {
				Currency.PremiumCurrency = value;
				if (HardCurrencyChangedEvent != null) {
					HardCurrencyChangedEvent (Currency.PremiumCurrency);
				}
			}
		}

		public int SocialCurrency {
			get {
				return Currency.SocialCurrency;
			}
			set {
				Currency.SocialCurrency = value;
				if (SocialCurrencyChangedEvent != null) {
					SocialCurrencyChangedEvent (Currency.SocialCurrency);
				}
			}
		}

		public int PvPCurrency {
			get {
				return Currency.PvPCurrency;
			}
			set {
				Currency.PvPCurrency = value;
				if (PvPCurrencyChangedEvent != null) {
					PvPCurrencyChangedEvent (Currency.PvPCurrency);
				}
			}
		}

		/// <summary>
		/// Stored in PlayerCurrency.ExtraCurrency1 and changed through AddCurrency with
		/// CurrencyTypes.ChipDelta.
		/// </summary>
		public int InitialChipDelta {
			get {
				return Currency.ExtraCurrency1;
			}
			set {
				//No callback here at the moment because it's used only for initial display
				//Will be recalculated when a new battle starts
				Currency.ExtraCurrency1 = value;
			}
		}

        /// <summary>
        /// Reads the balance from Instance for Premium, Social, Soft and PvP; IAP and ChipDelta
        /// match no case and return 0.
        /// </summary>
        public int GetCurrencyAmtByType(CurrencyTypes currencyType)
        {
            switch (currencyType)
            {
                case CurrencyTypes.Premium:
                    return PlayerModel.Instance.HardCurrency;
                case CurrencyTypes.Social:
                    return PlayerModel.Instance.SocialCurrency;
                case CurrencyTypes.Soft:
                    return PlayerModel.Instance.SoftCurrency;
                case CurrencyTypes.PvP:
                    return PlayerModel.Instance.PvPCurrency;
            }
            return 0;
        }

        /// <summary>
        /// True when the Instance balance covers the cost, e.g. 100 soft currency against a cost of
        /// 150 gives false and a cost of exactly 100 gives true; IAP and ChipDelta always return
        /// false.
        /// </summary>
        public bool ValidateCurrency(PlayerModel.CurrencyTypes currencyType, int cost)
        {
            switch (currencyType)
            {
                case CurrencyTypes.Premium:
                    return PlayerModel.Instance.HardCurrency >= cost;
                case CurrencyTypes.Social:
                    return PlayerModel.Instance.SocialCurrency >= cost;
                case CurrencyTypes.Soft:
                    return PlayerModel.Instance.SoftCurrency >= cost;
                case CurrencyTypes.PvP:
                    return PlayerModel.Instance.PvPCurrency >= cost;
            }
            return false;
        }

        /// <summary>
        /// Adds value to the balance chosen by currencyType through the event-raising setters on
        /// Instance, so a negative value subtracts; ChipDelta changes InitialChipDelta with no
        /// event, and IAP matches no case and changes no balance. The new total is then reported
        /// with the analytics name picked in the same branch.
        /// </summary>
        public void AddCurrency(CurrencyTypes currencyType, int value)
        {
            string currencyNameForAnalytics = string.Empty;
            int currencyTotalForAnalytics = 0;

            switch (currencyType)
            {
                case CurrencyTypes.Premium:
                    {
                        currencyNameForAnalytics = "Gems";
                        PlayerModel.Instance.HardCurrency += value;
                        currencyTotalForAnalytics = PlayerModel.Instance.HardCurrency;
                        break;
                    }
                case CurrencyTypes.Social:
                    {
                        currencyNameForAnalytics = "Social";
                        PlayerModel.Instance.SocialCurrency += value;
                        currencyTotalForAnalytics = PlayerModel.Instance.SocialCurrency;
                        break;
                    }
                case CurrencyTypes.Soft:
                    {
                        currencyNameForAnalytics = "Coins";
                        PlayerModel.Instance.SoftCurrency += value;
                        currencyTotalForAnalytics = PlayerModel.Instance.SoftCurrency;
                        break;
                    }
                case CurrencyTypes.PvP:
                    {
                        currencyNameForAnalytics = "PvP";
                        PlayerModel.Instance.PvPCurrency += value;
                        currencyTotalForAnalytics = PlayerModel.Instance.PvPCurrency;
                        break;
                    }
                case CurrencyTypes.ChipDelta:
                    {
                        currencyNameForAnalytics = "InitialChipDelta";
                        PlayerModel.Instance.InitialChipDelta += value;
                        currencyTotalForAnalytics = PlayerModel.Instance.InitialChipDelta;
                        break;
                    }
            }

            if (value != 0) // no need to report if the delta is 0 (this can sometimes happen when server and client have different conversion rates)
            {
                // Key is the balance path plus the analytics name: adding 50 coins to a balance of
                // 100 sends Economy.Balance.Coins with the value 150.
                Dictionary<string,string> moneyUpdate = new Dictionary<string,string>() {{"Economy.Balance." + currencyNameForAnalytics, currencyTotalForAnalytics.ToString()}};

                // swrveMoney
                if (SwrveComponent.Instance.IsInitialized &&
                    RuntimeManager.IsFeatureEnabled("swrveTracking"))
                {
                    // Sent only when Swrve is initialized and the swrveTracking feature is on; the
                    // local currency tracker call between the two Swrve calls runs whether or not
                    // analytics is active.
                    SwrveComponent.Instance.SDK.UserUpdate(moneyUpdate);
                }

                // Carat Money
                currencyTracker.TrackReceived(currencyType, value);

                // swrveMoney
                if (SwrveComponent.Instance.IsInitialized &&
                    RuntimeManager.IsFeatureEnabled("swrveTracking"))
                {
                    // CurrencyGiven receives the delta, while the UserUpdate above carries the
                    // resulting total.
                    SwrveComponent.Instance.SDK.CurrencyGiven(currencyNameForAnalytics, value);
                }
            }
        }

        /// <summary>
        /// Charges cost times quantity to the balance chosen by currencyType and reports the
        /// charge; the balance is not checked here, so a charge larger than it leaves a negative
        /// balance. ChipDelta and IAP match no case and change nothing.
        /// </summary>
        public void SpendCurrency(string item, CurrencyTypes currencyType, int cost, int quantity = 1)
        {
            string currencyNameForAnalytics = string.Empty;
            int currencyTotalForAnalytics = 0;

            // Example: cost 50 and quantity 3 take 150 from the balance and the tracker records
            // 150, while Swrve's Purchase later receives the unit cost 50 and quantity 3
            // separately.
            int adjustedCost = cost * quantity;

            switch (currencyType)
            {
                case CurrencyTypes.Premium:
                    {
                        currencyNameForAnalytics = "Gems";
                        PlayerModel.Instance.HardCurrency -= adjustedCost;
                        currencyTotalForAnalytics = PlayerModel.Instance.HardCurrency;
                        break;
                    }
                case CurrencyTypes.PvP:
                    {
                        currencyNameForAnalytics = "PvP";
                        PlayerModel.Instance.PvPCurrency -= adjustedCost;
                        currencyTotalForAnalytics = PlayerModel.Instance.PvPCurrency;
                        break;
                    }
                case CurrencyTypes.Soft:
                    {
                        currencyNameForAnalytics = "Coins";
                        PlayerModel.Instance.SoftCurrency -= adjustedCost;
                        currencyTotalForAnalytics = PlayerModel.Instance.SoftCurrency;
                        break;
                    }
                case CurrencyTypes.Social:
                    {
                        currencyNameForAnalytics = "Social";
                        PlayerModel.Instance.SocialCurrency -= adjustedCost;
                        currencyTotalForAnalytics = PlayerModel.Instance.SocialCurrency;
                        break;
                    }
            }

            //Only send analytics if the player is actually spending currency
            if(adjustedCost != 0)
            {
                // swrveMoney
                if (SwrveComponent.Instance.IsInitialized &&
                    RuntimeManager.IsFeatureEnabled("swrveTracking"))
                {
                    // The total read in the switch already includes this charge, so the balance
                    // sent is the one after spending.
                    Dictionary<string, string> moneyUpdate = new Dictionary<string, string>() { { "Economy.Balance." + currencyNameForAnalytics, currencyTotalForAnalytics.ToString() } };
                    SwrveComponent.Instance.SDK.UserUpdate(moneyUpdate);
                }

                // Carat Money
                currencyTracker.TrackSpent(currencyType, adjustedCost);

                // swrveMoney
                if (SwrveComponent.Instance.IsInitialized &&
                    RuntimeManager.IsFeatureEnabled("swrveTracking"))
                {
                    // Reported per item: item is the purchase name and the currency name is the
                    // one picked in the switch.
                    SwrveComponent.Instance.SDK.Purchase(item, currencyNameForAnalytics, cost, quantity);
                }
            }
        }

		/// <summary>
		/// Lower XP bound of the level the current xp falls in, read from the level definition each
		/// time.
		/// </summary>
		public int MinXPForCurrentLevel { get { return PlayerSettingsManager.GetLevelDefFromXP(xp).MinXP;} }

		/// <summary>
		/// Level is derived from xp, so it is captured before the write and compared after;
		/// UpdateLevelBasedAttributes runs on every set even when the level stays the same, and the
		/// level user attribute is recorded only when it changes.
		/// </summary>
		public int XP {
			get { return xp; }
			set { 
				int previousLevel = Level;
				xp = value;

				UpdateLevelBasedAttributes();

				if (Level != previousLevel)
				{
					AnalyticsManager.RecordUserAttributes("level", Level.ToString());
				}
			}
		}

		/// <summary>
		/// Raises each limit to the current level's definition but never lowers it: with maxEnergy
		/// 12 and a level MaxEnergy of 10 the increment is -2 and 12 stays. It reads the active
		/// company's ace before checking unlocked decks, so at least one company must exist when it
		/// runs.
		/// </summary>
		private void UpdateLevelBasedAttributes()
		{
			PlayerLevelDef levelDef = PlayerSettingsManager.GetLevelDef(Level);

			// Don't decrease max energy below my current value
			float maxEnergyIncrement = levelDef.MaxEnergy - maxEnergy;
			if (maxEnergyIncrement > 0)
			{
                maxEnergy += maxEnergyIncrement;
			}

            float maxPvPEnergyIncrement = levelDef.MaxPvPEnergy - maxPvPEnergy;
            if (maxPvPEnergyIncrement > 0)
            {
                maxPvPEnergy += maxPvPEnergyIncrement;
            }

			// Don't decrease deck cost limit below my current value
			int deckCostIncrement = levelDef.DeckCostLimit - deckCostLimit;
			if (deckCostIncrement > 0)
			{
				deckCostLimit += deckCostIncrement;
			}

            // Don't decrease ally limit below my current value
            int allyLimitIncrement = levelDef.AllyLimit - allyLimit;
            if (allyLimitIncrement > 0)
            {
                allyLimit += allyLimitIncrement;
            }


            // Unique Id of the active company's ace, which the loop below copies into each newly
            // opened company.
            String newAceUnitId = ActiveCompanyVO.GetUnit(FaceValues.Ace).Id;
			
            // Example: decksUnlocked 2 and a level value of 4 give an increment of 2, so
            // decksUnlocked becomes 4 and the loop sets the ace of companies 2 and 3; the
            // companies.Count bound skips indices beyond the list.
            int decksUnlockedIncrement = levelDef.DecksUnlocked - decksUnlocked;

            //if the player is getting an upgrade for their ace
            if (decksUnlockedIncrement > 0)
            {
                decksUnlocked += decksUnlockedIncrement;

                //Whatever ace they had should be upgraded now
                for (int i = decksUnlocked - decksUnlockedIncrement; i < decksUnlocked && i < companies.Count; i++)
                {
                    companies[i].Deck.SetUnit(FaceValues.Ace, newAceUnitId);
                }
                            
            }

		}

		/// <summary>
		/// Applies server-supplied limits directly for each key that is present, passing the
		/// current value as the fallback of every read; unlike UpdateLevelBasedAttributes these
		/// values can lower a limit.
		/// </summary>
		public void OverrideLevelBasedAttributes(JSONObject attributeJson)
		{

			if (attributeJson.HasField("deckCostLimit"))
			{
				deckCostLimit = JSONUtils.Integer(attributeJson, "deckCostLimit", deckCostLimit);
			}
			if (attributeJson.HasField("maxEnergy"))
			{
				maxEnergy = JSONUtils.Float(attributeJson, "maxEnergy", maxEnergy);
			}
            if (attributeJson.HasField("maxPvPEnergy"))
            {
                maxPvPEnergy = JSONUtils.Float(attributeJson, "maxPvPEnergy", maxPvPEnergy);
            }
			if (attributeJson.HasField("allyLimit"))
			{
				allyLimit = JSONUtils.Integer(attributeJson, "allyLimit", allyLimit);
			}
			if (attributeJson.HasField("decksUnlocked"))
            {
                // Same ace copy as in UpdateLevelBasedAttributes: going from 1 to 3 decks sets the
                // ace of companies 1 and 2, while a decrease copies nothing but still lowers
                // decksUnlocked below.
                int newDecksUnlocked = JSONUtils.Integer(attributeJson, "decksUnlocked", decksUnlocked);
                String newAceUnitId = ActiveCompanyVO.GetUnit(FaceValues.Ace).Id;

                int decksUnlockedIncrement = newDecksUnlocked - decksUnlocked;
                //if the player is getting an upgrade for their ace
                if (decksUnlockedIncrement > 0)
                {
                    //Whatever ace they had should be upgraded now
                    for (int i = newDecksUnlocked - decksUnlockedIncrement; i < newDecksUnlocked && i < companies.Count; i++)
                    {
                        companies[i].Deck.SetUnit(FaceValues.Ace, newAceUnitId);
                    }

                }

                // Assigned after the copy loop because the loop derives its starting index from
                // the old count.
                decksUnlocked = newDecksUnlocked;
			}
		}

		/// <summary>
		/// Each energy kind updates only when both its timestamp and value keys are present, so a
		/// response with only PvE fields leaves PvP untouched. The timestamp is written before the
		/// value because the value setter immediately reads Energy, which depends on the timestamp.
		/// </summary>
		public void UpdateEnergyFromServer(JSONObject energyJson)
		{
			if (energyJson.HasField ("lastServerEnergyTimestamp")
				&& energyJson.HasField ("lastServerEnergyValue"))
			{
				// set our energy system with the data that we got back from the server
                this.LastServerEnergyTimestamp = JSONUtils.String(energyJson, "lastServerEnergyTimestamp", string.Empty);
                this.LastServerEnergyValue = JSONUtils.Float(energyJson, "lastServerEnergyValue", 0f);

                // Runs the timer step even when the value is at its maximum and the setter skipped
                // it, so the countdown listeners get a fresh value.
                this.OnEnergyTimerUpdate();
			}

			if (energyJson.HasField ("lastServerPvPEnergyTimestamp")
				&& energyJson.HasField ("lastServerPvPEnergyValue")) 
			{
				// set our pvp energy system
                this.LastServerPvPEnergyTimestamp = JSONUtils.String(energyJson, "lastServerPvPEnergyTimestamp", string.Empty);
				this.LastServerPvPEnergyValue = JSONUtils.Float(energyJson, "lastServerPvPEnergyValue", 0f);

                this.OnPvPEnergyTimerUpdate();
			}
		}

        /// <summary>
        /// Always true in this model; there is no level or progress check behind it.
        /// </summary>
        public bool IsPvPUnlocked
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true for every index, including ones past the companies list.
        /// </summary>
        public bool IsCompanyUnlocked(int companyIndex)
        {
            return true;
        }

        /// <summary>
        /// Company index i needs i + 1 opened decks, so index 2 looks for the first level whose
        /// DecksUnlocked equals 3. When no level matches exactly, the loop finishes and MaxLevel +
        /// 1 is returned.
        /// </summary>
        public int GetCompanyUnlockLevel(int companyIndex)
        {
            int decksUnlocked = companyIndex + 1;
            int level = 1;
            for (; level <= PlayerSettingsManager.MaxLevel; ++level)
            {
                if (PlayerSettingsManager.GetLevelDef(level).DecksUnlocked == decksUnlocked)
                {
                    return level;
                }
            }
            return level;
        }

		/// <summary>
		/// One more than the current level definition's MaxXP.
		/// </summary>
		public int NextLevelXP { get { return PlayerSettingsManager.GetLevelDefFromXP (xp).MaxXP +1; } }

		/// <summary>
		/// Recomputed from xp on every read; nothing caches the level.
		/// </summary>
		public int Level { get { return PlayerSettingsManager.GetLevelFromXP(xp); } }

		public string LastPlayedTimestamp { get { return lastPlayedTimestamp; } set { lastPlayedTimestamp = value; } }

		public ActionTracker ActionTracker { get { return actionTracker; } }

		#region Energy

        /// <summary>
        /// Setting it refreshes notifications, starts a timer step when the value is below
        /// MaxEnergy, and raises EnergyChangedEvent with IntEnergy, which adds regeneration since
        /// LastServerEnergyTimestamp, so the timestamp should be set first for the event to carry
        /// the right value.
        /// </summary>
        public float LastServerEnergyValue
        {
            get
            {
                return this.lastServerEnergyValue;
            }
            set
            {
                this.lastServerEnergyValue = value;
				NotificationManager.UpdateActiveNotifications();

                if (this.lastServerEnergyValue < this.MaxEnergy)
                {
                    this.OnEnergyTimerUpdate();
                }

                if (this.EnergyChangedEvent != null)
                {
                    this.EnergyChangedEvent(this.IntEnergy);
                }
            }
        }

		/// <summary>
		/// PvP twin of LastServerEnergyValue, compared with MaxPvPEnergy and reported through
		/// PvPEnergyChangedEvent as IntPvPEnergy.
		/// </summary>
		public float LastServerPvPEnergyValue
		{
			get
			{
				return this.lastServerPvPEnergyValue;
			}
			set
			{
				this.lastServerPvPEnergyValue = value;
				NotificationManager.UpdateActiveNotifications();

				if (this.lastServerPvPEnergyValue < this.MaxPvPEnergy) 
				{
					this.OnPvPEnergyTimerUpdate ();
				}

				if (this.PvPEnergyChangedEvent != null)
				{
					this.PvPEnergyChangedEvent(this.IntPvPEnergy);
				}
			}
		}

		public string LastServerEnergyTimestamp
		{
			get 
			{
				return lastServerEnergyTimestamp;
			}
			set 
			{ 
				lastServerEnergyTimestamp = value; 
			}
		}

		/// <summary>
		/// Null or empty input is stored as "0", so DateUtils.FromTimestamp always receives a
		/// value; the PvE timestamp setter above makes no such replacement.
		/// </summary>
		public string LastServerPvPEnergyTimestamp
		{
			get { 
				return lastServerPvPEnergyTimestamp; 
			}
			set 
			{
				lastServerPvPEnergyTimestamp = value; 

				if(string.IsNullOrEmpty(value))
				{
					lastServerPvPEnergyTimestamp = "0";
				}
			}
		}

		/// <summary>
		/// Seconds per energy point, read once from the EnergySystem energy_regen_seconds setting
		/// with 300 as the fallback and then cached, so later changes to the setting are not picked
		/// up by this object.
		/// </summary>
		public float EnergyRegenSeconds
		{
			get { 
				if(energyRegenSeconds < 0 ) // if we haven't grabbed the settings value yet.
				{
					energyRegenSeconds = GameSettings.GetInt("EnergySystem", "energy_regen_seconds", 300);
				}
				return energyRegenSeconds;
			}
		}

		/// <summary>
		/// Same caching as EnergyRegenSeconds, but read from the PvPSettings section.
		/// </summary>
		public float PvPEnergyRegenSeconds
		{
			get { 
				if(pvpEnergyRegenSeconds < 0 ) // if we haven't grabbed the settings value yet.
				{
					pvpEnergyRegenSeconds = GameSettings.GetInt("PvPSettings", "energy_regen_seconds", 300);
				}
				return pvpEnergyRegenSeconds ;
			}
		}

        /// <summary>
        /// Recomputes current energy on every read: server value plus elapsed seconds divided by
        /// the regen interval, capped at MaxEnergy. With a server value of 2, 450 seconds passed
        /// and a 300-second interval, regen is 1.5 and Energy is 3.5; a server timestamp later than
        /// now gives a negative lag that is clamped to zero regen.
        /// </summary>
        public float Energy
        {
            get
            {
                DateTime lastEnergyReceived = DateUtils.FromTimestamp(this.lastServerEnergyTimestamp);
                TimeSpan timeLag = ServerTimestampManager.Now.Subtract(lastEnergyReceived);
                float energyRegen = Mathf.Max(0, (float)timeLag.TotalSeconds / this.EnergyRegenSeconds);
                return Mathf.Min(this.LastServerEnergyValue + energyRegen, this.MaxEnergy);
            }
        }

		/// <summary>
		/// Same formula as Energy, using the PvP server value, timestamp, interval and cap.
		/// </summary>
		public float PvPEnergy
        {
            get
            {
                DateTime lastEnergyReceived = DateUtils.FromTimestamp(this.lastServerPvPEnergyTimestamp);
                TimeSpan timeLag = ServerTimestampManager.Now.Subtract(lastEnergyReceived);
                float energyRegen = Mathf.Max(0, (float)timeLag.TotalSeconds / this.PvPEnergyRegenSeconds);
                return Mathf.Min(this.LastServerPvPEnergyValue + energyRegen, this.MaxPvPEnergy);
            }
        }

        /// <summary>
        /// Missing energy times seconds per point: MaxEnergy 10 and Energy 3.5 give 6.5 × 300 =
        /// 1950 seconds; it is zero at full energy because Energy is capped.
        /// </summary>
        public TimeSpan TimeTillEnergyFilled
        {
            get
            {
                return TimeSpan.FromSeconds((this.MaxEnergy - this.Energy) * this.EnergyRegenSeconds);
            }
        }

		/// <summary>
		/// PvP twin of TimeTillEnergyFilled, using PvPEnergy and the PvP regen interval.
		/// </summary>
		public TimeSpan TimeTillPvPEnergyFilled
		{
			get
			{
				return TimeSpan.FromSeconds((this.MaxPvPEnergy - this.PvPEnergy) * this.PvPEnergyRegenSeconds);
			}
		}
		

        /// <summary>
        /// Whole points only: an Energy of 3.5 reads as 3.
        /// </summary>
        public int IntEnergy
        {
            get
            {
                return (int)Mathf.Floor(this.Energy);
            }
        }

		public int IntPvPEnergy
		{
			get
			{
				return (int)Mathf.Floor(this.PvPEnergy);
			}
		}
		
		/// <summary>
		/// Compares the floored value, so 9.8 of 10 energy still counts as not full.
		/// </summary>
		public bool HasMaxEnergy()
		{
			return IntEnergy >= MaxEnergy;
		}

		public bool HasMaxPvPEnergy() {
			return IntPvPEnergy >= MaxPvPEnergy;
		}

        /// <summary>
        /// Sends the spend request and then, without waiting for its callbacks, refreshes
        /// notifications and runs the matching timer step; this method itself does not change the
        /// stored energy value.
        /// </summary>
        public void SpendEnergy(EnergyTypes energyType, int energyAmt, System.Action<JSONObject> success, System.Action<string> failure)
        {
            EnergySystemAPI.Instance.SpendEnergy(energyType, energyAmt, success, failure);
			NotificationManager.UpdateActiveNotifications();

			switch (energyType)
			{
				case EnergyTypes.PvE:
					this.OnEnergyTimerUpdate();
					break;
				case EnergyTypes.PvP:
					this.OnPvPEnergyTimerUpdate();
					break;
			}
        }

		/// <summary>
		/// Also acts before the request completes: for PvE it raises EnergyChangedEvent with the
		/// current, not yet replenished value, and for PvP it raises nothing.
		/// </summary>
		public void ReplenishEnergy(EnergyTypes energyType, System.Action<JSONObject> success, System.Action<string> failure)
		{
			EnergySystemAPI.Instance.ReplenishEnergy(energyType, success, failure);
			NotificationManager.UpdateActiveNotifications();

			switch (energyType)
			{
				case EnergyTypes.PvE:
					if (EnergyChangedEvent != null)
					{
						this.EnergyChangedEvent(this.IntEnergy);
					}
					break;
				case EnergyTypes.PvP:
					break;
			}
		}
		
		/// <summary>
		/// Starts the timer steps only for energies below their maximum; Initialize and Deserialize
		/// call it after the energy fields are in place.
		/// </summary>
		private void InitEnergySystem() {
            if (!HasMaxEnergy())
            {
                OnEnergyTimerUpdate();
            }

            if (!HasMaxPvPEnergy())
            {
                OnPvPEnergyTimerUpdate();
            }
		}
		
		/// <summary>
		/// One step of a self-repeating loop: it raises EnergyChangedEvent when at least one regen
		/// interval has passed since the server timestamp and the floored energy differs from the
		/// last reported value, then raises EnergyTimerChangedEvent with the seconds to the next
		/// point and schedules itself again after one second. Once started it keeps rescheduling,
		/// even at full energy.
		/// </summary>
		private void OnEnergyTimerUpdate() {
            DateTime LastServerEnergyTime = DateUtils.FromTimestamp(this.LastServerEnergyTimestamp);
            int currentEnergy = this.IntEnergy;

            float regenTimer = (float)(ServerTimestampManager.Now.Subtract(LastServerEnergyTime).TotalSeconds);
            if (regenTimer >= this.EnergyRegenSeconds)
            {
                if (lastEnergyChangedEventEnergy != currentEnergy)
                {
					NotificationManager.UpdateActiveNotifications();

                    if (this.EnergyChangedEvent != null)
                    {
                        this.EnergyChangedEvent(currentEnergy);
                    }
                }
            }

            // Fractional part of the current energy: for energy of 1 or more, x % floor(x) equals
            // x minus its floor, e.g. 3.4 % 3 = 0.4; below 1 the value itself is already the
            // fraction.
            float currentEnergyFloat = this.Energy;
            float leastEnergy = (int)currentEnergyFloat;
            float decimalEnergy = 0;
            if (leastEnergy > 0)
            {
                decimalEnergy = currentEnergyFloat % leastEnergy;
            }
            else
            {
                decimalEnergy = currentEnergyFloat;
            }

			// Seconds left until the next whole point: with a 300-second interval and 0.4 of a
			// point accrued, 300 × (1 − 0.4) = 180.
			int seconds = (int)( EnergyRegenSeconds * ( 1 - decimalEnergy));

            if (EnergyTimerChangedEvent != null)
            {
                EnergyTimerChangedEvent(seconds);
            }

			// Remembered so the next step raises EnergyChangedEvent only when a new whole point
			// appears.
			lastEnergyChangedEventEnergy = currentEnergy;
			
			
			// Reschedules this same method, which keeps the countdown events flowing once per
			// second.
			DelayedCallController.DelayCall (1f, OnEnergyTimerUpdate);
		}

		/// <summary>
		/// PvP twin of OnEnergyTimerUpdate, using the PvP timestamp, interval, events and last
		/// reported value.
		/// </summary>
		private void OnPvPEnergyTimerUpdate() {
            DateTime LastServerPvPEnergyTime = DateUtils.FromTimestamp(this.LastServerPvPEnergyTimestamp);
            int currentPvPEnergy = this.IntPvPEnergy;

            float regenTimer = (float)(ServerTimestampManager.Now.Subtract(LastServerPvPEnergyTime).TotalSeconds);
            if (regenTimer >= this.PvPEnergyRegenSeconds)
            {
				currentPvPEnergy = this.IntPvPEnergy;

                if (lastPvPEnergyChangedEventEnergy != currentPvPEnergy)
                {
					NotificationManager.UpdateActiveNotifications();

                    if (this.PvPEnergyChangedEvent != null)
                    {
                        this.PvPEnergyChangedEvent(currentPvPEnergy);
                    }
                }
            }

            float currentPvPEnergyFloat = this.PvPEnergy;
            float leastEnergy = (int)currentPvPEnergyFloat;
            float decimalEnergy = 0;
            if (leastEnergy > 0)
            {
                decimalEnergy = currentPvPEnergyFloat % leastEnergy;
            }
            else
            {
                decimalEnergy = currentPvPEnergyFloat;
            }

			// Same countdown as the PvE step: a 300-second PvP interval with 0.25 accrued gives
			// 225 seconds.
			int seconds = (int)(PvPEnergyRegenSeconds * ( 1 - decimalEnergy));

            if (PvPEnergyTimerChangedEvent != null)
            {
                PvPEnergyTimerChangedEvent(seconds);
            }

			lastPvPEnergyChangedEventEnergy = currentPvPEnergy;
				
				
			DelayedCallController.DelayCall (1f, OnPvPEnergyTimerUpdate);
		}

		/// <summary>
		/// Device UTC time, unlike ServerTimestampManager.Now, which all the energy math in this
		/// class uses.
		/// </summary>
		private DateTime GetLocalTimeStamp()
		{
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Caps are stored as floats but exposed truncated, so a stored 12.7 reads as 12.
		/// </summary>
		public int MaxEnergy { get { return (int)maxEnergy; } }
        public int MaxPvPEnergy { get { return (int)maxPvPEnergy; } }
		public int DeckCostLimit { get { return deckCostLimit; }}
		public int AllyLimit { get { return allyLimit; } }
		public int DecksUnlocked { get { return decksUnlocked; } }
		#endregion

		#region Inventory

		/// <summary>
		/// The setter stores any value with no range check; ValidateInventoryCount compares the
		/// unit count with it.
		/// </summary>
		public int InventoryLimit
		{
			get { return inventoryLimit; } set { inventoryLimit = value; }
		}

		#endregion

		#region Battle Animation Speed

		public int BattleAnimationSpeedIndex
		{
			get { return battleAnimationSpeedIndex; }
			set { battleAnimationSpeedIndex = value; }
		}

		#endregion

        // Non-Save Properties
        public FortressVO FortressVO
        {
            get
            {
                return fortressVO;
            }
            set
            {
                fortressVO = value;
            }
        }

        /// <summary>
        /// Read-only here; SetUserStatus is the only writer.
        /// </summary>
        public string UserStatus
        {
            get
            {
                return userStatus;
            }
        }

        public bool IsCheater
        {
            get
            {
                return userStatus == USER_STATUS_CHEATER;
            }
        }

        public bool IsBanned
        {
            get
            {
                return userStatus == USER_STATUS_BANNED;
            }
        }

		#region Methods

		/// <summary>
		/// Builds a new profile from defaults. xp is written to the field, bypassing the XP setter,
		/// so level limits are applied only by the OnPostDeserialize call at the end.
		/// </summary>
		public void Initialize(PlayerDefaultsDef defaults){
			this.xp = defaults.XP;
			this.inventoryLimit = defaults.InventoryLimit;
            this.currentVersion = BLOB_VERSION;

            // Energy starts at the current MaxEnergy with the server's present time as the
            // reference point, so regeneration counts from profile creation.
            this.LastServerEnergyValue = MaxEnergy;
			this.LastServerEnergyTimestamp = ServerTimestampManager.NowTimestamp.ToString ();
            this.InitEnergySystem();

			this.LastPlayedTimestamp = ServerTimestampManager.ServerTimestamp.ToString();

            //create empty unit
            inventory.AddUnit(PlayerSettingsManager.GetSetting("empty_unit_id"), EMPTY_UNIT_UNIQUE_ID);

            //Pick a random deck from the list of available player decks and set the first company to this deck
            List<PlayerCompanyDef> AvailableCompanies = defaults.AvailablePlayerCompanies;

            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count − 1 can be chosen; the defaults must list at least one company.
            PlayerCompanyDef availablePlayerCompany = AvailableCompanies[UnityEngine.Random.Range(0, AvailableCompanies.Count)];

            //Override first company with the chosen company.
            this.OverrideCompany(availablePlayerCompany, 0);

            //Make the other companies with the same ace and empty units
            for (int i = 1; i < Poker.Shared.DataModel.PlayerModel.DECK_COUNT; ++i)
            {
                // Companies 1 to DECK_COUNT − 1 reuse the chosen company's ace entry;
                // AddEmptyCompany finds that unit in the inventory, where OverrideCompany has just
                // placed it.
                AddEmptyCompany(availablePlayerCompany.GetEntry(FaceValues.Ace.ToString()), availablePlayerCompany.GetEntry("Commander"),i);
            }
            

            if (companies.Count > 0)
            {
                PlayerUnitVO unit = companies[0].GetUnit(FaceValues.Ace);

                if (unit != null)
                {
                    // Takes the ace's unit definition id, the same value UpdateLeaderUnitId would
                    // store.
                    this.activeLeaderUnitId = companies[0].GetUnit(FaceValues.Ace).UnitId;
                }
            }

            // Applies level limits from the fresh xp and refreshes notifications and retroactive
            // achievements.
            OnPostDeserialize();
		}

		/// <summary>
		/// A count equal to the limit passes: 30 units with a limit of 30 is valid, 31 is not.
		/// </summary>
		public bool ValidateInventoryCount () {
			return (this.inventory.UnitCount <= this.inventoryLimit);
		}

		/// <summary>
		/// Collects every company whose Cost is strictly above DeckCostLimit; an empty list means
		/// all decks fit.
		/// </summary>
		public List<PlayerCompanyVO> GetAllCompaniesOverCost()
		{
            List<PlayerCompanyVO> overCostCompanies = new List<PlayerCompanyVO>();
            foreach (PlayerCompanyVO company in companies)
            {
                if (company.Cost > this.DeckCostLimit)
                {
                    overCostCompanies.Add(company);
                }
            }
            return overCostCompanies;
		}

        public bool ValidateAllCompanyCosts()
        {
            return GetAllCompaniesOverCost().Count == 0;
        }

        /// <summary>
        /// No cached fortress counts as valid; otherwise GetFortress, given null callbacks,
        /// regenerates and returns the cached fortress for the cost check.
        /// </summary>
        public bool ValidateFortressCost()
        {
            if (this.fortressVO == null)
            {
                return true;
            }
            return !this.GetFortress(null, null).HasExceededCostLimit();
        }

        /// <summary>
        /// Returns the first company index whose Cost exceeds DeckCostLimit, or -1 when every
        /// company fits.
        /// </summary>
        public int GetFirstCompanyIndexOverCost()
        {
            for (int c = 0; c < companies.Count; c++)
            {
                PlayerCompanyVO company = companies[c];
                if (company.Cost > this.DeckCostLimit)
                {
                    return c;
                }
            }
            return -1;
        }

        public bool ValidateActiveCompanyCost()
        {
            return this.ActiveCompanyVO.Cost <= this.DeckCostLimit;
        }

		/// <summary>
		/// An index outside the companies list is logged and treated as invalid.
		/// </summary>
		public bool ValidateCompanyCost(int index)
		{
			if (index >= 0 && index < companies.Count)
			{
				return companies[index].Cost <= this.DeckCostLimit;
			} else {
				Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "index: " + index + " is out of range");
			}
			return false;
		}

		/// <summary>
		/// Replaces the deck at companyIndex, or appends a new company when the index is out of
		/// range, with units matching companyDef, and makes that company active. Units are resolved
		/// into a temporary deck first, so a missing entry returns false before company.Deck is
		/// changed, though by then the company may already be appended and active and new units may
		/// sit in the inventory.
		/// </summary>
		public bool OverrideCompany(PlayerCompanyDef companyDef, int companyIndex) 
		{
			if( !companyDef.IsValid() ){
                Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "Trying to override company with invalid data");
				return false;
			}

            PlayerCompanyVO company;
            if (companyIndex >= 0 && companyIndex < this.companies.Count)
            {
                company = companies[companyIndex];
                activeCompanyIndex = companyIndex;
            }
            else
            {
                company = new PlayerCompanyVO();
                this.companies.Add(company);
                activeCompanyIndex = this.companies.Count - 1;
            }
 
            PlayerDeckVO deck = new PlayerDeckVO();

            // Every face value except Joker needs an entry in the company definition.
            foreach (FaceValues faceValue in EnumUtils.GetValues<FaceValues>())
            {
                if (faceValue == FaceValues.Joker)
                {
                    continue;
                }

				PlayerCompanyEntryDef entry = companyDef.GetEntry (faceValue.ToString());
				
				if(entry == null ){
					Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "Test company is missing an entry for: " + faceValue.ToString());
					return false;
				}

                bool foundUnit = false;
                // Reuses an inventory unit with the same definition id and level that this deck
                // has not claimed yet, so two faces asking for the same unit get two distinct
                // copies.
                PlayerUnitVO.List units = this.inventory.GetUnits(entry.UnitId, entry.Level);
                foreach (PlayerUnitVO unit in units)
                {
                    if (deck.HasUnit(unit.Id))
                    {
                        continue;
                    }
                    deck.SetUnit((int)faceValue, unit.Id);
                    foundUnit = true;
                    break;
                }

                // No free copy exists, so a new unit is created and then raised to the entry's
                // level.
                if (!foundUnit)
                {
                    string id = AddUnit(entry.UnitId);
                    deck.SetUnit((int)faceValue, id);

					//Increment level for test companies
					PlayerUnitVO unit = this.inventory.GetUnit(id);
					unit.SetLevel(entry.Level);
                }
			}


			// Second pass copies the finished deck into the company and marks each unit's info as
			// viewed, which keeps these units out of GetNewUnitCount.
			foreach (FaceValues faceValue in EnumUtils.GetValues<FaceValues>())
            {
                if (faceValue == FaceValues.Joker)
                {
                    continue;
                }

                string unitId = deck.GetUnitId(faceValue);
                company.Deck.SetUnit((int) faceValue, unitId);

                inventory.UnitHistoryVO.MarkUnitInfoViewed(this.inventory.GetUnit(unitId).UnitId);

                Core.Logger.Log(LOG_CATEGORY, "Overriding " + faceValue.ToString() + " with " + this.inventory.GetUnit(unitId).UnitId);
			}

            return true;
		}

        /// <summary>
        /// Fills or appends a company whose ace is the first inventory unit matching aceEntry's id
        /// and level and whose other faces hold the shared placeholder unit; activeCompanyIndex is
        /// left unchanged. When no matching unit exists, an error is logged.
        /// </summary>
        private void AddEmptyCompany(PlayerCompanyEntryDef aceEntry, PlayerCompanyEntryDef commanderEntry, int companyIndex) 
		{
            PlayerCompanyVO company;
            if (companyIndex >= 0 && companyIndex < this.companies.Count)
            {
                company = companies[companyIndex];
            }
            else
            {
                company = new PlayerCompanyVO();
                this.companies.Add(company);
            }

			PlayerUnitVO.List units = this.inventory.GetUnits( aceEntry.UnitId, aceEntry.Level );
			if( units.Count == 0 ){
				Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "There is no unit with id: " + aceEntry.UnitId + " in the player's inventory.");
			}

            //Set the ace 
            company.Deck.SetUnit((int)FaceValues.Ace, units[0].Id);

            //skip the joker and ace
            var faceValues = new List<FaceValues>();
            faceValues.Add(FaceValues.Ace);
            faceValues.Add(FaceValues.Joker);


            //then do the rest
            foreach (FaceValues faceValue in EnumUtils.GetValues<FaceValues>(faceValues))
            {
                company.Deck.SetUnit((int)faceValue, EMPTY_UNIT_UNIQUE_ID);
            }

        }

		/// <summary>
		/// Creates one unit per entry, sorts them by Attack from high to low and assigns them to
		/// companies[0] from Ace down to Two; it needs at least 13 entries or the indexing throws,
		/// and any extra units stay in the inventory unassigned.
		/// </summary>
		public void AddTestDeck(List<KeyValuePair<string, float>> deckUnits, bool setMaxLevel)
		{
			// generate the units first and then assign them to the deck in order
			List<PlayerUnitVO> tempDeck = new List<PlayerUnitVO>();
			foreach(KeyValuePair<string, float> unitKv in deckUnits)
			{
				int unitLevel = 1;
				PlayerUnitDef unitDef = UnitManager.GetPlayerUnitDef(unitKv.Key);
				if(setMaxLevel)
				{
					unitLevel = unitDef.MaxLevel;
				}
				else
				{
					// The float is a fraction of MaxLevel: MaxLevel 40 with 0.5 gives 20, 1.7 is
					// capped at 40, and 0 is raised to 1; the cast then truncates.
					unitLevel = (int)Math.Max(1, Math.Min(unitDef.MaxLevel * unitKv.Value, unitDef.MaxLevel));
				}
				string unitId = AddUnit(unitKv.Key, unitLevel);
				tempDeck.Add(inventory.GetUnit(unitId));
			}

			// List.Sort is not stable, so units with equal Attack may land in either order.
			tempDeck.Sort((PlayerUnitVO a, PlayerUnitVO b) =>
			{
				return (a.Attack > b.Attack ? -1 : a.Attack < b.Attack ? 1 : 0);
			});

			PlayerCompanyVO company = companies[0];
            company.Deck.SetUnit((int)FaceValues.Ace, tempDeck[0].Id);
            company.Deck.SetUnit((int)FaceValues.King, tempDeck[1].Id);
            company.Deck.SetUnit((int)FaceValues.Queen, tempDeck[2].Id);
            company.Deck.SetUnit((int)FaceValues.Jack, tempDeck[3].Id);
            company.Deck.SetUnit((int)FaceValues.Ten, tempDeck[4].Id);
            company.Deck.SetUnit((int)FaceValues.Nine, tempDeck[5].Id);
            company.Deck.SetUnit((int)FaceValues.Eight, tempDeck[6].Id);
            company.Deck.SetUnit((int)FaceValues.Seven, tempDeck[7].Id);
            company.Deck.SetUnit((int)FaceValues.Six, tempDeck[8].Id);
            company.Deck.SetUnit((int)FaceValues.Five, tempDeck[9].Id);
            company.Deck.SetUnit((int)FaceValues.Four, tempDeck[10].Id);
            company.Deck.SetUnit((int)FaceValues.Three, tempDeck[11].Id);
            company.Deck.SetUnit((int)FaceValues.Two, tempDeck[12].Id);
		}

		/// <summary>
		/// Same deck layout as the other overload; with setMaxLevel each unit gets a third of its
		/// MaxLevel by integer division (40 gives 13), otherwise level 1.
		/// </summary>
		public void AddTestDeck(string[] deckUnits, bool setMaxLevel) 
		{
			// Generate the units first, then assign them to the deck in order
			List<PlayerUnitVO> tempDeck = new List<PlayerUnitVO>();
			foreach (string unitId in deckUnits)
			{
				int unitLevel = 1;

				if (setMaxLevel)
				{
					PlayerUnitDef unitDef = UnitManager.GetPlayerUnitDef(unitId);

					unitLevel = (int)(unitDef.MaxLevel / 3);
				}
				
				string uniqueUnitId = AddUnit(unitId, unitLevel);
				tempDeck.Add(inventory.GetUnit(uniqueUnitId));
			}

			tempDeck.Sort((PlayerUnitVO a, PlayerUnitVO b) =>
		  	{
		    	return ( a.Attack > b.Attack ? -1 : a.Attack < b.Attack ? 1 : 0);
		  	});

            PlayerCompanyVO company = companies[0];
            company.Deck.SetUnit((int)FaceValues.Ace, tempDeck[0].Id);
            company.Deck.SetUnit((int)FaceValues.King, tempDeck[1].Id);
            company.Deck.SetUnit((int)FaceValues.Queen, tempDeck[2].Id);
            company.Deck.SetUnit((int)FaceValues.Jack, tempDeck[3].Id);
            company.Deck.SetUnit((int)FaceValues.Ten, tempDeck[4].Id);
            company.Deck.SetUnit((int)FaceValues.Nine, tempDeck[5].Id);
            company.Deck.SetUnit((int)FaceValues.Eight, tempDeck[6].Id);
            company.Deck.SetUnit((int)FaceValues.Seven, tempDeck[7].Id);
            company.Deck.SetUnit((int)FaceValues.Six, tempDeck[8].Id);
            company.Deck.SetUnit((int)FaceValues.Five, tempDeck[9].Id);
            company.Deck.SetUnit((int)FaceValues.Four, tempDeck[10].Id);
            company.Deck.SetUnit((int)FaceValues.Three, tempDeck[11].Id);
            company.Deck.SetUnit((int)FaceValues.Two, tempDeck[12].Id);
		}
		
        /// <summary>
        /// Drops definitions without an AssetKey and the empty unit, walking backward so RemoveAt
        /// does not skip the element after each removal, then adds count units picked uniformly,
        /// with repeats allowed.
        /// </summary>
        public void AddRandomUnits(int count)
        {
            List<PlayerUnitDef> units = UnitManager.GetPlayerUnitDefs();
			string emptyUnitId = PlayerSettingsManager.GetSetting("empty_unit_id");
			
			for(int i = units.Count - 1; i >= 0; i-- )
			{
				if(string.IsNullOrEmpty(units[i].AssetKey) || units[i].Id == emptyUnitId)
				{
					units.RemoveAt(i);
				}
			}
			
            for (int i = 0; i < count; i++)
            {
                this.AddUnit(units[UnityEngine.Random.Range(0, units.Count)].Id);
            }
        }

		/// <summary>
		/// Adds one unit per eligible definition; a null restrictToClasses allows every UnitClass,
		/// otherwise the class must match one listed string exactly.
		/// </summary>
		public void AddAllUnits( List<string> restrictToClasses = null )
		{
			List<PlayerUnitDef> units = UnitManager.GetPlayerUnitDefs();
			string emptyUnitId = PlayerSettingsManager.GetSetting("empty_unit_id");

			for(int i = 0; i < units.Count; i++)
			{
				if( string.IsNullOrEmpty(units[i].AssetKey) ){
					continue;
				}

				if( units[i].Id == emptyUnitId ){
					continue;
				}

				if( restrictToClasses != null && !restrictToClasses.Exists(delegate (string x) { return x == units[i].UnitClass; }) ){
					continue;
				}
							
				this.AddUnit(units[i].Id);
			}
		}
						
		/// <summary>
		/// Returns the unique id the inventory reports for the new copy; that id, not unitId, is
		/// what decks store.
		/// </summary>
		public string AddUnit( string unitId )
        {
            return this.inventory.AddUnit(unitId, string.Empty);
        }

        /// <summary>
        /// Creates the copy and then sets its level; the returned unique id is the one GetUnit
        /// resolves.
        /// </summary>
        public string AddUnit(string unitId, int level)
        {
            string id = this.inventory.AddUnit(unitId, string.Empty);
            PlayerUnitVO unit = this.inventory.GetUnit(id);
            unit.SetLevel(level);
            return id;
        }

		/// <summary>
		/// Lists units that no company references, checking GetUnitIndex on every company for each
		/// unit; the placeholder unit also appears here whenever no deck uses it.
		/// </summary>
		public PlayerUnitVO.List GetAllUnitsNotInADeck()
		{
			PlayerUnitVO.List list = new PlayerUnitVO.List();

			foreach( PlayerUnitVO unitVO in this.inventory.Units.Values ){
				bool exists = false;
				foreach( PlayerCompanyVO companyVO in companies ){
					if( companyVO.GetUnitIndex( unitVO ) != -1 ){
						exists = true;
						break;
					}
				}
				if( !exists ){
					list.Add( unitVO );
				}
			}

			return list;
		}

        /// <summary>
        /// Serializes Instance rather than a chosen object and returns "{}" when Instance is null.
        /// </summary>
        public static string Serialize()
        {
            if (Instance == null)
            {
                Core.Logger.Log("No instance to serialize");
				return "{}";
            }

            return Core.JSON.JSONSerializer.Serialize(Instance);
        }

        /// <summary>
        /// Fills the existing Instance in place. A version mismatch rejects the blob only in the
        /// Local environment, returning false before energy timers start; elsewhere an older blob
        /// is kept as loaded. It does not call OnPostDeserialize.
        /// </summary>
        public static bool Deserialize(JSONObject json)
        {
            Core.JSON.JSONSerializer.Deserialize(json, Instance);

            if (Instance.currentVersion != BLOB_VERSION && Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Local)
            {
                Core.Logger.LogWarning(PlayerModel.LOG_CATEGORY, "The user's version is: " + Instance.currentVersion + " and the current version is: "
                    + PlayerModel.BLOB_VERSION + ". Creating new blob.");

                return false;
            }
            
            Instance.InitEnergySystem();

			// Lets audio listeners pick up the music and sound flags that were just loaded.
			AudioSettingChanged();

            return true;
        }

        /// <summary>
        /// Accepts any string; only the two status constants change IsCheater or IsBanned.
        /// </summary>
        public void SetUserStatus(string status)
        {
            userStatus = status;
        }

        /// <summary>
        /// Points the fixed placeholder unit at the configured empty unit definition, so a changed
        /// setting reaches saved decks, then reapplies level limits and refreshes notifications and
        /// retroactive achievements.
        /// </summary>
        public void OnPostDeserialize()
        {
            //Move any games using the empty unit to the correct empty unit
            PlayerUnitVO emptyUnit = this.inventory.GetUnit(EMPTY_UNIT_UNIQUE_ID);
            if (emptyUnit != null && emptyUnit.UnitId != PlayerSettingsManager.GetSetting("empty_unit_id"))
            {
                emptyUnit.ChangeUnit(PlayerSettingsManager.GetSetting("empty_unit_id"));
            }
            
            UpdateLevelBasedAttributes();

            NotificationManager.UpdateActiveNotifications();

			AchievementManager.UpdateRetroactiveAchievements();
        }

		public PlayerInventoryVO Inventory {
			get {
				return inventory;
			}
		}

		/// <summary>
		/// Grants the items in bundle order through GrantPurchasedBundleItem.
		/// </summary>
		public void GrantPurchasedBundle(Bundle bundle)
		{
			foreach(Bundle.BundleItem bi in bundle.BundleItems)
			{
				GrantPurchasedBundleItem(bi);
			}
		}
		
		/// <summary>
		/// Only PremiumCurrency and InitialChipDelta item types grant anything, through AddCurrency
		/// so analytics are sent; every other type is ignored without a log.
		/// </summary>
		private void GrantPurchasedBundleItem(Bundle.BundleItem bundleItem)
		{
			switch(bundleItem.Item.Type)
			{
				case "PremiumCurrency":
				{
					AddCurrency(PlayerModel.CurrencyTypes.Premium, bundleItem.Quantity);
					break;
				}
				case "InitialChipDelta":
				{
					AddCurrency(PlayerModel.CurrencyTypes.ChipDelta, bundleItem.Quantity);
					break;
				}
			}
		}

		/// <summary>
		/// Hands the save to StorageAPI along with the critical flag; this method does not
		/// serialize anything itself.
		/// </summary>
		public void Save( Action<JSONObject> successCallback, bool critical = true ){
			StorageAPI.Instance.SaveUserData(successCallback, critical);
		}

        /// <summary>
        /// Linear search by set id. With createNew true, the default, a missing entry is created
        /// and added, so even read-only callers such as IsMissionAvailable add entries to the saved
        /// list; pass false to get null instead.
        /// </summary>
        public MissionSetProgression GetMissionSetProgression(string missionSetId, bool createNew = true)
        {
            foreach (MissionSetProgression mission in missionSetProgressions)
            {
                if (mission.MissionSetId == missionSetId)
                {
                    return mission;
                }
            }

            if (!createNew) return null;

            MissionSetProgression newMission = new MissionSetProgression();
            newMission.MissionSetId = missionSetId;
            missionSetProgressions.Add(newMission);
            return newMission;
        }

        /// <summary>
        /// Unknown mission ids are logged and ignored, and sets already fully complete are left as
        /// they are.
        /// </summary>
        public void MarkMissionAttempted(string missionId)
        {
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);

            if (missionDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate a mission def for mission id " + missionId);
                return;
            }

            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);

            if (missionSetProgression.AllMissionsComplete)
            {
                //Do nothing because we've already beaten this battlefield
                return; 
            }

            //If there's no list, just create a list and being it with the current mission
            if (missionSetProgression.AttemptedMissions == null)
            {
                // Arrays grow by one copy per new id, so an id is never stored twice: [m1] plus m2
                // becomes [m1, m2], and a second m2 changes nothing.
                missionSetProgression.AttemptedMissions = new string[] { missionId };
            }
            //If the the currently submitted complete missoin id is NOT present within our list of completed missions
            else if (Array.IndexOf(missionSetProgression.AttemptedMissions, missionId) == -1)
            {
                //Now set the value within our list !
                //Add the most recently completed missionId to our missionSetProgression
                string[] newList = new string[missionSetProgression.AttemptedMissions.Length + 1];
                missionSetProgression.AttemptedMissions.CopyTo(newList, 0);
                //We'll then set the latest item in that list as the missionId passed into this method
                newList[newList.Length - 1] = missionId;

                //...set the actual var within our missionSetProgression.
                missionSetProgression.AttemptedMissions = newList;
            }
        }

        /// <summary>
        /// A mission is new when its set is open, the set is not fully complete, the mission itself
        /// is available and it has not been attempted.
        /// </summary>
        public bool IsMissionNew(string missionId)
        {
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);
            if (missionDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate mission def for new test with id " + missionId);
                return false;
            }

            if (!IsMissionSetAvailable(missionDef.MissionSetId))
            {
                return false;
            }

            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
            if (missionSetProgression.AllMissionsComplete)
            {
                return false;
            }

            return (IsMissionAvailable(missionId) && (missionSetProgression.AttemptedMissions == null || Array.IndexOf(missionSetProgression.AttemptedMissions, missionId) == -1));
        }

        /// <summary>
        /// Searches every set's completed list, not just the mission's own set, and needs no
        /// mission definition lookup.
        /// </summary>
        public bool IsMissionComplete(string missionId)
        {
            //find a missonSetProgression entry that has the passed in missionId in the completed missions, and return true
            foreach (MissionSetProgression missionSetProgression in this.missionSetProgressions)
            {
                if (missionSetProgression.CompletedMissions != null)
                {
                    int idx = Array.IndexOf(missionSetProgression.CompletedMissions, missionId);
                    if (idx != -1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

		
        /// <summary>
        /// Records completion only when the mission's set definition exists, appending each id
        /// once, and reruns UpdateState so AllMissionsComplete follows; a repeated id changes
        /// nothing and skips UpdateState.
        /// </summary>
        public void MarkMissionComplete(string missionId)
        {
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);

            if (MissionManager.FindMissionSetDef(missionDef.MissionSetId) != null)
			{
                MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
				if (missionSetProgression.CompletedMissions == null)
				{
					Core.Logger.Log(LOG_CATEGORY, "Marking mission complete");
                    missionSetProgression.CompletedMissions = new string[] { missionId };
                    missionSetProgression.UpdateState();
				} 
                else if (Array.IndexOf (missionSetProgression.CompletedMissions, missionId) == -1)
				{
					Core.Logger.Log(LOG_CATEGORY, "Marking mission complete");
					//Add the most recently completed missionId to our missionSetProgression
					string[] newList = new string[missionSetProgression.CompletedMissions.Length + 1];
                    missionSetProgression.CompletedMissions.CopyTo(newList, 0);
					//We'll then set the latest item in that list as the missionId passed into this method
					newList[newList.Length-1] = missionId;
					
					//...set the actual var within our missionSetProgression.
                    missionSetProgression.CompletedMissions = newList;
                    missionSetProgression.UpdateState();
				}
			}
        }

        /// <summary>
        /// Creates the progression entry if it is missing, in which case the flag reads false.
        /// </summary>
        public bool AllMissionsComplete(MissionSetDef missionSetDef)
        {
            MissionSetProgression progression = GetMissionSetProgression(missionSetDef.Id);
            return progression.AllMissionsComplete;
        }

        /// <summary>
        /// Adds chipDelta to the mission's stored chips and clamps the result to 0..requiredChips:
        /// 3 plus 4 with 5 required stores 5, and 3 minus 10 stores 0. When no entry exists yet, a
        /// new one holds the clamped delta alone.
        /// </summary>
        public void UpdateChipMasteryData(string missionId, int chipDelta, int requiredChips)
        {
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);
            if (MissionManager.FindMissionSetDef(missionDef.MissionSetId) != null)
            {
                MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
                if (missionSetProgression == null)
                {
                    return;
                }

                for (int i = 0; i < missionSetProgression.ChipMasteryData.Count; i++)
                {
                    if (missionSetProgression.ChipMasteryData[i] != null && missionSetProgression.ChipMasteryData[i].MissionId == missionId)
                    {
                        int currentChipValue = missionSetProgression.ChipMasteryData[i].Chips;
                        missionSetProgression.ChipMasteryData[i].Chips = Math.Max(0, Math.Min(currentChipValue + chipDelta, requiredChips));
                        return;
                    }
                }

				MissionSetProgression.ChipMasteryDataEntry entry = new MissionSetProgression.ChipMasteryDataEntry(missionId, Math.Max(0, Math.Min(chipDelta, requiredChips)));
                missionSetProgression.ChipMasteryData.Add(entry);
            }
        }

        /// <summary>
        /// Returns 0 while the chipMastery feature is off, and also when the set definition or the
        /// mission's entry is missing.
        /// </summary>
        public int GetChipMasterChipCount(string missionId)
        {
            if (!RuntimeManager.IsFeatureEnabled("chipMastery")) return 0;

            MissionDef missionDef = MissionManager.FindMissionDef(missionId);
            if (MissionManager.FindMissionSetDef(missionDef.MissionSetId) != null)
            {
                MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
                if (missionSetProgression != null)
                {


                    for (int i = 0; i < missionSetProgression.ChipMasteryData.Count; i++)
                    {
                        if (missionSetProgression.ChipMasteryData[i] != null && missionSetProgression.ChipMasteryData[i].MissionId == missionId)
                        {
                            return missionSetProgression.ChipMasteryData[i].Chips;
                        }
                    }
                }
            }

            return 0;

        }

        /// <summary>
        /// Defeated means available, attempted and completed; this lookup creates a progression
        /// entry when none exists.
        /// </summary>
        public bool HasBeatenBattlefield(string missionId)
        {
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);
            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
            if (missionSetProgression == null) return false;

            return missionSetProgression.IsMissionDefeated(missionId);
        }

        /// <summary>
        /// Delegates to the progression of the mission's set, creating that entry if needed.
        /// </summary>
        public bool IsMissionAvailable(string missionId)
        {
            //Get the missionDef corresponding to the missionId passed in
            MissionDef missionDef = MissionManager.FindMissionDef(missionId);
            //Get the missionSetDef corresponding to the missionSetId contained within the missionDef
            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId);
            //Return the response when missionDef declares an availablity for the passed in missionSetProgression
            return missionSetProgression.IsMissionAvailable(missionId);
        }

        /// <summary>
        /// A set is open when the debug flag is on, when it has no dependency, or when its
        /// dependency set has a progression entry already marked all complete; that lookup never
        /// creates an entry.
        /// </summary>
        public bool IsMissionSetAvailable(string missionSetId)
        {
            if (MissionManager.DEBUG_EnableAllMissions)
            {
                return true;
            }

            MissionSetDef missionSetDef = MissionManager.FindMissionSetDef(missionSetId);

            if (string.IsNullOrEmpty(missionSetDef.DependencyId))
            {
                return true;
            }

            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionSetDef.DependencyId, false);

            if (missionSetProgression == null)
            {
                return false;
            }

            return missionSetProgression.AllMissionsComplete;
        }

        /// <summary>
        /// Reads without creating an entry, so a set never touched reports false.
        /// </summary>
        public bool IsMissionSetComplete(string missionSetId)
        {
            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionSetId, false);
            if (missionSetProgression == null)
            {
                return false;
            }
            return missionSetProgression.AllMissionsComplete;
        }

        /// <summary>
        /// Unlike IsMissionNew, this skips the set availability check, does not create a
        /// progression entry and returns false when none exists yet.
        /// </summary>
        public bool IsNewMission(MissionDef missionDef)
        {
            MissionSetProgression missionSetProgression = GetMissionSetProgression(missionDef.MissionSetId, false);
            if (missionSetProgression == null)
            {
                return false;
            }

            return missionSetProgression.IsMissionNew(missionDef.Id);
        }

        /// <summary>
        /// Scans normal sets from last to first and each set's missions from last to first,
        /// returning the furthest available mission in the furthest open set; with the last set
        /// locked and the first two missions of the set before it available, the second of those is
        /// returned. With nothing found it falls back to the last mission of the last set, or null
        /// when there are no sets or that set has no missions.
        /// </summary>
        public MissionDef GetNextAvailableMissionDef()
        {
            List<MissionSetDef> missionSets = MissionManager.GetMissionSets(MissionSetDef.MissionSetTypes.Normal);
            
            for (int i = missionSets.Count - 1; i >= 0; i--)
            {
                MissionSetDef missionSet = missionSets[i];
                if (!IsMissionSetAvailable(missionSet.Id))
                {
                    continue;
                }
                for (int j = missionSet.MissionDefs.Count - 1; j >= 0; j--)
                {
                    MissionDef mission = missionSet.MissionDefs[j];
                    if (IsMissionAvailable(mission.Id))
                    {
                        return mission;
                    }
                }
            }
            
            // If we find nothing, get the last mission of the last set
            if (missionSets.Count == 0)
            {
                return null;
            }
            MissionSetDef lastMissionSet = missionSets[missionSets.Count - 1];
            if (lastMissionSet.MissionDefs.Count == 0)
            {
                return null;
            }
            return lastMissionSet.MissionDefs[lastMissionSet.MissionDefs.Count - 1];
        }

        /// <summary>
        /// Saved record for one mission set: attempted and completed mission ids held in arrays
        /// that grow by copying, the all-complete flag, and per-mission chip mastery entries.
        /// </summary>
        public sealed class MissionSetProgression
        {

            [SerializeJSON]
            public string MissionSetId;
            [SerializeJSON]
            public bool AllMissionsComplete;
            [SerializeJSON]
            public string[] CompletedMissions;
            [SerializeJSON]
            public string[] AttemptedMissions;
            [SerializeJSON]
            public List<ChipMasteryDataEntry> ChipMasteryData = new List<ChipMasteryDataEntry>();

            /// <summary>
            /// Chips earned toward one mission's mastery; clamping happens in
            /// UpdateChipMasteryData, not in this entry.
            /// </summary>
            public sealed class ChipMasteryDataEntry
            {
                [SerializeJSON]
                private string missionId;
                [SerializeJSON]
                private int chips;

                public ChipMasteryDataEntry() { }
                public ChipMasteryDataEntry(string missionId, int chips)
                {
                    this.missionId = missionId;
                    this.chips = chips;
                }

                public string MissionId
                {
                    get { return missionId; }
                    set { missionId = value; }
                }

                public int Chips
                {
                    get { return chips; }
                    set { chips = value; }
                }
            }

            /// <summary>
            /// Recomputes AllMissionsComplete: true only when every id in the set definition's
            /// MissionIds is in CompletedMissions, and extra ids do not matter. A null
            /// CompletedMissions sets false, and a missing set definition logs and leaves the flag
            /// as it was.
            /// </summary>
            public void UpdateState()
            {
                // Validate runs first and only acts when the flag is already true, so a set once
                // marked complete gets its arrays filled before the check.
                this.Validate();

                if (CompletedMissions == null)
                {
                    AllMissionsComplete = false;
                    return;
                }
                MissionSetDef missionSetDef = MissionManager.FindMissionSetDef(MissionSetId);

                if (missionSetDef == null)
                {
                    Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "Unable to locate mission set def");
                    return;
                }

                //Check to make sure we've beaten our missions corresponding to the latest missionSetProgression.MissionSetId
                //We'll iterate over every set and check to make sure the missions are in the completed pile, if they are, 
                //we return true.
                bool allMissionsComplete = true;
                foreach (string missionId in missionSetDef.MissionIds)
                {
                    //NOT FOUND, it means this battle wasn't found in the completed missions
                    if (Array.IndexOf(CompletedMissions, missionId) == -1)
                    {
                        allMissionsComplete = false;
                        break;
                    }
                }
                AllMissionsComplete = allMissionsComplete;
            }

            /// <summary>
            /// For a set already marked complete, rebuilds both arrays from the definition's
            /// mission list when either is null or its length differs from MissionCount. Only
            /// lengths are compared: 5 missions with 4 completed ids get both arrays rebuilt with
            /// all 5, while 5 unrelated ids are kept.
            /// </summary>
            private void Validate()
            {
                if (!AllMissionsComplete) //Shouldn't be needed with the spot it's getting called, but there just in case
                {
                    return;
                }

                MissionSetDef missionSetDef = MissionManager.FindMissionSetDef(MissionSetId);

                if (missionSetDef == null)
                {
                    Core.Logger.LogError(PlayerModel.LOG_CATEGORY, "Unable to locate mission set def");
                    return;
                }

                if (AttemptedMissions != null && AttemptedMissions.Length == missionSetDef.MissionCount && CompletedMissions != null && CompletedMissions.Length == missionSetDef.MissionCount)
                {
                    return;
                }

                AttemptedMissions = new string[missionSetDef.MissionCount];
                CompletedMissions = new string[missionSetDef.MissionCount];
                missionSetDef.MissionIds.CopyTo(AttemptedMissions, 0);
                missionSetDef.MissionIds.CopyTo(CompletedMissions, 0);
            }

            /// <summary>
            /// A mission is available when the debug flag is on, when it is already completed, when
            /// it has no dependency, or when its dependency is in this set's CompletedMissions.
            /// Only this set's list is searched, so a dependency completed in another set does not
            /// count, and an unknown mission id is unavailable unless it is already completed.
            /// </summary>
            public bool IsMissionAvailable(string missionId)
            {
                if (MissionManager.DEBUG_EnableAllMissions)
                {
                    return true;
                }

                Validate();

                if (CompletedMissions != null && Array.IndexOf(CompletedMissions, missionId) != -1)
                {
                    return true;
                }

                MissionDef missionDef = MissionManager.FindMissionDef(missionId);
                if (missionDef != null)
                {
                    if (string.IsNullOrEmpty(missionDef.DependencyId))
                    {
                        //This missionSetDef has no dependencies
                        return true;
                    }
                    else if (CompletedMissions != null && Array.IndexOf(CompletedMissions, missionDef.DependencyId) != -1)
                    {
                        //We found the mission id that we depend upon in our completed missions, so this mission def has been activated
                        //and the good news is it's contained within the list of completed missions
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// New means available and not yet in AttemptedMissions; a null attempted list counts
            /// every available mission as new.
            /// </summary>
            public bool IsMissionNew(string missionId)
            {
                Validate();

                if (!IsMissionAvailable(missionId))
                {
                    return false;
                }

                return (AttemptedMissions == null || Array.IndexOf(AttemptedMissions, missionId) == -1);
            }

            /// <summary>
            /// Requires all three: available, attempted and completed; a mission completed but
            /// never marked attempted is not defeated.
            /// </summary>
            public bool IsMissionDefeated(string missionId)
            {
                Validate();

                if (!IsMissionAvailable(missionId))
                {
                    return false;
                }

                if (AttemptedMissions == null || Array.IndexOf(AttemptedMissions, missionId) == -1)
                {
                    return false;
                }

                if (CompletedMissions == null || Array.IndexOf(CompletedMissions, missionId) == -1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Balances plus received and spent totals; the SerializeJSON names are the saved keys and
        /// differ from some field names, e.g. premiumCurrencyTotalReceived is saved as
        /// premiumCurrencyTotal.
        /// </summary>
        public class PlayerCurrency
        {
            [SerializeJSON("softCurrency")]
            private int softCurrency;
            [SerializeJSON("softCurrencyTotal")]
            private int softCurrencyTotal;
            [SerializeJSON("softCurrencySpent")]
            private int softCurrencyTotalSpent;
            [SerializeJSON("premiumCurrency")]
            private int premiumCurrency;
            [SerializeJSON("premiumCurrencyTotalIapReceived")]
            private int premiumCurrencyTotalIapReceived;
            [SerializeJSON("premiumCurrencyTotal")]
            private int premiumCurrencyTotalReceived;
            [SerializeJSON("premiumCurrencySpent")]
            private int premiumCurrencyTotalSpent;
            [SerializeJSON("socialCurrency")]
            private int socialCurrency;
            [SerializeJSON("socialCurrencyTotal")]
            private int socialCurrencyTotalReceived;
            [SerializeJSON("socialCurrencySpent")]
            private int socialCurrencyTotalSpent;
            [SerializeJSON("pvpCurrency")]
            private int pvpCurrency;
            [SerializeJSON("pvpCurrencyTotal")]
            private int pvpCurrencyTotalReceived;
            [SerializeJSON("pvpCurrencySpent")]
            private int pvpCurrencyTotalSpent;
            [SerializeJSON("extraCurrency1")]
            private int extraCurrency1;
            [SerializeJSON("extraCurrency2")]
            private int extraCurrency2;

            public int SoftCurrency
            {
                get { return softCurrency; }
                set { softCurrency = value; }
            }

            public int PremiumCurrency
            {
                get { return premiumCurrency; }
                set { premiumCurrency = value; }
            }

            public int SocialCurrency
            {
                get { return socialCurrency; }
                set { socialCurrency = value; }
            }

            public int PvPCurrency
            {
                get { return pvpCurrency; }
                set { pvpCurrency = value; }
            }

            /// <summary>
            /// Backs PlayerModel.InitialChipDelta.
            /// </summary>
            public int ExtraCurrency1
            {
                get { return extraCurrency1; }
                set { extraCurrency1 = value; }
            }

            public int ExtraCurrency2
            {
                get { return extraCurrency2; }
                set { extraCurrency2 = value; }
            }

            /// <summary>
            /// Lists the current balances only, one per line, without the received or spent totals.
            /// </summary>
            public override string ToString()
            {
                return String.Format("[PlayerCurrency]:\n" +
                        "SoftCurrency:" + SoftCurrency + "\n" +
                        "PremiumCurrency:" + PremiumCurrency + "\n" +
                        "SocialCurrency:" + SocialCurrency + "\n" +
                        "PvPCurrency:" + PvPCurrency + "\n" +
                        "ExtraCurrency1:" + ExtraCurrency1 + "\n" +
                        "ExtraCurrency2:" + ExtraCurrency2);
            }
        }

        /// <summary>
        /// Picks the balance in the currency switches above; ChipDelta is handled only by
        /// AddCurrency, and IAP by none of this class's switches.
        /// </summary>
        public enum CurrencyTypes
		{
            Soft, Premium, Social, PvP, IAP, ChipDelta,
		}

        public enum EnergyTypes
        {
            PvE, PvP,
        }

        /// <summary>
        /// What a currency was spent on; a member's name is the purchase context SpendCurrency
        /// reports to analytics.
        /// </summary>
        public enum AnalyticsPurchaseContexts
        {
            PremiumGachaSingle, PremiumGachaTen, PvPGachaSingle, PvPGachaTen, SocialGachaSingle, SocialGachaTen, InventoryExpansion,
        }

        #region Attribute Counting Keys

        /// <summary>
        /// TrackUserAttribute uses each member's name as the analytics attribute key and
        /// ActionTracker key, so renaming a member changes the reported key and starts a separate
        /// count.
        /// </summary>
        public enum AttributeCounters
        {
            NormalMissionProgress,
            TotalNormalMissions,
            TotalPvPMissions,
            TotalInventoryExpansions,
            EnergyRefills,
            PvPEnergyRefills,
            TotalDesperateBuys,
            PvPGachaSingle,
            PremiumGachaSingle,
            SocialGachaSingle,
            SoftGachaSingle,
            PvPGachaTen,
            PremiumGachaTen,
            SocialGachaTen,
            SoftGachaTen,
            SMSSent,
            DirectFriendInvite,
            PostGameInvite,
            TotalFriends,
        };

		/// <summary>
		/// False when no bundle matches the starter search, when any of those bundle ids appears in
		/// the activity log, or when the fixed StarterPackId bundle cannot be found.
		/// </summary>
		public bool StarterPackAvailable 
		{
			get
			{
				List<Bundle> starterBundles = ItemManager.FindBundles("starter");
				
				if (starterBundles.Count == 0)
				{
					return false;
				}
				
				for(int i = 0; i < starterBundles.Count; ++i) 
				{
					if(PlayerActivityLog.HasPerformedActivity(starterBundles[i].Id))
					{
						return false;
					}
				}
				
				string productID = this.StarterPackId;
				
				if(string.IsNullOrEmpty(productID)) 
				{
					return false;
				}
				
				Bundle starterBundle = ItemManager.FindBundle(productID);
				
				if(starterBundle == null)
				{
					return false;
				}
				
				return true;
			}
		}

		/// <summary>
		/// Fixed product id, looked up as a bundle by StarterPackAvailable.
		/// </summary>
		public string StarterPackId
		{ 
			get
			{
                return "store_bundle_starter_pack";
			}
		}
		
		/// <summary>
		/// Adds the starter_pack_autopop_requirement check on top of StarterPackAvailable.
		/// </summary>
		public bool StarterPackAvailableAndRequirementMet
		{
			get
			{
				if(!StarterPackAvailable) 
				{
					return false;
				}

				if (!PlayerRequirementManager.CheckRequirement ("starter_pack_autopop_requirement", false))
				{
					return false;
				}
				
				return true;
			}
		}
		
		/// <summary>
		/// Auto-shows the starter pack only when it is available and allowed, the count of past
		/// auto-shows is below the ProductBuy cap (default 5), and the cooldown has passed.
		/// </summary>
		public bool AutopopStarterPack
		{
			get
			{
				if(!StarterPackAvailableAndRequirementMet) 
				{
					return false;
				}
				
				// failsafe cap for starter pack
				if(LocalActionTracker.ActionTracker.GetTimesCompleted("starter_pack_autopopped") >= GameSettings.GetInt("ProductBuy", "starter_pack_max_autopops", 5))
				{
					return false;
				}
				
				// The threshold is the hour setting times 60, so the default 24 becomes 1440,
				// compared with GetTimeSinceLastCompleted measured at server time.
				if(LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted("starter_pack_autopopped", ServerTimestampManager.Now) < GameSettings.GetInt("ProductBuy", "starter_pack_cooldown_hours", 24) * 60) 
				{
					return false;
				}
				
				return true;
			}
		}

		/// <summary>
		/// Available until the sale bundle id appears in the activity log, and only while that
		/// bundle exists in the item data.
		/// </summary>
		public bool ChipKingSaleAvailable
		{
			get
			{
				//have they already bought a chip sale?
				if(PlayerActivityLog.HasPerformedActivity("store_bundle_chip_king_sale"))
				{
					return false;
				}

				Bundle chipBundle = ItemManager.FindBundle("store_bundle_chip_king_sale");

				//confirm the offer exists in the items file;
				if(chipBundle == null)
				{
					return false;
				}

				return true;
			}
		}
        #endregion

        #region Team Save For Upcoming PvP

        /// <summary>
        /// Stores the ace's unit definition id (UnitId) from the active company, overwriting any
        /// earlier value.
        /// </summary>
        public void UpdateLeaderUnitId()
        {
            this.activeLeaderUnitId = this.ActiveCompanyVO.GetUnit(FaceValues.Ace).UnitId;
        }

        /// <summary>
        /// Clamps the stored index into range and writes it back, so an index of 7 with 5 companies
        /// becomes 4. With no companies the clamp gives -1 and indexing throws, so callers need at
        /// least one company.
        /// </summary>
        public PlayerCompanyVO ActiveCompanyVO 
		{
			get 
			{
				activeCompanyIndex = Mathf.Clamp (activeCompanyIndex, 0, companies.Count - 1);
				return companies[activeCompanyIndex];
			}
		}

        public List<PlayerCompanyVO> Companies { get { return this.companies; } }

		/// <summary>
		/// The setter accepts any index; the clamp happens on the next ActiveCompanyVO read.
		/// </summary>
		public int ActiveCompanyIndex { get { return activeCompanyIndex; } set { activeCompanyIndex = value; } }

		public string CurrentVersion
		{
			get { return currentVersion; } set { currentVersion = value; }
		}

		/// <summary>
		/// Setting the current value does nothing; a real change stores it, pushes both music and
		/// sound flags to AudioAPI together, and raises AudioSettingChangedEvent. SoundOn below
		/// works the same way.
		/// </summary>
		public bool MusicOn
		{
			get { return musicOn; } 
			set { 
				if(musicOn == value)
				{
					return;
				}

				musicOn = value;

				AudioAPI.Instance.UpdateAudioSettings(musicOn,soundOn);

				AudioSettingChanged();
			}
		}

		public bool SoundOn
		{
			get { return soundOn; }
			set {
				if(soundOn == value)
				{
					return;
				}

				soundOn = value;

				AudioAPI.Instance.UpdateAudioSettings(musicOn,soundOn);

				AudioSettingChanged();
			}
		}
		
		/// <summary>
		/// Static so that both the instance setters and the static Deserialize can raise it;
		/// listeners are not tied to one PlayerModel object.
		/// </summary>
		public static event Action AudioSettingChangedEvent;

		private static void AudioSettingChanged()
		{
			if(AudioSettingChangedEvent != null)
			{
				AudioSettingChangedEvent();
			}
		}

		/// <summary>
		/// Only checks that the inventory and its unit map exist; companies and currency are not
		/// examined.
		/// </summary>
		public bool IsValid
        {
            get
            {
                if (inventory == null)
                {
                    return false;
                }
                if (inventory.Units == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Filled on first read from the active company's ace when empty, which needs at least one
        /// company at that moment.
        /// </summary>
        public string ActiveLeaderUnitId
        {
            get
            {
                if (string.IsNullOrEmpty(activeLeaderUnitId))
                {
                    this.UpdateLeaderUnitId();
                }

                return activeLeaderUnitId;
            }
        }

        #endregion

        #region Unit Detail Data

        /// <summary>
        /// Counts unit copies, not definitions: two copies of one unviewed unit add 2.
        /// </summary>
        public int GetNewUnitCount()
        {
            int count = 0;
            PlayerUnitVO.List unitVOs = inventory.GetAllUnits();
            foreach (PlayerUnitVO unitVO in unitVOs)
            {
                if (!inventory.UnitHistoryVO.UnitInfoHasBeenViewed(unitVO.UnitId))
                {
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region Gacha Data    

        /// <summary>
        /// Counts claimable gacha pulls, taking per currency the largest count among its gachas and
        /// then summing across currencies: two premium gachas allowing 3 and 1 pulls plus a PvP
        /// gacha allowing 2 give 3 + 2 = 5.
        /// </summary>
        public int GetAvailableGachaCount()
        {
            int count = 0;
            int availableCount, currencyAmt;
            CurrencyTypes currencyType;

            List<GachaDef> activeGachas = GachaDefinitionManager.GetActiveGachas();
            Dictionary<PlayerModel.CurrencyTypes, int> currencyNotifications = new Dictionary<PlayerModel.CurrencyTypes, int>();

            // determine number of notifications for each currency type
            for (int i = 0; i < activeGachas.Count; i++)
            {
                currencyType = activeGachas[i].CurrencyType;
                // Soft-currency gachas never add to the count.
                if (currencyType == CurrencyTypes.Soft) continue;

                currencyAmt = PlayerModel.Instance.GetCurrencyAmtByType(currencyType);
                // Box gachas also depend on how many items were already claimed, so they use their
                // own counting call.
                if (activeGachas[i].GachaType != GachaDef.GachaTypes.Box)
                {
                    availableCount = GachaDefinitionManager.GetAvailableGachaCountById(activeGachas[i].Id, currencyAmt);
                }
                else
                {
                    int claimedCount = GachaDefinitionManager.GetGachaBoxClaimedCount(activeGachas[i]);
                    availableCount = GachaDefinitionManager.GetAvailableGachaBoxCount(activeGachas[i], currencyAmt, claimedCount);
                }

                // Make sure to get only one notification for number of claims per currency type
                if (!currencyNotifications.ContainsKey(currencyType))
                {
                    currencyNotifications[currencyType] = availableCount;
                }
                else
                {
                    currencyNotifications[currencyType] = Math.Max(currencyNotifications[currencyType], availableCount);
                }
            }
            // add up all of the notifications
            foreach (KeyValuePair<CurrencyTypes, int> kv in currencyNotifications)
            {
                count += kv.Value;
            }

            return count;
        }

        #endregion

        #region Unit Up Promo Data 

        /// <summary>
        /// What survives the filters counts: units below max tier that are at max level and have
        /// their promotion materials.
        /// </summary>
        public int GetPromotableUnitCount()
        {

            PlayerUnitVO.List unitVOs = inventory.GetAllUnits();
            unitVOs.RemoveAll(PlayerCompanyEditVO.IsAtMaxTier);
            unitVOs.RemoveAll(PlayerCompanyEditVO.IsNotAtMaxLevel);

            // remove high level units that can't be promoted
            unitVOs.RemoveAll(PlayerCompanyEditVO.MissingPromotionMaterials);
            return unitVOs.Count;
        }

        #endregion

        #region Send Feedback

        /// <summary>
        /// Always false, so the feedback alert never shows from this check.
        /// </summary>
        public bool ShouldShowSendFeedbackAlert()
        {
            return false;
        }

        /// <summary>
        /// Stores local midnight today plus the cooldown hours as a string in PlayerPrefs, so the
        /// default 24 gives the next midnight; it uses device time, not server time.
        /// </summary>
        public void MarkFeedbackAlertAsShown()
        {
            int hoursUntilNextShow = GameSettings.GetInt("Alerts", "send_feedback_jewel_notif_beg_cooldown_hrs", 24);
            PlayerPrefs.SetString("showFeedbackAlertDateTime", DateTime.Today.AddHours(hoursUntilNextShow).ToString());
        }

        #endregion

        #region Fortresses

        /// <summary>
        /// With a cached fortress it regenerates the unit data, calls successCallback at once and
        /// returns the fortress. Otherwise it starts a request and returns null right away; the
        /// success handler reports success only if fortressVO has been filled by the time it runs,
        /// and otherwise calls failureCallback with a fixed message. Both callbacks may be null.
        /// </summary>
        public FortressVO GetFortress(Action<FortressVO> successCallback, Action<string> failureCallback)
        {
            if (fortressVO != null)
            {
                fortressVO.GenerateUnitVO();
                if (successCallback != null)
                {
                    successCallback(fortressVO);
                }
                return fortressVO;
            }
            else
            {
                FortressAPI.Instance.GetUserFortress((JSONObject successResponse) => {

                    if (fortressVO != null)
                    {
                        if (successCallback != null)
                        {
                            fortressVO.GenerateUnitVO();
                            successCallback(fortressVO);
                        }
                    }
                    else
                    {
                        if (failureCallback != null)
                        {
                            failureCallback("Failed to deserialize fortress");
                        }
                    }

                }, (string result) => {
                    if (failureCallback != null)
                    {
                        failureCallback(result);
                    }
                });
            }

            return null;
        }

        /// <summary>
        /// Builds a new fortress from the JSON and replaces any cached one.
        /// </summary>
        public void DeserializeFortress(JSONObject fortressJSON)
        {
            FortressDef fortressDef = new FortressDef();
            JSONSerializer.Deserialize(fortressJSON, fortressDef);
            fortressVO = new FortressVO(fortressDef);
        }

        /// <summary>
        /// Builds a fresh inventory and swaps it in only after deserialization finishes; code still
        /// holding the old Inventory object keeps seeing the old units.
        /// </summary>
        public void DeserializeInventory(JSONObject inventoryJSON)
        {
            PlayerInventoryVO playerInventory = new PlayerInventoryVO();
            JSONSerializer.Deserialize(inventoryJSON, playerInventory);
            this.inventory = playerInventory;
        }

        #endregion

        #region User Attribute Tracking

        /// <summary>
        /// When analytics is off it returns before counting, so ActionTracker counts only actions
        /// seen while tracking is active; otherwise it records the action at server time and sends
        /// the running total as a user attribute.
        /// </summary>
        public void TrackUserAttribute(AttributeCounters attributeCounter)
        {
            // Counters not tagged to analytics
            bool analyticsInitialized = SwrveComponent.Instance.IsInitialized &&
                        RuntimeManager.IsFeatureEnabled("swrveTracking");

            if (!analyticsInitialized)
            {
                return;
            }

            TrackedAction trackedAction = this.actionTracker.TrackAction(attributeCounter.ToString(), ServerTimestampManager.Now);

            // swrveSegmentation
            SwrveComponent.Instance.SDK.UserUpdate(new Dictionary<string, string>() { { attributeCounter.ToString(), trackedAction.TimesCompleted.ToString() } });

        }

        #endregion
		#endregion
		#endregion
	}
}
