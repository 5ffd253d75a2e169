/*
 * Mirrors a unit selection to other machines by sending the selected object's network id.
 * CreatePacket stores that id in the shared static instance. Dispatch resolves the id, then, only
 * while the current screen is a play level, sets the global selection and tells the level to
 * select the object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Actors;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using System.IO;

namespace TBS
{
    public class NetPkt_UnitSelect : TBSNetPacket
    {
        int m_selID;

        private static NetPkt_UnitSelect s_instance = new NetPkt_UnitSelect();
        public static NetPkt_UnitSelect Instance
        {
            get
            {
                return NetPkt_UnitSelect.s_instance;
            }
        }

        private NetPkt_UnitSelect() : base(TBSNetPacket.PacketType.UNIT_SELECT) { ; }

        public static NetPkt_UnitSelect CreatePacket(ISelectable s)
        {
            // The selectable must also be an INetGameObject; the cast to INetGameObject is
            // dereferenced without a null check.
            s_instance.m_selID = (s as INetGameObject).NetID;
            return s_instance;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            this.m_selID = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            
            writer.Write(this.m_selID);
        }

        public override void Dispatch()
        {
            INetGameObject a = World.Instance.NetGameManager.FindNetGameObj(m_selID);
            ISelectable s = a as ISelectable;
            // An id that is unknown or not selectable is ignored.
            if (s != null)
            {
                ScreenPlayLevel level = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (level != null)
                {
                    // The global selection is set before the level handles the new selection.
                    SelectedActor.Instance.SetSelection(s);
                    level.SelectObject(s);
                }
            }
        }
    }
}
