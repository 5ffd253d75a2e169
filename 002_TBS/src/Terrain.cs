using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The ground a unit stands on. Each of the 14 types has a colour in the map's collision image,
    /// a display name, and the bonuses it gives a unit standing on it: offense and defense points,
    /// a scale on attack range, miss-percent changes for attacking from it and for being attacked
    /// on it, and scales on pushes (impulses and forces). Buildings that units stand in report
    /// their own type (shrines, rice paddies, thorns).
    /// </summary>
    public class Terrain
    {
        public enum Types
        {
            NORMAL = 0,
            BLOCKED,
            WALL,
            ICE,
            BAMBOO,
            RICE_PADDY,
            THORNS,
            SUMMONSHRINE,
            MONKSHRINE,
            TANUKISHRINE,
            SALAMANDERSHRINE,
            FOXSHRINE,
            CROWSHRINE,
            CLEANSINGSHRINE,
        }

        public Types m_type;
        public Color m_color;
        public string m_name = "";
        public int m_offenseBonus;
        public int m_defenseBonus;
        public float m_attackRangeMod = 1.0f;
        public int m_attackMissPercentBonus;
        public int m_defenseMissPercentBonus;
        public float m_impulseMultiplier = 1.0f;
        public float m_forceMultiplier = 1.0f;

        private List<Unit> m_units = new List<Unit>();

        /// <summary>
        /// One entry per type, indexed by (int)Types. Entry 0 (NORMAL) is the fallback for colours
        /// that match no type.
        /// </summary>
        public static readonly Terrain[] AllTypes = new Terrain[]
        {
            new Terrain(Types.NORMAL,           new Color(255, 255, 255)),
            new Terrain(Types.BLOCKED,          new Color(0, 0, 0)),
            new Terrain(Types.WALL,             new Color(128, 128, 128)),
            // Ice: pushes carry units twice as far.
            new Terrain(Types.ICE,              new Color(0, 255, 255)) { m_impulseMultiplier = 2.0f, m_forceMultiplier = 2.0f },
            // Bamboo gives cover: half of all attacks on a unit in it miss.
            new Terrain(Types.BAMBOO,           new Color(0, 255, 0)) { m_defenseMissPercentBonus = 50 },
            new Terrain(Types.RICE_PADDY,       new Color(255, 255, 0)),
            new Terrain(Types.THORNS,           new Color(128, 0, 0)),
            new Terrain(Types.SUMMONSHRINE,     new Color(255, 0, 0)),
            new Terrain(Types.MONKSHRINE,       new Color(255, 0, 255)),
            new Terrain(Types.TANUKISHRINE,     new Color(128, 64, 0)),
            new Terrain(Types.SALAMANDERSHRINE, new Color(255, 128, 0)),
            new Terrain(Types.FOXSHRINE,        new Color(255, 128, 128)),
            new Terrain(Types.CROWSHRINE,       new Color(64, 0, 128)),
            new Terrain(Types.CLEANSINGSHRINE,  new Color(0, 0, 255)),
        };

        public Terrain(Types type, Color color)
        {
            m_type = type;
            m_color = color;
        }

        /// <summary>
        /// Units standing on this terrain.
        /// </summary>
        public List<Unit> Units
        {
            get { return m_units; }
        }

        public virtual void Enter(Unit u)
        {
            if (u != null && !m_units.Contains(u))
                m_units.Add(u);
        }

        public virtual void Exit(Unit u)
        {
            m_units.Remove(u);
        }

        /// <summary>
        /// The exact colour match; colours of no type give NORMAL.
        /// </summary>
        public static Types GetTypeFromColor(Color c)
        {
            for (int i = 0; i < AllTypes.Length; ++i)
            {
                if (AllTypes[i].m_color.R == c.R && AllTypes[i].m_color.G == c.G && AllTypes[i].m_color.B == c.B)
                    return AllTypes[i].m_type;
            }
            return Types.NORMAL;
        }

        public static bool IsBuilding(Types t)
        {
            return t == Types.RICE_PADDY || t == Types.THORNS || t >= Types.SUMMONSHRINE;
        }

        public static int GetOffenseBonus(Types t) { return AllTypes[(int)t].m_offenseBonus; }
        public static int GetDefenseBonus(Types t) { return AllTypes[(int)t].m_defenseBonus; }
        public static float GetAttackRangeMod(Types t) { return AllTypes[(int)t].m_attackRangeMod; }
        public static int GetAttackMissPercentBonus(Types t) { return AllTypes[(int)t].m_attackMissPercentBonus; }
        public static int GetDefenseMissPercentBonus(Types t) { return AllTypes[(int)t].m_defenseMissPercentBonus; }
        public static float GetImpulseMultiplier(Types t) { return AllTypes[(int)t].m_impulseMultiplier; }
        public static float GetForceMultiplier(Types t) { return AllTypes[(int)t].m_forceMultiplier; }

        /// <summary>
        /// Reads the display names.
        /// </summary>
        public static void LoadContent()
        {
            AllTypes[(int)Types.NORMAL].m_name = AllResources.TRN_GRASS;
            AllTypes[(int)Types.ICE].m_name = AllResources.TRN_ICE;
            AllTypes[(int)Types.BAMBOO].m_name = AllResources.TRN_BAMBOO;
            AllTypes[(int)Types.RICE_PADDY].m_name = AllResources.TRN_RICEPADDY;
            AllTypes[(int)Types.THORNS].m_name = AllResources.TRN_THORNS;
            AllTypes[(int)Types.SUMMONSHRINE].m_name = AllResources.TRN_SUMMONSHRINE;
            AllTypes[(int)Types.MONKSHRINE].m_name = AllResources.TRN_MONKSHRINE;
            AllTypes[(int)Types.TANUKISHRINE].m_name = AllResources.TRN_TANUKISHRINE;
            AllTypes[(int)Types.SALAMANDERSHRINE].m_name = AllResources.TRN_SALAMANDERSHRINE;
            AllTypes[(int)Types.FOXSHRINE].m_name = AllResources.TRN_FOXSHRINE;
            AllTypes[(int)Types.CROWSHRINE].m_name = AllResources.TRN_CROWSHRINE;
            AllTypes[(int)Types.CLEANSINGSHRINE].m_name = AllResources.TRN_CLEANSINGSHRINE;
        }

        public static void StartGame()
        {
            ClearUnits();
        }

        /// <summary>
        /// Forgets units that died or left the world while standing on a terrain.
        /// </summary>
        public static void Update(float dt)
        {
            for (int i = 0; i < AllTypes.Length; ++i)
            {
                AllTypes[i].m_units.RemoveAll(u => u.IsDead());
            }
        }

        public static void EndGame()
        {
            ClearUnits();
        }

        private static void ClearUnits()
        {
            for (int i = 0; i < AllTypes.Length; ++i)
                AllTypes[i].m_units.Clear();
        }
    }
}
