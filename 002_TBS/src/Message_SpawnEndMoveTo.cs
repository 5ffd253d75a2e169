/*
 * Message with a caller-chosen name that carries a UnitOwner; it has the same shape as
 * Message_Spawn but offers no console command.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Messaging;

namespace TBS
{
    public class Message_SpawnEndMoveTo : Message
    {
        public UnitOwner Owner
        {
            get;
            set;
        }

        public Message_SpawnEndMoveTo(string messageName, object sender, UnitOwner owner)
            : base(messageName, sender)
        {
            Owner = owner;
        }
    }
}
