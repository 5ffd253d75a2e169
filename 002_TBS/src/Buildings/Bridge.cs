/*
 * Red bridge terrain decoration. It uses the "Props\red_bridge" sprite at a default size of 22 by
 * 15 and renders in the WORLD_NORMALIZED batch. Its batch start begins the world-space render
 * state itself.
 */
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

namespace TBS.Buildings
{
    [APTExportAttribute]
    [APTSizeConstrainProportionAttribute(false)]
    [APTCategoryAttribute("Terrain")]
    public class Bridge : BuildingDecorative
    {
        public Bridge()
        {
            ContentSlot = TBSGameManager.LevelContentSlot;
            Sprite = "Props\\red_bridge";
            // This is only the initial size; the editor can resize the bridge because proportions
            // aren't constrained.
            Size = new Vector2(22, 15);
        }

        public override SpriteActor.BatchType GetBatchType()
        {
            return SpriteActor.BatchType.WORLD_NORMALIZED;
        }

        public override bool StartBatchRender(Camera aCamera)
        {
            // Returning true tells the caller the batch is ready after the world-space begin.
            World.Instance.RenderStateManager.Begin(ObjectSpace.WORLD_SPACE);
            return true;
        }
    }
}
