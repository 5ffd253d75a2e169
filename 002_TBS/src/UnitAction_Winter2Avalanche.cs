/*
 * Implements a weather event with no name, cost or target in which an ice boulder rolls through
 * the level and damages units standing on ice. Enter disables the round timer, resets state and
 * sends the camera toward the boulder's first part. Update waits until the camera stops moving,
 * then StartAvalanche adds and starts the boulder, shakes the camera, rumbles local controllers
 * and collects the units on ice. Each later Update frames the camera on a box around the boulder
 * and damages each collected unit once when the box touches it. IsComplete waits for the boulder
 * animation to end, and Exit restores the timer and camera and flags the avalanche in the map's
 * turn status.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Level;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using TBS.Properties;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TBS
{
    public class UnitAction_Winter2Avalanche : UnitAction
    {
        private const float SPELL_RADIUS = 75F;
        private const float SPELL_ENEMY_TIME = 0.5F;
        private const int DAMAGE = 1;

        /// <summary>
        /// Unlike the shared static sprites of other actions, each instance loads its own uncached
        /// boulder.
        /// </summary>
        SpriteActor m_iceBoulder;
        bool m_bStarted;
        bool m_bGameOver;
        /// <summary>
        /// Units still to be hit; each is removed once damaged, so no unit is hit twice.
        /// </summary>
        List<Unit> m_enemies = new List<Unit>(10);

        public override Targets TargetType
        {
            get { return Targets.NONE; }
        }

        public override bool FrameActors
        {
            get
            {
                return false;
            }
        }

        public override bool CheckForOrders
        {
            get
            {
                return false;
            }
        }

        public UnitAction_Winter2Avalanche()
        {
            m_type = Types.WINTER2_AVALANCHE;
            m_name = "";
            m_desc = "";
            m_riceCost = 0;
            m_actionCost = 0;

            m_iceBoulder = new SpriteActor();
            m_iceBoulder.LoadUncachedASEFile("Anims\\PROPS\\Winter_2_Iceball.ase", 1);
        }

        // Move the camera onto the ice boulder before the avalanche starts.

        protected override void Enter()
        {
            RoundTimer.Instance.Enabled = false;
            m_enemies.Clear();
            m_bStarted = false;
            m_bGameOver = false;
            m_iceBoulder.PlayAnim(0, false);
            m_iceBoulder.StopAnim();
            
            World.Instance.Camera.SetTargetPosition(m_iceBoulder.SpriteObject.Parts[0].Position + m_iceBoulder.Position);

        }

        void StartAvalanche()
        {
            // Add boulder to the World.

            World.Instance.Add(m_iceBoulder, WorldLayers.UNITS);

            // Update boulder animation 
            
            m_iceBoulder.PlayAnim(0, false);
            m_iceBoulder.SpriteObject.AdvanceAnim(0.4f);

            // Align boulder to the cavern's origin.

            m_iceBoulder.Position = Map.Instance.CurrentPage.Position;

            // Shake the camera for the length of the boulder's animation.

            float d = m_iceBoulder.SpriteObject.Anims[0].GetDuration();
            // The shake lasts the animation's duration plus half a second, while the rumble below
            // uses the plain duration.
            World.Instance.Camera.Shake(10F, d + 0.5F);

            // Vibrate controllers during camera shake.

            for (int i = 0; i < 4; i++)
            {
                UnitOwner op = TBS.ScriptCommands.Util.GetPlayerByMapPos(i);
                // Only human, local, non-hotseat players with a controller index from 0 to 3 are
                // rumbled; the loop covers map positions 0 to 3.
                if (op != null && op is UnitOwner_Player && !op.IsRemote && op.TBSPlayer != null && !op.TBSPlayer.IsHotseat && op.TBSPlayer.ControllerIndex >= 0 &&
                    op.TBSPlayer.ControllerIndex < 4)
                {
                    Rumble.Instance.SetRumble(op.ControlPlayerIndex, 0.5F, 0.5F, d);
                }
            }

            // Gather all units standing on ice so that the boulder can damage them.

            TerritoryMap cavern = Map.Instance.CurrentPage as TerritoryMap;
            if (cavern != null)
            {
                for (int i = 0; i < cavern.AllUnits.Count; i++)
                {
                    Unit u = cavern.AllUnits[i];
                    // Units are gathered only once, at start, so a unit that reaches ice later is
                    // never hit.
                    if (u != null && ! u.IsDead() && u.GetTerrainType() == Terrain.Types.ICE)
                        m_enemies.Add(u);
                }
            }
            m_bStarted = true;
        }

        protected override void Update(float dt)
        {
            ScreenPlayLevel playScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if (playScreen == null || !playScreen.Enabled)
                return;

            // Until the avalanche starts, Update does nothing while the camera is still moving
            // toward the boulder.
            if (!m_bStarted && World.Instance.Camera.IsMoving)
                return;

            if (!m_bStarted)
            {
                // Camera is positioned on boulder.  So start the avalanche!
                StartAvalanche();
            }

            // Update dimensions of AABB around avalanche boulder to determine if enemy units will be hit.

            Vector2 tgt = m_iceBoulder.SpriteObject.Parts[0].Position + m_iceBoulder.Position;
            // The hit box is 24 by 24, centred on the first part; for example, a part at (100,100)
            // gives (88,88) to (112,112).
            Vector2 d = Vector2.One * 12F;
            BoundingBox2D spellBb = new BoundingBox2D(tgt - d, tgt + d);
            World.Instance.Camera.Frame(spellBb, 20F);

            // Apply damage to all enemies that are affected by the boulder.

            if (!m_bGameOver)
            {
                Weather avalanche = WeatherManager.Instance.GetWeather(WeatherManager.WeatherType.Snow);
                for (int i = 0; i < m_enemies.Count; i++)
                {
                    Unit u = m_enemies[i];
                    if (spellBb.Contains(u.BoundingBox) != BoundingBox2D.ContainmentType.Disjoint)
                    {
                        // In net games only the machine that owns a unit damages it and sends the
                        // damage packet. The broadcast, hit animation and removal still happen on
                        // every machine.
                        if (World.Instance.IsNetGame)
                        {
                            if (! u.IsRemote)
                            {
                                u.Damage(DAMAGE, avalanche);
                                
                                NetPkt_UnitThornDmg pkt = NetPkt_UnitThornDmg.CreatePacket(u);
                                World.Instance.NetGameManager.SendMachines(pkt);
                            }
                        }
                        else
                        {
                            u.Damage(DAMAGE, avalanche);
                        }
                        
                        Messages.AvalancheDamage.Sender = u;
                        Switchboard.Instance.BroadcastImmediate(Messages.AvalancheDamage);
                        u.AnimSM.GoToState("hit");
                        // Decrementing i after RemoveAt makes the unit shifted into this slot get
                        // checked next.
                        m_enemies.RemoveAt(i);
                        i--;

                        // If a Shogun dies while its owner has at most one undefeated opponent,
                        // damage stops for the rest of the action.
                        if (u.IsDead() && u.GetArchetype() is UnitArchetype_Shogun && u.GetOwner().GetNumUndefeatedOpponents(false) <= 1)
                        {
                            m_bGameOver = true;
                            return;
                        }
                    }
                }
            }


        }

        protected override void Exit()
        {
            // The timer comes back on only when a time limit is set and it is not RoundTime.Any.
            RoundTimer.Instance.Enabled = ScreenPlayLevel.TimeLimit != 0 && ScreenPlayLevel.TimeLimit != ScreenPlayLevel.RoundTime.Any;
            
            World.Instance.Remove(m_iceBoulder);
            m_enemies.Clear();
            World.Instance.Camera.ClearTargetPosition();
            World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            World.Instance.Camera.ClearOffset();
            World.Instance.Camera.AddOffset(m_oldCamOffset);
            TerritoryMap cavern = Map.Instance.CurrentPage as TerritoryMap;
            if (cavern != null)
                cavern.TurnStatus |= TerritoryMap.TurnStatusFlags.WeatherAvalanche;
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsComplete()
        {
            // m_bStarted keeps the action from completing before the boulder has started rolling.
            return m_bStarted && !m_iceBoulder.SpriteObject.IsPlaying;
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return false;
        }

        public override void Pause()
        {
            m_iceBoulder.Enabled = false;
        }

        public override void Unpause()
        {
            m_iceBoulder.Enabled = true;
        }
    }
}
