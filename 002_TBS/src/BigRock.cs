/*
 * Rock decoration whose art set is picked through the Type property. The constructor loads
 * nothing, so a rock has no sprite until Type is assigned. Setting Type loads the matching ASE
 * file, keeps the placed size, then either picks a random animation or clamps the current one.
 * Outside the editor, the AnimIndex override stops the sprite, so in game rocks hold still.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    [APTCategoryAttribute("Terrain")]
    [APTSizeConstrainProportionAttribute(false)]
    [APTExportAttribute]
    public class BigRock : BuildingDecorative
    {
        public enum RockType
        {
            BEACH = 0,
            SPRING,
            SUMMER,
            FALL,
            WINTER,
            ISLAND
        }
        
        protected RockType m_type = RockType.BEACH;
        public RockType Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;

                // Size is read before the load and written back after it, so the rock keeps its
                // placed size across an art change.
                Vector2 curSz = this.Size;

                switch(m_type)
                {
                    case RockType.SUMMER:
                        LoadASEFile("Anims\\Buildings\\BigRocks.ase", true);
                        break;
                    case RockType.FALL:
                        LoadASEFile("Anims\\Buildings\\BigRocks_Autumn.ase", true);
                        break;
                    case RockType.WINTER:
                        LoadASEFile("Anims\\Buildings\\BigRocks_Winter.ase", true);
                        break;
                    case RockType.ISLAND:
                        LoadASEFile("Anims\\Buildings\\BigRocks_Island.ase", true);
                        break;
                    // BEACH, and any value not listed above, loads the beach art.
                    default:
                        LoadASEFile("Anims\\Buildings\\BigRocks_Beach.ase", true);
                        break;
                }
                this.Size = curSz;

                if (SpriteObject != null)
                {
                    // -1 is the initial value from BuildingDecorative and means no animation has
                    // been chosen yet. Otherwise the index is clamped to the new file: index 5
                    // with three animations becomes 2.
                    if (AnimIndex == -1)
                    {
                        AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
                    }
                    else
                    {
                        AnimIndex = MathUtil.Clamp(AnimIndex, 0, SpriteObject.Anims.Count - 1);
                    }
                }
            }
        }

        public override int AnimIndex
        {
            get
            {
                return base.AnimIndex;
            }
            set
            {
                base.AnimIndex = value;
                // Stops playback right after the base setter starts it. In the editor the rock
                // stays animated.
                if ((SpriteObject != null) && !World.Instance.IsEditor)
                {
                    SpriteObject.Stop();
                }
            }
        }

        public BigRock()
        {
        }
    }
}
