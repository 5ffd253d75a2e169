/*
 * Message sent under the UnitDamaged name that carries the actor who dealt the damage.
 */
namespace TBS
{
    using AngelXNA.Actors;
    using AngelXNA.Messaging;

    public class Message_Damage : Message
    {
        public Actor Attacker { get; private set; }

        public Message_Damage(object sender, Actor attacker)
            : base(Messages.UnitDamaged.Name, sender)
        {
            Attacker = attacker;
        }
    }
}
