/*
 * Implements a tutorial tip for archers that applies only in round 2 while the level is in
 * ROUND_PLAY. Start moves every living archer of the current player onto the TutorialTip layer, so
 * they stand out with the tip. Stop moves them back to the Units layer. Stop scans the alive units
 * again instead of remembering which actors Start moved. Both methods do their layer work before
 * calling the base method.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    public class TT_ArcherAttackFirst : TBSTutorialTip
    {
        public TT_ArcherAttackFirst()
            : base()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            this.AddText(TBS.Properties.AllResources.TT_ARCHERATTACKFIRST);
        }

        public override bool HasRequirements()
        {
            // If the current screen is not a play level, the cast yields null and the tip stays
            // inactive.
            ScreenPlayLevel play = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (play != null &&
                play.RoundNum == 2 &&
                play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY)
            {
                return true;
            }

            return false;
        }

        public override void Start()
        {
            UnitOwner p = ScreenPlayLevel.GetPlayer();
            if (p != null)
            {
                for (int i = 0; i < p.AliveUnits.Count; ++i)
                {
                    // Archers are recognised by the type of their archetype, not by name, so every
                    // living archer is lifted.
                    if (p.AliveUnits[i].GetArchetype() is UnitArchetype_Archer)
                    {
                        World.Instance.UpdateLayer(p.AliveUnits[i], "TutorialTip");
                    }
                }
            }
            base.Start();
        }

        public override void Stop()
        {
            UnitOwner p = ScreenPlayLevel.GetPlayer();
            if (p != null)
            {
                for (int i = 0; i < p.AliveUnits.Count; ++i)
                {
                    if (p.AliveUnits[i].GetArchetype() is UnitArchetype_Archer)
                    {
                        World.Instance.UpdateLayer(p.AliveUnits[i], "Units");
                    }
                }
            }
            base.Stop();
        }
    }
}
