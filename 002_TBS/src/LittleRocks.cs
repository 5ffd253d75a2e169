/*
 * A small rock decoration that picks a random animation from its set. Outside the editor it stops
 * the sprite each time the index is set, so each rock shows a single frame that does not change.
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
    [global::AngelXNA.PlacementTool.APTCategory("Terrain"), global::AngelXNA.PlacementTool.APTExport,
        global::AngelXNA.PlacementTool.APTSizeConstrainProportion(false)]
    public class LittleRocks : BuildingDecorative
    {
        #region Actor Functions

        public LittleRocks() : base()
        {
            LoadASEFile("Anims\\Buildings\\LittleRocks.ase", true);
            // Goes through the overriding AnimIndex setter below, so the random pick also stops
            // playback during play.
            if (SpriteObject != null)
                AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
        }
        public override int AnimIndex
        {
            get
            {
                return base.AnimIndex;
            }
            set
            {
                // The base setter runs first so the new animation is selected before any stop.
                base.AnimIndex = value;
                // In the editor the sprite keeps playing; during play it is stopped after every
                // index change.
                if ((SpriteObject != null) && (!World.Instance.IsEditor))
                    SpriteObject.Stop();
            }
        }
        #endregion
    }
}
