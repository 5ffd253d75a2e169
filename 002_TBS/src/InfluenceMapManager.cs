/*
 * Keeps one shared set of per-node influence maps over the level's navigation grid for the AI to
 * query. StartGame copies the players, creates every map and the terrain maps, which are built
 * only there, then marks the unit maps dirty. StartTurn sets the player whose view is used and
 * rebuilds at once, while Enable only marks the maps dirty for the next Update. Every getter goes
 * through Read, so queries made with no grid, before StartGame or after EndGame return zero.
 */
using System;
using System.Collections.Generic;
using AngelXNA.AI;
using AngelXNA.Level;
using Microsoft.Xna.Framework;

namespace TBS
{
    /// <summary>
    /// The AI's picture of the battlefield, one value per navigation node of the level's grid
    /// (ScreenPlayLevel.NavGraph):
    ///  - terrain damage: what a unit pushed onto the node suffers (ledges most, thorns and ice less),
    ///  - terrain defense: the miss chance the node's terrain gives its occupant (bamboo),
    ///  - my / enemy: how strongly the player whose turn it is, or his opponents, reach the node,
    ///  - threat: enemy reach less my own, never below zero,
    ///  - resource: the value of the skulls, items and unowned buildings around the node.
    /// Terrain maps are built once per game; the unit maps are rebuilt at once when a turn starts,
    /// and after Enable() by the next Update().
    /// </summary>
    public class InfluenceMapManager
    {
        /// <summary>
        /// The ranking lethal 10 &gt; thorn 4 &gt; ice 1 is what GetTerrainDamageDirection
        /// compares, so a ledge a few cells off outranks a thorn next to the unit.
        /// </summary>
        public const int LETHAL_DAMAGE_VALUE = 10;
        public const int THORN_DAMAGE_VALUE = 4;
        public const int ICE_DAMAGE_VALUE = 1;
        public const int UNIT_VALUE = 10;
        public const int RESOURCE_VALUE = 10;
        /// <summary>
        /// The per-cell step passed for a unit is 0.5 * 10 / range. For a range of 4 cells that is
        /// 1.25, so how far a unit reaches sets how gently its value falls.
        /// </summary>
        const float UNIT_FALLOFF = 0.5f;
        /// <summary>
        /// Resources use a fixed step of 1 over 8 cells, whatever the unit ranges are.
        /// </summary>
        const float RESOURCE_FALLOFF = 1.0f;
        const int RESOURCE_RANGE = 8;

        /// <summary>
        /// Created by the static initializer; its state outlives a game until EndGame clears it.
        /// </summary>
        private static InfluenceMapManager s_instance = new InfluenceMapManager();
        public static InfluenceMapManager Instance
        {
            get { return s_instance; }
        }

        private NavigationGrid m_grid;
        private List<UnitOwner> m_players = new List<UnitOwner>();
        private UnitOwner m_curPlayer;
        private InfluenceMap m_terrainDamage;
        private InfluenceMap m_terrainDefense;
        private InfluenceMap m_my;
        private InfluenceMap m_enemy;
        private InfluenceMap m_threat;
        private InfluenceMap m_resource;
        /// <summary>
        /// Set by StartGame, StartTurn and Enable; cleared only by Update and EndGame.
        /// </summary>
        private bool m_bDirty;

        /// <summary>
        /// True while maps wait for the next Update to be rebuilt; the AI waits on it.
        /// </summary>
        public bool IsUpdatingMaps
        {
            get { return m_bDirty; }
        }

        public void StartGame(List<UnitOwner> players)
        {
            // The copy means later changes to the caller's list do not change which players get
            // mapped.
            m_players = new List<UnitOwner>(players);
            m_grid = ScreenPlayLevel.NavGraph;
            // With no current player, a rebuild counts every player's units as "my" (see
            // BuildUnitMaps).
            m_curPlayer = null;
            if (m_grid == null)
            {
                // Without a grid every map is null, Update skips building and all reads give 0.
                m_terrainDamage = m_terrainDefense = m_my = m_enemy = m_threat = m_resource = null;
                return;
            }

            m_terrainDamage = new InfluenceMap(m_grid);
            m_terrainDefense = new InfluenceMap(m_grid);
            m_my = new InfluenceMap(m_grid);
            m_enemy = new InfluenceMap(m_grid);
            m_threat = new InfluenceMap(m_grid);
            m_resource = new InfluenceMap(m_grid);
            // Null entries get no map here; BuildUnitMaps skips them too.
            for (int i = 0; i < m_players.Count; ++i)
            {
                if (m_players[i] != null)
                    m_players[i].InfluenceMap = new InfluenceMap(m_grid);
            }
            // Must follow the map creation above, since BuildTerrainMaps clears these maps.
            BuildTerrainMaps();
            // Unit maps are not built here; they wait for StartTurn or the next Update.
            m_bDirty = true;
        }

        public void StartTurn(UnitOwner player)
        {
            m_curPlayer = player;
            m_bDirty = true;
            // Dirty was just set, so this Update always rebuilds, and the maps show the new
            // player's view before StartTurn returns.
            Update();
        }

        public void EndTurn()
        {
            // The maps keep the finished turn's view; only a later rebuild would lump all players
            // into "my".
            m_curPlayer = null;
        }

        public void EndGame()
        {
            m_players.Clear();
            m_curPlayer = null;
            m_grid = null;
            m_terrainDamage = m_terrainDefense = m_my = m_enemy = m_threat = m_resource = null;
            m_bDirty = false;
        }

        /// <summary>
        /// Asks for the unit maps to be rebuilt at the next Update (units moved or died).
        /// </summary>
        public void Enable()
        {
            m_bDirty = true;
        }

        public void Update()
        {
            if (!m_bDirty)
                return;
            if (m_grid != null)
                BuildUnitMaps();
            m_bDirty = false;
        }

        public int GetTerrainDamageValue(int nodeID) { return Read(m_terrainDamage, nodeID); }
        public int GetTerrainDamageValue(Vector2 pos) { return Read(m_terrainDamage, pos); }
        public int GetTerrainDefenseValue(int nodeID) { return Read(m_terrainDefense, nodeID); }
        public int GetTerrainDefenseValue(Vector2 pos) { return Read(m_terrainDefense, pos); }
        public int GetMyValue(Vector2 pos) { return Read(m_my, pos); }
        public int GetEnemyValue(Vector2 pos) { return Read(m_enemy, pos); }
        public int GetThreatValue(Vector2 pos) { return Read(m_threat, pos); }
        public int GetResourceValue(Vector2 pos) { return Read(m_resource, pos); }

        /// <summary>
        /// The unit direction from pos to the most damaging node within a few cells, or zero when
        /// no nearby node does damage.
        /// </summary>
        public Vector2 GetTerrainDamageDirection(Vector2 pos)
        {
            if (m_terrainDamage == null)
                return Vector2.Zero;
            // GetNodeID gives a negative id for positions off the grid.
            int nodeID = m_grid.GetNodeID(pos);
            if (nodeID < 0)
                return Vector2.Zero;

            // The search box is at most 9 by 9 nodes, cut short at the grid edges.
            const int RANGE = 4;
            int row, column;
            m_grid.GetGridCoordinates(nodeID, out row, out column);
            int bestValue = 0;
            float bestDistSqr = float.MaxValue;
            Vector2 bestPos = pos;
            for (int r = Math.Max(0, row - RANGE); r <= Math.Min(m_grid.NumRows - 1, row + RANGE); ++r)
            {
                for (int c = Math.Max(0, column - RANGE); c <= Math.Min(m_grid.NumColumns - 1, column + RANGE); ++c)
                {
                    // Row-major id, the same layout BuildTerrainMaps walks from 0 to NumColumns *
                    // NumRows.
                    int id = r * m_grid.NumColumns + c;
                    int value = m_terrainDamage.GetValue(id);
                    // Lower values are skipped, but ties go on to the distance test.
                    if (value <= 0 || value < bestValue)
                        continue;
                    Vector2 nodePos = m_grid.GetNodePosition(id);
                    float distSqr = (nodePos - pos).LengthSquared();
                    // A higher value wins outright; an equal value wins only when closer. With
                    // thorns (4) one cell away and a ledge (10) three away, the ledge is chosen.
                    if (value > bestValue || distSqr < bestDistSqr)
                    {
                        bestValue = value;
                        bestDistSqr = distSqr;
                        bestPos = nodePos;
                    }
                }
            }

            Vector2 dir = bestPos - pos;
            // Zero also when the best node sits at pos itself, since a near-zero vector cannot be
            // normalized.
            if (bestValue <= 0 || dir.LengthSquared() < 0.0001f)
                return Vector2.Zero;
            dir.Normalize();
            return dir;
        }

        private static int Read(InfluenceMap map, int nodeID)
        {
            // A negative id, as GetNodeID returns off the grid, reads as 0.
            if (map == null || nodeID < 0)
                return 0;
            return map.GetValue(nodeID);
        }

        private static int Read(InfluenceMap map, Vector2 pos)
        {
            if (map == null)
                return 0;
            return map.GetValue(pos);
        }

        private void BuildTerrainMaps()
        {
            m_terrainDamage.Clear();
            m_terrainDefense.Clear();
            // When the current page is not a TerritoryMap, no node is tested and both terrain maps
            // stay cleared.
            TerritoryMap map = Map.Instance != null ? Map.Instance.CurrentPage as TerritoryMap : null;
            int numNodes = m_grid.NumColumns * m_grid.NumRows;
            for (int id = 0; id < numNodes; ++id)
            {
                Vector2 pos = m_grid.GetNodePosition(id);
                if (map == null)
                    continue;

                bool bLethal, bIce;
                // Lethal is tested first, so a ledge that also damages gets 10 and not 4; ice
                // counts only when neither applies.
                bool bDamages = map.TestTerrainDamage(ref pos, out bLethal, out bIce);
                if (bLethal)
                    m_terrainDamage.SetValue(id, LETHAL_DAMAGE_VALUE);
                else if (bDamages)
                    m_terrainDamage.SetValue(id, THORN_DAMAGE_VALUE);
                else if (bIce)
                    m_terrainDamage.SetValue(id, ICE_DAMAGE_VALUE);

                Color color;
                Terrain.Types type = map.TestTerrain(pos, out color);
                // Defense is set on every node, damaging ones included.
                m_terrainDefense.SetValue(id, Terrain.GetDefenseMissPercentBonus(type));
            }
        }

        private void BuildUnitMaps()
        {
            // Only unit and resource maps are cleared; terrain maps persist for the game.
            m_my.Clear();
            m_enemy.Clear();
            m_resource.Clear();

            for (int p = 0; p < m_players.Count; ++p)
            {
                UnitOwner player = m_players[p];
                if (player == null)
                    continue;
                // A player whose map is missing gets one here, so the Clear below has a map to
                // work on.
                if (player.InfluenceMap == null)
                    player.InfluenceMap = new InfluenceMap(m_grid);
                player.InfluenceMap.Clear();

                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    Unit u = player.AliveUnits[i];
                    // Null or dead entries in AliveUnits are skipped.
                    if (u == null || u.IsDead())
                        continue;
                    // A unit reaches as far as it can walk and then strike.
                    int range = Math.Max(1, (int)((u.GetArchetype().m_moveRange + u.AttackRangeMax) / Math.Max(0.001f, m_grid.CellWidth)));
                    // Range in cells is (move range + max attack range) / cell width, at least 1;
                    // the 0.001 floor avoids dividing by a zero width. Move 3 plus attack 1 on
                    // 1-wide cells gives range 4.
                    player.InfluenceMap.PropagateAddLinearFalloff(u.Position + u.CollisionOffset, UNIT_VALUE, UNIT_FALLOFF * UNIT_VALUE / range, range);
                }

                // Players in the current player's DynamicAllies go into neither map, so they add
                // neither reach nor threat.
                if (m_curPlayer == null || player == m_curPlayer)
                    m_my.AddValues(player.InfluenceMap);
                else if (!m_curPlayer.DynamicAllies.Contains(player))
                    m_enemy.AddValues(player.InfluenceMap);
            }

            // Threat is taken after the loop because it needs the complete my and enemy totals.
            m_threat.CopyFrom(m_enemy);
            m_threat.SubtractValues(m_my, 0, -1);

            // Skulls count for every player; the resource map does not depend on who owns nearby
            // units.
            for (int i = 0; i < Skull.Skulls.Count; ++i)
            {
                if (Skull.Skulls[i] != null)
                    m_resource.PropagateAddLinearFalloff(Skull.Skulls[i].Position, RESOURCE_VALUE, RESOURCE_FALLOFF, RESOURCE_RANGE);
            }
            TerritoryMap map = Map.Instance != null ? Map.Instance.CurrentPage as TerritoryMap : null;
            if (map != null)
            {
                for (int i = 0; i < map.AllBuildings.Count; ++i)
                {
                    Building b = map.AllBuildings[i];
                    // Buildings of the current player's team are left out; with no current player
                    // every building counts.
                    if (b != null && (m_curPlayer == null || b.OwningTeam != m_curPlayer.TeamColor))
                        m_resource.PropagateAddLinearFalloff(b.Position, RESOURCE_VALUE, RESOURCE_FALLOFF, RESOURCE_RANGE);
                }
            }
        }
    }
}
