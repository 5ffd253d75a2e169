/*
 * Places a non-playing unit in a level as decoration. It loads a unit animation sheet chosen by
 * unit type and plays a neutral idle at a random speed and start time. At game start it tints
 * itself through the matching archetype, or as a neutral figure when its team is Max. A separate
 * shadow actor follows it and is added to and removed from the world along with it. After
 * StartGame, Update uses a padded bounding box captured once and moved with the prop's position.
 * StartTalk and StopTalk switch to a talking animation and back through the AnimIndex setter.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    [APTExport]
    [APTCategory("Units")]
    public class UnitDecorative : BuildingDecorative
    {
        /// <summary>
        /// Selects both the animation file in Load and the archetype in GetArchetype. The two
        /// switches cover different sets of types: ONI and GUARD appear only in GetArchetype.
        /// </summary>
        protected SpawnPoint.ArchetypeType m_unitType;
        protected Actor m_shadow;
        /// <summary>
        /// Bounding box offsets captured in StartGame with 2 units of padding. Update adds the
        /// current position to them each frame.
        /// </summary>
        private Vector2 m_bbMin;
        private Vector2 m_bbMax;

        public SpawnPoint.ArchetypeType UnitType
        {
            get { return m_unitType; }
            set 
            {
                // Reloads only when the type actually changes, so setting the same type again does
                // not reset the animation or its random timing.
                if (value != m_unitType)
                {
                    m_unitType = value;
                    Load();
                }
            }
        }

        public override int AnimIndex
        {
            get
            {
                return base.AnimIndex;
            }
            set
            {
                // An index above 7, or any index on a fox monk, plays the neutral idle instead of
                // the requested animation. For example, 9 plays neutral_non_playable, while 3 goes
                // through the base setter. The requested value is still stored in m_animIndex.
                if (value > 7 || m_unitType == SpawnPoint.ArchetypeType.FOXMONK)
                {
                    m_animIndex = value;
                    base.PlayAnim("neutral_non_playable", true);

                    // Shuffle around some offsets so the neutral units aren't all in sync
                    if (m_sprite.GetCurrentAnim() != null)
                        m_sprite.GetCurrentAnim().SetTime(MathUtil.RandomFloat(1f));
                }
                else
                {
                    base.AnimIndex = value;
                }
            }
        }

        [ExcludeFromSerialization]
        [Browsable(false)]
        [XmlIgnore]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Writes the backing field directly instead of going through the base setter. The
                // attributes keep this flag out of serialization and property browsers.
                _enabled = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        [ExcludeFromSerialization]
        public bool AllowAnimAdvance
        {
            get;
            set;
        }

        public UnitDecorative()
        {
            // Normally we'd manually pass in the content slot on construction,
            // but because this object is created in the given render slot by the
            // APT, we can't. So instead, set the slot here.
            base.ContentSlot = 0;

            // Load is also called explicitly below, because this setter loads only on a change. If
            // the field already holds INFANTRY, the setter skips loading.
            UnitType = SpawnPoint.ArchetypeType.INFANTRY;
            m_shadow = new Actor();

            Load();
        }

        protected void Load()
        {
            string fileName = null;

            // Types not listed, such as ONI and GUARD, leave fileName null. No sheet is then
            // loaded, and this method leaves the current sprite as it is.
            switch (m_unitType)
            {
                case SpawnPoint.ArchetypeType.ARCHER:
                    fileName = "Anims\\Units\\Archer.ase";
                    break;
                case SpawnPoint.ArchetypeType.CAVALRY:
                    fileName = "Anims\\Units\\Cavalry.ase";
                    break;
                case SpawnPoint.ArchetypeType.INFANTRY:
                    fileName = "Anims\\Units\\Infantry.ase";
                    break;
                case SpawnPoint.ArchetypeType.GENERAL:
                    fileName = "Anims\\Units\\General.ase";
                    break;
                case SpawnPoint.ArchetypeType.FOXMONK:
                    fileName = "Anims\\Units\\Fox.ase";
                    break;
                case SpawnPoint.ArchetypeType.CROWMONK:
                    fileName = "Anims\\Units\\Crow.ase";
                    break;
                case SpawnPoint.ArchetypeType.SALMONK:
                    fileName = "Anims\\Units\\Salamander.ase";
                    break;
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                LoadASEFile(fileName, true);
            }

            // Gives each prop its own playback speed by adding a random amount to 0.8. For
            // example, a draw of 0.1 gives 0.9 times normal speed.
            AnimTimeScale = MathUtil.RandomFloat(.4f) + .8f;

            // Shuffle around some offsets so the neutral units aren't all in sync
            if (m_sprite != null)
            {
                m_sprite.BlendEnable = true;
                PlayAnim("neutral_non_playable", true);

                if (m_sprite.GetCurrentAnim() != null)
                    m_sprite.GetCurrentAnim().SetTime(MathUtil.RandomFloat(1f));
            }
        }

        public override void Update(GameTime aTime)
        {
            // Decorations stop updating while the loading display is up or the current screen is
            // paused.
            if (LoadingDisplay.Instance.IsActive)
                return;

            Screen curScreen = World.Instance.GameManager.GetCurrentScreen();
            if (curScreen != null && curScreen.IsPaused())
                return;

            // The box is rebuilt from the cached offsets before base.Update, so it already
            // reflects this frame's position.
            m_bb.Min.X = Position.X + m_bbMin.X;
            m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.X = Position.X + m_bbMax.X;
            m_bb.Max.Y = Position.Y + m_bbMax.Y;

            base.Update(aTime);

            if (m_shadow != null)
            {
                m_shadow.Position = Position + Unit.DEFAULT_COLLISION_OFFSET;
            }

            if (World.Instance.IsEditor)
            {
                Overlay.Instance.DrawText2D(Position - Vector2.UnitY, "Prop", Color.White, "Console");
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);
        }

        public override void StartGame()
        {
            m_originalColor = Color;

            // The Max team is the marker for a neutral prop, not a playing team.
            if (OwningTeam == UnitArchetype.TeamColor.Max)
            {
                UnitArchetype archetype = GetArchetype();

                // We distinguish between neutral and "human" by setting it to the non-playable Oni team.
                if (archetype != null)
                {
                    archetype.TintUnit(SpriteObject, UnitArchetype.TeamColor.Oni);
                }

                // And reset the neutral unit to all white so all tints match.
                TintColorBlendMode(Color.White, SpritePart.ColorBlendMode.Overlay);
            }
            else
            {
                UnitArchetype archetype = GetArchetype();

                if (archetype != null)
                {
                    archetype.TintUnit(SpriteObject, OwningTeam);
                }
            }
			// Switches to the cached box and captures it once, padded by 2 on each side. For
			// example, a sprite box from (-3, 0) to (3, 6) gives offsets of (-5, -2) and (5, 8).
			// If the sprite is not playing or has no box, the offsets keep their previous values.
			m_bUsesCachedBoundingBox = true;
			if (m_sprite != null && m_sprite.IsPlaying)
			{
				BoundingBox2D? boundingBox = m_sprite.GetBB();
				if (boundingBox != null)
				{
					m_bbMin = boundingBox.Value.Min - 2 * Vector2.One;
					m_bbMax = boundingBox.Value.Max + 2 * Vector2.One;
				}
			}
        }

        public override void StartTalk()
        {
            // The current index is saved so that StopTalk can restore it.
            m_savedAnimIndex = AnimIndex;

            SpriteAnimData animData = m_sprite.Anims[AnimIndex];
            // A unit in the idle talk cutscene pose switches to the no-weapon talking animation.
            // Any other animation switches to the generic unit talking animation.
            if (animData != null && animData.Name.Contains("CUTSCENE_talk_idle"))
            {
                base.PlayAnim("No_weapon_talking", true);
            }
            else
            {
                base.PlayAnim("CUTSCENE_talking_unit", true);
            }
        }

        public override void StopTalk()
        {
            // Restoring through the setter applies its rules again, so a saved index above 7, or
            // any index on a fox monk, returns to the neutral idle at a new random time.
            AnimIndex = m_savedAnimIndex;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();

            if (m_shadow != null)
            {
                // Sprite, size and half alpha (128 of 255) are set here, and then the shadow joins
                // the Skulls layer as an actor of its own.
                m_shadow.SetSprite("Units\\ARMY_parts\\ALL_SHADOW");
                m_shadow.Size = Unit.SHADOW_SIZE;
                m_shadow.Color = new Color(255, 255, 255, 128);
                World.Instance.Add(m_shadow, "Skulls");
            }
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();

            if (m_shadow != null)
            {
                // The shadow is a separate world actor, so it has to be removed together with the
                // prop.
                World.Instance.Remove(m_shadow);
            }
        }

        public UnitArchetype GetArchetype()
        {
            // Most types map to a shared P1 archetype, but ONI maps to the unprefixed Oni and
            // GUARD to P2Guard. Any other type returns null, and StartGame then skips the
            // archetype tint.
            switch (m_unitType)
            {
                case SpawnPoint.ArchetypeType.ARCHER:
                    return UnitArchetypes.P1Archer;
                case SpawnPoint.ArchetypeType.CAVALRY:
                    return UnitArchetypes.P1Cavalry;
                case SpawnPoint.ArchetypeType.INFANTRY:
                    return UnitArchetypes.P1Infantry;
                case SpawnPoint.ArchetypeType.GENERAL:
                    return UnitArchetypes.P1General;
                case SpawnPoint.ArchetypeType.FOXMONK:
                    return UnitArchetypes.P1FoxMonk;
                case SpawnPoint.ArchetypeType.SALMONK:
                    return UnitArchetypes.P1SalamanderMonk;
                case SpawnPoint.ArchetypeType.CROWMONK:
                    return UnitArchetypes.P1CrowMonk;
                case SpawnPoint.ArchetypeType.ONI:
                    return UnitArchetypes.Oni;
                case SpawnPoint.ArchetypeType.GUARD:
                    return UnitArchetypes.P2Guard;
            }
            
            return null;
        }
    }
}
