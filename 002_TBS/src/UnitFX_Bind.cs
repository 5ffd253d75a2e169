/*
 * Freezes a Unit for the duration of a bind effect. The constructor loads the bind sprite file,
 * plays one of its animations picked at random and randomly mirrors it. OnAdd breaks the unit out
 * of any no-interrupt animation, forces it into the "frozen" state and sets IsFrozen. OnRemove
 * detaches the sprite and returns the unit to its default animation state. While the effect is not
 * done, each StartTurn refills the unit's actions and then calls CompleteMove.
 */
using System;
using System.Linq;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using AngelXNA.Util;
namespace TBS
{
    public class UnitFX_Bind : UnitFX
    {
        public UnitFX_Bind(Actor owner)
            : base(owner, false, ScreenPlayLevel.NumArmies, true)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\Units\\Fox_Bind.ase", true);
            // The animation is chosen by a random index among all the animations loaded from the
            // file.
            PlayAnim(MathUtil.RandomInt(0, SpriteObject.Anims.Count), true);
            // Negating the width flips the sprite horizontally, so the effect is drawn mirrored
            // only when the roll comes out as 1.
            if (MathUtil.RandomInt(0, 2) == 1)
            {
                Size = new Vector2(-Size.X, Size.Y);
            }

            Type = FXType.Bind;            
        }

        protected override void OnAdd(IEffectOwner effectOwner)
        {
            base.OnAdd(effectOwner);
            Unit unit = effectOwner as Unit;
            if (unit != null)
            {
                // If the unit is in a no-interrupt animation, Override is called on that state
                // first, and only then is the state machine sent to "frozen".
                AnimState_NoInterrupt state = unit.AnimSM.GetCurrentState() as AnimState_NoInterrupt;
                if (state != null)
                {
                    state.Override();
                }
                unit.AnimSM.GoToState("frozen");
                unit.IsFrozen = true;
            }
        }

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            if (m_sprite != null)
            {                
                m_sprite.Actor = null;          
            }

            // Removal reads the unit from m_owner, not from the effectOwner argument.
            Unit unit = m_owner as Unit;
            if (unit != null)
            {
                unit.IsFrozen = false;
                unit.AnimSM.GoToState(unit.AnimSM.GetDefaultState().Name);
            }
        }

        public override void StartTurn()
        {
            base.StartTurn();

            // IsDone is checked after base.StartTurn has run. While the bind lasts, ActionCount is
            // reset to ActionsPerRound and CompleteMove is called straight away.
            if (!IsDone())
            {
                Unit unit = m_owner as Unit;
                if (unit != null)
                {
                    unit.ActionCount = unit.ActionsPerRound;
                    unit.CompleteMove();
                }
            }
        }
    }
}
