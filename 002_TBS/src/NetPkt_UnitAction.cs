/*
 * Carries one unit's action from the acting machine to the other players and starts that action
 * there. Create-style helpers in this program fill and return one shared static instance, so a
 * packet must be written before the next fill, and the copy constructor exists to keep a snapshot.
 * Write and Read must handle the same fields in the same order. The optional end-state and AOE
 * blocks are chosen by Data, m_action and the cancel position, all of which come earlier in the
 * stream, so both sides make the same choice. Dispatch looks up the instigator and target, starts
 * the action with this packet as context, then applies the sender's rice total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitAction : TBSAsyncPacket
    {
        /// <summary>
        /// Final state of one extra unit hit by an area action, sent in the AOE list after the main
        /// target.
        /// </summary>
        public struct AncillaryTargetState
        {
            public TBSAsyncPacket.NetObjDesignator Target;
            public Vector2 Position;
            /// <summary>
            /// Stored as a byte, so the health sent for each AOE target is limited to 0–255.
            /// </summary>
            public byte Health;
        }

        public byte m_action;
        public TBSAsyncPacket.NetObjDesignator m_target;

        public int m_instigatorOwnerRice;
        public Vector2 m_instigatorStartPos;
        /// <summary>
        /// Holds INVALID_CLEANSINGSHRINE_CANCELPOS when no cancel position applies; UseEndState
        /// checks for that sentinel.
        /// </summary>
        public Vector2 m_instigatorCancelMovePos; // for DamageAll AOE

        public Vector2 m_targetEndPos;
        /// <summary>
        /// Byte sentinels stored in m_targetEndHealth; Read sets TARGET_INVALID whenever the stream
        /// carries no end-state block.
        /// </summary>
        public const byte TARGET_INVALID = 255;
       public const byte TARGET_FALL = 254;
        public byte m_targetEndHealth;
        /// <summary>
        /// May be null or empty; both are written as a count of 0 and leave nothing to read back.
        /// </summary>
        public List<AncillaryTargetState> m_aoeTargets;

        public static readonly Vector2 INVALID_CLEANSINGSHRINE_CANCELPOS = new Vector2(-100000, -100000);
 
        /// <summary>
        /// Shared instance that callers fill and send; see the overview for the required order.
        /// </summary>
        private static NetPkt_UnitAction s_instance = new NetPkt_UnitAction();
        public static NetPkt_UnitAction Instance
        {
            get
            {
                return NetPkt_UnitAction.s_instance;
            }
        }

        /// <summary>
        /// Copies every field so the copy is unaffected when the shared instance is filled again.
        /// When the source has no AOE targets, the copy's list stays null instead of being an empty
        /// list.
        /// </summary>
        public NetPkt_UnitAction(NetPkt_UnitAction source) : base(source)
        {
            this.m_action = source.m_action;
            this.m_target = source.m_target;
            this.m_instigatorStartPos = source.m_instigatorStartPos;
            this.m_instigatorCancelMovePos = source.m_instigatorCancelMovePos;
            
            this.m_instigatorOwnerRice = source.m_instigatorOwnerRice;

            this.m_targetEndPos = source.m_targetEndPos;
            this.m_targetEndHealth = source.m_targetEndHealth;

            if (source.m_aoeTargets != null && source.m_aoeTargets.Count > 0)
            {
                // New list sized to the source, so later changes to either list do not affect the
                // other.
                this.m_aoeTargets = new List<AncillaryTargetState>(source.m_aoeTargets.Count);
                this.m_aoeTargets.AddRange(source.m_aoeTargets);
            }
        }

        protected NetPkt_UnitAction(TBSNetPacket.PacketType pt) : base(pt) { ; }
 
        private NetPkt_UnitAction() : base(TBSNetPacket.PacketType.UNIT_ACTION) { ; }

        // determine this packet is about the initial action start or the action end state, meaning it also has extra Movement data in there
        public bool UseEndState()
        {
            // Every attack, gust and typhoon carries an end state. A cleansing-shrine hit carries
            // one only when its cancel position is the sentinel, checked within 0.1 on each axis
            // to allow for float error. Example: (-100000, -100000) gives true; (320, 200) gives
            // false, and the end-state block is skipped.
            return (m_action == (byte)UnitAction.Types.ATTACK ||
                    m_action == (byte)UnitAction.Types.GUST ||
                    m_action == (byte)UnitAction.Types.TYPHOON ||
                    (m_action == (byte)UnitAction.Types.CLEANSINGSHRINE_DAMAGE && 
                     Math.Abs(this.m_instigatorCancelMovePos.X - INVALID_CLEANSINGSHRINE_CANCELPOS.X) < 0.1f &&
                     Math.Abs(this.m_instigatorCancelMovePos.Y - INVALID_CLEANSINGSHRINE_CANCELPOS.Y) < 0.1f));
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_action = reader.ReadByte();
            // m_unit is handled by base.Read; this reads the designator of the target.
            ReadDesignator(reader, ref m_target);

            this.m_instigatorOwnerRice = reader.ReadInt32();
            this.m_instigatorStartPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            // Must be read before UseEndState is called below, because that test depends on this
            // position.
            this.m_instigatorCancelMovePos = new Vector2(reader.ReadSingle(), reader.ReadSingle());

            // Reset first so that a packet that skips the end-state block or reads no targets never
            // keeps the health or the AOE targets from a previously read packet.
            this.m_targetEndHealth = NetPkt_UnitAction.TARGET_INVALID;            
            if (this.m_aoeTargets != null)
            {
                this.m_aoeTargets.Clear();
            }
            // Only async packets carry the end state; for other data types, reading stops here.
            if (this.Data == TBSNetPacket.DataType.Async)
            {
                if (UseEndState())
                {
                    this.m_targetEndPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    this.m_targetEndHealth = reader.ReadByte();

                    if (m_action == (byte)UnitAction.Types.TYPHOON || 
                        m_action == (byte)UnitAction.Types.CLEANSINGSHRINE_DAMAGE)
                    {
                        // A count of 0 or less adds no entries, so the list stays empty after the
                        // clear above.
                        int count = reader.ReadInt32();
                        if (count > 0)
                        {
                            // The list is created on the first AOE packet and then reused for
                            // later reads.
                            if (this.m_aoeTargets == null)
                            {
                                this.m_aoeTargets = new List<AncillaryTargetState>();
                            }
                            this.m_aoeTargets.Clear();
                            
                            for (int i = 0; i < count; ++i)
                            {
                                AncillaryTargetState ts = new AncillaryTargetState();
                                ReadDesignator(reader, ref ts.Target);
                                ts.Position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                                ts.Health = reader.ReadByte();
                                
                                this.m_aoeTargets.Add(ts);
                            }
                        }
                    }
                }
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.m_action);
            WriteDesignator(writer, ref m_target);

            writer.Write(this.m_instigatorOwnerRice);
            writer.Write(this.m_instigatorStartPos.X);
            writer.Write(this.m_instigatorStartPos.Y);
            writer.Write(this.m_instigatorCancelMovePos.X);
            writer.Write(this.m_instigatorCancelMovePos.Y);

            if (this.Data == TBSNetPacket.DataType.Async)
            {
                if (UseEndState())
                {
                    writer.Write(this.m_targetEndPos.X);
                    writer.Write(this.m_targetEndPos.Y);
                    writer.Write(this.m_targetEndHealth);

                    if (m_action == (byte)UnitAction.Types.TYPHOON || 
                        m_action == (byte)UnitAction.Types.CLEANSINGSHRINE_DAMAGE)
                    {
                        if (this.m_aoeTargets == null)
                        {
                            // A null list is sent as a count of 0 so the reader still finds the
                            // count field it expects.
                            writer.Write(0);
                        }
                        else
                        {
                            writer.Write(this.m_aoeTargets.Count);
                            for (int i = 0; i < this.m_aoeTargets.Count; ++i)
                            {
                                // The list element is a struct copy, so a local is needed to pass
                                // the designator by ref.
                                TBSAsyncPacket.NetObjDesignator des = this.m_aoeTargets[i].Target;
                                WriteDesignator(writer, ref des);
                                writer.Write(this.m_aoeTargets[i].Position.X);
                                writer.Write(this.m_aoeTargets[i].Position.Y);
                                writer.Write(this.m_aoeTargets[i].Health);
                            }
                        }
                    }                    
                }
            }
        }
    

        public override void Dispatch()
        {
            // m_unit comes from the base packet. If the instigator cannot be found here, the whole
            // action is ignored, including the rice update.
            Unit instigator = FindObjByDesignator(ref m_unit) as Unit;
            if (instigator != null)
            {
                // The target may resolve to null, for example when it is not found or is not
                // ITargetable. It is passed on as null.
                ITargetable target = FindObjByDesignator(ref m_target) as ITargetable;
                instigator.ActionStartNet((UnitAction.Types)m_action, target, this);

                // The sender's rice total overwrites the local one after the action starts.
                instigator.GetOwner().Rice = this.m_instigatorOwnerRice;
            }
        }
    }
}
