/*
 * Shows a dizzy animation over a stunned unit, held on the "Dizzy" clip. Each Update places it at
 * the unit's skull sprite part and only then runs the base update. When the unit is selected, or
 * its targeting state is SELECTED or ACTING, both the height and the size are scaled by 1.63.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Util;

namespace TBS
{
    public class UnitFX_Stun : UnitFX
    {
        public UnitFX_Stun(Actor owner)
            : base(owner, false, 1, true)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\DizzyBird.ase", true);

            AnimSM.AddState("stun", new AnimState_PlayCustomHold("Dizzy"));
            AnimSM.GoToState("stun");

            Type = FXType.Stun;

            // This offset applies until an Update finds the unit's skull part.
            PositionOffset = new Vector2(0, 5);
        }

        public override void Update(GameTime aTime)
        {
            Unit unit = m_owner as Unit;
            // This is the height above the skull part. For example, a selected unit gets 3 * 1.63
            // = 4.89 with the sprite grown by the same factor, and an unselected one gets 3 at the
            // original size.
            float posY = 3f; 

            if (unit != null && (unit.GetArchetype() != null))
            {
                TargetingState tState = unit.GetTargetingState();
                if (unit.IsSelected || (tState == TargetingState.SELECTED) || (tState == TargetingState.ACTING))
                {
                    posY *= 1.63f;
                    Size = base.SpriteObject.OriginalSize * 1.63f;
                }
                else
                {
                    Size = base.SpriteObject.OriginalSize;
                }

                SpritePart skullPart = unit.SpriteObject.FindPart(unit.GetArchetype().GetSkullPartName(unit));
                // If the archetype's skull part isn't found, the previous PositionOffset stays.
                if (skullPart != null)
                {
                    PositionOffset = new Vector2(0, skullPart.Position.Y + posY);
                }
            }
            base.Update(aTime);
        }

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            if (m_sprite != null)
            {
                m_sprite.Actor = null;
            }
        }
    }
}
