/*
 * A one-turn lightning shield that plays its idle animation from the start and detaches its sprite
 * when it is removed.
 */
using AngelXNA.Actors;

namespace TBS
{
    public class UnitFX_LightningShield : UnitFX
    {
        public UnitFX_LightningShield(Actor owner)
            : base(owner, false, 1, false)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\shields.ase", true);

            PlayAnim("idle_lightning", true);

            Type = FXType.LightningShield;
        }

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            m_sprite.Actor = null;
        }
    }
}
