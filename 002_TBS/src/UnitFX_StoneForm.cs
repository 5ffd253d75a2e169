/*
 * Draws a stone shield as two layers. The effect itself draws the front layer, and a separate
 * UnitFXBkgd actor draws the back layer and follows the owner. OnAdd animates the unit to its
 * default size and marks its spirit-wall position dirty. It also tells the owning player's
 * SpiritWallMgr that the unit is in stone form, then puts the back layer into the world's "Units"
 * layer. OnRemove repeats the resize and dirty flag, clears the stone-form flag, takes the back
 * layer out of the world and detaches both sprites.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
namespace TBS
{
    public class UnitFX_StoneForm : UnitFX
    {
        /// <summary>
        /// The back layer is created in the constructor but is in the world only between OnAdd and
        /// OnRemove.
        /// </summary>
        private UnitFXBkgd m_bkgd;

        public UnitFX_StoneForm(Actor owner)
            : base(owner, false, 1, false)
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\shields.ase", true);
            // This is the front layer. The back layer below uses the same file with the matching
            // "Back" animation names.
            AnimSM.AddDefaultState("default", new AnimState_PlayStagedLoop("intro_StoneShield_Front", "StoneShield_Front", ""));
            AnimSM.GoToDefaultState();

            Type = FXType.StoneForm;

            m_bkgd = new UnitFXBkgd(owner);
            m_bkgd.LoadASEFile("Anims\\EFX\\shields.ase", true);
            m_bkgd.AnimSM.AddDefaultState("default", new AnimState_PlayStagedLoop("intro_StoneShield_Back", "StoneShield_Back", ""));
            m_bkgd.AnimSM.GoToDefaultState();
        }

        protected override void OnAdd(IEffectOwner effectOwner)
        {
            Unit unit = effectOwner as Unit;
            if (unit != null)
            {
                // Both OnAdd and OnRemove animate the unit to DefaultSize with 0.5 as the duration
                // argument and set SpiritWallPosDirty.
                unit.ChangeSizeTo(unit.DefaultSize, 0.5f, true);
                unit.SpiritWallPosDirty = true;

                // The owner and its SpiritWallMgr can each be null, so the stone-form flag is sent
                // only when both exist.
                if ((unit.GetOwner() != null) && (unit.GetOwner().SpiritWallMgr != null))
                {
                    unit.GetOwner().SpiritWallMgr.SetStoneForm(unit, true);
                }
            }

            // The back layer is added here rather than in the constructor, so it renders only
            // while the effect is applied.
            AngelXNA.Infrastructure.World.Instance.Add(m_bkgd, "Units");
        }

        protected override void OnRemove(IEffectOwner effectOwner)
        {
            if (m_sprite != null)
            {
                m_sprite.Actor = null;
            }

            Unit unit = effectOwner as Unit;
            if (unit != null)
            {
                unit.ChangeSizeTo(unit.DefaultSize, 0.5f, true);
                unit.SpiritWallPosDirty = true;

                if ((unit.GetOwner() != null) && (unit.GetOwner().SpiritWallMgr != null))
                {
                    unit.GetOwner().SpiritWallMgr.SetStoneForm(unit, false);
                }
            }

            // The back layer leaves the world before its sprite's actor link is cleared.
            AngelXNA.Infrastructure.World.Instance.Remove(m_bkgd);
            if (m_bkgd.SpriteObject != null)
            {
                m_bkgd.SpriteObject.Actor = null;
            }
        }


    }
    /// <summary>
    /// A sprite actor bound to another actor. At each Render it copies the owner's position plus
    /// PositionOffset, and its sort order is tied to the owner's.
    /// </summary>
    public class UnitFXBkgd : AngelXNA.Actors.SpriteActor
    {
        protected Actor m_owner;
        public Vector2 PositionOffset { get; set; }

        public override float SortOrder
        {
            get
            {
                // The sort value is always the owner's plus 0.02, so this layer keeps a fixed
                // order relative to the unit as the unit's order changes.
                return m_owner.SortOrder + 0.02f;
            }
        }

        public UnitFXBkgd(Actor owner)
            : base(new AnimStateMachine())
        {
            m_owner = owner;
        }

        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // Position is refreshed just before drawing. DirtyTransforms then makes the sprite's
            // cached transforms pick up the moved position.
            Position = m_owner.Position + PositionOffset;

            if (m_sprite != null)
            {
                m_sprite.DirtyTransforms();
            }
            base.Render(aCamera, aDevice);
        }
    }
}
