/*
 * Recreates, on other machines, a unit that was spawned at a shrine. It sends who owns the unit,
 * the archetype name, position, network id, the shrine and the owner's rice. CreatePacket fills
 * the shared static instance; in async games it skips the owner-identity fields, so those fields
 * keep whatever the instance last held. Dispatch rebuilds the owner from the sent ids, spawns the
 * unit with the sender's net id, links it to the shrine, and finally asks NetGameManager to update
 * its net id counter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitSpawn : TBSAsyncPacket
    {
        /// <summary>
        /// Owner identity used by Dispatch to find a human player together with m_guestID.
        /// </summary>
        public byte m_gamerID;
        /// <summary>
        /// Guest index 0–3, or 0xFF when the owner has no valid guest index.
        /// </summary>
        public byte m_guestID;
        public bool m_bIsAI;
        /// <summary>
        /// Only used when m_bIsAI is set; it is the AI owner's host index truncated to a byte.
        /// </summary>
        public byte m_aiID;
        public string m_archetypeName;
        public int m_ownerRice;
        public Vector2 m_unitPos;
        public NetObjDesignator m_shrine;

        private static NetPkt_UnitSpawn s_instance = new NetPkt_UnitSpawn();
        public static NetPkt_UnitSpawn Instance
        {
            get
            {
                return NetPkt_UnitSpawn.s_instance;
            }
        }

        protected NetPkt_UnitSpawn(TBSNetPacket.PacketType pt) : base(pt) { ; }

        private NetPkt_UnitSpawn() : base(TBSNetPacket.PacketType.UNIT_SPAWN) { ; }

        public static NetPkt_UnitSpawn CreatePacket(Unit spawnedUnit, Building spawnShrine)
        {
            if (!ScreenPlayLevel.IsAsyncGame)
            {
                TBSPlayer player = spawnedUnit.GetOwner().TBSPlayer;                
                if (player != null)
                {
                    // A guest player without its own NetGamer uses the gamer id of its guest
                    // parent. If neither has a NetGamer, m_gamerID keeps its previous value.
                    if (player.NetGamer != null)
                    {
                        s_instance.m_gamerID = player.NetGamer.Id;
                    }
                    else if (player.GetGuestParent() != null && player.GetGuestParent().NetGamer != null)
                    {
                        s_instance.m_gamerID = player.GetGuestParent().NetGamer.Id;
                    }
                }
                if (player != null && 
                    player.GuestIndex >= 0 && 
                    player.GuestIndex < 4)
                {
                    s_instance.m_guestID = (byte)spawnedUnit.GetOwner().TBSPlayer.GuestIndex;
                }
                else
                {
                    s_instance.m_guestID = 0xFF;     // Invalid Guest ID indicator
                }

                if (spawnedUnit.GetOwner() is UnitOwner_AI)
                {
                    s_instance.m_bIsAI = true;
                    // Truncated to a byte; for example, a host index of 257 would be sent as 1.
                    s_instance.m_aiID = (byte)((UnitOwner_AI)spawnedUnit.GetOwner()).TBSHostIndex;
                }
                else
                {
                    s_instance.m_bIsAI = false;
                    s_instance.m_aiID = 0;
                }
            }
            // These fields are set in every game mode, unlike the identity block above.
            s_instance.m_archetypeName = spawnedUnit.ArchetypeName;
            s_instance.m_unitPos = spawnedUnit.Position;
            s_instance.m_ownerRice = spawnedUnit.GetOwner().Rice;
            s_instance.m_unit = new NetObjDesignator(spawnedUnit);
            s_instance.m_shrine = new NetObjDesignator(spawnShrine);

            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_gamerID = reader.ReadByte();            
            this.m_guestID = reader.ReadByte();
            this.m_bIsAI = reader.ReadBoolean();
            this.m_aiID = reader.ReadByte();
            this.m_archetypeName = reader.ReadString();
            this.m_unitPos = new Vector2(reader.ReadSingle(), reader.ReadSingle());

            // The designators come after the position, and rice comes last. This order must match
            // Write exactly.
            ReadDesignator(reader, ref this.m_unit);
            ReadDesignator(reader, ref this.m_shrine);
            this.m_ownerRice = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {            
            base.Write(writer);

            writer.Write(this.m_gamerID);            
            writer.Write(this.m_guestID);
            writer.Write(this.m_bIsAI);
            writer.Write(this.m_aiID);
            writer.Write(this.m_archetypeName);            
            writer.Write(this.m_unitPos.X);
            writer.Write(this.m_unitPos.Y);

            WriteDesignator(writer, ref m_unit);
            WriteDesignator(writer, ref m_shrine);
            writer.Write(this.m_ownerRice);
        }
    

        public override void Dispatch()
        {
            UnitArchetype archetype = null;
            // An unknown name, or an archetype that is not a UnitArchetype, stops here. In that
            // case the net id update at the end is skipped too.
            if (ActorArchetype.AllArchetypes.ContainsKey(m_archetypeName))
            {
                archetype = ActorArchetype.AllArchetypes[m_archetypeName] as UnitArchetype;
            }
            if (archetype == null)
            {
                return;
            }

            UnitOwner owner = null;
            ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Oni units always go to the level's Oni player, whatever the sent owner ids say.
            // Without a play level, they fall through to the AI or player lookup.
            if (archetype is UnitArchetype_Oni && level != null)
            {
                owner = level.GetOrCreateOniPlayer(false);
            }
            else if (m_bIsAI)
            {
                owner = TBSPlayerList.Instance.GetAIUnitOwner(this.m_aiID);
            }
            else
            {
                TBSPlayer p = TBSPlayerList.Instance.GetPlayerByNetID(this.m_gamerID, this.m_guestID);
                if (p != null)
                {
                    owner = p.UnitOwner;
                }
            }

            // If no owner is found, the unit is not spawned, but the net id update below still
            // runs.
            if (owner != null)
            {
                // Only these four archetypes count toward the owner's Summons statistic.
                if (archetype is UnitArchetype_Infantry ||
                    archetype is UnitArchetype_Cavalry ||
                    archetype is UnitArchetype_Archer ||
                    archetype is UnitArchetype_Rifleman)
                {
                    owner.StatManager.Add("Summons");
                }

                // The sender's rice is applied before spawning, so the spawn runs with the
                // synchronized total.
                owner.Rice = m_ownerRice;

                Unit u = owner.SpawnUnit(archetype, this.m_unitPos, null, this.m_unit.m_netID);
                if (u != null)
                {
                    // The sent net id is assigned after spawning as well as being passed to
                    // SpawnUnit.
                    u.NetID = this.m_unit.m_netID;

                    INetGameObject netObj = World.Instance.NetGameManager.FindNetGameObj(m_shrine.m_netID);
                    Shrine sh = netObj as Shrine;
                    if (sh != null)
                    {
                        // These five shrine types bind the unit to the shrine. A SummonShrine
                        // instead issues orders for the shrine. Every shrine found then gets
                        // OnSpawn.
                        if (sh is FoxShrine || sh is CrowShrine || sh is SalamanderShrine || sh is MonkShrine || sh is TanukiShrine)
                        {
                            u.Shrine = (Shrine)sh;
                        }
                        else if (sh is SummonShrine)
                        {
                            ScreenPlayLevel.IssueOrders(sh);
                        }

                        sh.OnSpawn(u);
                    }
                }
            }
            World.Instance.NetGameManager.UpdateNetID();
        }        
    }
}
