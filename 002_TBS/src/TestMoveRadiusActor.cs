/*
 * Editor actor that draws a ring sized to a unit archetype's move range. Setting Archetype reruns
 * SizeArchetype, which maps the enum value to the matching player-one archetype and sets both
 * width and height to twice its move range. The constructor starts at infantry and sizes
 * immediately.
 */
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;

namespace TBS
{
    /// <summary>
    /// Editor actor that shows the move radius of a unit archetype.
    /// </summary>
    [APTExport]
    [APTSizableAttribute(false)]
    [APTCategoryAttribute("Units")]
    public class TestMoveRadiusActor : RadiusActor
    {
        private SpawnPoint.ArchetypeType m_archetype;
        public SpawnPoint.ArchetypeType Archetype
        {
            get { return m_archetype; }
            // The setter resizes at once, so the ring's size always matches the current archetype.
            set { 
                m_archetype = value;
                SizeArchetype();
            }
        }

        private void SizeArchetype()
        {
            // Stays null for any enum value the switch does not list.
            UnitArchetype arch = null;
            switch (m_archetype)
            {
                case SpawnPoint.ArchetypeType.INFANTRY: arch = UnitArchetypes.P1Infantry; break;
                case SpawnPoint.ArchetypeType.CAVALRY: arch = UnitArchetypes.P1Cavalry; break;
                case SpawnPoint.ArchetypeType.ARCHER: arch = UnitArchetypes.P1Archer; break;
                case SpawnPoint.ArchetypeType.GENERAL: arch = UnitArchetypes.P1General; break;
                case SpawnPoint.ArchetypeType.FOXMONK: arch = UnitArchetypes.P1FoxMonk; break;
                case SpawnPoint.ArchetypeType.SALMONK: arch = UnitArchetypes.P1SalamanderMonk; break;
                case SpawnPoint.ArchetypeType.CROWMONK: arch = UnitArchetypes.P1CrowMonk; break;
            }

            // A null archetype leaves the previous size unchanged. A move range of 3 gives a 6 × 6
            // size, because the range is used as the radius.
            if (arch != null)
                this.Size = new Vector2(arch.m_moveRange * 2.0f, arch.m_moveRange * 2.0f);
        }

        public TestMoveRadiusActor()
            : base(Color.White, @"Units\radiusedge", @"Units\MOV_ring", 0, 1)
        {
            m_archetype = SpawnPoint.ArchetypeType.INFANTRY;
            SizeArchetype();
        }
    }
}
