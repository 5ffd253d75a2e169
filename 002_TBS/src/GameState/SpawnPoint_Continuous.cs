/*
 * Spawns a unit again some turns after the previous one dies, unlike the base point, which spawns
 * only when a message arrives. The first spawn still comes through the base message handler, which
 * calls the Spawn override here and moves the state from WAITING_FOR_MSG to WAITING_FOR_DEATH.
 * Each frame, Update watches the last spawned unit. When it dies, the round is recorded. Once
 * enough rounds have passed, it is the chosen player's turn and the optional trigger holds, a new
 * unit is spawned for the same owner. The cycle repeats until MaxSpawns is reached.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using TBS;
using TBS.ScriptCommands;

namespace TBS.GameState
{
    [APTExport]
    [APTSizable(false)]
    [APTCategoryAttribute("Script")]
    public class SpawnPoint_Continuous : SpawnPoint
    {
        #region Data Members
        /// <summary>
        /// Rounds to wait after the death before respawning, counted from the round in which the
        /// death was seen.
        /// </summary>
        protected int m_numTurnsBetween = 2;
        /// <summary>
        /// Map position of the player on whose turn the respawn may happen; it is resolved through
        /// Util.GetPlayerByMapPos.
        /// </summary>
        protected int m_spawnOnPlayerTurn = 1;

        public enum SpawnState
        {
            WAITING_FOR_MSG,
            WAITING_FOR_DEATH,
            WAITING_FOR_NUMTURNS,
            DONE
        }

        protected Unit m_lastSpawned;
        /// <summary>
        /// Round number recorded when the last spawned unit was first seen dead; it is the base for
        /// the NumTurnsBetween wait.
        /// </summary>
        protected int m_deadOnTurnNum;

        #endregion

        #region Properties
        public int NumTurnsBetween
        {
            get
            {
                return m_numTurnsBetween;
            }
            set
            {
                m_numTurnsBetween = value;
            }
        }

        [Browsable(false)]
        public string LastSpawnedName { get; set; }

        public int SpawnOnPlayerTurn
        {
            get
            {
                return m_spawnOnPlayerTurn;
            }
            set
            {
                m_spawnOnPlayerTurn = value;
            }
        }
        [Browsable(false)]
        public SpawnState CurrentSpawnState { get; set; }

        public string TriggerName { get; set; }
        #endregion

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (this.CurrentSpawnState == SpawnState.DONE)
            {
                return;
            }
            ScreenPlayLevel oldWorld = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (oldWorld == null)
            {
                return;
            }

            // Looks the unit up again by name when the reference is gone, for example after
            // Unregister has cleared it.
            if (m_lastSpawned == null && !string.IsNullOrEmpty(this.LastSpawnedName))
            {
                m_lastSpawned = Actor.GetNamed(this.LastSpawnedName) as Unit;
            }

            if (this.CurrentSpawnState == SpawnState.WAITING_FOR_DEATH)
            {
                if (m_lastSpawned != null && m_lastSpawned.IsDead())
                {
                    m_deadOnTurnNum = oldWorld.RoundNum;
                    this.CurrentSpawnState = SpawnState.WAITING_FOR_NUMTURNS;
                }
            }
            else if (this.CurrentSpawnState == SpawnState.WAITING_FOR_NUMTURNS)
            {
                // Example: the unit dies in round 5 with NumTurnsBetween 2, so the respawn waits
                // until round 7 or later, and then also for the SpawnOnPlayerTurn player's turn
                // and the trigger.
                if (oldWorld.RoundNum >= m_deadOnTurnNum + m_numTurnsBetween &&
                     oldWorld.GetCurrentPlayer() == Util.GetPlayerByMapPos(this.SpawnOnPlayerTurn) &&
                     CheckTrigger())
                {
                    // The new unit goes to the owner of the previous one, so the side stays the
                    // same across respawns.
                    Unit u = Spawn(m_lastSpawned.GetOwner());
                    CurrentSpawns += 1;
                    MaybeMoveToActor(u);

                    // A MaxSpawns of 0 or less means no limit, so the cycle goes back to waiting
                    // for the death forever.
                    if (this.MaxSpawns > 0 && CurrentSpawns >= this.MaxSpawns)
                    {
                        this.CurrentSpawnState = SpawnState.DONE;
                    }
                    else
                    {
                        this.CurrentSpawnState = SpawnState.WAITING_FOR_DEATH;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no trigger is named or the named trigger actor is not found, so a
        /// missing trigger never blocks a respawn. Otherwise it requires at least one actor inside
        /// the trigger.
        /// </summary>
        private bool CheckTrigger()
        {
            if (string.IsNullOrEmpty(TriggerName))
            {
                return true;
            }
            TriggerActor trigger = Actor.GetNamed(TriggerName) as TriggerActor;
            if (trigger == null)
            {
                return true;
            }

            return trigger.ContainedActors.Count > 0;
        }

        /// <summary>
        /// Records the new unit and its name for the death check. Only the first spawn changes the
        /// state; later spawns leave the state for Update to set.
        /// </summary>
        protected override Unit Spawn(UnitOwner owner)
        {
            m_lastSpawned = base.Spawn(owner);
            this.LastSpawnedName = m_lastSpawned.Name;
            if (this.CurrentSpawnState == SpawnState.WAITING_FOR_MSG)
            {
                this.CurrentSpawnState = SpawnState.WAITING_FOR_DEATH;
            }
            return m_lastSpawned;
        }

        /// <summary>
        /// Clears only the reference. LastSpawnedName is kept, so Update can find the unit again by
        /// name.
        /// </summary>
        protected override void Unregister()
        {
            base.Unregister();
            m_lastSpawned = null;
        }
    }
}
