/*
 * Decorative god actors driven by an animation state machine with Appear, Disappear, PlayCustom
 * and a default idle state. StartGame caches a bounding box taken from the playing sprite and
 * widened by fixed margins, and Update re-anchors that box at the actor's position every frame
 * before the base update. Talking switches between the talk and idle animations and tries to keep
 * the animation's phase, scaled by a phase length that each subclass supplies. FallGod supplies
 * the asset, the talk head part and those phase lengths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;

namespace TBS
{
    public class SeasonGod : BuildingDecorative
    {
		Vector2 m_bbMin, m_bbMax;

        public SeasonGod(string aseFile)
        {
            m_animSM = new AnimStateMachine();
            m_animSM.Owner = this;

            m_playCustomState = new AnimState_PlayCustom();
            m_animSM.AddState("PlayCustom", m_playCustomState);

            ContentSlot = 0;

            LoadASEFile(aseFile, true);

            if (m_sprite != null)
                m_sprite.BlendEnable = false;
			
			AnimState anms = new AnimState_PlayCustom("appear");
            AnimSM.AddState("Appear", anms);
			
			anms = new AnimState_PlayCustom("disappear");
            AnimSM.AddState("Disappear", anms);

            anms = new AnimState_Idle("Idle");
            AnimSM.AddDefaultState("idle", anms);
			
            AnimSM.GoToState("idle");
        }
		
		public override void StartGame()
        {
            base.StartGame();

            m_bUsesCachedBoundingBox = true;

            if (m_sprite != null && m_sprite.IsPlaying)
            {
                BoundingBox2D? bb = m_sprite.GetBB();
                if (bb != null)
				{
					// The offsets are relative to the sprite origin. A sprite box from (-2,-1) to
					// (2,3) gives offsets (-3,-1.5) and (3,5), so at position (10,0) Update spans
					// (7,-1.5) to (13,5). If no box is found, the offsets stay zero.
					m_bbMin = bb.Value.Min - new Vector2(1, 0.5f);
					m_bbMax = bb.Value.Max + new Vector2(1f, 2f);
				}
            }
        }
        public override void StartTalk()
        {
            SpriteAnim anim = SpriteObject.GetCurrentAnim();
            float phaseTime = -1;
            if (anim != null)
            {
                phaseTime = GetPhaseNormalizedTime(anim);
            }

            base.StartTalk();
            PlayAnim("CUTSCENE_talking_unit", true);

            if (phaseTime >= 0)
            {
                // Applies phase × phase length × duration to the animation captured before the
                // switch. For FallGod with a non-idle animation, phase 0.4 and a duration of 2 s,
                // this gives SetTime(0.4).
                anim.SetTime(phaseTime * GetNormalizedPhaseLength(anim) * anim.GetDuration());
            }
        }
        public override void StopTalk()
        {
            // If the state machine is already idle, there is nothing to stop.
            if (AnimSM.IsInState("idle"))
            {
                return;
            }

            SpriteAnim anim = SpriteObject.GetCurrentAnim();
            float phaseTime = -1;
            if (anim != null)
            {
                phaseTime = GetPhaseNormalizedTime(anim);
            }

            base.StopTalk();
            PlayAnim("idle", true);

            if (phaseTime >= 0)
            {
                anim.SetTime(phaseTime * GetNormalizedPhaseLength(anim) * anim.GetDuration());
            }
        }
		
		public override void  Update(GameTime aTime)
		{
			m_bb.Min.X = Position.X + m_bbMin.X;
            m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.X = Position.X + m_bbMax.X;
            m_bb.Max.Y = Position.Y + m_bbMax.Y;
			
			base.Update (aTime);
		}
    }


    [AngelXNA.PlacementTool.APTExport]
    [AngelXNA.PlacementTool.APTSizeConstrainProportion(true)]
    [AngelXNA.PlacementTool.APTCategory("Fall")]
    public class FallGod : SeasonGod
    {
        public FallGod()
            : base("Anims\\Units\\FallGod.ase")
        {
        }

       
        public override SpritePart GetTalkSpritePart()
        {
            return SpriteObject.FindPart("Units\\Fujin\\Fujin_Head");
        }

        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            // The match is case-sensitive: names that contain "Idle" use the full length, and all
            // others use half.
            if (anim.Name.Contains("Idle"))
            {
                return 1;
            }
            else
            {
                return 0.5f;
            }
        }
    }
}
