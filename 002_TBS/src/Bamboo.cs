/*
 * Bamboo terrain decoration. Every instance shares one static SpriteAnimInstanceCache and one
 * static translucency curve, and both are built by the first instance constructed. When the
 * performance manager requires MIN_BAMBOO, that first construction also removes selected part
 * tracks from each animation. StartGame registers the instance with the cache and fixes a padded
 * bounding box. Render uses that box for culling, fades the colour along the curve, and draws the
 * shared sprite for the instance's animation at its own position.
 */
using System;
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Level;
using AngelXNA.Anim;
using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;

namespace TBS
{
    [AngelXNA.PlacementTool.APTCategoryAttribute("Terrain")]
    [AngelXNA.PlacementTool.APTSizeConstrainProportionAttribute(false)]
    [AngelXNA.PlacementTool.APTExportAttribute]
    public class Bamboo : BuildingDecorative
    {
        public override Vector2 Size
        {
            // The setter is empty, so any size assigned from the editor or from loading is dropped
            // and the base size is kept.
            get { return base.Size;  }
            set { }
        }

        public override float SortOrder
        {
            get
            {
                // Sorts as if the position were 4.8 units lower in Y than it is.
                return Position.Y - 4.8f;
            }
        }

        public Bamboo()
        {
            // Only the first Bamboo constructed builds the cache; every later instance reuses it.
            if (s_animCache == null)
            {
                s_animCache = new SpriteAnimInstanceCache("Anims\\Buildings\\Bamboo_idle_1.ase");

                // The trimming edits the animation data of cache instance 0. It happens once, at
                // cache creation, and only when Requires returns true.
                if (PerformanceManager.Instance.Requires(RenderReqs.MIN_BAMBOO))
                {
                    Sprite si = s_animCache.GetInstance(0);
                    if (si != null)
                    {
                        for (int i = 0; i < si.Anims.Count; i++)
                        {
                            // For each animation, builds a new track list that keeps only the
                            // tracks whose part index is not excluded for that animation index.
                            List<SpriteAnimData.TrackData> trackList = new List<SpriteAnimData.TrackData>(8);
                            SpriteAnimData animData = si.Anims[i];

                            for (int curTrack = 0; curTrack < animData.Tracks.Length; curTrack++)
                            {
                                SpriteAnimData.TrackData td = animData.Tracks[curTrack];

                                // Each group of animation indices has its own set of excluded part
                                // indices. For example, animations 0, 5 and 8 drop parts 2 through
                                // 7.
                                switch (i)
                                {
                                    case 0:
                                    case 5:
                                    case 8:
                                        if (td.m_partIndex != 2 && td.m_partIndex != 3 
                                            && td.m_partIndex != 4 && td.m_partIndex != 5 
                                            && td.m_partIndex != 6 && td.m_partIndex != 7)
                                        {
                                            trackList.Add(td);
                                        }
                                        break;
                                    case 1:
                                    case 4:
                                    case 7:
                                        if (td.m_partIndex != 3 && td.m_partIndex != 4
                                            && td.m_partIndex != 6 && td.m_partIndex != 9
                                            && td.m_partIndex != 12 && td.m_partIndex != 13)
                                        {
                                            trackList.Add(td);
                                        }
                                        break;
                                    case 2:
                                    case 3:
                                    case 6:
                                        if (td.m_partIndex != 2 && td.m_partIndex != 3
                                            && td.m_partIndex != 4 && td.m_partIndex != 6
                                            && td.m_partIndex != 10)
                                        {
                                            trackList.Add(td);
                                        }
                                        break;
                                }

                            }
                            animData.ReplaceTracks(trackList.ToArray());
                        }
                    }
                }
            }


            // The random choice comes from RandomInt(0, 3), which limits every bamboo to the first
            // few animations.
            AnimIndex = MathUtil.RandomInt(0, 3);

            // In the editor the shared sprite starts right away so placed bamboo animates. In game
            // this happens in StartGame.
            if (World.Instance.IsEditor)
            {
                s_animCache.PrepareUser(this, false, AnimIndex);
            }

            m_terType = Terrain.Types.BAMBOO;
            // With maxAlpha 0.7, alpha is 0.7 at 0 s, dips to 0.4 at 2 s, and returns to 0.7 at 4
            // s. It holds until 8 s, then the cycle repeats. At 1 s the smooth keys with zero
            // tangents give 0.55.
            if (s_translucencyCurve == null)
            {
                float maxAlpha = PerformanceManager.Instance.Requires(RenderReqs.MIN_BAMBOO) ? 0.8f : 0.7f;
                s_translucencyCurve = new Curve();
                s_translucencyCurve.Keys.Add(new CurveKey(0, maxAlpha));
                s_translucencyCurve.Keys.Add(new CurveKey(2, 0.4f));
                s_translucencyCurve.Keys.Add(new CurveKey(4, maxAlpha));
                s_translucencyCurve.Keys.Add(new CurveKey(8, maxAlpha));
                s_translucencyCurve.PreLoop = CurveLoopType.Cycle;
                s_translucencyCurve.PostLoop = CurveLoopType.Cycle;
            }
        }

        public override void CreatePhysics()
        {
            List<FarseerPhysics.Common.Vertices> vertLists = null;
            List<int> flags = null;

            // Collision shapes always come from animation 0 of cache instance 0, whichever
            // animation this bamboo plays. This relies on the constructor having built the cache.
            SpriteCollision sc = s_animCache.GetInstance(0).Anims[0].Collision;

            if (sc != null)
            {
                vertLists = sc.Shapes;
                flags = sc.Flags;
            }

            List<FarseerPhysics.Common.Vertices> convexList  = vertLists;
            PhysicsUtil.ConvexPartition(ref convexList, ref flags);
            m_physBody = PhysicsUtil.GenerateBody(ref convexList, flags);
            m_physBody.Position = Position;

            for (int i = 0; i < m_physBody.FixtureList.Count; i++)
            {
                m_physBody.FixtureList[i].Friction = 1;
                int collCategory = (int)m_physBody.FixtureList[i].CollisionFilter.CollisionCategories;
                // Fixtures in collision category bits 32 or 64 become sensors, so they detect
                // overlap without blocking.
                if ((collCategory & 32) > 0 || (collCategory & 64) > 0)
                { m_physBody.FixtureList[i].IsSensor = true; }
            }
        }

        private static Curve s_translucencyCurve;
        private static SpriteAnimInstanceCache s_animCache;

        /// <summary>
        /// The padded box is computed once here. Outside the editor, BoundingBox returns it
        /// unchanged.
        /// </summary>
        public override void StartGame()
        {
            base.StartGame();
            s_animCache.PrepareUser(this, false, AnimIndex);
            // set bb in start game, once we've assigned the size
            Sprite si = s_animCache.GetInstance(m_animIndex);
            if (si != null)
            {
                Nullable<BoundingBox2D> overlayBB = si.GetBB();

                if (overlayBB != null)
                {
                    // need to pad by 1 because we may have scaled up...
                    m_bb = new BoundingBox2D(Position + overlayBB.Value.Min - Vector2.One, Position + overlayBB.Value.Max + Vector2.One);
                }
                else
                {
                    m_bb = base.BoundingBox;
                }
            }
            else
            {
                m_bb = base.BoundingBox;
            }
        }

        public override bool IsHauntable()
        {
            return false;
        }

        [System.Xml.Serialization.XmlIgnore]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        public override AngelXNA.Infrastructure.BoundingBox2D BoundingBox
        {
            // In the editor the box is rebuilt on every read, without padding, so it follows a
            // moved bamboo.
            get
            {
                if (!World.Instance.IsEditor)
                {
                    return m_bb;
                }

                // Uses the sprite's own bounds only while it is playing; otherwise it falls back
                // to the base box.
                Sprite si = s_animCache.GetInstance(m_animIndex);
                if ((si != null) && si.IsPlaying)
                {
                    Nullable<BoundingBox2D> overlayBB = si.GetBB();

                    if (overlayBB != null)
                    {
                        m_bb = new BoundingBox2D(Position + overlayBB.Value.Min, Position + overlayBB.Value.Max);
                    }
                    else
                    {
                        m_bb = base.BoundingBox;
                    }
                }
                else
                {
                    m_bb = base.BoundingBox;
                }
                return m_bb;
            }
        }

        public override void Update(GameTime aTime)
        {
             // Only advances intervals. The shared sprites are advanced by the cache's own Update,
             // not here.
             this.UpdateIntervals((float)aTime.ElapsedGameTime.TotalSeconds);
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Culls with the box cached by StartGame or by the last BoundingBox read.
            if (aCamera.ShouldCull(ref m_bb))
            {
                return;
            }

            // Saves Color and restores it after drawing, so the curve factor doesn't compound from
            // frame to frame.
            Color col = Color;
            // The X term shifts the fade phase across the map: bamboo 50 units apart are one
            // second out of step.
            float curveOffset = World.Instance.GetElapsedSeconds() + 0.02f * Position.X;

            Color = Color.Multiply(Color, s_translucencyCurve.Evaluate(curveOffset));

            Sprite si = s_animCache.GetInstance(AnimIndex);
            // Bamboo with the same AnimIndex share one sprite, so the tint is set just before each
            // draw.
            si.Color = Color;
            si.Render(aCamera, aDevice, Position, Vector2.One);

            Color = col;
        }

        public override bool CanObscureUnits()
        {
            return true;
        }

        /// <summary>
        /// Starts the batch on the shared sprite's current animation. Returns false when there is
        /// no instance for this index.
        /// </summary>
        public override bool StartBatchRender(Camera aCamera)
        {
            Sprite si = s_animCache.GetInstance(AnimIndex);
            if (si != null)
            {
                si.GetCurrentAnim().StartBatch(aCamera);
                return true;
            }
          
            return false;
        }

        public override SpriteActor.BatchType GetBatchType()
        {
 	        return SpriteActor.BatchType.WORLD;
        }
    }
}
