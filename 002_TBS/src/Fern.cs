/*
 * A summer decoration that loads the fern animation set and starts on a randomly chosen animation.
 * This gives separately placed ferns different looks without any setup in the editor.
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
    [global::AngelXNA.PlacementTool.APTCategory("Summer"), global::AngelXNA.PlacementTool.APTExport,
        global::AngelXNA.PlacementTool.APTSizeConstrainProportion(false)]
    public class Fern : BuildingDecorative
    {
        #region Actor Functions

        public Fern()
        {
            LoadASEFile("Anims\\Buildings\\Ferns.ase", true);
            // The guard leaves AnimIndex unchanged when the file did not load and SpriteObject is
            // null.
            if (SpriteObject != null)
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
        }

        #endregion
    }
}
