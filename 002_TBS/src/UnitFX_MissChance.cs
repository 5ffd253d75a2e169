/*
 * Shows a miss-chance shield on a unit. Its state machine starts in "intro" with the "intro_miss"
 * animation, and "idle" with the "idle_miss" loop is registered as the default state.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    public class UnitFX_MissChance : UnitFX
    {
        public UnitFX_MissChance(Actor owner)
            : base(owner, false, 1, false)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\shields.ase", true);

            AnimState playIntro = new AnimState_PlayCustom("intro_miss");
            AnimSM.AddState("intro", playIntro);

            AnimState idleLoop = new AnimState_Idle("idle_miss");
            AnimSM.AddDefaultState("idle", idleLoop);

            // The machine starts in "intro". "idle" is only the registered default.
            AnimSM.GoToState("intro");

            Type = FXType.MissChance;
        }   

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            // Removal only detaches the sprite from this actor and changes nothing on the unit.
            m_sprite.Actor = null;
        }
    }
}
