using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    /// <summary>
    /// An actor drawn by a multi-part animated Sprite (an .ase file) instead of a single
    /// texture. It advances the sprite and its optional AnimStateMachine every update and
    /// draws the sprite at its position, rotation and colour.
    /// With m_bSetSizeFromAnim (the default) the actor takes the size the sprite was authored at
    /// when the sprite is set; without it an actor size of (1,1) leaves the sprite at its authored
    /// size and any other size is handed to the sprite.
    /// </summary>
    public class SpriteActor : Actor
    {
        /// <summary>
        /// How a layer may batch this actor with its neighbours: NONE draws on its own, WORLD
        /// shares a sprite part batch, WORLD_NORMALIZED a world-space texture batch, PARALLAX a
        /// batch under the parallax camera.
        /// </summary>
        public enum BatchType
        {
            NONE,
            WORLD,
            WORLD_NORMALIZED,
            PARALLAX
        }

        protected Sprite m_sprite;
        protected AnimStateMachine m_animSM;
        /// <summary>
        /// The machine's "PlayCustom" state, registered with every machine the actor is built with.
        /// </summary>
        protected AnimState_PlayCustom m_playCustomState;
        /// <summary>
        /// When m_bUsesCachedBoundingBox is set, BoundingBox returns m_bb, which the subclass
        /// keeps up to date, instead of measuring the sprite.
        /// </summary>
        protected BoundingBox2D m_bb;
        protected bool m_bUsesCachedBoundingBox;
        protected bool m_bSetSizeFromAnim = true;

        private float m_animTimeScale = 1.0f;
        private float m_animTimeScaleFrom = 1.0f;
        private float m_animTimeScaleTo = 1.0f;
        private float m_animTimeScaleBlendTime;
        private float m_animTimeScaleBlendElapsed;

        public SpriteActor()
        {
        }

        public SpriteActor(AnimStateMachine animSM)
        {
            m_animSM = animSM;
            if (m_animSM != null)
            {
                m_animSM.Owner = this;
                m_playCustomState = new AnimState_PlayCustom();
                m_animSM.AddState("PlayCustom", m_playCustomState);
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [Polenter.Serialization.ExcludeFromSerialization]
        public Sprite SpriteObject
        {
            get { return m_sprite; }
            set { SetSpriteObject(value); }
        }

        [Browsable(false)]
        [XmlIgnore]
        public AnimStateMachine AnimSM
        {
            get { return m_animSM; }
        }

        /// <summary>
        /// Speed factor of the sprite's animation; 1 is authored speed.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public float AnimTimeScale
        {
            get { return m_animTimeScale; }
            set
            {
                m_animTimeScale = value;
                m_animTimeScaleBlendTime = 0.0f;
                if (m_sprite != null)
                    m_sprite.AnimTimeScale = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public bool BlendEnable
        {
            get { return m_sprite != null && m_sprite.BlendEnable; }
            set
            {
                if (m_sprite != null)
                    m_sprite.BlendEnable = value;
            }
        }

        public override Vector2 Size
        {
            get { return base.Size; }
            set
            {
                base.Size = value;
                if (m_sprite != null)
                    m_sprite.Size = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public override BoundingBox2D BoundingBox
        {
            get
            {
                if (m_bUsesCachedBoundingBox)
                    return m_bb;

                if (m_sprite != null)
                {
                    BoundingBox2D? bb = m_sprite.GetBB();
                    if (bb.HasValue)
                        return new BoundingBox2D(Position + bb.Value.Min, Position + bb.Value.Max);
                }
                return base.BoundingBox;
            }
        }

        /// <summary>
        /// Loads the sprite through the sprite cache. With bShareAnims the animation data is
        /// shared with the other users of the file.
        /// </summary>
        public void LoadASEFile(string fileName)
        {
            LoadASEFile(fileName, true);
        }

        public void LoadASEFile(string fileName, bool bShareAnims)
        {
            SetSpriteObject(AngelXNA.Actors.Sprite.GetCachedSprite(fileName, bShareAnims, ContentSlot));
        }

        /// <summary>
        /// Loads a private copy of the sprite, read straight from the file and kept out of the
        /// cache.
        /// </summary>
        public void LoadUncachedASEFile(string fileName)
        {
            LoadUncachedASEFile(fileName, ContentSlot);
        }

        public void LoadUncachedASEFile(string fileName, int contentSlot)
        {
            Sprite sprite = new Sprite();
            if (!sprite.Read(GetContentPath(fileName), false, contentSlot))
                sprite = null;
            SetSpriteObject(sprite);
        }

        /// <summary>
        /// Same path rule as the sprite cache: a path without a drive is relative to the content
        /// directory.
        /// </summary>
        private static string GetContentPath(string fileName)
        {
            fileName = fileName.Replace('/', '\\');
            if (fileName.Contains(System.IO.Path.VolumeSeparatorChar.ToString()))
                return fileName;
            return World.Instance.ContentDirectory + System.IO.Path.DirectorySeparatorChar + fileName;
        }

        /// <summary>
        /// Releases the current sprite back to the cache and takes the new one.
        /// </summary>
        protected virtual void SetSpriteObject(Sprite sprite)
        {
            if (m_sprite != null && m_sprite != sprite && m_sprite.Actor == this)
                m_sprite.Actor = null;

            m_sprite = sprite;
            if (m_sprite == null)
                return;

            m_sprite.Actor = this;
            m_sprite.AnimTimeScale = m_animTimeScale;
            if (m_bSetSizeFromAnim)
                base.Size = m_sprite.Size;
            else if (base.Size != Vector2.One)
                m_sprite.Size = base.Size;
            m_sprite.Rotation = Rotation;
        }

        public void PlayAnim(string animName, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnim(animName, bLoop);
        }

        public void PlayAnim(int animIndex, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnim(animIndex, bLoop);
        }

        public void PlayAnimNoBlend(string animName, bool bLoop)
        {
            if (m_sprite != null)
                m_sprite.PlayAnimNoBlend(animName, bLoop);
        }

        public void StopAnim()
        {
            if (m_sprite != null)
                m_sprite.Stop();
        }

        /// <summary>
        /// True when the sprite's current animation has this name and is playing.
        /// </summary>
        public bool IsPlayingAnim(string animName)
        {
            if (m_sprite == null || !m_sprite.IsPlaying)
                return false;
            int index = m_sprite.CurrentAnimIndex;
            return index >= 0 && index < m_sprite.Anims.Count &&
                string.Compare(m_sprite.Anims[index].Name, animName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// True when the current animation has stopped or reached its last moment.
        /// </summary>
        public bool IsAtEndOfAnim()
        {
            if (m_sprite == null || !m_sprite.IsPlaying)
                return true;
            SpriteAnim anim = m_sprite.GetCurrentAnim();
            return anim.GetTime() >= anim.GetDuration();
        }

        /// <summary>
        /// Moves AnimTimeScale linearly to timeScale over blendTime seconds.
        /// </summary>
        public void BlendToAnimTimeScale(float timeScale, float blendTime)
        {
            if (blendTime <= 0.0f)
            {
                AnimTimeScale = timeScale;
                return;
            }
            m_animTimeScaleFrom = m_animTimeScale;
            m_animTimeScaleTo = timeScale;
            m_animTimeScaleBlendTime = blendTime;
            m_animTimeScaleBlendElapsed = 0.0f;
        }

        /// <summary>
        /// Tints every part of the sprite; white clears the tint.
        /// </summary>
        public void Tint(Color tintColor)
        {
            if (m_sprite == null)
                return;
            for (int i = 0; i < m_sprite.Parts.Count; ++i)
                m_sprite.Parts[i].Tint = tintColor;
        }

        /// <summary>
        /// Tints every part whose file name contains partName.
        /// </summary>
        public void TintPartsMatching(Color tintColor, string partName)
        {
            if (m_sprite == null)
                return;
            for (int i = 0; i < m_sprite.Parts.Count; ++i)
            {
                SpritePart part = m_sprite.Parts[i];
                if (part.Data.FileName != null && part.Data.FileName.IndexOf(partName, StringComparison.Ordinal) >= 0)
                    part.Tint = tintColor;
            }
        }

        /// <summary>
        /// Tints every part drawn with the given colour blend mode.
        /// </summary>
        public void TintColorBlendMode(Color tintColor, SpritePart.ColorBlendMode mode)
        {
            if (m_sprite == null)
                return;
            for (int i = 0; i < m_sprite.Parts.Count; ++i)
            {
                SpritePart part = m_sprite.Parts[i];
                if (part.Data.ColorBlend == mode)
                    part.Tint = tintColor;
            }
        }

        /// <summary>
        /// The part of the animation's duration one motion cycle takes (0.5 when the clip holds
        /// two cycles); switching animations keeps the phase within this cycle.
        /// </summary>
        public virtual float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            return 1.0f;
        }

        /// <summary>
        /// Where the animation's time stands within its current cycle, from 0 to 1.
        /// </summary>
        public float GetPhaseNormalizedTime(SpriteAnim anim)
        {
            float phaseLength = GetNormalizedPhaseLength(anim) * anim.GetDuration();
            if (phaseLength <= 0.0f)
                return 0.0f;
            return (anim.GetTime() % phaseLength) / phaseLength;
        }

        public virtual BatchType GetBatchType()
        {
            return BatchType.NONE;
        }

        /// <summary>
        /// Whether this actor may share a render batch with key, which has the same batch type.
        /// </summary>
        public virtual bool BatchableCustomCheck(SpriteActor key)
        {
            return true;
        }

        /// <summary>
        /// Opens the shared render batch for this actor's batch type; false when it has nothing
        /// to batch.
        /// </summary>
        public virtual bool StartBatchRender(Camera aCamera)
        {
            if (m_sprite == null)
                return false;
            m_sprite.GetCurrentAnim().StartBatch(aCamera);
            return true;
        }

        /// <summary>
        /// True when the screen pixel lies on a visible part of the sprite.
        /// </summary>
        public override bool PickByPixel(int x, int y)
        {
            if (m_sprite == null)
                return BoundingBox.Contains(World.Instance.Camera.ScreenToWorld(x, y));
            return m_sprite.PickPartByPixel(x, y, Position) != null;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;

            if (m_animTimeScaleBlendTime > 0.0f)
            {
                m_animTimeScaleBlendElapsed += dt;
                float t = Math.Min(1.0f, m_animTimeScaleBlendElapsed / m_animTimeScaleBlendTime);
                m_animTimeScale = MathHelper.Lerp(m_animTimeScaleFrom, m_animTimeScaleTo, t);
                if (t >= 1.0f)
                    m_animTimeScaleBlendTime = 0.0f;
            }

            if (m_animSM != null)
                m_animSM.Update(dt);

            if (m_sprite != null)
            {
                m_sprite.AnimTimeScale = m_animTimeScale;
                m_sprite.AdvanceAnim(dt);
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (m_sprite == null)
            {
                base.Render(aCamera, aDevice);
                return;
            }

            if (m_sprite.Rotation != Rotation)
                m_sprite.Rotation = Rotation;
            m_sprite.ColorVec = Color.ToVector4();
            m_sprite.Render(aCamera, aDevice, Position);
        }
    }
}
