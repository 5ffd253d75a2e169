/*
 * Schedules game callbacks over time, with all state held in static fields shared by the whole
 * program. Named SequenceGroup queues each release one parameterless delegate per interval during
 * Update, and they run everything still queued at once on EndTurn. Start-of-turn work is collected
 * separately with AddStartTurn. StartTurn sorts the timed delegates and the unit actions along the
 * longer axis of their sources' spread, and aims a camera pan across the delegates. Update then
 * fires the delegates one by one with per-entry delays and hands the actions one at a time to
 * UnitActionManager; when both were queued at StartTurn, the delegates go first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Messaging;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.Util;

namespace TBS
{
    public class DelegateSequencer
    {
        public delegate void simpleDelegate();
        public delegate void StartTurnDelegate(Actor source);
        public enum StartTurnActionCategory
        {
            MonkShrine,
            LevelSpell,
            CleansingShrine
        }
        protected struct StartTurnActionData
        {
            public StartTurnActionCategory  m_category;
            public Actor                    m_source;
            public UnitAction               m_action;
        };
        public enum StartTurnDelegateCategory
        {
            Haunt,
            Summon,
            MonkShrine,
            Heal,
            RiceBurn,
            RiceText,
            LightningSound,
            LightningAnim,
            LightningDamage
        }
        protected struct StartTurnDelegateData
        {
            public StartTurnDelegateCategory m_category;
            public Actor m_source;
            public StartTurnDelegate m_delegate;
            public float m_delay;
        }
        public enum SortType
        {
            ByX,
            ByY
        }

        /// <summary>
        /// Holds a FIFO of delegates that Update releases one at a time. m_currentTime counts time
        /// since the last release, and m_delegateTiming is the gap needed between releases, shared
        /// by every delegate in the queue.
        /// </summary>
        public class SequenceGroup
        {
            public string m_name;
            public int m_seqIndex = 0;
            public float m_currentTime = 0f;
            public float m_delegateTiming = 1f;
            public Queue<simpleDelegate> m_sequence = new Queue<simpleDelegate>(5);

            public SequenceGroup( string name )
            {
                m_name = name;
            }

            public void Add(simpleDelegate del)
            {
                m_sequence.Enqueue(del);
            }

            public bool IsFinished() { return (m_sequence.Count == 0); }
            public void StartTurn()
            {
                m_seqIndex = 0;
            }

            /// <summary>
            /// Runs every remaining delegate immediately and in queue order, ignoring
            /// m_delegateTiming, so the group is finished when this returns.
            /// </summary>
            public void EndTurn()
            { 
                while ( m_sequence.Count > 0 )
                {
                    CallDelegate();
                }
            }

            /// <summary>
            /// Null entries are dequeued and skipped. In either case the timer restarts at zero, so
            /// any overshoot past the interval is dropped instead of being carried into the next
            /// wait.
            /// </summary>
            protected void CallDelegate()
            {
                simpleDelegate del = m_sequence.Dequeue();
                if ( del != null )
                    del();

                m_currentTime = 0f;
            }

            /// <summary>
            /// At most one delegate fires per call. With timing 1 and dt 0.4 the time goes 0.4,
            /// 0.8, 1.2, and the third call fires and resets it to 0. An empty queue does not
            /// accumulate time, so a newly added delegate waits a full interval.
            /// </summary>
            public void Update(float dt)
            {
                if (m_sequence.Count == 0)
                    return;

                m_currentTime += dt;

                if ( m_currentTime >= m_delegateTiming)
                {
                    CallDelegate();
                }
            }
        };

        /// <summary>
        /// Groups are created on first use by Add and kept across turns; EndTurn drains them but
        /// does not remove them.
        /// </summary>
        static protected List<SequenceGroup>    s_sequenceGroups = new List<SequenceGroup>(4);

        static protected List<StartTurnActionData> s_startTurnActions = new List<StartTurnActionData>(10);
        static protected List<StartTurnDelegateData> s_startTurnDelegates = new List<StartTurnDelegateData>(10);

        /// <summary>
        /// Index of the start-turn entry being processed, or -1 when idle. The delegate list and
        /// the action list share it, so each phase sets it before handing over to the other.
        /// </summary>
        static protected int s_startTurnIndex = 0;

        /// <summary>
        /// s_startTurnTimer accumulates time since the last start-turn delegate fired.
        /// s_startTurnDelay is the wait needed before the next one, taken from the delay of the
        /// delegate that just fired.
        /// </summary>
        static protected float s_startTurnTimer = 0f;
        static protected float s_startTurnDelay = 0f;

        /// <summary>
        /// Camera pan from the first sorted start-turn source to the last, stepped in Update while
        /// start-turn delegates run.
        /// </summary>
        static protected Vector2Interval s_camInterval = new Vector2Interval(Vector2.Zero, Vector2.Zero, 0f, true);

        static private SequenceGroup GetGroupByName( string groupName )
        {
            for ( int i = 0; i < s_sequenceGroups.Count; ++i )
            {
                if (s_sequenceGroups[i].m_name == groupName)
                {
                    return s_sequenceGroups[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Queues a unit action for the start of the next turn. Category is the first sort key, so
        /// all actions of a lower category run before any action of a higher one.
        /// </summary>
        static public void AddStartTurn(StartTurnActionCategory category, Actor source, UnitAction action)
        {
            StartTurnActionData data = new StartTurnActionData();
            data.m_category = category;
            data.m_source   = source;
            data.m_action   = action;
            s_startTurnActions.Add(data);
        }

        /// <summary>
        /// The delay is the wait after this delegate fires before the next one may fire, not a wait
        /// before this one.
        /// </summary>
        static public void AddStartTurn(StartTurnDelegateCategory category, Actor source, StartTurnDelegate del, float delay)
        {
            StartTurnDelegateData data = new StartTurnDelegateData();
            data.m_category = category;
            data.m_source = source;
            data.m_delegate = del;
            data.m_delay = delay;
            s_startTurnDelegates.Add(data);
        }

        /// <summary>
        /// Appends to the named group, creating the group if it is absent. The timing applies to
        /// the whole group, so this call's value replaces any earlier one for delegates still
        /// queued.
        /// </summary>
        static public void Add(string groupName, simpleDelegate del, float timing)
        {
            SequenceGroup group = GetGroupByName(groupName);
            if (group == null)
            {
                group = new SequenceGroup(groupName);
                s_sequenceGroups.Add(group);
            }

            group.Add(del);
            group.m_delegateTiming = timing;
        }

        /// <summary>
        /// Also true when no group exists yet.
        /// </summary>
        static public bool AllGroupsFinished()
        {
            for (int i = 0; i < s_sequenceGroups.Count; ++i)
            {
                if ( !s_sequenceGroups[i].IsFinished() )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True while either start-turn list has entries. Update clears each list once it is fully
        /// processed, and EndTurn clears both.
        /// </summary>
        static public bool IsInStartTurn()
        {
            return (s_startTurnDelegates.Count > 0) || (s_startTurnActions.Count > 0);
        }
        
        /// <summary>
        /// Orders start-turn delegates. Entries from the same source go by ascending category;
        /// otherwise entries go by ascending position along the Sort axis. Any pair involving a
        /// null source, or not ordered by these rules, yields 1.
        /// </summary>
        protected class StartTurnDelegateComparer : IComparer<StartTurnDelegateData>
        {
            private static StartTurnDelegateComparer s_instance;
            public static StartTurnDelegateComparer Instance
            {
                get
                {
                    if (s_instance == null)
                    {
                        s_instance = new StartTurnDelegateComparer();
                    }
                    return s_instance;
                }
            }

            /// <summary>
            /// Set by StartTurn before each sort; the single shared instance keeps the last axis
            /// chosen.
            /// </summary>
            public SortType Sort = SortType.ByX;
            public int Compare(StartTurnDelegateData a, StartTurnDelegateData b)
            {
                if (a.m_source != null && b.m_source != null)
                {
                    if (a.m_source == b.m_source)
                    {
                        if (a.m_category < b.m_category)
                            return -1;
                        else
                            return 1;
                    }
                    else if (Sort == SortType.ByX)
                    {
                        if (a.m_source.Position.X < b.m_source.Position.X)
                            return -1;
                    }   
                    else if (a.m_source.Position.Y < b.m_source.Position.Y)
                    {
                        return -1;
                    }
                }

                return 1;
            }
        }

        protected class StartTurnActionComparer : IComparer<StartTurnActionData>
        {
            private static StartTurnActionComparer s_instance;
            public static StartTurnActionComparer Instance
            {
                get
                {
                    if (s_instance == null)
                    {
                        s_instance = new StartTurnActionComparer();
                    }
                    return s_instance;
                }
            }

            public SortType Sort = SortType.ByX;
            /// <summary>
            /// Sorts by ascending category first. Within one category, entries go by ascending
            /// position along the Sort axis, and pairs with a null source fall through to 1.
            /// </summary>
            public int Compare(StartTurnActionData a, StartTurnActionData b)
            {
                if (a.m_category < b.m_category)
                    return -1;
                else if (a.m_category == b.m_category && a.m_source != null && b.m_source != null)
                {
                    if (Sort == SortType.ByX)
                    {
                        if (a.m_source.Position.X < b.m_source.Position.X)
                            return -1;
                    }
                    else if (a.m_source.Position.Y < b.m_source.Position.Y)
                    {
                        return -1;
                    }
                }

                return 1;
            }
        }

        /// <summary>
        /// Call this before Update processes a new turn's start-turn lists. The index becomes -1 so
        /// the action phase can begin, or 0 when delegates exist so they run first. With the delay
        /// and timer at 0, the first delegate fires on the first Update whose dt is positive.
        /// </summary>
        static public void StartTurn()
        {
            s_startTurnIndex = -1;

            for ( int i = 0; i < s_sequenceGroups.Count; ++i )
            {
                s_sequenceGroups[i].StartTurn();
            }

            if (s_startTurnDelegates.Count > 0)
            {
                s_startTurnIndex = 0;
                s_startTurnTimer = 0f;
                s_startTurnDelay = 0f;

                bool bFirstPoint = false;
                Vector2 topLeft = Vector2.Zero;
                Vector2 bottomRight = Vector2.Zero;

                // Bounding box of the non-null sources. If there are none it stays at zero, and
                // the sort falls back to ByX.
                for (int i = 0; i < s_startTurnDelegates.Count; ++i)
                {
                    if (s_startTurnDelegates[i].m_source != null)
                    {
                        if (!bFirstPoint)
                        {
                            topLeft = s_startTurnDelegates[i].m_source.Position;
                            bottomRight = s_startTurnDelegates[i].m_source.Position;

                            bFirstPoint = true;
                        }
                        else
                        {
                            if (s_startTurnDelegates[i].m_source.Position.Y < topLeft.Y)
                            {
                                topLeft.Y = s_startTurnDelegates[i].m_source.Position.Y;
                            }
                            else if (s_startTurnDelegates[i].m_source.Position.Y > bottomRight.Y)
                            {
                                bottomRight.Y = s_startTurnDelegates[i].m_source.Position.Y;
                            }

                            if (s_startTurnDelegates[i].m_source.Position.X < topLeft.X)
                            {
                                topLeft.X = s_startTurnDelegates[i].m_source.Position.X;
                            }
                            else if (s_startTurnDelegates[i].m_source.Position.X > bottomRight.X)
                            {
                                bottomRight.X = s_startTurnDelegates[i].m_source.Position.X;
                            }
                        }
                    }
                }
                
                // Example: sources at (0,0), (2,5) and (1,3) give a box from (0,0) to (2,5),
                // spanning 2 in X and 5 in Y, so they are sorted by Y. Equal spans pick X.
                if (bottomRight.Y - topLeft.Y > bottomRight.X - topLeft.X)
                {
                    StartTurnDelegateComparer.Instance.Sort = SortType.ByY;
                }
                else
                {
                    StartTurnDelegateComparer.Instance.Sort = SortType.ByX;
                }
                //sorts along the longer axis, small to big.
                SortUtil.InsertionSort<StartTurnDelegateData>(s_startTurnDelegates, StartTurnDelegateComparer.Instance);
                // The pan lasts the sum of all delays; for example, delays 0.5, 1.0 and 0.5 give
                // 2.0.
                float delayTime = 0f;
                for (int i = 0; i < s_startTurnDelegates.Count; ++i)
                {
                    delayTime += s_startTurnDelegates[i].m_delay;
                }
                // Uses the sources of the first and last sorted entries, so both of those entries
                // need a non-null source.
                s_camInterval.Start(s_startTurnDelegates[0].m_source.Position, s_startTurnDelegates[s_startTurnDelegates.Count - 1].m_source.Position, delayTime, true);
            }

            // Actions are only sorted here. Update starts them later, once the delegate phase is
            // done, or at once when there are no delegates.
            if (s_startTurnActions.Count > 0)
            {
                //find bounding box of actions.
                bool bFirstPoint = false;
                Vector2 topLeft = Vector2.Zero;
                Vector2 bottomRight = Vector2.Zero;

                for (int i = 0; i < s_startTurnActions.Count; ++i)
                {
                    if (s_startTurnActions[i].m_source != null )
                    {
                        if (!bFirstPoint)
                        {
                            topLeft = s_startTurnActions[i].m_source.Position;
                            bottomRight = s_startTurnActions[i].m_source.Position;

                            bFirstPoint = true;
                        }
                        else
                        {
                            if (s_startTurnActions[i].m_source.Position.Y < topLeft.Y)
                            {
                                topLeft.Y = s_startTurnActions[i].m_source.Position.Y;
                            }
                            else if (s_startTurnActions[i].m_source.Position.Y > bottomRight.Y)
                            {
                                bottomRight.Y = s_startTurnActions[i].m_source.Position.Y;
                            }

                            if (s_startTurnActions[i].m_source.Position.X < topLeft.X)
                            {
                                topLeft.X = s_startTurnActions[i].m_source.Position.X;
                            }
                            else if (s_startTurnActions[i].m_source.Position.X > bottomRight.X)
                            {
                                bottomRight.X = s_startTurnActions[i].m_source.Position.X;
                            }
                        }
                    }
                }

                if (bottomRight.Y - topLeft.Y > bottomRight.X - topLeft.X)
                {
                    StartTurnActionComparer.Instance.Sort = SortType.ByY;
                }
                else
                {
                    StartTurnActionComparer.Instance.Sort = SortType.ByX;
                }

                SortUtil.InsertionSort<StartTurnActionData>(s_startTurnActions, StartTurnActionComparer.Instance);
            }
        }

        /// <summary>
        /// Each group's remaining delegates run immediately, but pending start-turn delegates and
        /// actions are dropped without running.
        /// </summary>
        static public void EndTurn()
        {
            for ( int i = 0; i < s_sequenceGroups.Count; ++i )
            {
                s_sequenceGroups[i].EndTurn();
            }

            s_startTurnDelegates.Clear();
            s_startTurnActions.Clear();
        }

        /// <summary>
        /// Sequence groups advance on every call. Start-turn work advances only when no dialog is
        /// open, or in a network game while not saving.
        /// </summary>
        static public void Update( float dt )
        {
            for (int i = 0; i < s_sequenceGroups.Count; ++i)
            {
                s_sequenceGroups[i].Update(dt);
            }

            if (World.Instance.GameManager.GetCurrentDialog() == null || (World.Instance.IsNetGame && !ScreenPlayLevel.IsSaving))
            {
                if ( s_startTurnDelegates.Count > 0 && s_startTurnIndex >= 0 )
                {
                    if (s_camInterval.ShouldStep)
                    {
                        World.Instance.Camera.SetTargetPosition( s_camInterval.Step(dt));
                    }
                    s_startTurnTimer += dt;

                    // Subtracting the delay instead of zeroing the timer carries any overshoot
                    // forward. Example with delays 0.5 and 1.0: the first delegate fires at once
                    // because the delay starts at 0, and the second fires once more than 0.5 has
                    // accumulated.
                    if (s_startTurnTimer > s_startTurnDelay)
                    {
                        s_startTurnTimer -= s_startTurnDelay;
                        s_startTurnDelegates[s_startTurnIndex].m_delegate(s_startTurnDelegates[s_startTurnIndex].m_source);
                        // The fired entry's delay becomes the wait before the next entry.
                        s_startTurnDelay = s_startTurnDelegates[s_startTurnIndex].m_delay;

                        ++s_startTurnIndex;

                        // After the last entry the list is cleared and the camera target released,
                        // which lets the action phase run on later calls.
                        if (s_startTurnIndex >= s_startTurnDelegates.Count)
                        {
                            s_startTurnIndex = -1;
                            s_startTurnDelegates.Clear();
                            World.Instance.Camera.ClearTargetPosition();
                        }
                    }
                }
                else if ( s_startTurnActions.Count > 0 )
                {
                    // A new action starts when none has started yet (index -1) or when
                    // UnitActionManager has no actions left from the previous one. Otherwise the
                    // manager is updated here.
                    if (s_startTurnIndex < 0 || !UnitActionManager.Instance.HasActions())
                    {
                        ++s_startTurnIndex;

                        // Once every action has been handed out, the index becomes 0 if delegates
                        // were queued in the meantime, so the delegate phase picks them up on the
                        // next call; otherwise it becomes -1.
                        if (s_startTurnIndex >= s_startTurnActions.Count)
                        {
                            //end of list
                            s_startTurnIndex = (s_startTurnDelegates.Count > 0) ? 0 : -1;
                            s_startTurnActions.Clear();
                        }
                        else
                        {
                            // The source is passed through an as cast, so a source that is not a
                            // Unit arrives as null.
                            UnitActionManager.Instance.Add(s_startTurnActions[s_startTurnIndex].m_action, s_startTurnActions[s_startTurnIndex].m_source as Unit, null);
                        }
                    }
                    else
                    {
                        UnitActionManager.Instance.Update(dt);
                    }
                }
                else if (s_startTurnDelegates.Count > 0 && s_startTurnIndex < 0)
                {
                    // Delegates with an idle index start here without sorting or a new camera pan,
                    // and the first one waits for its own delay.
                    s_startTurnIndex = 0;
                    s_startTurnDelay = s_startTurnDelegates[s_startTurnIndex].m_delay;
                }
            }
        }
    }
}
