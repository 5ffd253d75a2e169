/*
 * Holds two ledge tutorial tips. TT_LedgeKnockOff shows its text until a button is pressed. While
 * it is up, it lifts the actors named LedgeCavalry1, LedgeInfantry1 and LedgeCavalry2 onto the
 * TutorialTip layer. It keeps references to them so Stop returns exactly those actors to Units.
 * TT_LedgeAttackPrompt requires an action. It counts as performed once the player's selected unit
 * is in ACTION mode with an ATTACK aimed at one of those same three named units. It also counts as
 * performed if any of them is already dead. Both tips look the actors up by name each time, so
 * renaming a ledge actor affects both.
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
    public class TT_LedgeKnockOff : TBSTutorialTip
    {
        /// <summary>
        /// These are set by Start and cleared by Stop. A null means the name was not found or the
        /// tip is not running.
        /// </summary>
        private Actor m_ledgeActor1 = null;
        private Actor m_ledgeActor2 = null;
        private Actor m_ledgeActor3 = null;

        public TT_LedgeKnockOff()
            : base()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            RequireButtonPress = true;
            this.AddText(TBS.Properties.AllResources.TT_LEDGEKNOCKOFF);
        }

        public override void Start()
        {
            // Bring the ledge units forward so the player can see
            // the knockoff mechanic working.
            m_ledgeActor1 = Actor.GetNamed("LedgeCavalry1");
            // A missing actor is simply skipped, so the tip still shows with whichever ledge units
            // exist.
            if (m_ledgeActor1 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor1, "TutorialTip");
            }
            m_ledgeActor2 = Actor.GetNamed("LedgeInfantry1");
            if (m_ledgeActor2 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor2, "TutorialTip");
            }
            m_ledgeActor3 = Actor.GetNamed("LedgeCavalry2");
            if (m_ledgeActor3 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor3, "TutorialTip");
            }
            base.Start();
        }

        public override void Stop()
        {
            // Restore the ledge melee's sorting layer to what it normally is.
            if (m_ledgeActor1 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor1, "Units");
                // Clearing the reference means a second Stop does not touch the actor again.
                m_ledgeActor1 = null;
            }
            if (m_ledgeActor2 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor2, "Units");
                m_ledgeActor2 = null;
            }
            if (m_ledgeActor3 != null)
            {
                World.Instance.UpdateLayer(m_ledgeActor3, "Units");
                m_ledgeActor3 = null;
            }
            base.Stop();
        }
    }

    public class TT_LedgeAttackPrompt : TBSTutorialTip
    {
        public TT_LedgeAttackPrompt()
            : base()
        {
            // Marks this tip as waiting for a player action, which HasPerformed below decides.
            InitActionRequired();

            this.AddText(TBS.Properties.AllResources.TT_LEDGEATTACKPROMPT);
        }

        public override bool HasPerformed()
        {
            // All four lookups run on every call, so a unit that dies or changes selection is
            // picked up immediately.
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            Unit ledgeInfantry = Actor.GetNamed("LedgeInfantry1") as Unit;
            Unit ledgeCavalry1 = Actor.GetNamed("LedgeCavalry1") as Unit;
            Unit ledgeCavalry2 = Actor.GetNamed("LedgeCavalry2") as Unit;

            if (u != null &&
                u.GetMode() == Unit.Modes.ACTION &&
                u.GetAction() == UnitAction.Types.ATTACK &&
                u.GetTarget() != null)
            {
                // A missing named unit gives null here, but the target was already checked
                // non-null, so a missing name never matches by accident.
                if (u.GetTarget() == ledgeInfantry ||
                    u.GetTarget() == ledgeCavalry1 ||
                    u.GetTarget() == ledgeCavalry2)
                {
                    return true;
                }
            }

            // If any ledge unit is already dead, the prompt is satisfied.
            if ((ledgeInfantry != null && ledgeInfantry.IsDead()) ||
                (ledgeCavalry1 != null && ledgeCavalry1.IsDead()) ||
                (ledgeCavalry2 != null && ledgeCavalry2.IsDead()))
            {
                // This lets the prompt finish even if the attack resolved before the selected unit
                // was seen in ACTION mode.
                return true;
            }

            return false;
        }
    }
}
