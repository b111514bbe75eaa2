/*
 * Describes a player's fortress: the mission and environment it belongs to and its list of
 * defensive waves, each a set of unit slots. Fields tagged SerializeJSON are what JSONSerializer
 * reads and writes, while the unit value objects on each slot are attached at runtime through
 * FortressUnitDef.Init. Wave properties total the stats of filled slots. The Clone methods copy
 * the layout; FortressDef itself is copied through a JSON round trip.
 */
using Core.JSON;
using System.Collections.Generic;
namespace Poker.Shared.DataModel
{
    public sealed class FortressDef
    {
        [SerializeJSON]
        string missionid = null;
        [SerializeJSON]
        string missionnameid = null;
        [SerializeJSON]
        string environmentid = null;
        [SerializeJSON]
        string skybox = null;
        [SerializeJSON]
        List<FortressWaveDef> waves = null;
        /// <summary>
        /// Kept as text; IsValidFortress parses it on each read.
        /// </summary>
        [SerializeJSON]
        string isValidFortress;

        public sealed class FortressUnitDef
        {
            [SerializeJSON]
            string unitid = null;
            /// <summary>
            /// Stored as text; Init writes the level's ToString form.
            /// </summary>
            [SerializeJSON]
            string unitlevel = null;
            [SerializeJSON]
            string inventoryid = null;

            /// <summary>
            /// Runtime only; together with enemyUnitVO it decides HasUnit.
            /// </summary>
            private PlayerUnitVO playerUnitVO = null;
            private EnemyUnitVO enemyUnitVO = null;

            public FortressUnitDef() { }

            public string UnitId { get { return unitid; } set { unitid = value; } }
            public string UnitLevel { get { return unitlevel; } set { unitlevel = value; } }
            public string InventoryId { get { return inventoryid; } set { inventoryid = value; } }

            public PlayerUnitVO PlayerUnitVO { get { return playerUnitVO; } set { playerUnitVO = value; } }
            public EnemyUnitVO EnemyUnitVO { get { return enemyUnitVO; } set { enemyUnitVO = value; } }

            /// <summary>
            /// Passing null empties the slot entirely. Passing a unit copies its id, level and
            /// inventory id and builds an EnemyUnitVO from the unit's PvP unit id at the same
            /// level, so the slot carries enemy stats.
            /// </summary>
            public void Init(PlayerUnitVO playerUnitVO)
            {
                if(playerUnitVO == null)
                {
                    this.unitid = null;
                    this.unitlevel = null;
                    this.inventoryid = null;
                    this.playerUnitVO = null;
                    this.enemyUnitVO = null;
                }
                else
                {
                    this.unitid = playerUnitVO.UnitId;
                    this.unitlevel = playerUnitVO.Level.ToString();
                    this.inventoryid = playerUnitVO.Id;
                    this.playerUnitVO = playerUnitVO;
                    this.enemyUnitVO = new EnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);
                }
            }

            /// <summary>
            /// Ids loaded from JSON alone do not count; only Init with a unit fills both value
            /// objects.
            /// </summary>
            public bool HasUnit { get { return playerUnitVO != null && enemyUnitVO != null; } }

            /// <summary>
            /// Rebuilds from playerUnitVO rather than copying fields, so a slot with ids but no
            /// attached unit clones to an empty slot.
            /// </summary>
            public FortressUnitDef Clone()
            {
                FortressUnitDef def = new FortressUnitDef();
                def.Init(this.playerUnitVO);
                return def;
            }
        }
        public sealed class FortressWaveDef
        {
            [SerializeJSON]
            string environmentchunkid = null;
            [SerializeJSON]
            string wavetypeid = null;
            [SerializeJSON]
            List<FortressUnitDef> enemyunits = null;

            public FortressWaveDef() { }

            public string EnvironmentChunkId { get { return environmentchunkid; } }
            public string WaveTypeId { get { return wavetypeid; } }
            public List<FortressUnitDef> FortressUnits { get { return enemyunits; } }

            /// <summary>
            /// Empties every slot but keeps their number, so Size is unchanged.
            /// </summary>
            public void Clear()
            {
                foreach(var unit in this.FortressUnits)
                {
                    unit.Init(null);
                }
            }

            /// <summary>
            /// Makes new slot objects for each unit, so editing the copy's slots does not touch
            /// this wave.
            /// </summary>
            public FortressWaveDef Clone()
            {
                FortressWaveDef def = new FortressWaveDef();
                def.environmentchunkid = this.environmentchunkid;
                def.wavetypeid = this.wavetypeid;
                def.enemyunits = new List<FortressUnitDef>(enemyunits.Count);
                for (int i = 0; i < enemyunits.Count; i++)
                {
                    def.enemyunits.Add(enemyunits[i].Clone());
                }
                return def;
            }

            
            /// <summary>
            /// Sums PlayerUnitDef.Cost over slots holding a player unit; empty slots add nothing.
            /// </summary>
            public int Cost
            {
                get
                {
                    int cost = 0;
                    foreach (var unit in enemyunits)
                    {
                        if (unit.PlayerUnitVO != null)
                            cost += unit.PlayerUnitVO.PlayerUnitDef.Cost;
                    }
                    return cost;
                }
            }

            /// <summary>
            /// Sums over slots with an EnemyUnitVO; slots with attack 3 and 5 plus one empty slot
            /// give 8. Defense and HP below work the same way.
            /// </summary>
            public int Attack
            {
                get
                {
                    int attack = 0;
                    foreach (var unit in enemyunits)
                    {
                        if (unit.EnemyUnitVO != null)
                            attack += unit.EnemyUnitVO.AttackInt;
                    }
                    return attack;
                }
            }

            public int Defense
            {
                get
                {
                    int defense = 0;
                    foreach (var unit in enemyunits)
                    {
                        if(unit.EnemyUnitVO != null)
                            defense += unit.EnemyUnitVO.DefenseInt;
                    }
                    return defense;
                }
            }

            public int HP
            {
                get
                {
                    int hp = 0;
                    foreach (var unit in enemyunits)
                    {
                        if(unit.EnemyUnitVO != null)
                            hp += unit.EnemyUnitVO.HPInt;
                    }
                    return hp;
                }
            }

            /// <summary>
            /// Counts slots, empty ones included.
            /// </summary>
            public int Size
            {
                get
                {
                    return enemyunits.Count;
                }
            }
        }

        public FortressDef() { }

        public string MissionId { get { return missionid; } }

        /// <summary>
        /// Unlike the other ids, this one can be replaced after loading.
        /// </summary>
        public string MissionNameId { get { return missionnameid; } set { missionnameid = value; } }

        public string EnvironmentId { get { return environmentid; } }
        public string SkyboxPath { get { return skybox; } }

        public List<FortressWaveDef> Waves { get { return waves; } }

        /// <summary>
        /// True only when the stored text parses as a boolean true, such as "true" or "True";
        /// missing or other text gives false.
        /// </summary>
        public bool IsValidFortress
        {
            get
            {
                bool result = false;
                if (!bool.TryParse(isValidFortress, out result))
                {
                    return false;
                }
                return result;
            }
        }

        /// <summary>
        /// Serializes this fortress to JSON text and deserializes that text into a new instance, so
        /// the copy holds fresh wave and slot objects.
        /// </summary>
        public FortressDef Clone()
        {
            FortressDef def = new FortressDef();
            string data = JSONSerializer.Serialize(this);
            JSONSerializer.Deserialize(new JSONObject(data), def);
            return def;
        }

    }
}
