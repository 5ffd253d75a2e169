using System.Collections.Generic;
using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Runs unit actions one at a time, in the order they were queued. Each queued action gets its
    /// instigator and target when it starts, is entered, updated until it completes or fails, then
    /// exited before the next one starts.
    /// </summary>
    public class UnitActionManager
    {
        private class Entry
        {
            public UnitAction m_action;
            public Unit m_instigator;
            public ITargetable m_target;
            public NetPkt_UnitAction m_netPkt;
        }

        private static UnitActionManager s_instance = new UnitActionManager();
        public static UnitActionManager Instance
        {
            get { return s_instance; }
        }

        private LinkedList<Entry> m_queue = new LinkedList<Entry>();
        private Entry m_current;
        private bool m_bPaused;

        public bool HasActions()
        {
            return m_current != null || m_queue.Count > 0;
        }

        public void Add(UnitAction action, Unit instigator, ITargetable target)
        {
            Add(action, instigator, target, false);
        }

        /// <summary>
        /// Queues an action. A damaging action against a unit of an ally first asks whether to break
        /// the alliance; the dialog queues the action again with bAllianceChecked set once confirmed.
        /// </summary>
        public void Add(UnitAction action, Unit instigator, ITargetable target, bool bAllianceChecked)
        {
            if (action == null)
                return;

            if (!bAllianceChecked && instigator != null && !instigator.IsRemote && action is UnitActionDamaging)
            {
                UnitOwner actingPlayer = instigator.GetOwner();
                Unit targetUnit = target as Unit;
                UnitOwner targetPlayer = targetUnit != null ? targetUnit.GetOwner() : null;
                if (actingPlayer != null && targetPlayer != null && actingPlayer.DynamicAllies.Contains(targetPlayer))
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceBreak.Create(actingPlayer, targetPlayer, null, action, instigator, target, false));
                    return;
                }
            }

            m_queue.AddLast(new Entry() { m_action = action, m_instigator = instigator, m_target = target });
        }

        /// <summary>
        /// Queues an action replayed from a peer; its packet is handed to the action as it starts
        /// and the action is not sent back out.
        /// </summary>
        public void AddNet(UnitAction action, Unit instigator, ITargetable target, NetPkt_UnitAction pkt)
        {
            if (action == null)
                return;
            m_queue.AddLast(new Entry() { m_action = action, m_instigator = instigator, m_target = target, m_netPkt = pkt });
        }

        public void Immediate(UnitAction.Types actionType, Unit instigator, ITargetable target)
        {
            if (instigator == null)
                return;
            Immediate(instigator.GetAction(actionType), instigator, target);
        }

        /// <summary>
        /// Runs an action ahead of everything queued: it is entered now and, if it is not finished
        /// at once, it is the next one updated.
        /// </summary>
        public void Immediate(UnitAction action, Unit instigator, ITargetable target)
        {
            if (action == null)
                return;

            Entry entry = new Entry() { m_action = action, m_instigator = instigator, m_target = target };
            if (m_current != null)
            {
                m_queue.AddFirst(entry);
                return;
            }
            Begin(entry);
            if (m_current != null && IsFinished(m_current.m_action))
            {
                Finish();
            }
        }

        public void Update(float dt)
        {
            if (m_bPaused)
                return;

            if (m_current == null)
            {
                if (m_queue.Count == 0)
                    return;
                Entry next = m_queue.First.Value;
                m_queue.RemoveFirst();
                Begin(next);
                if (m_current == null)
                    return;
            }

            // The action is updated before it is tested, so one whose end came about since the
            // last frame (its confirm dialog closed) still sees that frame.
            m_current.m_action.DoUpdate(dt);
            if (IsFinished(m_current.m_action))
            {
                Finish();
            }
        }

        /// <summary>
        /// Takes a unit's queued actions out, so a script can take the unit over. Returns true when
        /// the unit had nothing running and nothing is left queued for it.
        /// </summary>
        public bool ScriptRemove(Unit u)
        {
            LinkedListNode<Entry> node = m_queue.First;
            while (node != null)
            {
                LinkedListNode<Entry> next = node.Next;
                if (node.Value.m_instigator == u)
                {
                    m_queue.Remove(node);
                }
                node = next;
            }
            return m_current == null || m_current.m_instigator != u;
        }

        public void Pause()
        {
            m_bPaused = true;
            if (m_current != null)
                m_current.m_action.Pause();
        }

        public void Unpause()
        {
            m_bPaused = false;
            if (m_current != null)
                m_current.m_action.Unpause();
        }

        /// <summary>
        /// Drops every queued action and ends the running one.
        /// </summary>
        public void Clear()
        {
            m_queue.Clear();
            if (m_current != null)
            {
                Finish();
            }
        }

        public void EndGame()
        {
            m_queue.Clear();
            m_current = null;
            m_bPaused = false;
        }

        private static bool IsFinished(UnitAction action)
        {
            return action.IsComplete() || action.IsFailed();
        }

        private void Begin(Entry entry)
        {
            UnitAction action = entry.m_action;
            action.Instigator = entry.m_instigator;
            SetTarget(action, entry.m_target);

            m_current = entry;
            // Enter rolls the outcome (an attack's misses): the packet sent takes it from the
            // action, the packet received overwrites it.
            action.DoEnter();
            if (entry.m_netPkt != null)
            {
                action.NetSetup(entry.m_netPkt);
            }
            else if (action.AutoSendNetPacket)
            {
                action.SendNetPacket();
                if (ScreenPlayLevel.IsAsyncGame)
                    AsyncTurnLog.Instance.StartAction(action);
            }
        }

        private void Finish()
        {
            Entry entry = m_current;
            m_current = null;
            entry.m_action.DoExit();
            if (ScreenPlayLevel.IsAsyncGame)
                AsyncTurnLog.Instance.EndAction(entry.m_action);
        }

        private static void SetTarget(UnitAction action, ITargetable target)
        {
            if (target is Unit)
                action.TargetUnit = (Unit)target;
            else if (target is Building)
                action.TargetBuilding = (Building)target;
            else if (target is Skull)
                action.TargetSkull = (Skull)target;
            else if (target is UnitItem)
                action.TargetItem = (UnitItem)target;
            else
                action.TargetUnit = null;
        }
    }
}
