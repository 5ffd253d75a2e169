/*
 * A one-turn defense shield that plays an intro animation and then settles into its default idle
 * state. It ignores other players' turns, so it is removed on the owner's next turn-start pass and
 * detaches its sprite when it goes.
 */
using AngelXNA.Actors;

namespace TBS
{
    public class UnitFX_BlessDefense : UnitFX
    {
        public UnitFX_BlessDefense(Actor owner)
            : base(owner, false, 1, false)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\shields.ase", true);

            AnimState intro = new AnimState_PlayCustom("intro_defense");
            AnimSM.AddState("intro", intro);

            AnimState idle = new AnimState_Idle("idle_defense");
            AnimSM.AddDefaultState("idle", idle);
            AnimSM.GoToState("intro");

            Type = FXType.Bless;
        }

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            m_sprite.Actor = null;
        }
    }
}
