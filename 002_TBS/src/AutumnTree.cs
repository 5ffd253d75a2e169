/*
 * Autumn tree decoration. It loads its sprite from an ASE file and picks a random animation, so
 * placed trees don't all look alike. It reports that it can obscure units.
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
    [APTExportAttribute]
    [APTCategoryAttribute("Fall")]
    [APTSizeConstrainProportionAttribute(false)]
    public class AutumnTree : BuildingDecorative
    {
        public AutumnTree()
        {
            LoadASEFile("Anims\\Buildings\\Autumn_Trees.ase", true);

            if (SpriteObject != null)
            {
                // The AnimIndex setter in BuildingDecorative ignores any value outside the loaded
                // animation count.
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
            }
        }

        public override bool CanObscureUnits()
        {
            return true;
        }
    }
}
