/*
 * Extends the unit-action packet with attack outcomes: two miss flags, whether the target must
 * counter, and an optional knockback of the instigator. Read and Write first run the full
 * unit-action layout through the base class, then append these fields. Dispatch is inherited, so
 * ActionStartNet receives this subclass with its attack fields already filled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitAction_Attack : NetPkt_UnitAction
    {       

        public bool m_bAttackerMiss;
        public bool m_bTargetMiss;
        public bool m_bTargetNeedsCounter;
        public bool m_bInstigatorKnockedBack;
        public Vector2 m_instigatorKnockedBackPos;
 
        private static NetPkt_UnitAction_Attack s_instance = new NetPkt_UnitAction_Attack();
        public static NetPkt_UnitAction_Attack Instance
        {
            get
            {
                return NetPkt_UnitAction_Attack.s_instance;
            }
        }

        /// <summary>
        /// Uses the protected base constructor so the instance is tagged UNIT_ACTION_ATTACK instead
        /// of UNIT_ACTION.
        /// </summary>
        private NetPkt_UnitAction_Attack() : base(TBSNetPacket.PacketType.UNIT_ACTION_ATTACK) { ; }

        /// <summary>
        /// The base copy constructor copies the shared unit-action fields, including AOE targets;
        /// this adds the attack-specific ones.
        /// </summary>
        public NetPkt_UnitAction_Attack(NetPkt_UnitAction_Attack source) : base (source)
        {
            this.m_bAttackerMiss = source.m_bAttackerMiss;
            this.m_bTargetMiss = source.m_bTargetMiss;
            this.m_bTargetNeedsCounter = source.m_bTargetNeedsCounter;
            this.m_bInstigatorKnockedBack = source.m_bInstigatorKnockedBack;
            this.m_instigatorKnockedBackPos = source.m_instigatorKnockedBackPos;
        }        

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_bAttackerMiss = reader.ReadBoolean();
            this.m_bTargetMiss = reader.ReadBoolean();
            this.m_bTargetNeedsCounter = reader.ReadBoolean();

            // Reset so that a non-async packet, or one without knockback, never keeps a position
            // from an earlier read into the shared instance.
            this.m_bInstigatorKnockedBack = false;
            this.m_instigatorKnockedBackPos = Vector2.Zero;
            if (this.Data == TBSNetPacket.DataType.Async)
            {
                this.m_bInstigatorKnockedBack = reader.ReadBoolean();
                // The position is on the wire only when the flag is true, so reading must depend
                // on the flag just read.
                if (this.m_bInstigatorKnockedBack)
                {
                    this.m_instigatorKnockedBackPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                }
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.m_bAttackerMiss);
            writer.Write(this.m_bTargetMiss);
            writer.Write(this.m_bTargetNeedsCounter);

            // Must mirror Read exactly: flag always, position only when the flag is set, and both
            // only for async data.
            if (this.Data == TBSNetPacket.DataType.Async)
            {
                writer.Write(this.m_bInstigatorKnockedBack);
                if (this.m_bInstigatorKnockedBack)
                {
                    writer.Write(this.m_instigatorKnockedBackPos.X);
                    writer.Write(this.m_instigatorKnockedBackPos.Y);
                }
            }
        }
    }
}
