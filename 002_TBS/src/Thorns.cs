using AngelXNA.Level;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;

namespace TBS
{
    /// <summary>
    /// A patch of thorns. A unit pushed into it (knocked back, gusted) takes one point of damage,
    /// once per push (Unit.ThornDamage); the AI reads it as damaging terrain
    /// (TerritoryMap.TestTerrainDamage).
    /// </summary>
    [APTExport]
    [APTSizeConstrainProportion(false)]
    [APTCategory("Terrain")]
    public class Thorns : Building
    {
        public Thorns()
        {
            LoadASEFile("Anims\\Buildings\\Thorns.ase", true);
            m_terType = Terrain.Types.THORNS;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;
            for (int i = 0; i < map.AllUnits.Count; ++i)
            {
                Unit u = map.AllUnits[i];
                if (u == null || u.IsDead())
                    continue;
                Vector2 pos = u.CollisionPosition;
                if (IsPointInside(ref pos))
                    u.ThornDamage(this);
            }
        }
    }
}
