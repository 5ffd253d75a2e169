/*
 * Checks how the engine's world, actors and camera behave. It covers layer draw order and depth
 * sorting inside a layer, deferred layer moves and removal, timed moves and colour fades, the
 * colour dimmer, the actor name registry, and camera conversion, culling and zoom. Tests that
 * touch World.Instance call World.Finalize before and after, so each one starts on a fresh world.
 * LoggingActor writes into a shared list, so the order of its entries is the order in which the
 * world visited the actors. The actor and camera tests build their objects directly and step them
 * with hand-made GameTime values whose elapsed time drives the interpolation.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// World is a singleton these tests reset, so every test class that uses World.Instance
    /// belongs in the "World" collection, which xunit runs one test at a time.
    /// </summary>
    [Collection("World")]
    public class CoreWorldTests
    {
        /// <summary>
        /// Writes its name to a shared log when it is updated or drawn.
        /// </summary>
        private class LoggingActor : Actor
        {
            /// <summary>
            /// One list is shared by every actor in a test, so entries from different layers
            /// interleave in the exact order the world called them.
            /// </summary>
            private readonly List<string> m_log;
            private readonly string m_tag;

            public LoggingActor(List<string> log, string tag)
            {
                m_log = log;
                m_tag = tag;
            }

            /// <summary>
            /// Calling the base keeps Actor's own per-frame work, such as the MoveTo and
            /// ChangeColorTo steps checked below, running for a logging actor too.
            /// </summary>
            public override void Update(GameTime aTime)
            {
                base.Update(aTime);
                m_log.Add("update " + m_tag);
            }

            /// <summary>
            /// The base is not called, so nothing is drawn and no real device is needed; the log
            /// holds only the visiting order.
            /// </summary>
            public override void Render(Camera aCamera, GraphicsDevice aDevice)
            {
                m_log.Add(m_tag);
            }
        }

        [Fact]
        public void WorldDrawsLayersByDrawOrderAndLowerActorsInFront()
        {
            // Drops any world another test left behind, so Instance builds a new one; the finally
            // block does the same for the next test.
            World.Finalize();
            try
            {
                World world = World.Instance;
                List<string> log = new List<string>();

                // Top is created before Units, yet Units (5) is drawn first, so creation order has
                // no effect; only the draw order number counts.
                world.CreateLayer(10, "Top");
                world.CreateLayer(5, "Units");

                LoggingActor ui = new LoggingActor(log, "ui");
                // far has Y 8 and near has Y -3. The larger Y is drawn first, so far comes before
                // near and the lower actor covers it.
                LoggingActor far = new LoggingActor(log, "far") { Position = new Vector2(0, 8) };
                LoggingActor near = new LoggingActor(log, "near") { Position = new Vector2(0, -3) };
                // hidden never shows up in any expected log, so an invisible actor is skipped by
                // Render.
                LoggingActor hidden = new LoggingActor(log, "hidden") { Visible = false };

                world.Add(ui, "Top");
                world.Add(near, "Units");
                world.Add(far, "Units");
                world.Add(hidden, "Units");

                world.Render();
                // Units (5) before Top (10); in a layer the actor higher up the screen goes first.
                Assert.Equal(new[] { "far", "near", "ui" }, log.ToArray());

                // A move makes the cached order stale, so the next frame sorts again.
                log.Clear();
                // far drops to Y -10, below near's -3, so the order flips to near then far once
                // the stale cache is sorted again.
                far.Position = new Vector2(0, -10);
                world.Render();
                Assert.Equal(new[] { "near", "far", "ui" }, log.ToArray());

                // Layer moves wait for ProcessDeferredLayerChanges.
                log.Clear();
                // UpdateLayer only queues the move, so LayerName still reads Top until
                // ProcessDeferredLayerChanges applies it.
                world.UpdateLayer(ui, "Units");
                Assert.Equal("Top", ui.LayerName);
                world.ProcessDeferredLayerChanges();
                Assert.Same(world.GetLayer("Units"), ui.Layer);

                // Remove takes effect at once: Layer is cleared and IsAddedToWorld is false before
                // any further frame runs.
                world.Remove(near);
                Assert.Null(near.Layer);
                Assert.False(near.IsAddedToWorld);
                world.Render();
                Assert.DoesNotContain("near", log);
            }
            finally
            {
                World.Finalize();
            }
        }

        [Fact]
        public void NamedLayerTakesTheDrawOrderItIsGivenLater()
        {
            // Resets the singleton so the layers created by the previous test are gone.
            World.Finalize();
            try
            {
                World world = World.Instance;
                List<string> log = new List<string>();

                // "UI" is first met by name, then given 1000; "Base" names the default layer 0.
                world.Add(new LoggingActor(log, "ui"), "UI");
                // With no layer name the actor goes to layer 0, which CreateLayer(0, "Base") later
                // names without making a second layer, as the GetLayer check shows.
                world.Add(new LoggingActor(log, "ground"));
                // UI existed only by name until now; giving it 1000 puts it after Units (50) and
                // Base (0).
                world.SetLayerDrawOrder("UI", 1000);
                world.CreateLayer(0, "Base");
                world.CreateLayer(50, "Units");
                world.Add(new LoggingActor(log, "unit"), "Units");

                // All three actors sit at the origin, one per layer, so the expected order ground,
                // unit, ui comes from layer order alone.
                world.Render();
                Assert.Equal(new[] { "ground", "unit", "ui" }, log.ToArray());
                Assert.Same(world.GetLayer(0), world.GetLayer("Base"));
            }
            finally
            {
                World.Finalize();
            }
        }

        [Fact]
        public void MoveToReachesItsTargetAndStops()
        {
            // From (1,1) to (11,-9) over 1 s is a change of (10,-10). After 0.25 s the actor is at
            // 1 + 2.5 = 3.5 and 1 - 2.5 = -1.5, so the motion is linear.
            Actor actor = new Actor();
            actor.Position = new Vector2(1, 1);
            actor.MoveTo(new Vector2(11, -9), 1.0f);
            Assert.True(actor.InMoveTo());

            // Update reads the elapsed time, the second argument; the total time is left at zero.
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));
            actor.Update(step);
            Assert.Equal(new Vector2(3.5f, -1.5f), actor.Position);

            // Four more quarter seconds bring the total to 1.25 s, past the 1 s duration, yet the
            // actor ends exactly on the target and the move is over.
            for (int i = 0; i < 4; ++i)
                actor.Update(step);
            Assert.Equal(new Vector2(11, -9), actor.Position);
            Assert.False(actor.InMoveTo());
        }

        [Fact]
        public void ChangeColorToReportsTimeLeftAndCanBeCleared()
        {
            Actor actor = new Actor();
            actor.Color = Color.Black;
            // Black to White over 2 s; one 0.5 s update leaves 1.5 s.
            actor.ChangeColorTo(Color.White, 2.0f);
            actor.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
            Assert.Equal(1.5f, actor.InChangeColorToTimeLeft(), 3);

            // The fade stops where it stands: the next update neither finishes it nor changes the
            // colour.
            actor.ClearChangeColorTo();
            Color c = actor.Color;
            actor.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
            Assert.False(actor.InChangeColorTo());
            Assert.Equal(c, actor.Color);
        }

        [Fact]
        public void ActorDimmedWhileOthersFadeBackIsRestoredByTheNextRestoreAll()
        {
            GameTime second = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0));
            ActorColorManager dimmer = new ActorColorManager(0.5f, 0.5f, 0.5f, 1.0f);
            Actor first = new Actor();
            first.Color = Color.White;
            dimmer.Add(first);
            first.Update(second);
            // RestoreAll starts first back toward its original colour; it is still on the way when
            // late is added.
            dimmer.RestoreAll();

            // Dimmed while the first one still fades back.
            Actor late = new Actor();
            late.Color = Color.White;
            dimmer.Add(late);
            first.Update(second);
            late.Update(second);
            // The manager is updated after the actors it changes.
            dimmer.Update();

            // A second RestoreAll has to cover late as well, even though late was dimmed after the
            // first restore began.
            dimmer.RestoreAll();
            late.Update(second);
            dimmer.Update();
            Assert.Equal(Color.White, late.Color);
            Assert.Equal(Color.White, first.Color);
        }

        [Fact]
        public void GetNamedFindsTheActorUnderItsCurrentName()
        {
            // The registry is static, so it is cleared first to keep names left by other tests out
            // of the lookups.
            Actor.ClearNames();
            Actor a = new Actor();
            a.Name = "FallGod";
            Assert.Same(a, Actor.GetNamed("FallGod"));

            // Renaming drops the old entry, so the old name finds nothing.
            a.Name = "SpringGod";
            Assert.Null(Actor.GetNamed("FallGod"));
            Assert.Same(a, Actor.GetNamed("SpringGod"));

            Actor.ClearNames();
            Assert.Null(Actor.GetNamed("SpringGod"));
        }

        [Fact]
        public void CameraScreenAndWorldConvertBothWays()
        {
            // Position and target share X and Y, so the camera looks straight down the Z axis from
            // 50 units away.
            Camera cam = new Camera(1280, 720, new Vector3(4.0f, -2.0f, 50.0f), new Vector3(4.0f, -2.0f, 0.0f));

            // The camera looks straight down: its position is the middle of the window.
            Vector2 center = cam.WorldToScreen(new Vector2(4.0f, -2.0f));
            // The looked-at point maps to half the 1280 by 720 window: 640, 360.
            Assert.Equal(640.0f, center.X, 2);
            Assert.Equal(360.0f, center.Y, 2);

            // World Y points up, screen Y down.
            Vector2 up = cam.WorldToScreen(new Vector2(4.0f, 3.0f));
            Assert.True(up.Y < center.Y);

            Vector2 world = new Vector2(-7.5f, 6.25f);
            Vector2 back = cam.ScreenToWorld(cam.WorldToScreen(world));
            Assert.Equal(world.X, back.X, 3);
            Assert.Equal(world.Y, back.Y, 3);

            // A negative size component keeps its sign through both conversions.
            Vector2 size = new Vector2(3.0f, -2.0f);
            Vector2 sizeBack = cam.ScreenSizeToWorldSize(cam.WorldSizeToScreenSize(size));
            Assert.Equal(size.X, sizeBack.X, 3);
            Assert.Equal(size.Y, sizeBack.Y, 3);

            // The whole view height on the world plane spans the window height.
            Assert.Equal(720.0f, cam.WorldSizeToScreenSize(cam.GetWorldDimensions()).Y, 1);
        }

        [Fact]
        public void CameraCullsOnlyBoxesOutsideTheView()
        {
            // half holds half the visible width and height on the plane, so X = half.X is the
            // view's right edge.
            Camera cam = new Camera(800, 600, new Vector3(0.0f, 0.0f, 20.0f), Vector3.Zero);
            Vector2 half = cam.GetWorldDimensions() * 0.5f;

            BoundingBox2D inside = new BoundingBox2D(new Vector2(-1, -1), new Vector2(1, 1));
            // This box reaches from 1 inside the edge to 5 past it, so it overlaps the view; the
            // outside box starts 1 past the edge.
            BoundingBox2D straddling = new BoundingBox2D(new Vector2(half.X - 1, 0), new Vector2(half.X + 5, 1));
            BoundingBox2D outside = new BoundingBox2D(new Vector2(half.X + 1, 0), new Vector2(half.X + 5, 1));

            Assert.False(cam.ShouldCull(ref inside));
            Assert.False(cam.ShouldCull(ref straddling));
            Assert.True(cam.ShouldCull(ref outside));
        }

        [Fact]
        public void ZoomLevelRunsFromFarthestToNearest()
        {
            // At distance 50, which is ZoomMaxDist, the zoom level is 0. CalcRelativeZoom(20) is
            // (50 - 20) / (50 - 10) = 0.75.
            Camera cam = new Camera(800, 600, new Vector3(0.0f, 0.0f, 50.0f), Vector3.Zero);
            cam.ZoomMinDist = 10.0f;
            cam.ZoomMaxDist = 50.0f;

            Assert.Equal(0.0f, cam.ZoomLevel, 3);
            Assert.Equal(0.75f, cam.CalcRelativeZoom(20.0f), 3);

            // Level 1 means ZoomMinDist, so the camera should end at Z 10. 200 steps of 1/30 s
            // give about 6.7 s for the zoom to finish.
            cam.ZoomLevel = 1.0f;
            Assert.True(cam.IsZooming);
            for (int i = 0; i < 200; ++i)
                cam.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 30.0)));
            Assert.False(cam.IsZooming);
            Assert.Equal(10.0f, cam.Position.Z, 2);
        }
    }
}
