/*
 * Shows a taunt mark on a unit. By default it lasts ScreenPlayLevel.NumArmies turns, or a given
 * count. The constructor adds one turn when the current screen is a play level that has an Oni
 * player. Each Update places the mark at the unit's skull part with a small negative offset. When
 * the unit is selected, or targeted as SELECTED or ACTING, the offset and the sprite are both
 * scaled by 1.63.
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
    public class UnitFX_Taunt : UnitFX
    {
        /// <summary>
        /// The default duration is one turn per army, taken from ScreenPlayLevel.NumArmies.
        /// </summary>
        public UnitFX_Taunt(Actor owner)
            : this(owner, ScreenPlayLevel.NumArmies)
        {
        }

        public UnitFX_Taunt(Actor owner, int numTurns)
            : base(owner, false, numTurns, true)
        {            
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\shields.ase", true);
            PlayAnim("TanukiTaunt", true);

            Type = FXType.Taunt;

            PositionOffset = new Vector2(0, 1);

            // m_turnsLeft is raised by one only when the current screen is a ScreenPlayLevel with
            // an Oni player. Otherwise the count stays as passed in.
            ScreenPlayLevel aLevel = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            if ((aLevel != null) && (aLevel.GetOniPlayer() != null))
            {
                m_turnsLeft++;
            }
        }

        public override void Update(GameTime aTime)
        {
            Unit unit = m_owner as Unit;
            // The offset is negative, so the mark's Y is lower than the skull part's by 0.5
            // normally, or by 0.815 (0.5 * 1.63) when selected or targeted.
            float posY = -0.5f;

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
                // If the skull part is missing, the last PositionOffset is kept, starting from (0,
                // 1) set in the constructor.
                if (skullPart != null)
                {
                    PositionOffset = new Vector2(0, skullPart.Position.Y + posY);
                }
            }
            base.Update(aTime);
        }


        protected override void OnRemove(IEffectOwner effectOwner)
        {
            // Removal only detaches the sprite and leaves the unit's state untouched.
            if(m_sprite != null)
            {
                m_sprite.Actor = null;
            }            
        }
    }
}
