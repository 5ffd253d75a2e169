/*
 * Beach tree decoration. It loads its ASE sprite and picks a random animation so placed trees
 * vary. It reports that it can obscure units.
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
    [APTCategoryAttribute("Beach")]
    [APTSizeConstrainProportionAttribute(false)]
    [APTExportAttribute]
    public class BeachTree : BuildingDecorative
    {
        public BeachTree()
        {
            LoadASEFile("Anims\\Buildings\\Beach_Tree.ase", true);

            if (SpriteObject != null)
            {
                // Out-of-range indices are ignored by the BuildingDecorative AnimIndex setter.
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
            }
        }
        public override bool CanObscureUnits()
        {
            return true;
        }
    }
}
