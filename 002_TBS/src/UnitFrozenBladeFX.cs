/*
 * Attaches a weapon particle effect to one unit, with a frost variant and a fire variant. Each
 * constructor copies emitter settings from a named ParticleActor template in the world, then hides
 * and disables that template and tints the unit's first listed sprite part. Every Update shows the
 * effect and tint only while m_curIndex is not -1 and the player is not targeting this unit for a
 * counter. Particles move only while m_curIndex is 0. Removal restores a white tint.
 */
using System;
using System.Linq;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace TBS
{
	/// <summary>
	/// The emitter settings come from the FROST_BLADE template actor; if no actor of that name
	/// exists, the base defaults stay.
	/// </summary>
	public class UnitFrozenBladeFX : UnitParticleFX
	{
		public UnitFrozenBladeFX(Unit u, params int[] partIndices) : base(u, partIndices)
		{
			// Copy from particle actor
			ParticleActor pa = Actor.GetNamed("FROST_BLADE") as ParticleActor;
			if (pa != null)
			{
				Color = pa.Color;
				Size = pa.Size;
				SetSprite(pa.Sprite);
				ParticlesPerSecond = pa.ParticlesPerSecond;
				ParticleLifetime = pa.ParticleLifetime;
				Spread = pa.Spread;
				EndColor = pa.EndColor;
				EndScale = pa.EndScale;
				Gravity = pa.Gravity;
				MaxParticles = pa.MaxParticles;
				MinSpeed = pa.MinSpeed;
				MaxSpeed = pa.MaxSpeed;
				BlendMode = pa.BlendMode;
				InitialRotationSpread = pa.InitialRotationSpread;
				AngularVelocity = pa.AngularVelocity;
				AngularVelocitySpread = pa.AngularVelocitySpread;
				InitialVelocity = pa.InitialVelocity;
				EmitBoxRegion = pa.EmitBoxRegion;
				pa.Visible = false;
				pa.Enabled = false;
                // Static, so every frost effect shares the speed of the template seen by the most
                // recent constructor that found it; it stays 0 if none ever did.
                s_saveMaxSpeed = pa.MaxSpeed;
            }
            Tint(true);
		}

        /// <summary>
        /// Only the first part index is tinted, and only when it lies within the sprite's part
        /// list; an empty or out-of-range index makes this a no-op.
        /// </summary>
        private void Tint(bool bEnable)
        {
            if (m_unit != null && m_unit.SpriteObject != null && m_partIndices != null && m_partIndices.Length > 0 &&
                m_partIndices[0] >= 0 && m_partIndices[0] < m_unit.SpriteObject.Parts.Count)
            {
                SpritePart part = m_unit.SpriteObject.Parts[m_partIndices[0]];
                if (bEnable)
                {
                    part.Tint = Color.Blue;
                }
                else
                {
                    part.Tint = Color.White;
                }
            }
        }
        /// <summary>
        /// True when the player's selected unit is another unit, is executing an order, is in
        /// target-select or action mode, and targets this unit.
        /// </summary>
        private bool IsCountering()
        {
            // Check if the player is selecting this unit for a counter
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u == null || !u.IsExecutingOrder || u == m_unit)
            {
                return false;
            }
            return (u.GetMode() == Unit.Modes.TARGET_SELECT || u.GetMode() == Unit.Modes.ACTION) && u.GetTarget() == m_unit;
        }
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            // Hiding while the player picks this unit as a counter target keeps the effect and
            // tint out of view.
            if (m_curIndex != -1 && !IsCountering())
            {
                Tint(true);
                Visible = true;
            }
            else
            {
                Tint(false);
                Visible = false;
            }
            // MaxSpeed 0 keeps emitted particles still at any index other than 0.
            if (m_curIndex == 0)
            {
                MaxSpeed = s_saveMaxSpeed;
            }
            else
            {
                MaxSpeed = 0;
            }
        }
        /// <summary>
        /// Clears the tint so the unit's part does not stay blue after the effect is gone.
        /// </summary>
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            Tint(false);
        }
		static float s_saveMaxSpeed = 0.0f;
	}

	/// <summary>
	/// Same behaviour as UnitFrozenBladeFX, but using the FIRE_BLADE template and a red tint, and
	/// drawn behind the unit.
	/// </summary>
	public class 	UnitFireBladeFX : UnitParticleFX
	{
		public UnitFireBladeFX(Unit u, params int[] partIndices) : base(u, partIndices)
		{
            // Copy from particle actor
            ParticleActor pa = Actor.GetNamed("FIRE_BLADE") as ParticleActor;
            if (pa != null)
            {
                Color = pa.Color;
                Size = pa.Size;
                SetSprite(pa.Sprite);
                ParticlesPerSecond = pa.ParticlesPerSecond;
                ParticleLifetime = pa.ParticleLifetime;
                Spread = pa.Spread;
                EndColor = pa.EndColor;
                EndScale = pa.EndScale;
                Gravity = pa.Gravity;
                MaxParticles = pa.MaxParticles;
                MinSpeed = pa.MinSpeed;
                MaxSpeed = pa.MaxSpeed;
                BlendMode = pa.BlendMode;
                InitialRotationSpread = pa.InitialRotationSpread;
                InitialVelocity = pa.InitialVelocity;
                AngularVelocity = pa.AngularVelocity;
                AngularVelocitySpread = pa.AngularVelocitySpread;
                EmitBoxRegion = pa.EmitBoxRegion;
                pa.Visible = false;
                pa.Enabled = false;
                // Shared by all fire effects, separate from the frost class's copy.
                s_saveMaxSpeed = pa.MaxSpeed;
            }
            Tint(true);
			// Set after tinting so the emitter draws behind the unit's sprite.
			IsBehindUnit = true;
        }

        private void Tint(bool bEnable)
        {
            if (m_unit != null && m_unit.SpriteObject != null && m_partIndices != null && m_partIndices.Length > 0 &&
                m_partIndices[0] >= 0 && m_partIndices[0] < m_unit.SpriteObject.Parts.Count)
            {
                SpritePart part = m_unit.SpriteObject.Parts[m_partIndices[0]];
                if (bEnable)
                {
                    part.Tint = Color.Red;
                }
                else
                {
                    part.Tint = Color.White;
                }
            }
        }
        private bool IsCountering()
        {
            // Check if the player is selecting this unit for a counter
            Unit u = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (u == null || !u.IsExecutingOrder || u == m_unit)
            {
                return false;
            }
            return (u.GetMode() == Unit.Modes.TARGET_SELECT || u.GetMode() == Unit.Modes.ACTION) && u.GetTarget() == m_unit;
        }
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            if (m_curIndex != -1 && !IsCountering())
            {
                Tint(true);
                Visible = true;
            }
            else
            {
                Tint(false);
                Visible = false;
            }

            if (m_curIndex == 0)
            {
                MaxSpeed = s_saveMaxSpeed;
            }
            else
            {
                MaxSpeed = 0;
            }
        }
        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
            Tint(false);
        }
        static float s_saveMaxSpeed = 0.0f;
	}
}
