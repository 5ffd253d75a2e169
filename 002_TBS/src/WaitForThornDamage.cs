using AngelXNA.Actors;
using AngelXNA.Messaging;
using TBS.ScriptCommands;
using AngelXNA.Util;

namespace TBS
{
    /// <summary>
    /// Script step that completes once thorns have damaged one of the given player's units and that
    /// unit is no longer in action mode.
    /// </summary>
    public class WaitForThornDamage : WaitForMsg
    {
        Unit m_damagedUnit;
        int m_playerMapPos;

        bool m_bIgnoreGeneral;

        public AngelXNA.Actors.Actor GetDamagedUnit()
        {
            return m_damagedUnit;
        }

        public AngelXNA.Actors.Actor GetAttackingUnit()
        {
            if (m_damagedUnit != null)
            {
                return m_damagedUnit.LastAttackedByUnit;
            }
            return null;
        }

        public WaitForThornDamage(int playerMapPos)
            : this(playerMapPos, false) { }

        public WaitForThornDamage(int playerMapPos, bool bIgnoreGeneral)
            : base(Messages.UnitDamaged)
        {
            m_playerMapPos = playerMapPos;
            m_bIgnoreGeneral = bIgnoreGeneral;
        }

        public override int GetHashCode()
        {
            int h = 23;

            // Hash mixes the message name, player slot, general flag and required count, so two
            // waits that differ in any of these hash differently.
            h = h * 37 + WebUtil.GetStringHash(m_msgName);
            h = h * 37 + m_playerMapPos;
            h = h * 37 + (m_bIgnoreGeneral ? 1 : 0);
            h = h * 37 + m_requiredCount;

            return h;
        }

        public override void ReceiveMessage(Message message)
        {
            Message_Damage damageMsg = message as Message_Damage;
            if (damageMsg != null)
            {
                Thorns pThorns = damageMsg.Attacker as Thorns;
                if (pThorns != null)
                {
                    Unit pUnit = damageMsg.Sender as Unit;
                    if (pUnit != null && pUnit.GetOwner() == ScriptCommands.Util.GetPlayerByMapPos(m_playerMapPos))
                    {
                        // With the flag set, a damaged Shogun-archetype unit is skipped; any other
                        // unit of that player is recorded.
                        if (!m_bIgnoreGeneral || !(pUnit.GetArchetype() is UnitArchetype_Shogun))
                        {
                            // Only the most recent matching unit is kept; a later thorn hit
                            // overwrites an earlier one.
                            m_damagedUnit = pUnit;
                        }
                    }
                }
            }
        }

        public override bool IsComplete()
        {
            Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();

            //Wait until the damage is shown before carrying on
            //There was a bug where if the player DIDN'T click on the thorn, the unit wouldn't be selected, which would break
            //the script command, because the message is still waiting. You can't detect whether the player selected a thorn
            //belonging to another player.
            return m_damagedUnit != null && (selectedUnit == null || selectedUnit.GetMode() != Unit.Modes.ACTION);
        }

        public override void Exit(bool bIsLevelExiting)
        {
            Switchboard.Instance.Unsubscribe(m_msgName, this);
            // Clearing the count on exit lets the step start from zero if the script runs it
            // again.
            m_count = 0;
        }

        public override void Reset()
        {
            // Reset clears only the recorded unit; the subscription and count are handled in Exit.
            m_damagedUnit = null;
        }
    }
}
