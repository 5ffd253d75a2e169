/*
 * Base for static scenery built on Building. Each instance uses the level content slot, gets an
 * animation speed of 0.8 plus a random amount up to 0.4, and has blending off. AnimIndex validates
 * the index and starts that animation looping from a random time. FlipImage mirrors the sprite
 * through the sign of Size.X, and Enabled cannot be changed while in the editor. Update is skipped
 * while the current screen is paused, and also while the actor is culled unless it is moving.
 * StartTalk saves the animation index and StopTalk plays it again.
 */
using System;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Level;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public class BuildingDecorative : Building
    {
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // No idea who's setting this, but I'd rather it just never turns off than crash.
                if (!World.Instance.IsEditor)
                {
                    base.Enabled = value;
                }
            }
        }

        public override bool FlipImage
        {
            get
            {
                return base.FlipImage;
            }
            set
            {
                // Acts only when the value changes. The flip is stored as the sign of the width,
                // so a width of 4 becomes -4 and then 4 again.
                if (base.FlipImage != value)
                {
                    base.FlipImage = value;
                    if (value)
                    {
                        Size = new Vector2(-Math.Abs(Size.X), Size.Y);
                    }
                    else
                    {
                        Size = new Vector2(Math.Abs(Size.X), Size.Y);
                    }
                }
            }
        }

        /// <summary>
        /// -1 marks "no animation chosen yet"; BigRock tests for it.
        /// </summary>
        protected int m_animIndex = -1;
        protected int m_savedAnimIndex;

        public virtual int AnimIndex
        {
            get
            {
                return m_animIndex;
            }
            set
            {
                // Once a sprite is loaded, an out-of-range value is silently ignored. Before that,
                // the value is stored unchecked.
                if (SpriteObject != null)
                {
                    if ((value >= 0) && (value < SpriteObject.Anims.Count))
                    {
                        m_animIndex = value;
                        PlayAnim(m_animIndex, true);
                        // If we don't do this then all objects of the same type who call this are #ing synchronsized.
                        if (m_sprite.GetCurrentAnim() != null)
                        {
                            // Gives each instance a random start time within its animation.
                            m_sprite.GetCurrentAnim().SetTime(MathUtil.RandomFloat(1f));
                        }
                    }
                }
                else
                {
                    m_animIndex = value;
                }
            }
        }

        public BuildingDecorative()
        {
            ContentSlot = TBSGameManager.LevelContentSlot;
            // Randomised per instance so identical decorations don't animate at the same speed.
            AnimTimeScale = MathUtil.RandomFloat(0.4f) + 0.8f;
            BlendEnable = false;
        }

        [System.Xml.Serialization.XmlIgnore]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public int NumAnims
        {
            get
            {
                if (SpriteObject != null)
                {
                    return SpriteObject.Anims.Count;
                }
                return 0;
            }
        }

        public override bool IsHauntable()
        {
            return false;
        }

        /// <summary>
        /// Only records the current index. Subclasses are expected to play their talk animation
        /// afterwards.
        /// </summary>
        public virtual void StartTalk()
        {
            m_savedAnimIndex = AnimIndex;
        }

        public virtual void StopTalk()
        {
            // Goes through PlayAnim, not AnimIndex, so m_animIndex is unchanged and no random
            // start time is applied.
            PlayAnim(m_savedAnimIndex, true);
        }

        public virtual SpritePart GetTalkSpritePart()
        {
            return null;
        }

        public override void Update(GameTime aTime)
        {
            if ((World.Instance.GameManager != null) && (World.Instance.GameManager.GetCurrentScreen() != null) && (World.Instance.GameManager.GetCurrentScreen().IsPaused()))
            {
                return;
            }
            // Off-screen decorations are skipped, unless they are moving, so a moving one keeps
            // updating.
            if (!InMoveTo())
            {
                AngelXNA.Infrastructure.BoundingBox2D b = BoundingBox;
                if (World.Instance.Camera.ShouldCull(ref b))
                {
                    return;
                }
            }
            base.Update(aTime);
        }
    }
}
