/*
 * Tests sprites, sprite actors and the animation state machine, with every sprite built in code so
 * no content files are needed. Each test gets its own temporary content folder: the constructor
 * points the shared World.Instance.ContentDirectory at it and Dispose restores the old value and
 * deletes the folder. BuildSprite gives one part whose X offset each animation moves, so the tests
 * can check playback through PositionOffset.X. Step drives the actor by a chosen elapsed time, and
 * zero-length steps let the machine react to a finished animation without moving time on.
 */
using System;
using System.IO;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Sprites, sprite actors and the animation state machine. Sprites are built in code (one
    /// part, named animations with a moving X curve), so no content is needed.
    /// </summary>
    public class ActorsAnimTests : IDisposable
    {
        /// <summary>
        /// Frames per second for every built animation, so an animation of N frames lasts N / 10
        /// seconds (10 frames = 1.0 s).
        /// </summary>
        private const int FPS = 10;
        private readonly string m_contentDir;
        private readonly string m_oldContentDir;

        public ActorsAnimTests()
        {
            // World.Instance is shared by every test, so the previous content folder is kept here
            // and put back in Dispose.
            m_oldContentDir = World.Instance.ContentDirectory;
            // A new GUID per instance gives each test a folder of its own, so files written by one
            // test never show up in another.
            m_contentDir = Path.Combine(Path.GetTempPath(), "ActorsAnimTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_contentDir);
            World.Instance.ContentDirectory = m_contentDir;
        }

        public void Dispose()
        {
            World.Instance.ContentDirectory = m_oldContentDir;
            Directory.Delete(m_contentDir, true);
        }

        /// <summary>
        /// One part with no texture; each animation moves it from X 0 to X endX over numFrames
        /// frames.
        /// </summary>
        private static Sprite BuildSprite(float endX, params (string name, int numFrames)[] anims)
        {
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
                anim.FPS = FPS;
                // One track, because the sprite has one part; the track's m_partIndex of 0 ties it
                // to that part.
                anim.InitTrackArray(1);
                SpriteAnimData.TrackData track = new SpriteAnimData.TrackData(true, true);
                track.m_partIndex = 0;
                // The only key sits at the last frame; the tests expect X to run evenly from 0
                // there, e.g. 2.5 halfway through a move to 5.
                track.m_posXCurve.Keys.Add(new CurveKey(a.numFrames, endX));
                anim.Tracks[0] = track;
                sprite.Anims.Add(anim);
            }
            // Called once every animation has been added to the sprite.
            sprite.GetCurrentAnim().Init();
            return sprite;
        }

        /// <summary>
        /// A part of the sprite at an even scale offset, not yet in the sprite's part list.
        /// </summary>
        private static SpritePart NewPart(Sprite sprite, float scale)
        {
            SpritePart part = new SpritePart();
            part.Sprite = sprite;
            // The same value on both axes, so a parent's scale shows the same way in X and Y.
            part.ScaleOffset = new Vector2(scale, scale);
            return part;
        }

        private static void Step(SpriteActor actor, float seconds)
        {
            // The step is given as the elapsed time, with a total time of zero.
            actor.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        [Fact]
        public void WrittenSpriteLoadsThroughActorAndPlaysNamedAnimToItsEndInStateMachine()
        {
            Sprite written = BuildSprite(5.0f, ("Idle", 4), ("Jump", 10));
            // The file is written into the temporary content folder, so the next step loads it
            // back by its bare name through the actor.
            written.Write(Path.Combine(m_contentDir, "jumper.ase"));

            SpriteActor actor = new SpriteActor(new AnimStateMachine());
            actor.LoadASEFile("jumper.ase", true);
            Assert.NotNull(actor.SpriteObject);
            Assert.Equal(2, actor.SpriteObject.Anims.Count);
            // Jump has 10 frames at 10 FPS, so it lasts 1.0 s.
            Assert.Equal(1.0, (double)actor.SpriteObject.GetAnimDuration("Jump"), 3);

            actor.AnimSM.AddState("jump", new AnimState_PlayCustom("Jump"));
            actor.AnimSM.GoToState("jump");
            Assert.True(actor.AnimSM.IsInState("jump"));
            Assert.True(actor.IsPlayingAnim("Jump"));

            Step(actor, 0.5f);
            Assert.True(actor.AnimSM.IsInState("jump"));
            Assert.False(actor.IsAtEndOfAnim());
            // After 0.5 of Jump's 1.0 s the part is halfway along its move from 0 to 5.
            Assert.Equal(2.5, (double)actor.SpriteObject.Parts[0].PositionOffset.X, 3);

            // The sprite stops past the end; the machine leaves the finished state on the
            // following update and, having no default state, ends up in none.
            Step(actor, 0.6f);
            // 0.5 s plus 0.6 s is 1.1 s, past Jump's 1.0 s, and X is held at the last key's 5
            // rather than carried beyond it.
            Assert.True(actor.IsAtEndOfAnim());
            Assert.Equal(5.0, (double)actor.SpriteObject.Parts[0].PositionOffset.X, 3);
            Step(actor, 0.1f);
            Assert.Null(actor.AnimSM.GetCurrentState());
        }

        [Fact]
        public void FinishedStateGoesToItsNextStateElseToTheDefaultState()
        {
            SpriteActor actor = new SpriteActor(new AnimStateMachine());
            actor.SpriteObject = BuildSprite(1.0f, ("Idle", 4), ("Hit", 2), ("Recover", 2));
            actor.AnimSM.AddDefaultState("idle", new AnimState_Idle("Idle"));
            AnimState hit = new AnimState_PlayCustom("Hit");
            hit.NextStateName = "recover";
            actor.AnimSM.AddState("hit", hit);
            actor.AnimSM.AddState("recover", new AnimState_PlayCustom("Recover"));

            // With no current state the machine starts in its default state.
            Step(actor, 0.0f);
            Assert.True(actor.AnimSM.IsInState("idle"));

            actor.AnimSM.GoToState("hit");
            // Hit has 2 frames, 0.2 s, so 0.3 s passes its end; the zero step then lets the
            // machine follow NextStateName to "recover".
            Step(actor, 0.3f);
            Step(actor, 0.0f);
            Assert.True(actor.AnimSM.IsInState("recover"));
            Assert.True(actor.IsPlayingAnim("Recover"));

            // Recover has no next state set, so once it ends the machine falls back to the default
            // state "idle".
            Step(actor, 0.3f);
            Step(actor, 0.0f);
            Assert.True(actor.AnimSM.IsInState("idle"));
            Assert.True(actor.IsPlayingAnim("Idle"));
        }

        [Fact]
        public void NoInterruptStateRefusesOtherStatesUntilOverriddenOrFinished()
        {
            SpriteActor actor = new SpriteActor(new AnimStateMachine());
            actor.SpriteObject = BuildSprite(1.0f, ("Idle", 4), ("Cheer", 10));
            actor.AnimSM.AddDefaultState("idle", new AnimState_Idle("Idle"));
            AnimState_NoInterrupt cheer = new AnimState_NoInterrupt("Cheer");
            actor.AnimSM.AddState("cheer", cheer);

            actor.AnimSM.GoToState("cheer");
            // 0.2 s of Cheer's 1.0 s leaves it unfinished, so the request to go to "idle" right
            // after is refused.
            Step(actor, 0.2f);
            actor.AnimSM.GoToState("idle");
            Assert.True(actor.AnimSM.IsInState("cheer"));

            cheer.Override();
            actor.AnimSM.GoToState("idle");
            Assert.True(actor.AnimSM.IsInState("idle"));

            // Entering again clears the override.
            actor.AnimSM.GoToState("cheer");
            actor.AnimSM.GoToState("idle");
            Assert.True(actor.AnimSM.IsInState("cheer"));
        }

        [Fact]
        public void StagedLoopPlaysEntryThenLoopsUntilStoppedThenExits()
        {
            SpriteActor actor = new SpriteActor(new AnimStateMachine());
            actor.SpriteObject = BuildSprite(1.0f, ("Idle", 4), ("Enter", 2), ("Loop", 2), ("Exit", 2));
            actor.AnimSM.AddDefaultState("idle", new AnimState_Idle("Idle"));
            AnimState_PlayStagedLoop move = new AnimState_PlayStagedLoop("Enter", "Loop", "Exit");
            actor.AnimSM.AddState("move", move);

            actor.AnimSM.GoToState("move");
            Assert.Equal(AnimState_PlayStagedLoop.StageType.ENTER, move.Stage);
            // Enter lasts 0.2 s; after 0.3 s the zero step moves the stage on to LOOP.
            Step(actor, 0.3f);
            Step(actor, 0.0f);
            Assert.Equal(AnimState_PlayStagedLoop.StageType.LOOP, move.Stage);
            Assert.True(actor.IsPlayingAnim("Loop"));

            // The loop does not end on its own.
            Step(actor, 1.0f);
            Assert.True(actor.AnimSM.IsInState("move"));

            // Setting IsStopping is what ends the loop; the next update switches to the exit
            // animation.
            move.IsStopping = true;
            Step(actor, 0.0f);
            Assert.Equal(AnimState_PlayStagedLoop.StageType.FINISH, move.Stage);
            Assert.True(actor.IsPlayingAnim("Exit"));
            // Exit also lasts 0.2 s; after 0.3 s two zero-length updates come before the test
            // looks for "idle".
            Step(actor, 0.3f);
            Step(actor, 0.0f);
            Step(actor, 0.0f);
            Assert.True(actor.AnimSM.IsInState("idle"));
        }

        [Fact]
        public void PartMovedToAParentOfAnotherScaleKeepsItsPlace()
        {
            Sprite sprite = new Sprite();
            sprite.Size = new Vector2(10, 10);
            SpritePart small = NewPart(sprite, 1), big = NewPart(sprite, 2), part = NewPart(sprite, 1);
            // On a sprite 10 units wide an offset of 1 puts the part at X 10 under a parent of
            // scale 1.
            part.PositionOffset = new Vector2(1, 0);

            part.Parent = small;
            Assert.Equal(10.0, (double)part.Position.X, 3);
            // Moving from the scale-1 parent to the scale-2 one must still leave the part at X 10
            // and Y 0, so the change of parent may not move it.
            part.Parent = big;
            Assert.Equal(10.0, (double)part.Position.X, 3);
            Assert.Equal(0.0, (double)part.Position.Y, 3);
        }

        [Fact]
        public void PartGivenAParentAwayFromTheOriginKeepsItsPlace()
        {
            Sprite sprite = new Sprite();
            sprite.Size = new Vector2(10, 10);
            SpritePart parent = NewPart(sprite, 1), part = NewPart(sprite, 1);
            // With the parent at offset 0.5 the part must still end at X 10, so the parent's own
            // offset must not shift the part either.
            parent.PositionOffset = new Vector2(0.5f, 0);
            part.PositionOffset = new Vector2(1, 0);

            part.Parent = parent;
            Assert.Equal(10.0, (double)part.Position.X, 3);
        }

        [Fact]
        public void AnimatedPartMovedToAParentOfAnotherScaleKeepsItsSizeWhenTheAnimPlays()
        {
            Sprite sprite = new Sprite();
            sprite.Size = new Vector2(10, 10);
            SpriteAnimData anim = new SpriteAnimData();
            // Zero tracks to start with; AddPart below adds one track for each part added to the
            // sprite.
            anim.InitTrackArray(0);
            sprite.Anims.Add(anim);
            SpritePart small = NewPart(sprite, 1), big = NewPart(sprite, 2), part = NewPart(sprite, 1);
            foreach (SpritePart p in new[] { small, big, part })
            {
                sprite.Parts.Add(p);
                anim.AddPart(p);
            }
            sprite.GetCurrentAnim().Init();

            part.Parent = small;
            part.Parent = big;
            sprite.GetCurrentAnim().SetAnim(anim, false, false);
            // The test forces the transforms to be worked out again before reading Scale, so the
            // value reflects the replayed animation.
            part.DirtyTransforms();
            // The test expects X 10, the scale the part had before the change, so neither the
            // scale-2 parent nor the replay changes its size.
            Assert.Equal(10.0, (double)part.Scale.X, 3);
        }

        [Fact]
        public void RemovingAPartDropsItsTrackAndShiftsLaterTracks()
        {
            Sprite sprite = BuildSprite(1.0f, ("Idle", 4));
            SpritePart second = new SpritePart();
            second.Sprite = sprite;
            sprite.Parts.Add(second);
            SpriteAnimData anim = sprite.Anims[0];
            anim.AddPart(second);
            // One track for the built part and one for the added part.
            Assert.Equal(2, anim.Tracks.Length);

            anim.RemovePart(sprite.Parts[0], 0);

            Assert.Single(anim.Tracks);
            // The one track left belongs to the second part, whose index goes from 1 to 0 once the
            // first part's track is removed.
            Assert.Equal(0, anim.Tracks[0].m_partIndex);
        }
    }
}
