/*
 * Message that carries the UnitOwner a spawn belongs to, under a message name the caller chooses.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Messaging;

namespace TBS
{
    using AngelXNA.Actors;
    using AngelXNA.Infrastructure;
    using AngelXNA.Infrastructure.Console;
    using AngelXNA.Messaging;

    public class Message_Spawn : Message
    {
        public UnitOwner Owner
        {
            get;
            set;
        }

        public Message_Spawn(string messageName, object sender, UnitOwner owner)
            : base(messageName, sender)
        {
            Owner = owner;
        }

        /// <summary>
        /// Console command that builds the message with no sender and with the owner looked up from
        /// the map position, then broadcasts it after a delay of 1.0.
        /// </summary>
        [ConsoleMethod]
        public static void Spawn(string name, int mapPos)
        {
            Message_Spawn msg = new Message_Spawn(name, null, ScriptCommands.Util.GetPlayerByMapPos(mapPos));
            Switchboard.Instance.DefferedBroadcast(msg, 1.0f);
        }
    }
}
