/*
 * Puts a decorative skull sprite on the map, listed under Units in the placement tool and not
 * resizable there. It loads its animation from content slot 0 and starts the idle animation.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace TBS
{
    [APTCategory("Units")]
    [APTExport]
    [APTSizable(false)]
    public class SkullDecorative : SpriteActor
    {
        protected bool m_bFlip = false;

        [CategoryAttribute("StaticObstacle")]
        public virtual bool FlipImage
        {
            get { return m_bFlip; }
            set
            {
                // FlipImage changes only the sign of Size.X and keeps its size, so (2,3) flipped
                // becomes (-2,3) and unflipped becomes (2,3) again.
                if (m_bFlip != value)
                {
                    m_bFlip = value;
                    if(value)
                        Size = new Vector2(-Math.Abs(Size.X), Size.Y);
                    else
                        Size = new Vector2(Math.Abs(Size.X), Size.Y);
                }
            }
        }

        #region setup methods
        public SkullDecorative()
        {
            ContentSlot = 0;

            LoadASEFile("Anims\\Units\\Skull.ase", true);
            
            PlayAnim("Skull_idle", false);
        }

        #endregion
    }
}
