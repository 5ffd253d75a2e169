/*
 * Shared message objects used across the game, each built from a name string. Code that sends or
 * matches a message uses these instances or their Name, as MapScript.ShouldDisplayRoundNum does
 * with ModeScriptOnly. Message_HealthLimitReached is a message under the UnitDamageLimit name that
 * also carries how much damage went past the limit.
 */
using AngelXNA.Messaging;
using AngelXNA.Actors;
using TBS.ScriptCommands;

namespace TBS
{
    /// <summary>
    /// As static fields, these messages are created once, when the class is first used.
    /// </summary>
    static class Messages
    {
        public static AngelXNA.Messaging.Message StartBattle = new AngelXNA.Messaging.Message("StartBattle");
        public static AngelXNA.Messaging.Message BattleFinished = new AngelXNA.Messaging.Message("BattleFinished");
        public static AngelXNA.Messaging.Message DisplayEquippedEmblem = new AngelXNA.Messaging.Message("DisplayEquippedEmblem");
        public static AngelXNA.Messaging.Message UnitDamaged = new AngelXNA.Messaging.Message("UnitDamaged");
        public static AngelXNA.Messaging.Message UnitDamageLimit = new AngelXNA.Messaging.Message("UnitDamageLimit");
        public static AngelXNA.Messaging.Message DeathByFalling = new AngelXNA.Messaging.Message("DeathByFalling");
        public static AngelXNA.Messaging.Message UnitAttack = new AngelXNA.Messaging.Message("UnitAttack");
        public static AngelXNA.Messaging.Message UnitDeath = new AngelXNA.Messaging.Message("UnitDeath");

        /// <summary>
        /// These are matched by name against SendMsg commands in the script queue.
        /// </summary>
        public static AngelXNA.Messaging.Message ModeScriptOnly = new AngelXNA.Messaging.Message("ModeScriptOnly");
        public static AngelXNA.Messaging.Message ModeLevelComplete = new AngelXNA.Messaging.Message("ModeLevelComplete");
        public static AngelXNA.Messaging.Message UnitOrdered = new AngelXNA.Messaging.Message("UnitOrdered");
        public static AngelXNA.Messaging.Message UnitsLeft = new AngelXNA.Messaging.Message("UnitsLeft");

        public static AngelXNA.Messaging.Message StartRound = new AngelXNA.Messaging.Message("StartRound");
        public static AngelXNA.Messaging.Message StartTurn = new AngelXNA.Messaging.Message("StartTurn");
        public static AngelXNA.Messaging.Message EndRound = new AngelXNA.Messaging.Message("EndRound");
        public static AngelXNA.Messaging.Message EndTurn = new AngelXNA.Messaging.Message("EndTurn");
        public static AngelXNA.Messaging.Message UnitSummoned = new AngelXNA.Messaging.Message("UnitSummoned");

        public static AngelXNA.Messaging.Message Weather_LightningHit = new AngelXNA.Messaging.Message("Weather_LightningHit");
        public static AngelXNA.Messaging.Message AvalancheDamage  = new AngelXNA.Messaging.Message("AvalancheDamage");
    }

    public class Message_HealthLimitReached : AngelXNA.Messaging.Message
    {
        /// <summary>
        /// Damage beyond the limit, as given to the constructor.
        /// </summary>
        public int DamageBeyondLimit { get; set; }

        public Message_HealthLimitReached(object sender, int damageBeyondLimit)
            : base(Messages.UnitDamageLimit.Name, sender)
        {
            // The name comes from Messages.UnitDamageLimit, so handlers of that name receive this
            // type with the extra amount.
            DamageBeyondLimit = damageBeyondLimit;
        }
    }
}
