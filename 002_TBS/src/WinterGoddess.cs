/*
 * A season god whose talk and idle animations switch with the current map. The animation is chosen
 * by whether the map name contains "winter_3", "winter" or neither. The phase of the running
 * animation is carried over to the new one as a fraction of its duration. The static helpers also
 * serve other sprite actors, which reuse the phase captured by the goddess's own StartTalk.
 */
using System;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using AngelXNA.Level;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace TBS
{
    [APTExport]
    [APTCategory("Winter")]
    [APTSizeConstrainProportion(true)]
    public class WinterGoddess : SeasonGod
    {
		public WinterGoddess() : base("Anims\\Units\\WinterGoddess.ase")
        {
        }

		/// <summary>
		/// Phase saved by the instance StartTalk, -1 when no animation was playing; StopTalk does
		/// not refresh it.
		/// </summary>
		static float s_normalizedAnimTime = -1.0f;
        public override void StartTalk()
        {
            SpriteAnim anim = SpriteObject.GetCurrentAnim();
            s_normalizedAnimTime = -1.0f;
            if(anim != null)
            {
                // For example, 0.3 s into a 1.2 s animation stores 0.25.
                s_normalizedAnimTime = anim.GetTime() / anim.GetDuration();
            }
            base.StartTalk();
            // The saved phase is captured before base.StartTalk runs, so it reflects the animation
            // in place before talking began.
            StartTalk(this);
        }

        /// <summary>
        /// Units supply their own phase; any other actor uses the goddess's saved phase.
        /// </summary>
        public static void StartTalk(SpriteActor s)
        {
            float normalizedAnimTime = -1.0f;
            SpriteAnim anim = s.SpriteObject.GetCurrentAnim();

			if (s is Unit)
            {
                if (anim != null)
                {
                    normalizedAnimTime = anim.GetTime() / anim.GetDuration();
                }
            }
            else
            {
                normalizedAnimTime = s_normalizedAnimTime;
            }
            TerritoryMap tm = Map.Instance.CurrentPage as TerritoryMap;
            // A territory map's script file name wins when set; otherwise the level's map file
            // name is used.
            string mapName = (tm != null && !String.IsNullOrEmpty(tm.ScriptFileName)) ? tm.ScriptFileName : ScreenPlayLevel.MapFileName;

            // "winter_3" is tested first because such names also contain "winter"; matching
            // ignores case.
            if(mapName != null && mapName.IndexOf("winter_3", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                s.PlayAnim("CUTSCENE_talking_unit lvl3", true);
            }
            else 
            if(mapName != null && mapName.IndexOf("winter", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                s.PlayAnim("CUTSCENE_talking_unit lvl2", true);
            }
            else
            {
                s.PlayAnim("CUTSCENE_talking_unit", true);
            }
            anim = s.SpriteObject.GetCurrentAnim();
            if (normalizedAnimTime >= 0.0f && anim != null)
            {
                // anim is the talk animation just started by PlayAnim.
                anim.SetTime(normalizedAnimTime * anim.GetDuration());
            }
        }

        /// <summary>
        /// Mirrors StartTalk, returning to the matching idle animation at the same phase.
        /// </summary>
        public static void StopTalk(SpriteActor s)
        {
            SpriteAnim anim = s.SpriteObject.GetCurrentAnim();
            float normalizedAnimTime = -1;
            if (s is Unit)
            {
                if (anim != null)
                {
                    normalizedAnimTime = anim.GetTime() / anim.GetDuration();
                }
            }
            else
            {
                normalizedAnimTime = s_normalizedAnimTime;
            }
            TerritoryMap tm = Map.Instance.CurrentPage as TerritoryMap;
            string mapName = (tm != null && !String.IsNullOrEmpty(tm.ScriptFileName)) ? tm.ScriptFileName : ScreenPlayLevel.MapFileName;

            if (mapName != null && mapName.IndexOf("winter_3", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                s.PlayAnim("Idle lvl3", true);
            }
            else
            if (mapName != null && mapName.IndexOf("winter", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                s.PlayAnim("Idle lvl2", true);
            }
            else
            {
                s.PlayAnim("Idle", true);
            }
            anim = s.SpriteObject.GetCurrentAnim();
            if (normalizedAnimTime >= 0.0f && anim != null)
            {
                anim.SetTime(normalizedAnimTime * anim.GetDuration());
            }
        }

        public override SpritePart GetTalkSpritePart()
        {
            return SpriteObject.FindPart("Units\\Yuki\\Yuki_Face");
        }

        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            return 0.5f;
        }

        public override void StopTalk()
        {
            base.StopTalk();
            StopTalk(this);
        }
        public override void StartGame()
        {
			base.StartGame();
            // Turns off the cached bounding box once the game starts.
            m_bUsesCachedBoundingBox = false;
        }

    }
}
