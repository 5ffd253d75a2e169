/*
 * Holds one animation's tracks, events and collision, and answers per-part pose queries from them.
 * A part is matched to its track through its index in the sprite, or -2 for the camera. Each query
 * turns seconds into a frame position by multiplying by FPS. It then evaluates that channel's
 * curve, or the channel's constant when there is no curve, or falls back to the part's own pose
 * when the part has no track. AddTrack keeps tracks ascending by part index, and RemovePart
 * renumbers them so they keep matching the sprite after a part is removed. Clone uses DataSharing
 * flags to decide whether curves, events and collision are shared or copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace AngelXNA.Actors
{
    /// <summary>
    /// One named animation of a sprite: its frame count and rate, one track of curves per
    /// animated part (plus an optional camera track), its events and its collision.
    /// Curve keys are positioned in frames; times passed in are in seconds.
    /// </summary>
    public class SpriteAnimData
    {
        /// <summary>
        /// The curves that drive one part. A channel with no curve plays its constant.
        /// </summary>
        public class TrackData
        {
            /// <summary>
            /// Index of the driven part in Sprite.Parts, or -2 for the camera.
            /// </summary>
            public int m_partIndex = -1;

            /// <summary>
            /// The getters of the outer class evaluate these curves at frame = seconds × FPS.
            /// </summary>
            public Curve m_posXCurve;
            public Curve m_posYCurve;
            public Curve m_rotCurve;
            public Curve m_scaleXCurve;
            public Curve m_scaleYCurve;
            public Curve m_colorRCurve;
            public Curve m_colorGCurve;
            public Curve m_colorBCurve;
            public Curve m_colorACurve;
            public Curve m_drawDepthCurve;

            /// <summary>
            /// Each constant is what its channel plays when the curve is null. The constructor also
            /// copies it into the single key of a new curve, so the constant must be set before
            /// that curve is built.
            /// </summary>
            public float m_posXConstant;
            public float m_posYConstant;
            public float m_rotConstant;
            public float m_scaleXConstant;
            public float m_scaleYConstant;
            public float m_colorRConstant;
            public float m_colorGConstant;
            public float m_colorBConstant;
            public float m_colorAConstant;
            public float m_drawDepthConstant;

            /// <summary>
            /// bInitConstants sets the constants to the rest pose (no offset, unit scale, white,
            /// depth 0). bCreateCurves gives every channel a curve holding that pose in one key at
            /// frame 0; without it the channels have no curves and play their constants.
            /// </summary>
            public TrackData(bool bInitConstants, bool bCreateCurves)
            {
                // Only scale and colour need setting, because float fields already start at 0.
                // That gives zero offset, zero rotation and depth 0 without writing them.
                if (bInitConstants)
                {
                    m_scaleXConstant = 1.0f;
                    m_scaleYConstant = 1.0f;
                    m_colorRConstant = 1.0f;
                    m_colorGConstant = 1.0f;
                    m_colorBConstant = 1.0f;
                    m_colorAConstant = 1.0f;
                }

                // Curves are built after the constants so each one holds the pose just set. With
                // bInitConstants false, every curve holds 0.
                if (bCreateCurves)
                {
                    m_posXCurve = NewCurve(m_posXConstant);
                    m_posYCurve = NewCurve(m_posYConstant);
                    m_rotCurve = NewCurve(m_rotConstant);
                    m_scaleXCurve = NewCurve(m_scaleXConstant);
                    m_scaleYCurve = NewCurve(m_scaleYConstant);
                    m_colorRCurve = NewCurve(m_colorRConstant);
                    m_colorGCurve = NewCurve(m_colorGConstant);
                    m_colorBCurve = NewCurve(m_colorBConstant);
                    m_colorACurve = NewCurve(m_colorAConstant);
                    m_drawDepthCurve = NewCurve(m_drawDepthConstant);
                }
            }

            /// <summary>
            /// A curve with a single key evaluates to that key's value at any frame, so the channel
            /// holds a fixed value until more keys are added.
            /// </summary>
            private static Curve NewCurve(float value)
            {
                Curve c = new Curve();
                c.Keys.Add(new CurveKey(0, value));
                return c;
            }

            /// <summary>
            /// Shared curves are the same Curve objects, so adding or moving keys in one track also
            /// changes every track that shares them. Unshared curves are copied with no frame
            /// offset, and null curves stay null. The method is protected so each subclass's Clone
            /// can fill an instance of its own type.
            /// </summary>
            protected void CopyTo(TrackData td, bool bShareCurves)
            {
                td.m_partIndex = m_partIndex;
                td.m_posXCurve = bShareCurves ? m_posXCurve : CloneCurve(m_posXCurve, 0f);
                td.m_posYCurve = bShareCurves ? m_posYCurve : CloneCurve(m_posYCurve, 0f);
                td.m_rotCurve = bShareCurves ? m_rotCurve : CloneCurve(m_rotCurve, 0f);
                td.m_scaleXCurve = bShareCurves ? m_scaleXCurve : CloneCurve(m_scaleXCurve, 0f);
                td.m_scaleYCurve = bShareCurves ? m_scaleYCurve : CloneCurve(m_scaleYCurve, 0f);
                td.m_colorRCurve = bShareCurves ? m_colorRCurve : CloneCurve(m_colorRCurve, 0f);
                td.m_colorGCurve = bShareCurves ? m_colorGCurve : CloneCurve(m_colorGCurve, 0f);
                td.m_colorBCurve = bShareCurves ? m_colorBCurve : CloneCurve(m_colorBCurve, 0f);
                td.m_colorACurve = bShareCurves ? m_colorACurve : CloneCurve(m_colorACurve, 0f);
                td.m_drawDepthCurve = bShareCurves ? m_drawDepthCurve : CloneCurve(m_drawDepthCurve, 0f);

                td.m_posXConstant = m_posXConstant;
                td.m_posYConstant = m_posYConstant;
                td.m_rotConstant = m_rotConstant;
                td.m_scaleXConstant = m_scaleXConstant;
                td.m_scaleYConstant = m_scaleYConstant;
                td.m_colorRConstant = m_colorRConstant;
                td.m_colorGConstant = m_colorGConstant;
                td.m_colorBConstant = m_colorBConstant;
                td.m_colorAConstant = m_colorAConstant;
                td.m_drawDepthConstant = m_drawDepthConstant;
            }

            /// <summary>
            /// The method is virtual so a CameraTrack clones to a CameraTrack, which GetCameraTrack
            /// finds by type. The new track starts with no curves because CopyTo overwrites every
            /// field anyway.
            /// </summary>
            public virtual TrackData Clone(bool bShareCurves)
            {
                TrackData td = new TrackData(false, false);
                CopyTo(td, bShareCurves);
                return td;
            }
        }

        /// <summary>
        /// The track that drives the sprite's camera; its part index is always -2.
        /// </summary>
        public class CameraTrack : TrackData
        {
            public CameraTrack(bool bInitConstants, bool bCreateCurves)
                : base(bInitConstants, bCreateCurves)
            {
                // This is set after the base constructor runs. GetTrack matches the camera by this
                // index, while GetCameraTrack matches it by type.
                m_partIndex = -2;
            }

            public override TrackData Clone(bool bShareCurves)
            {
                CameraTrack td = new CameraTrack(false, false);
                CopyTo(td, bShareCurves);
                return td;
            }
        }

        /// <summary>
        /// The array is kept ascending by part index, so the camera's -2 sorts ahead of every part.
        /// It starts empty rather than null so loops need no null check. Slots may be null, and
        /// every lookup skips them.
        /// </summary>
        private TrackData[] m_tracks = new TrackData[0];
        private List<SpriteEvent> m_events = new List<SpriteEvent>();
        private SpriteCollision m_collision;

        public string Name { get; set; }
        public int NumFrames { get; set; }
        public int FPS { get; set; }

        public TrackData[] Tracks
        {
            get { return m_tracks; }
        }

        public List<SpriteEvent> Events
        {
            get { return m_events; }
        }

        public SpriteCollision Collision
        {
            get { return m_collision; }
        }

        public SpriteAnimData()
        {
            Name = "";
            FPS = 30;
        }

        /// <summary>
        /// Length in seconds: NumFrames at FPS. An animation with no rate has no length.
        /// </summary>
        public float GetDuration()
        {
            // For example, 45 frames at 30 FPS gives 1.5 s.
            if (FPS <= 0)
                return 0.0f;
            return (float)NumFrames / FPS;
        }

        public void InitTrackArray(int numTracks)
        {
            // Slots start null until the caller fills them. AddTrack's insertion search stops at
            // the first null slot, so filled slots should come before empty ones.
            m_tracks = new TrackData[numTracks];
        }

        /// <summary>
        /// Swaps in a new track set. The tracks keep their part indices.
        /// </summary>
        public void ReplaceTracks(TrackData[] tracks)
        {
            // The array is used as given, and Tracks returns this same instance.
            m_tracks = tracks;
        }

        public void ReadCollision(BinaryReader b)
        {
            // The existing object is reused, and Read clears it before loading. A clone that
            // shares this collision therefore sees the new shapes too.
            if (m_collision == null)
                m_collision = new SpriteCollision();
            m_collision.Read(b);
        }

        public void SetCollision(SpriteCollision collision)
        {
            // Storing a copy keeps later edits to the argument out of this animation. Passing null
            // removes the collision.
            m_collision = (collision != null) ? collision.Clone() : null;
        }

        /// <summary>
        /// Returns -1 when no index can be found. The camera is tested before the sprite, so a
        /// camera with no sprite still maps to -2.
        /// </summary>
        private static int GetPartIndex(SpritePart part)
        {
            if (part == null)
                return -1;
            if (part is SpriteCamera)
                return -2;
            if (part.Sprite == null)
                return -1;
            return part.Sprite.GetPartIndex(part);
        }

        public TrackData GetTrack(SpritePart part)
        {
            return GetTrack(part, false);
        }

        /// <summary>
        /// The track driving the part, or null. With bCreate a missing track is added, holding
        /// the part's current pose.
        /// </summary>
        public TrackData GetTrack(SpritePart part, bool bCreate)
        {
            // Parts that resolve to -1 have no track. Otherwise the search is a linear scan that
            // skips null slots.
            int partIndex = GetPartIndex(part);
            if (partIndex == -1)
                return null;

            for (int i = 0; i < m_tracks.Length; ++i)
            {
                if (m_tracks[i] != null && m_tracks[i].m_partIndex == partIndex)
                    return m_tracks[i];
            }

            if (!bCreate)
                return null;

            // The track starts with rest-pose constants and no curves, then takes the part's
            // current offsets and depth, so it replays that pose until curves are added. Colour
            // stays white because the part's colour is not copied. The camera gets a CameraTrack
            // so GetCameraTrack can find it.
            TrackData td = (partIndex == -2) ? new CameraTrack(true, false) : new TrackData(true, false);
            td.m_partIndex = partIndex;
            td.m_posXConstant = part.PositionOffset.X;
            td.m_posYConstant = part.PositionOffset.Y;
            td.m_rotConstant = part.RotationOffset;
            td.m_scaleXConstant = part.ScaleOffset.X;
            td.m_scaleYConstant = part.ScaleOffset.Y;
            td.m_drawDepthConstant = part.DrawDepth;
            AddTrack(td);
            return td;
        }

        /// <summary>
        /// Adds a track for the part if it has none. Tracks stay sorted by part index.
        /// </summary>
        public void AddPart(SpritePart part)
        {
            GetTrack(part, true);
        }

        private void AddTrack(TrackData td)
        {
            // The new track goes after every track with an equal or lower index. For example,
            // inserting index 1 into [-2, 0, 3] stops at insertAt 2 and gives [-2, 0, 1, 3].
            int insertAt = 0;
            while (insertAt < m_tracks.Length && m_tracks[insertAt] != null && m_tracks[insertAt].m_partIndex <= td.m_partIndex)
                insertAt++;

            // A new array is built, so any array obtained earlier through Tracks keeps its old
            // contents.
            TrackData[] tracks = new TrackData[m_tracks.Length + 1];
            Array.Copy(m_tracks, 0, tracks, 0, insertAt);
            tracks[insertAt] = td;
            Array.Copy(m_tracks, insertAt, tracks, insertAt + 1, m_tracks.Length - insertAt);
            m_tracks = tracks;
        }

        /// <summary>
        /// Drops the part's track and shifts the tracks of later parts down by one, following
        /// the part's removal from the sprite. oldPartIndex is the index the part had; below 0
        /// the part's current index is used.
        /// </summary>
        public void RemovePart(SpritePart part, int oldPartIndex)
        {
            // Once the part has left the sprite, its current index may no longer resolve, so the
            // caller can pass the old one. The camera's -2 returns here, so its track is never
            // dropped by this method.
            int partIndex = oldPartIndex >= 0 ? oldPartIndex : GetPartIndex(part);
            if (partIndex < 0)
                return;

            List<TrackData> tracks = new List<TrackData>(m_tracks.Length);
            for (int i = 0; i < m_tracks.Length; ++i)
            {
                TrackData td = m_tracks[i];
                if (td == null || td.m_partIndex == partIndex)
                    continue;
                // Indices are changed on the existing TrackData objects. For example, removing
                // part 1 from [-2, 0, 1, 2, 3] leaves [-2, 0, 1, 2], where old 2 and 3 become 1
                // and 2. Null slots are dropped as well.
                if (td.m_partIndex > partIndex)
                    td.m_partIndex--;
                tracks.Add(td);
            }
            m_tracks = tracks.ToArray();
        }

        public void AddCameraTrack()
        {
            int unused;
            // At most one camera track is added. Unlike part tracks made by GetTrack, it is built
            // with curves, so every camera channel is keyed from the start.
            if (GetCameraTrack(out unused) == null)
                AddTrack(new CameraTrack(true, true));
        }

        public CameraTrack GetCameraTrack()
        {
            int unused;
            return GetCameraTrack(out unused);
        }

        /// <summary>
        /// trackIndex is the camera track's slot in Tracks, or -1 when there is none.
        /// </summary>
        public CameraTrack GetCameraTrack(out int trackIndex)
        {
            for (int i = 0; i < m_tracks.Length; ++i)
            {
                CameraTrack ct = m_tracks[i] as CameraTrack;
                if (ct != null)
                {
                    trackIndex = i;
                    return ct;
                }
            }
            trackIndex = -1;
            return null;
        }

        /// <summary>
        /// A copy of the curve with every key moved by frameOffset frames, or null for no curve.
        /// </summary>
        public static Curve CloneCurve(Curve c, float frameOffset)
        {
            // PreLoop, PostLoop, tangents and continuity are all kept. For example, a key at frame
            // 10 with frameOffset 5 lands at frame 15.
            if (c == null)
                return null;

            Curve copy = new Curve();
            copy.PreLoop = c.PreLoop;
            copy.PostLoop = c.PostLoop;
            foreach (CurveKey key in c.Keys)
            {
                copy.Keys.Add(new CurveKey(key.Position + frameOffset, key.Value, key.TangentIn, key.TangentOut, key.Continuity));
            }
            return copy;
        }

        /// <summary>
        /// sharing is a Sprite.DataSharing value: the parts it names stay shared with this
        /// animation, the rest are copied.
        /// </summary>
        public SpriteAnimData Clone(int sharing)
        {
            // Each flag picks share or copy for its own kind of data. Name, frame count and FPS
            // are always copied.
            Sprite.DataSharing share = (Sprite.DataSharing)sharing;
            bool bShareCurves = (share & Sprite.DataSharing.AnimCurves) != 0;
            bool bShareEvents = (share & Sprite.DataSharing.Events) != 0;
            bool bShareCollision = (share & Sprite.DataSharing.Collision) == Sprite.DataSharing.Collision;

            SpriteAnimData anim = new SpriteAnimData();
            anim.Name = Name;
            anim.NumFrames = NumFrames;
            anim.FPS = FPS;

            // The track array and every track object are always new, and null slots stay in place.
            // Only the curves inside the tracks can be shared.
            anim.m_tracks = new TrackData[m_tracks.Length];
            for (int i = 0; i < m_tracks.Length; ++i)
            {
                if (m_tracks[i] != null)
                    anim.m_tracks[i] = m_tracks[i].Clone(bShareCurves);
            }

            // The event lists are distinct, but shared events are the same objects in both.
            for (int i = 0; i < m_events.Count; ++i)
                anim.m_events.Add(bShareEvents ? m_events[i] : m_events[i].Clone());

            if (m_collision != null)
                anim.m_collision = bShareCollision ? m_collision : m_collision.Clone();

            return anim;
        }

        /// <summary>
        /// frame may be fractional, and the curve interpolates between its keys.
        /// </summary>
        private static float Eval(Curve c, float constant, float frame)
        {
            return (c != null) ? c.Evaluate(frame) : constant;
        }

        public Vector2 GetPositionOffset(SpritePart part, float time)
        {
            // Parts this animation does not drive keep their own current offset.
            TrackData td = GetTrack(part);
            if (td == null)
                return part.PositionOffset;
            // For example, 0.5 s at 30 FPS gives frame 15.
            float frame = time * FPS;
            return new Vector2(Eval(td.m_posXCurve, td.m_posXConstant, frame), Eval(td.m_posYCurve, td.m_posYConstant, frame));
        }

        public float GetRotationOffset(SpritePart part, float time)
        {
            TrackData td = GetTrack(part);
            if (td == null)
                return part.RotationOffset;
            return Eval(td.m_rotCurve, td.m_rotConstant, time * FPS);
        }

        public Vector2 GetScaleOffset(SpritePart part, float time)
        {
            TrackData td = GetTrack(part);
            if (td == null)
                return part.ScaleOffset;
            float frame = time * FPS;
            return new Vector2(Eval(td.m_scaleXCurve, td.m_scaleXConstant, frame), Eval(td.m_scaleYCurve, td.m_scaleYConstant, frame));
        }

        /// <summary>
        /// The channels are floats in the 0 to 1 range that this Color constructor takes.
        /// </summary>
        public Color GetColor(SpritePart part, float time)
        {
            TrackData td = GetTrack(part);
            if (td == null)
                return part.Color;
            float frame = time * FPS;
            return new Color(Eval(td.m_colorRCurve, td.m_colorRConstant, frame),
                Eval(td.m_colorGCurve, td.m_colorGConstant, frame),
                Eval(td.m_colorBCurve, td.m_colorBConstant, frame),
                Eval(td.m_colorACurve, td.m_colorAConstant, frame));
        }

        public float GetDrawDepth(SpritePart part, float time)
        {
            TrackData td = GetTrack(part);
            if (td == null)
                return part.DrawDepth;
            return Eval(td.m_drawDepthCurve, td.m_drawDepthConstant, time * FPS);
        }
    }
}
