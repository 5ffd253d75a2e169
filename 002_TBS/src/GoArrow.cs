/*
 * Placeable script actor that shows an arrow sprite animation from an .ase file at a size of 3 by
 * 3. Its Update is skipped entirely while it is hidden; in the placement tool it is exported under
 * Script with proportional sizing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;

namespace TBS
{
    [APTCategory("Script")]
    [APTExport()]
    [APTSizeConstrainProportion(true)]
    public class GoArrow : SpriteActor
    {
        public GoArrow()
            : base()
        {
            LoadASEFile("Anims\\Units\\Progression_arrow.ase", true);
            PlayAnim(0, true);

            Size = Vector2.One * 3f;
        }

        public override void Update(GameTime aTime)
        {
            if (!_visible)
                return;

            base.Update(aTime);
        }
    }
}
