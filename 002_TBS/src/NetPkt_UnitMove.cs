/*
 * Synchronizes the position and facing of a moving unit, skull or unit item across machines. For
 * units it also carries one of four states, which tell the receiver whether to play a fall, kill
 * the unit, or apply a knockback at a given speed. Each Create overload fills the shared static
 * instance and returns it. The knockback speed is on the wire only in the Knockback state, so
 * Write and Read both check m_state before that field. Dispatch does nothing while the round is
 * waiting for net players, then branches on the actual type of the designated actor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitMove : TBSAsyncPacket
    {
        public Vector2 m_pos;
        public Vector2 m_dir;
        public float m_knockbackSpeed;
        /// <summary>
        /// False in Knockback moves and for skulls and items.
        /// </summary>
        public bool m_bStillMoving;

        /// <summary>
        /// Sent as one byte. The order of values is part of the wire format, so reordering them
        /// changes what the receiver reads.
        /// </summary>
        public enum State : byte { Normal, Knockback, Falling, Dead };

        public State m_state;

        private static NetPkt_UnitMove s_instance = new NetPkt_UnitMove();
        public static NetPkt_UnitMove Instance
        {
            get
            {
                return NetPkt_UnitMove.s_instance;
            }
        }

        private NetPkt_UnitMove() : base(TBSNetPacket.PacketType.UNIT_MOVE) { ; }

        public static NetPkt_UnitMove Create(Unit u, bool bStillMoving)
        {
            s_instance.m_unit = new NetObjDesignator(u);
            s_instance.m_pos = u.Position;
            s_instance.m_dir = u.AnimSM.Direction;
            s_instance.m_bStillMoving = bStillMoving;

            s_instance.m_knockbackSpeed = 0f;
            // The checks run in priority order: falling beats dead, dead beats knockback. A
            // falling unit that is also dead is therefore sent as Falling.
            if (u.GetMode() == Unit.Modes.FALLING)
            {
                s_instance.m_state = State.Falling;
            }
            else if (u.IsDead())
            {
                s_instance.m_state = State.Dead;
            }
            else if (u.HasImpulse)
            {
                s_instance.m_state = State.Knockback;
                // Speed is the length of the body's velocity; for example, (3, 4) sends 5. A unit
                // without a body sends 0.
                s_instance.m_knockbackSpeed = u.Body != null ? u.Body.LinearVelocity.Length() : 0f;
            }
            else
            {
                s_instance.m_state = State.Normal;
            }
            return s_instance;
        }

        /// <summary>
        /// Skulls and items are always sent as Normal and not moving. m_knockbackSpeed is not reset
        /// here, but Write skips it because the state is not Knockback.
        /// </summary>
        public static NetPkt_UnitMove Create(Skull s)
        {
            s_instance.m_unit = new NetObjDesignator(s);
            s_instance.m_pos = s.Position;
            s_instance.m_dir = s.AnimSM.Direction;
            s_instance.m_bStillMoving = false;
            s_instance.m_state = State.Normal;
            return s_instance;
        }

        public static NetPkt_UnitMove Create(UnitItem item)
        {
            s_instance.m_unit = new NetObjDesignator(item);
            s_instance.m_pos = item.Position;
            s_instance.m_dir = item.AnimSM.Direction;
            s_instance.m_bStillMoving = false;
            s_instance.m_state = State.Normal;
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            this.m_dir = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            this.m_bStillMoving = reader.ReadBoolean();
            this.m_state = (State)reader.ReadByte();
            // Reset so a non-knockback packet does not keep the speed from an earlier read.
            this.m_knockbackSpeed = 0f;
            if (this.m_state == State.Knockback)
            {
                this.m_knockbackSpeed = reader.ReadSingle();
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.m_pos.X);
            writer.Write(this.m_pos.Y);
            writer.Write(this.m_dir.X);
            writer.Write(this.m_dir.Y);
            writer.Write(this.m_bStillMoving);
            writer.Write((byte)this.m_state);
            if (this.m_state == State.Knockback)
            {
                writer.Write(this.m_knockbackSpeed);
            }
        }

        public override void Dispatch()
        {
            // Moves that arrive before all net players are present are dropped, not queued.
            if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.WAITING_FOR_NET_PLAYERS)
            {
                return;
            }

            Actor a = FindObjByDesignator(ref m_unit);
            if (a is Unit)
            {
                Unit unit = (Unit)a;

               if (this.m_state == State.Knockback)
                {
                    // A knockback is sent as not moving, with the real speed. Other states pass -1
                    // as the speed argument.
                    unit.HandleNetMove(this.m_pos, this.m_dir, false, this.m_knockbackSpeed);
                }
                else
                {
                    unit.HandleNetMove(this.m_pos, this.m_dir, this.m_bStillMoving, -1f);
                }

                // Skips the state handling for a unit that is already dead here, so a repeated
                // Dead packet does not kill it again or count the kill twice.
                if (!unit.IsDead())
                {
                    if (this.m_state == State.Falling)
                    {
                        // Starts the falling animation only if the unit has not already fallen to
                        // death and is not already in that state.
                        if (!unit.FellToDeath && !unit.AnimSM.IsInState("falling"))
                        {
                            // Fell out of bounds.
                            unit.AnimSM.GoToState("falling");
                        }
                    }
                    else if (this.m_state == State.Dead)
                    {
                        // Read before Die runs, so the kill-credit check uses the value from
                        // before the death.
                        bool bOutOfBounds = unit.FellToDeath;
                        unit.Die(true);

                        // A death from going out of bounds credits no kill. Otherwise, the owner
                        // of the last attacker gets one kill, plus GeneralKills when the victim's
                        // archetype is the shogun one.
                        if (!bOutOfBounds && unit.LastAttackedByUnit != null && unit.LastAttackedByUnit.GetOwner() != null)
                        {
                            unit.LastAttackedByUnit.GetOwner().StatManager.Add("Kills");
                            if (unit.GetArchetype() is UnitArchetype_Shogun)
                            {
                                unit.LastAttackedByUnit.GetOwner().StatManager.Add("GeneralKills");
                            }
                        }
                    }
                }                
            }
            else if (a is Skull)
            {
                Skull skull = (Skull)a;
                // Skulls and items only take the sent position; direction and state are not
                // applied to them.
                skull.HandleNetMove(this.m_pos);
            }
            else if (a is UnitItem)
            {
                UnitItem item = (UnitItem)a;
                item.HandleNetMove(this.m_pos);
            }
        }
    }
}
