using AngelXNA.Messaging;
using TBS.ScriptCommands;
using AngelXNA.Actors;


namespace TBS
{
    //if you only want this tip to get sent out under certain circumstances, then have them enclose
    //     new FirstAttack()
    //in an if(expression) block.
    //You can create more than one copy of this class if you need to.

    public class FirstAttack : TT_CommandWrapper, IMessageListener
    {
        /// <summary>
        /// Set when the named spring general takes damage; this is what lets the tip fire.
        /// </summary>
        bool m_bMsgRecieved;

        public FirstAttack()
            : base(null)
        {
            // The battle is paused around the dialogue and resumed at the end.
            m_command =
                new CmdQ(
                        new SuspendBattle(false),
                        new SpeechBubble("SpringGeneral", Properties.AllResources.SPRING_3_1_SPRINGGENERAL_ATTACK1),
                        new SpeechBubble("Hero", Properties.AllResources.SPRING_3_1_HERO_ATTACK2),
                        new SpeechBubble("SpringGeneral", Properties.AllResources.SPRING_3_1_SPRINGGENERAL_ATTACK3),
                        new ContinueBattle(false));

            // Drops the last command the default script just queued so the tip's queue is not also
            // played as part of the level script.
            MapScript.s_internalDefaultScript.internalRemoveLast(1);
            // Stays subscribed until Stop, which unsubscribes.
            Switchboard.Instance.Subscribe(Messages.UnitDamaged.Name, this);
        }

        public void ReceiveMessage(Message message)
        {
            Message_Damage damageMsg = message as Message_Damage;
            // Compared by reference, so only the actor named SpringGeneral counts; damage to any
            // other unit is ignored.
            if (damageMsg != null && Actor.GetNamed("SpringGeneral") == damageMsg.Sender)
            {
                m_bMsgRecieved = true;
            }
        }
        public override bool HasRequirements()
        {
            return m_bMsgRecieved;
        }

        //This is called once the tutorial tip is removed because it is done, 
        //OR, the player has opted to never see it
        public override void Stop()
        {
            Switchboard.Instance.Unsubscribe(Messages.UnitDamaged.Name, this);
            base.Stop();
           
        }
    }



}
