/*
 * Models one part of a sprite's part tree. It keeps local offsets (position, rotation in degrees,
 * scale) and lazily derives world Position, Rotation and Scale from its parent part, or from the
 * owning sprite's Size and Rotation when it has none. Each world value is cached until its dirty
 * flag is set; offset setters raise only this part's own flag. Pivot helpers turn the data's
 * pivot, held in Local, Parent or World space, into the point the part rotates about. Setting
 * Parent rewrites offsets and every animation track for this part so its world placement is kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    public class SpritePart
    {
        /// <summary>
        /// Shared layout data: PivotOffset, PivotSpace and ParentBaseScale, the parent's world
        /// scale recorded when that parent was attached.
        /// </summary>
        protected SpritePartData m_partData;
        public int m_curAnimTrackIndex = -1;

        /// <summary>
        /// With a parent, the position offset is scaled by the parent's current-to-base scale ratio
        /// and turned by the parent's rotation. Without one, position and scale offsets are
        /// fractions of the sprite's Size, so 0.5 on an 80-wide sprite means 40.
        /// </summary>
        public Vector2 m_posOffset;
        public float m_rotOffset;
        public Vector2 m_scaleOffset;
        /// <summary>
        /// Each flag marks the matching cached world value below as stale. The Position, Rotation
        /// and Scale getters recompute that value and clear the flag; the cache is valid only while
        /// the flag is false.
        /// </summary>
        public bool m_bPosDirty = false;
        public bool m_bRotDirty = false;
        public bool m_bScaleDirty = false;
        public Vector2 m_posWorld;
        public float m_rotWorld;
        public Vector2 m_scaleWorld;

        private SpritePart m_parent = null;
        private Sprite m_sprite = null;
        private bool m_bVisible = true;

        public Vector2 m_blendPos;
        public Vector2 m_blendScale;
        public Vector4 m_blendColor;
        public float m_blendRot;

        /// <summary>
        /// Tint and color are held as RGBA vectors, as produced by Color.ToVector4.
        /// </summary>
        public Vector4 m_tint = Color.White.ToVector4();
        public Vector4 m_color = new Vector4(1, 1, 1, 1);
        public bool m_bUseTint = false;
        public float m_drawDepth;

        /// <summary>
        /// Chooses how PivotOffset is read. Local is relative to the part and scaled with it.
        /// Parent is a difference from the position offset, turned by the parent's rotation. World
        /// is the same difference without the turn.
        /// </summary>
        public enum PivotSpaceType : byte
        {
            Local,
            Parent,
            World
        };

        public enum ColorBlendMode : byte
        {
            Multiply,
            Overlay
        }

        public SpritePart()
        {
            m_partData = new SpritePartData();
        }

        public SpritePart(SpritePartData data)
        {
            m_partData = data;
        }

        [Category("Data")]
        public SpritePartData Data
        {
            get { return m_partData; }
        }

        /// <summary>
        /// Forces all three world values to be recomputed on next read, for example after the
        /// parent or sprite has moved, since the caches would otherwise keep the old placement.
        /// </summary>
        public void DirtyTransforms()
        {
            m_bPosDirty = true;
            m_bRotDirty = true;
            m_bScaleDirty = true;
        }

        [Browsable(false)]
        public Sprite Sprite 
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        [Browsable(false)]
        public SpritePart Parent 
        {
            get { return m_parent; }
            // Reparents while keeping world placement, in this order: snapshot every part's
            // offsets, rewrite each animation's track for this part, put the offsets back,
            // recompute this part's offsets, mark it dirty and reselect the animation that was
            // playing.
            set
            {
                // Assigning the current parent returns at once, leaving offsets and animation keys
                // untouched.
                if (value == m_parent) return;

                int curAnim = -1;
                List<Vector2> prevPosOffsets = new List<Vector2>();
                List<float> prevRotOffsets = new List<float>();
                List<Vector2> prevScaleOffsets = new List<Vector2>();

                // The track rewrites below seek animations, which can change part offsets, so the
                // snapshot taken here is written back after them. Without a sprite nothing is
                // rewritten and curAnim stays -1.
                if (m_sprite != null)
                {
                    curAnim = m_sprite.CurrentAnimIndex;

                    for (int i = 0; i < m_sprite.Parts.Count; ++i)
                    {
                        prevPosOffsets.Add(m_sprite.Parts[i].PositionOffset);
                        prevRotOffsets.Add(m_sprite.Parts[i].RotationOffset);
                        prevScaleOffsets.Add(m_sprite.Parts[i].ScaleOffset);
                    }

                    // Null means detach, so keys become sprite-relative values; otherwise they
                    // become values relative to the new parent. m_parent still holds the old
                    // parent during both calls, which lets them read the current world placement.
                    for (int i = 0; i < m_sprite.Anims.Count; ++i)
                    {
                        if (value == null)
                            AnimParentRemove(m_sprite.Anims[i]);
                        else
                            AnimParentAdd(m_sprite.Anims[i], value);
                    }

                    for (int i = 0; i < m_sprite.Parts.Count; ++i)
                    {
                        m_sprite.Parts[i].PositionOffset = prevPosOffsets[i];
                        m_sprite.Parts[i].RotationOffset = prevRotOffsets[i];
                        m_sprite.Parts[i].ScaleOffset = prevScaleOffsets[i];
                    }
                }

                // Detach: everything below is read while Parent is still the old parent, and
                // m_parent is cleared last.
                if (value == null)
                {
                    // The pivot in world units is divided by the parent's current-to-base scale
                    // ratio. Example: pivot X 6, parent scale X 4 and base 2 give a ratio of 2 and
                    // a stored pivot X of 3.
                    Vector2 localPivot = GetLocalSpacePivot();

                    Vector2 parentScale = Parent.Scale;
                    Vector2 newPivot = new Vector2();
                    newPivot.X = localPivot.X / (parentScale.X / m_partData.ParentBaseScale.X);
                    newPivot.Y = localPivot.Y / (parentScale.Y / m_partData.ParentBaseScale.Y);
                    m_partData.PivotOffset = newPivot;

                    // With no parent left, a Parent-space pivot is read as Local.
                    if (m_partData.PivotSpace == SpritePart.PivotSpaceType.Parent)
                        m_partData.PivotSpace = SpritePart.PivotSpaceType.Local;

                    // The offsets take the part's current world values and are then divided by the
                    // sprite's Size, because the parentless formulas multiply by it: world X 40 on
                    // an 80-wide sprite stores 0.5. A zero size component skips the division.
                    PositionOffset = GetPositionNoRotation();
                    RotationOffset = Rotation;
                    if (m_sprite.Size.X != 0)
                    {
                        m_posOffset.X /= m_sprite.Size.X;
                        m_scaleOffset.X = Scale.X / m_sprite.Size.X;
                    }

                    if (m_sprite.Size.Y != 0)
                    {
                        m_posOffset.Y /= m_sprite.Size.Y;
                        m_scaleOffset.Y = Scale.Y / m_sprite.Size.Y;
                    }

                    m_partData.ParentBaseScale = Vector2.One;
                    m_parent = value;
                }
                else
                {
                    // Attach: the world position is taken while m_parent is still the old parent,
                    // or none.
                    Vector2 xpos = GetPositionNoRotation();
                    // Records the parent's scale now, after xpos has used the old parent's base,
                    // so the ratio of current to base parent scale starts at 1 and only later
                    // parent scaling stretches this part.
                    m_partData.ParentBaseScale = value.Scale;
                    // Rotation and Scale are read from the old hierarchy, so the offsets are
                    // whatever reproduces them under the new parent. Example: world scale (2, 4)
                    // under a parent of (4, 4) stores (0.5, 1); a zero parent scale component
                    // stores 0.
                    RotationOffset = Rotation - value.Rotation;
                    if (value.Scale.X != 0)
                    {
                        m_scaleOffset.X = Scale.X / value.Scale.X;
                    }
                    else
                    {
                        m_scaleOffset.X = 0.0f;
                    }

                    if (value.Scale.Y != 0)
                    {
                        m_scaleOffset.Y = Scale.Y / value.Scale.Y;
                    }
                    else
                    {
                        m_scaleOffset.Y = 0.0f;
                    }

                    // InverseTransform reads Parent, so the new parent must be set before it is
                    // called. It undoes rotation and scale only, so the parent's position is taken
                    // off first.
                    m_parent = value;
                    xpos -= value.Position;
                    InverseTransform(ref xpos);
                    PositionOffset = xpos;
                }
                // The flags are raised directly because the scale offsets above were written to
                // the field, bypassing the ScaleOffset setter.
                m_bPosDirty = true;
                m_bRotDirty = true;
                m_bScaleDirty = true;

                // The track rewrites switched the current animation to each anim in turn;
                // reselecting the saved index restores the one that was playing.
                if (curAnim >= 0)
                {
                    m_sprite.SetAnim(curAnim);
                }
            }
        }

        [Browsable(false)]
        public bool Visible 
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        [Browsable(false)]
        public Color Tint
        {
            get { return new Color(m_tint); }
            // Any non-white tint turns m_bUseTint on. Setting white turns it off but still stores
            // the value.
            set 
            { 
                m_bUseTint = (value != Color.White); 
                m_tint = value.ToVector4(); 
            }
        }

        [Category("World")]
        public Vector2 Position 
        {
            // Recomputed only when dirty. The unrotated position comes first and also fills
            // parentScale with the factor it applied, which the fast pivot helper reuses instead
            // of reading the parent's Scale again.
            get 
            {
                if (!m_bPosDirty)
                    return m_posWorld;

                Vector2 parentScale = new Vector2(1, 1);
                m_posWorld = GetPositionNoRotation(ref parentScale);

                // calc local space pivot
                Vector2 pivot = GetLocalSpacePivotFast(ref parentScale);

                // A nonzero pivot turns the part about that point by its own rotation offset: the
                // vector from the pivot back to the part, -pivot, is rotated and added to the
                // pivot. Example: pivot (1, 0) at 90 degrees turns (-1, 0) into (0, -1), moving
                // the part by (1, -1).
                if (pivot != Vector2.Zero)
                {
                    float ang = Microsoft.Xna.Framework.MathHelper.ToRadians(m_rotOffset);
                    Vector2 scl = Scale;
                    // Exactly one negative scale component mirrors the part, so the turn goes the
                    // other way; two negatives cancel.
                    if ((scl.X < 0 && scl.Y > 0) || (scl.X > 0 && scl.Y < 0))
                        ang = -ang;

                    float rad = pivot.Length();
                    Vector2 dir = pivot / rad;
                    float newang = (float)Math.Atan2(-dir.Y, -dir.X) + ang;
                    m_posWorld.X += pivot.X + rad * (float)Math.Cos(newang);
                    m_posWorld.Y += pivot.Y + rad * (float)Math.Sin(newang);
                }

                m_bPosDirty = false;
                return m_posWorld; 
            }
        }
        
        [Category("Local")]
        public Vector2 PositionOffset 
        {
            get { return m_posOffset; }
            set { m_posOffset = value; m_bPosDirty = true; }
        }

        [Category("World")]
        public float Rotation 
        {
            // World rotation in degrees is the part's own offset plus the parent's world rotation,
            // or the sprite's rotation when there is no parent, so a parentless part needs a
            // sprite. Mirroring flips only the part's own offset.
            get 
            {
                if (!m_bRotDirty)
                    return m_rotWorld;

                m_rotWorld = m_rotOffset;

                Vector2 scl = Scale;
                if ((scl.X < 0 && scl.Y > 0) || (scl.X > 0 && scl.Y < 0))
                    m_rotWorld = -m_rotWorld;

                if (m_parent != null)
                    m_rotWorld += m_parent.Rotation;
                else
                    m_rotWorld += m_sprite.Rotation;

                m_bRotDirty = false;
                return m_rotWorld; 
            }
        }
        [Category("Local")]
        public float RotationOffset 
        {
            get { return m_rotOffset; }
            set { m_rotOffset = value; m_bRotDirty = true; }
        }

        [Category("World")]
        public Vector2 Scale 
        {
            // The offset is multiplied by the parent's full world scale, with no base ratio unlike
            // position, or by the sprite's Size with no parent; with neither, it is the offset
            // itself. Example: offset (0.5, 1) on a (4, 4) parent gives (2, 4).
            get 
            {
                if (!m_bScaleDirty)
                    return m_scaleWorld;

                m_scaleWorld = m_scaleOffset;
                if (m_parent != null)
                {
                    Vector2 parentScale = m_parent.Scale;
                    m_scaleWorld.X *= parentScale.X;
                    m_scaleWorld.Y *= parentScale.Y;
                }
                else if (m_sprite != null)
                {
                    Vector2 sprsz = m_sprite.Size;
                    m_scaleWorld.X *= sprsz.X;
                    m_scaleWorld.Y *= sprsz.Y;
                }

                m_bScaleDirty = false;
                return m_scaleWorld;
            }
        }
        [Category("Local")]
        public virtual Vector2 ScaleOffset          // virtual so particles can do something special
        {
            get { return m_scaleOffset; }
            set { m_scaleOffset = value; m_bScaleDirty = true;}
        }


        [Category("Local")]
        public Color Color
        {
            get { return new Color(m_color); }
            set { m_color = value.ToVector4(); }
        }
        [Category("Local")]
        public float DrawDepth
        {
            get { return m_drawDepth; }
            set { m_drawDepth = value; }
        }

        /// <summary>
        /// Returns the pivot as an offset from the part's unrotated position, in world units,
        /// scaled by the parent's current-to-base ratio or by the sprite's Size.
        /// </summary>
        public Vector2 GetLocalSpacePivot()
        {
            // Subtracting the position offset keeps the pivot on one spot whatever the offset is.
            // Example: pivot X 3 and offset X 1 on a 10-wide sprite give 20, so the pivot sits at
            // 10 + 20 = 30, which is 3 × 10.
            if (m_partData.PivotSpace == PivotSpaceType.World)
            {
                Vector2 value = m_partData.PivotOffset - m_posOffset;
                if (Parent != null)
                {
                    Vector2 parentScale = m_parent.Scale;
                    value.X = value.X * (parentScale.X / m_partData.ParentBaseScale.X);
                    value.Y = value.Y * (parentScale.Y / m_partData.ParentBaseScale.Y);
                }
                else if (m_sprite != null)
                {
                    Vector2 sprsz = m_sprite.Size;
                    value.X *= sprsz.X;
                    value.Y *= sprsz.Y;
                }

                return value;
            }
            else if (m_partData.PivotSpace == PivotSpaceType.Parent)
            {
                // A Parent-space pivot also turns with the parent's world rotation, and a zero
                // length skips the division. Without a parent it falls through to the Local
                // handling below.
                if( Parent != null)
                {
                    Vector2 value = m_partData.PivotOffset - m_posOffset;                       // get value relative to oldpiv
                    Vector2 parentScale = m_parent.Scale;
                    value.X = value.X * (parentScale.X / m_partData.ParentBaseScale.X);
                    value.Y = value.Y * (parentScale.Y / m_partData.ParentBaseScale.Y);

                    float pang = Microsoft.Xna.Framework.MathHelper.ToRadians(m_parent.Rotation);

                    float prad = value.Length();
                    if( prad > 0.0f )
                    {
                        Vector2 pdir = value / prad;
                        float newpang = (float)Math.Atan2(pdir.Y, pdir.X) + pang;
                        value = new Vector2( prad * (float)Math.Cos(newpang), prad * (float)Math.Sin(newpang));
                    }
                    return value;
                }
            }

            Vector2 pivot = m_partData.PivotOffset;
            if( Parent != null )
            {
                Vector2 parentScale = m_parent.Scale;
                pivot.X = pivot.X * (parentScale.X / m_partData.ParentBaseScale.X);
                pivot.Y = pivot.Y * (parentScale.Y / m_partData.ParentBaseScale.Y);
            }
            else if( m_sprite != null )
            {
                Vector2 sprsz = m_sprite.Size;
                pivot.X *= sprsz.X;
                pivot.Y *= sprsz.Y;
            }

            return pivot;
        }

        /// <summary>
        /// Gives the same results as GetLocalSpacePivot, but takes the scale factor from the
        /// caller, normally the value GetPositionNoRotation wrote. The caller's (1, 1) is used when
        /// there is neither a parent nor a sprite.
        /// </summary>
        public Vector2 GetLocalSpacePivotFast(ref Vector2 parentScale)
        {
            if (m_partData.PivotSpace == PivotSpaceType.World)
            {
                Vector2 value = m_partData.PivotOffset - m_posOffset;
                value.X = value.X * parentScale.X;
                value.Y = value.Y * parentScale.Y;

                return value;
            }
            else if(m_partData.PivotSpace == PivotSpaceType.Parent)
            {
                if( Parent != null)
                {
                    Vector2 value = m_partData.PivotOffset - m_posOffset;                       // get value relative to oldpiv
                    value.X = value.X * parentScale.X;
                    value.Y = value.Y * parentScale.Y;

                    float pang = Microsoft.Xna.Framework.MathHelper.ToRadians(m_parent.Rotation);

                    if (value != Vector2.Zero)
                    {
                        float prad = value.Length();
                        Vector2 pdir = value / prad;
                        float newpang = (float)Math.Atan2(pdir.Y, pdir.X) + pang;
                        value = new Vector2(prad * (float)Math.Cos(newpang), prad * (float)Math.Sin(newpang));
                    }
                    return value;
                }
            }

            Vector2 pivot = m_partData.PivotOffset;
            pivot.X = pivot.X * parentScale.X;
            pivot.Y = pivot.Y * parentScale.Y;

            return pivot;
        }

        /// <summary>
        /// Returns the pivot as a point in the same space as Position, rather than as an offset
        /// from the part. A World pivot here is PivotOffset scaled by the sprite's Size alone.
        /// </summary>
        public Vector2 GetWorldSpacePivot()
        {
            if (m_partData.PivotSpace == PivotSpaceType.World)
            {
                Vector2 value = m_partData.PivotOffset;
                if (m_sprite != null)
                {
                    value.X *= m_sprite.Size.X;
                    value.Y *= m_sprite.Size.Y;
                }
                return value;
            }
            else if(m_partData.PivotSpace == PivotSpaceType.Parent)
            {
                if( Parent != null)
                {
                    Vector2 value = m_partData.PivotOffset;
                    Vector2 parentScale = m_parent.Scale;
                    value.X = value.X * (parentScale.X / m_partData.ParentBaseScale.X);
                    value.Y = value.Y * (parentScale.Y / m_partData.ParentBaseScale.Y);

                    float pang = Microsoft.Xna.Framework.MathHelper.ToRadians(Parent.Rotation);

                    if (value != Vector2.Zero)
                    {
                        float prad = value.Length();
                        Vector2 pdir = value / prad;
                        float newpang = (float)Math.Atan2(pdir.Y, pdir.X) + pang;
                        value = new Vector2(prad * (float)Math.Cos(newpang), prad * (float)Math.Sin(newpang));
                    }

                    value = value + Parent.Position;

                    return value;
                }
            }

            // A Local pivot is scaled like a position offset and added to the part's unrotated
            // position; the parent's rotation is not applied to it here.
            Vector2 pivot = m_partData.PivotOffset;
            if( Parent != null )
            {
                Vector2 parentScale = m_parent.Scale;
                pivot.X = pivot.X * (parentScale.X / m_partData.ParentBaseScale.X);
                pivot.Y = pivot.Y * (parentScale.Y / m_partData.ParentBaseScale.Y);
            }
            else if( m_sprite != null )
            {
                Vector2 sprsz = m_sprite.Size;
                pivot.X *= sprsz.X;
                pivot.Y *= sprsz.Y;
            }

            return GetPositionNoRotation() + pivot;
        }

        /// <summary>
        /// Builds an oriented box from the world Position, the world Scale components and the world
        /// Rotation converted to radians.
        /// </summary>
        public AngelXNA.Infrastructure.OrientedBoundingBox2D GetCurrentOBB()
        {
            Vector2 worldScale = this.Scale;
            float ang = Microsoft.Xna.Framework.MathHelper.ToRadians(this.Rotation);

            return new AngelXNA.Infrastructure.OrientedBoundingBox2D(this.Position, worldScale.X, worldScale.Y, ang);
        }

        public AngelXNA.Infrastructure.OrientedBoundingBox2D GetCurrentOBB(Vector2 posOffset)
        {
            Vector2 worldScale = this.Scale;
            float ang = Microsoft.Xna.Framework.MathHelper.ToRadians(this.Rotation);

            return new AngelXNA.Infrastructure.OrientedBoundingBox2D(this.Position + posOffset, worldScale.X, worldScale.Y, ang);
        }

        /// <summary>
        /// Rewrites this part's track in animData so each key holds the part's world value at that
        /// key's time, expressed without a parent. Positions and scales are divided by the sprite's
        /// Size, and rotation is stored in world degrees. A null track leaves the anim alone.
        /// </summary>
        private void AnimParentRemove(SpriteAnimData animData)
        {
            SpriteAnimData.TrackData track = animData.GetTrack(this);
            if (track == null)
                return;

            // Selects animData on the current animation so that SetTime can seek it; the time is
            // saved here and restored at the end.
            SpriteAnim anim = m_sprite.GetCurrentAnim();
            anim.SetAnim(animData, false, false);
            float saveTime = anim.GetTime();

            // The X keys go into a copy, so that Y positions, which can depend on the X offset
            // under a rotated parent, are read from the untouched X curve. The copy replaces the
            // original only after the Y pass. When no copy comes back, the constant is written
            // instead.
            Curve xcurve = SpriteAnimData.CloneCurve(track.m_posXCurve, 0f);
            if (xcurve != null)
            {
                for (int i = 0; i < xcurve.Keys.Count; ++i)
                {
                    // The key position is divided by FPS to get the time passed to SetTime: at 30
                    // FPS, a key at 15 seeks to 0.5.
                    float frame = track.m_posXCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    xcurve.Keys[i].Value = GetPositionNoRotation().X;
                    if (m_sprite.Size.X != 0)
                        xcurve.Keys[i].Value /= m_sprite.Size.X;
                }
            }
            else
            {
                track.m_posXConstant = GetPositionNoRotation().X;
                if (m_sprite.Size.X != 0)
                    track.m_posXConstant /= m_sprite.Size.X;
            }

            if (track.m_posYCurve != null)
            {
                for (int i = 0; i < track.m_posYCurve.Keys.Count; ++i)
                {
                    float frame = track.m_posYCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    track.m_posYCurve.Keys[i].Value = GetPositionNoRotation().Y;
                    if (m_sprite.Size.Y != 0)
                        track.m_posYCurve.Keys[i].Value /= m_sprite.Size.Y;
                }
            }
            else
            {
                track.m_posYConstant = GetPositionNoRotation().Y;
                if (m_sprite.Size.Y != 0)
                    track.m_posYConstant /= m_sprite.Size.Y;
            }

            if (xcurve != null)
            {
                track.m_posXCurve = xcurve;
            }

            // Rotation and scale do not depend on the position offsets, so these curves are
            // rewritten in place.
            if (track.m_rotCurve != null)
            {
                for (int i = 0; i < track.m_rotCurve.Keys.Count; ++i)
                {
                    float frame = track.m_rotCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    track.m_rotCurve.Keys[i].Value = Rotation;
                }
            }
            else
            {
                track.m_rotConstant = Rotation;
            }

            // With a zero sprite width, the curve keys keep their earlier values.
            if (track.m_scaleXCurve != null)
            {
                for (int i = 0; i < track.m_scaleXCurve.Keys.Count; ++i)
                {
                    float frame = track.m_scaleXCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    if (m_sprite.Size.X != 0)
                        track.m_scaleXCurve.Keys[i].Value = Scale.X / m_sprite.Size.X;
                }
            }
            else
            {
                track.m_scaleXConstant = Scale.X / m_sprite.Size.X;
            }

            if (track.m_scaleYCurve != null)
            {
                for (int i = 0; i < track.m_scaleYCurve.Keys.Count; ++i)
                {
                    float frame = track.m_scaleYCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    if (m_sprite.Size.Y != 0)
                        track.m_scaleYCurve.Keys[i].Value = Scale.Y / m_sprite.Size.Y;
                }
            }
            else
            {
                track.m_scaleYConstant = Scale.Y / m_sprite.Size.Y;
            }

            anim.SetTime(saveTime);
        }

        /// <summary>
        /// The attaching counterpart: each key becomes the part's world value at that time minus,
        /// or divided by, the new parent's world value, read while m_parent is still the old
        /// parent. Positions store plain world differences, without undoing the parent's rotation.
        /// </summary>
        private void AnimParentAdd(SpriteAnimData animData, SpritePart newParent)
        {
            SpriteAnim anim = m_sprite.GetCurrentAnim();
            anim.SetAnim(animData, false, false);

            SpriteAnimData.TrackData track = animData.GetTrack(this);
            if (track == null)
                return;

            float saveTime = anim.GetTime();

            if (track.m_posXCurve != null)
            {
                for (int i = 0; i < track.m_posXCurve.Keys.Count; ++i)
                {
                    float frame = track.m_posXCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    track.m_posXCurve.Keys[i].Value = Position.X - newParent.Position.X;
                }
            }
            else
            {
                track.m_posXConstant = Position.X - newParent.Position.X;
            }

            if (track.m_posYCurve != null)
            {
                for (int i = 0; i < track.m_posYCurve.Keys.Count; ++i)
                {
                    float frame = track.m_posYCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    track.m_posYCurve.Keys[i].Value = Position.Y - newParent.Position.Y;
                }
            }
            else
            {
                track.m_posYConstant = Position.Y - newParent.Position.Y;
            }


            if (track.m_rotCurve != null)
            {
                for (int i = 0; i < track.m_rotCurve.Keys.Count; ++i)
                {
                    float frame = track.m_rotCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    track.m_rotCurve.Keys[i].Value = Rotation - newParent.Rotation;
                }
            }
            else
            {
                track.m_rotConstant = Rotation - newParent.Rotation;
            }

            if (track.m_scaleXCurve != null)
            {
                for (int i = 0; i < track.m_scaleXCurve.Keys.Count; ++i)
                {
                    float frame = track.m_scaleXCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    // Divided by the new parent's scale alone, as the Parent setter does, since
                    // Scale multiplies the offset by the parent's scale with no base ratio. A zero
                    // parent scale stores 1.
                    if (newParent.Scale.X != 0)
                        track.m_scaleXCurve.Keys[i].Value = Scale.X / newParent.Scale.X;
                    else
                        track.m_scaleXCurve.Keys[i].Value = 1;
                }
            }
            else 
            {
                if (newParent.Scale.X != 0)
                    track.m_scaleXConstant = Scale.X / newParent.Scale.X;
                else
                    track.m_scaleXConstant = 1;
            }

            if (track.m_scaleYCurve != null)
            {
                for (int i = 0; i < track.m_scaleYCurve.Keys.Count; ++i)
                {
                    float frame = track.m_scaleYCurve.Keys[i].Position / animData.FPS;
                    anim.SetTime(frame);
                    if (newParent.Scale.Y != 0)
                        track.m_scaleYCurve.Keys[i].Value = Scale.Y / newParent.Scale.Y;
                    else
                        track.m_scaleYCurve.Keys[i].Value = 1;
                }
            }
            else
            {
                if (newParent.Scale.Y != 0)
                    track.m_scaleYConstant = Scale.Y / newParent.Scale.Y;
                else
                    track.m_scaleYConstant = 1;
            }

            anim.SetTime(saveTime);
        }

        /// <summary>
        /// Sets the parent link directly, skipping the offset and animation rewrites the Parent
        /// setter does, so the current offsets are taken as already relative to p.
        /// </summary>
        internal void InitParent(SpritePart p)
        {
            m_parent = p;
        }

        /// <summary>
        /// Builds a part over the same layout data and attaches it to clonedSprite. Offsets,
        /// parent, tint and color start at their defaults.
        /// </summary>
        public SpritePart Clone(Sprite clonedSprite)
        {
            SpritePart part = new SpritePart(m_partData);

            part.Sprite = clonedSprite;

            return part;
        }

        public Vector2 GetPositionNoRotation()
        {
            Vector2 parentScale = new Vector2(1, 1);
            return GetPositionNoRotation(ref parentScale);
        }

        /// <summary>
        /// Computes the position before the part's own pivot rotation and writes the applied factor
        /// into parentScale. That factor is the parent's current-to-base ratio, or the sprite's
        /// Size, or untouched when there is neither. Example: offset (1, 0), ratio (2, 1), parent
        /// rotation 90 and parent position (10, 10) give (2, 0), then (0, 2), then (10, 12).
        /// </summary>
        public Vector2 GetPositionNoRotation(ref Vector2 parentScale)
        {
            Vector2 value = m_posOffset;
            if (m_parent != null)
            {
                Vector2 curParentScale = m_parent.Scale;
                Vector2 baseParentScale = m_partData.ParentBaseScale;
                parentScale.X = curParentScale.X / baseParentScale.X;
                parentScale.Y = curParentScale.Y / baseParentScale.Y;

                value.X *= parentScale.X;
                value.Y *= parentScale.Y;

                // The scaled offset is turned by the parent's world rotation; a zero offset skips
                // the turn to avoid dividing by a zero length.
                float ang = Microsoft.Xna.Framework.MathHelper.ToRadians(m_parent.Rotation);
                Vector2 offset = value;
                if (offset != Vector2.Zero)
                {
                    float rad = offset.Length();
                    Vector2 dir = offset / rad;
                    float newang = (float)Math.Atan2(dir.Y, dir.X) + ang;
                    offset.X = rad * (float)Math.Cos(newang);
                    offset.Y = rad * (float)Math.Sin(newang);
                }

                Vector2 xformParent = m_parent.Position;
                value.X = xformParent.X + offset.X;
                value.Y = xformParent.Y + offset.Y;
            }
            else if (m_sprite != null)
            {
                parentScale = m_sprite.Size;
                value.X *= parentScale.X;
                value.Y *= parentScale.Y;
            }

            return value;
        }

        /// <summary>
        /// Turns an offset from the parent's position back into a position offset by undoing the
        /// parent's rotation and then its current-to-base scale ratio. Without a parent it divides
        /// by the sprite's Size instead, so a sprite is required. Example: (0, 2) under a 90-degree
        /// parent with ratio (2, 1) becomes (2, 0), then (1, 0).
        /// </summary>
        public void InverseTransform(ref Vector2 xForm)
        {
            if (Parent != null)
            {
                float pang = Microsoft.Xna.Framework.MathHelper.ToRadians(Parent.Rotation);
                float rad = xForm.Length();
                if (rad > 0.0f)
                {
                    Vector2 dir = xForm / rad;
                    float newang = (float)Math.Atan2(dir.Y, dir.X) - pang;
                    xForm.X = rad * (float)Math.Cos(newang);
                    xForm.Y = rad * (float)Math.Sin(newang);
                }

                Vector2 scale = Parent.Scale;
                xForm.X = xForm.X / (scale.X / m_partData.ParentBaseScale.X);
                xForm.Y = xForm.Y / (scale.Y / m_partData.ParentBaseScale.Y);
            }
            else
            {
                Vector2 sprSize = m_sprite.Size;
                xForm.X = xForm.X / sprSize.X;
                xForm.Y = xForm.Y / sprSize.Y;
            }

            // For Parent and World pivots, the result is also turned back by the part's own
            // rotation offset.
            if (m_partData.PivotSpace != PivotSpaceType.Local)
            {
                float off = Microsoft.Xna.Framework.MathHelper.ToRadians(RotationOffset);

                float rad = xForm.Length();
                if (rad > 0.0f)
                {
                    Vector2 dir = xForm / rad;
                    float newang = (float)Math.Atan2(dir.Y, dir.X) - off;
                    xForm.X = rad * (float)Math.Cos(newang);
                    xForm.Y = rad * (float)Math.Sin(newang);
                }
            }
        }
    }
}
