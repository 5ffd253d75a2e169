/*
 * Implements two tips that apply when the player's selected unit carries exactly one skull.
 * TT_SkullEaten1 highlights the selected unit and lifts its first consumed skull onto the
 * TutorialTip layer. Start does this after base.Start, and Stop puts the skull back on Units
 * before base.Stop. TT_SkullEaten2 uses the same condition but takes its display behaviour from
 * TT_ShowFlags.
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
    public class TT_SkullEaten1 : TBSTutorialTip
    {
        public TT_SkullEaten1()
            : base()
        {
            HighlightSelectedActor = true;
            HighlightTargetActor = false;
            this.AddText(TBS.Properties.AllResources.TT_SKULLEATEN1);
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            // A count of zero or two or more skulls does not qualify, and neither does having no
            // selection.
            return (u != null && (u.NumSkulls == 1));
        }

        public override void Start()
        {
            base.Start();
            // The unit is taken from m_selActor, read after base.Start. The Count check guards
            // against a unit whose ConsumedSkulls list is empty.
            Unit u = m_selActor as Unit;
            if (u != null && u.ConsumedSkulls.Count > 0)
            {
                World.Instance.UpdateLayer(u.ConsumedSkulls[0], "TutorialTip");
            }
        }

        public override void Stop()
        {
            Unit u = m_selActor as Unit;
            if (u != null && u.ConsumedSkulls.Count > 0)
            {
                // Only element 0 was lifted in Start, so only it is restored.
                World.Instance.UpdateLayer(u.ConsumedSkulls[0], "Units");
            }
            base.Stop();
        }
    }

    public class TT_SkullEaten2 : TT_ShowFlags
    {
        public TT_SkullEaten2()
            : base()
        {
            HighlightSelectedActor = true;
            HighlightTargetActor = false;
            this.AddText(TBS.Properties.AllResources.TT_SKULLEATEN2);
        }

        public override bool HasRequirements()
        {
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            return (u != null && (u.NumSkulls == 1));
        }
    }
}
