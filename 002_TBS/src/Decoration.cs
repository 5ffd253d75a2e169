/*
 * Decoration is a placeable decorative actor whose animation file and sort offset are set as
 * properties, mainly from the editor. Setting AnimFile resolves the path, loads the animation and
 * replays the current animation index. Update runs the base logic only in a running, unpaused
 * game, so animations stay still in the editor and during pauses. ScriptAnimProp builds on it with
 * a bounding box that it keeps in step with its position by hand every update.
 */
#region Using
using System;
using System.Linq;
using System.IO;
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
    public class Decoration : BuildingDecorative
    {
        /// <summary>
        /// Extra amount added to the inherited sort order; changing it through SortOffset makes the
        /// layer re-sort.
        /// </summary>
        protected float m_sortOffset;
        public float SortOffset
        {
            get { return m_sortOffset; }
            set
            {
                m_sortOffset = value;
                // The layer is marked dirty so the new order takes effect; an actor not yet in a
                // layer only stores the value.
                if (Layer != null)
                    Layer.DirtySortOrder();
            }
        }
        public override float SortOrder
        {
            get { return base.SortOrder + SortOffset; }
        }
        protected string m_animFile;

        #region Actor Functions

        public Decoration()
            : base()
        {
            // Clears the flag inherited from the base before any file is loaded, so loading an
            // animation does not change this actor's size.
            m_bSetSizeFromAnim = false;
        }
        public override void  StartGame()
        {
            base.StartGame();
            // Animation files whose path contains "Waves" turn off the cached bounding box for
            // this actor once the game starts.
            if ((AnimFile != null) && AnimFile.Contains(@"Waves"))
            {
                m_bUsesCachedBoundingBox = false;
            }
        }
        public override void  Update(GameTime aTime)
        {
            // The base update is skipped in the editor, when there is no current screen, or when
            // that screen is paused. This freezes animations in all three cases.
            if (!World.Instance.IsEditor &&
                (World.Instance.GameManager.GetCurrentScreen() != null) && (!World.Instance.GameManager.GetCurrentScreen().IsPaused()))
            {
                base.Update(aTime);
            }
        }
        [global::AngelXNA.PlacementTool.APTFileName]
        public string AnimFile
        {
            get { return m_animFile; }
            set
            {
                // Assigning the stored value again does nothing. The stored value is the resolved
                // path with its extension, so assigning a name without the extension counts as a
                // change and reloads.
                if (m_animFile != value)
                {
                    // A null or empty name clears the sprite info and detaches the sprite from
                    // this actor instead of loading anything.
                    if (string.IsNullOrEmpty(value))
                    {
                        m_animFile = value;
                        ClearSpriteInfo();
                        if (SpriteObject != null)
                        {
                            SpriteObject.Actor = null;
                            SpriteObject = null;
                        }
                        return;
                    }

                    string animPath = value;
                    // In the editor the content preload can rewrite the path. If it reports
                    // failure, the setter returns without storing the new name.
                    if (World.Instance.IsEditor)
                        if (!World.Instance.EditorPreLoadContent(this, value, EditorContentType.ASEFile, out animPath))
                            return;

                    // A missing extension defaults to .ase; "Anims\\Rock" becomes
                    // "Anims\\Rock.ase".
                    if (!Path.HasExtension(animPath))
                        animPath += ".ase";
                    m_animFile = animPath;
                    LoadASEFile(animPath, true);
                    
                    if (SpriteObject != null)
                    {
                        // An index outside the loaded file's animation count is reset to 0, and
                        // the setter returns before PlayAnim.
                        if (AnimIndex >= SpriteObject.Anims.Count || AnimIndex < 0)
                        {
                            AnimIndex = 0;
                            return;
                        }
                    }
                    PlayAnim(AnimIndex, true);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Decorative prop that has scripted bounding box in the editor effectively be a script prop for SkullsOfTheShogun.
    /// This is intended to be used with animated decorative props.
    /// </summary>
    [global::AngelXNA.PlacementTool.APTExport]
    [global::AngelXNA.PlacementTool.APTCategory("Script"), global::AngelXNA.PlacementTool.APTSizeConstrainProportion(false)]
    public class ScriptAnimProp : Decoration
    {
        /// <summary>
        /// Bounding-box corners relative to Position; the defaults give a 2 by 2 box centred on the
        /// prop until StartGame reads the sprite's box.
        /// </summary>
        private Vector2 m_bbMin = -Vector2.One;
        private Vector2 m_bbMax = Vector2.One;

        #region Actor Functions

        public override void StartGame()
        {
            base.StartGame();

            // Turned back on after the base StartGame, which can switch it off for wave
            // animations.
            m_bUsesCachedBoundingBox = true;

            // Set the min and max of the bb.
            BoxLocal? bb = (m_sprite == null) ? null : m_sprite.GetBB();
            // Without a sprite, or when the sprite gives no box, the default ±1 corners stay in
            // use.
            if (bb.HasValue)
            {
                m_bbMin = bb.Value.Min;
                m_bbMax = bb.Value.Max;
            }
        }
        public override void  Update(GameTime aTime)
        {
 	        // The box is rebuilt after the base update even in the editor or while paused, when
 	        // the base skips its own work, so the box follows the prop as it is moved. At Position
 	        // (10, 5) with the default corners it spans (9, 4) to (11, 6).
 	        base.Update(aTime);

            // To update the bounding box 
            m_bb.Min.X = Position.X + m_bbMin.X;
            m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.X = Position.X + m_bbMax.X;
            m_bb.Max.Y = Position.Y + m_bbMax.Y;
        }
        #endregion
    }
}
