/*
 * Checks engine members that the game calls by name. These cover the margin in
 * BoundingBox2D.Contains, unique actor names with and without ForceUniqueNames, the phase of a
 * clip cut into cycles, and whether a SpriteActor takes its sprite's size. BuildSprite makes a
 * textureless sprite in code, so no content is loaded. The name tests set names back to null in
 * finally blocks, because the registry and ForceUniqueNames are static and shared across tests.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Engine members the game calls by name: touch margins on boxes, unique actor names, the
    /// animation phase kept across clips and the sprite actor's size rule. Sprites are built in
    /// code, so no content is needed.
    /// </summary>
    public class EngineMemberTests
    {
        /// <summary>
        /// Reports a phase length of 0.5, so one cycle is half of the clip.
        /// </summary>
        private class HalfPhaseActor : SpriteActor
        {
            public override float GetNormalizedPhaseLength(SpriteAnim anim)
            {
                return 0.5f;
            }
        }

        private class PlacedSizeActor : SpriteActor
        {
            public PlacedSizeActor()
            {
                // With this flag false, the actor keeps its own size and pushes it onto the
                // sprite, as the last test asserts.
                m_bSetSizeFromAnim = false;
            }
        }

        /// <summary>
        /// One part with no texture and one animation per (name, frames) at 10 frames a second.
        /// </summary>
        private static Sprite BuildSprite(Vector2 size, params (string name, int numFrames)[] anims)
        {
            // At 10 frames a second, a clip with 20 frames lasts 2 s, the length the phase test
            // relies on.
            Sprite sprite = new Sprite();
            SpritePart part = new SpritePart();
            part.Sprite = sprite;
            part.Data.FileName = "";
            sprite.Parts.Add(part);
            foreach (var a in anims)
            {
                SpriteAnimData anim = new SpriteAnimData();
                anim.Name = a.name;
                anim.NumFrames = a.numFrames;
                anim.FPS = 10;
                // The track array is sized for the single part before Tracks[0] is assigned.
                anim.InitTrackArray(1);
                SpriteAnimData.TrackData track = new SpriteAnimData.TrackData(true, true);
                track.m_partIndex = 0;
                track.m_posXCurve.Keys.Add(new CurveKey(a.numFrames, 1.0f));
                anim.Tracks[0] = track;
                sprite.Anims.Add(anim);
            }
            sprite.GetCurrentAnim().Init();
            sprite.Size = size;
            return sprite;
        }

        [Fact]
        public void TouchMarginWidensTheBoxOnEverySide()
        {
            // A margin of 5 widens the box from 0..10 to -5..15 on each axis, so -4 and 14 fall
            // inside and -6 and 16 fall outside.
            BoundingBox2D box = new BoundingBox2D(new Vector2(0, 0), new Vector2(10, 10));

            Assert.True(box.Contains(new Vector2(-4, 5), 5f));
            Assert.True(box.Contains(new Vector2(5, 14), 5f));
            Assert.False(box.Contains(new Vector2(-6, 5), 5f));
            Assert.False(box.Contains(new Vector2(5, 16), 5f));
        }

        [Fact]
        public void UniqueNameCountsTheTrailingNumberUpPastNamesInUse()
        {
            Actor first = new Actor();
            Actor second = new Actor();
            try
            {
                first.Name = "MemberOni1";
                second.Name = "MemberOni2";

                // MemberOni1 and MemberOni2 are both taken, so the count goes on to 3. MemberMonk1
                // is free and comes back unchanged.
                Assert.Equal("MemberOni3", Actor.GetUniqueName("MemberOni1"));
                Assert.Equal("MemberMonk1", Actor.GetUniqueName("MemberMonk1"));
            }
            finally
            {
                // Clearing the names frees both entries, so later tests find neither name taken.
                first.Name = null;
                second.Name = null;
            }
        }

        [Fact]
        public void ForcedUniqueNamesKeepALaterActorFromTakingAName()
        {
            Actor first = new Actor();
            Actor second = new Actor();
            // The static flag is reset in finally so other tests keep the default behaviour.
            Actor.ForceUniqueNames = true;
            try
            {
                first.Name = "MemberShrine";
                // The second claim of a taken name becomes MemberShrine2, and the first actor
                // keeps the plain name.
                second.Name = "MemberShrine";

                Assert.Equal("MemberShrine2", second.Name);
                Assert.Same(first, Actor.GetNamed("MemberShrine"));
                Assert.Same(second, Actor.GetNamed("MemberShrine2"));
            }
            finally
            {
                Actor.ForceUniqueNames = false;
                first.Name = null;
                second.Name = null;
            }
        }

        [Fact]
        public void PhaseIsTheTimeWithinOneCycleOfTheClip()
        {
            HalfPhaseActor half = new HalfPhaseActor();
            half.SpriteObject = BuildSprite(Vector2.One, ("Walk", 20));
            half.PlayAnim("Walk", true);
            SpriteAnim anim = half.SpriteObject.GetCurrentAnim();
            // A cycle here is 0.5 of the 2 s clip, which is 1 s. 1.5 s into the clip is 0.5 s into
            // the second cycle, so the phase is 0.5.
            anim.SetTime(1.5f);

            // A 2 s clip holding two 1 s cycles: 1.5 s is halfway through the second one.
            Assert.Equal(0.5, (double)half.GetPhaseNormalizedTime(anim), 3);

            SpriteActor whole = new SpriteActor();
            whole.SpriteObject = BuildSprite(Vector2.One, ("Walk", 20));
            whole.PlayAnim("Walk", true);
            anim = whole.SpriteObject.GetCurrentAnim();
            anim.SetTime(1.5f);
            // Without the override, one cycle is the whole 2 s clip, so 1.5 s gives 1.5 / 2 =
            // 0.75.
            Assert.Equal(0.75, (double)whole.GetPhaseNormalizedTime(anim), 3);
        }

        [Fact]
        public void ActorTakesTheSpriteSizeUnlessItKeepsItsPlacedSize()
        {
            SpriteActor fromAnim = new SpriteActor();
            // The 2 by 2 size is replaced by the sprite's 3 by 4 as soon as the sprite is
            // assigned.
            fromAnim.Size = new Vector2(2, 2);
            fromAnim.SpriteObject = BuildSprite(new Vector2(3, 4), ("Idle", 4));
            Assert.Equal(new Vector2(3, 4), fromAnim.Size);
            Assert.Equal(new Vector2(3, 4), fromAnim.SpriteObject.Size);

            PlacedSizeActor placed = new PlacedSizeActor();
            placed.Size = new Vector2(2, 2);
            // Assigning the 3 by 4 sprite has the opposite effect here: the sprite is resized to
            // the actor's 2 by 2.
            placed.SpriteObject = BuildSprite(new Vector2(3, 4), ("Idle", 4));
            Assert.Equal(new Vector2(2, 2), placed.Size);
            Assert.Equal(new Vector2(2, 2), placed.SpriteObject.Size);
        }
    }
}
