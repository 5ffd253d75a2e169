/*
 * Beach grass decoration. It loads its ASE sprite, picks a random animation, and draws sorted 1.5
 * above the base sort order.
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

namespace TBS
{
    public class BeachGrass : BuildingDecorative
    {
        public override float SortOrder
        {
            get
            {
                // The offset changes where the grass falls in the draw order compared with actors
                // at the same base order.
                return base.SortOrder + 1.5f;
            }
        }

        public BeachGrass()
        {
            LoadASEFile("Anims\\Buildings\\Tablet_Beach_Grass.ase", true);

            if (SpriteObject != null)
            {
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
            }
        }
    }
}
