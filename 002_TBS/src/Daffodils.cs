/*
 * A spring decoration that loads the daffodil animation set and starts on a randomly chosen
 * animation. Placed copies of the same prop therefore tend to look different from one another.
 */
#region Using
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;
using Color = Microsoft.Xna.Framework.Color;
using PointLocal = System.Drawing.Point;
using RectangleLocal = System.Drawing.Rectangle;
using BoxLocal = AngelXNA.Infrastructure.BoundingBox2D;
#endregion


namespace TBS
{
    [global::AngelXNA.PlacementTool.APTCategory("Spring"), global::AngelXNA.PlacementTool.APTExport,
        global::AngelXNA.PlacementTool.APTSizeConstrainProportion(false)]
    public class Daffodils : BuildingDecorative
    {
        #region Actor Functions

        public Daffodils()
        {
            LoadASEFile("Anims\\Buildings\\Daffodils.ase", true);
            // The random pick is guarded because SpriteObject stays null if the animation file did
            // not load. The range is taken from however many animations the file contains.
            if (SpriteObject != null)
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
        }

        #endregion
    }
}
