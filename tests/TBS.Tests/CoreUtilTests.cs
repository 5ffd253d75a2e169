/*
 * Unit tests for engine utilities. They cover Switchboard messaging and PIXTools profiling events,
 * both process-wide, along with bounding boxes, intervals, a stable insertion sort, circle and
 * ellipse intersection, the binary level-file serializer and opening paths written with
 * backslashes. The singleton tests subscribe under names beginning with CoreUtil_, and the two
 * name-subscriber tests unsubscribe in finally blocks so later tests sharing the Switchboard see
 * no stray listeners. The geometry and interval tests assert worked values, comparing floats to
 * four decimal places where rotation or easing leaves rounding error.
 */
using System.Collections.Generic;
using System.IO;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Intervals;
using AngelXNA.Messaging;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// The Switchboard and PIXTools are process-wide, and World.Update flushes the Switchboard,
    /// so these tests share the "World" collection, which xunit runs one test at a time.
    /// </summary>
    [Collection("World")]
    public class CoreUtilSingletonTests
    {
        /// <summary>
        /// Records every message it receives, in arrival order, for the asserts to inspect.
        /// </summary>
        internal class Listener : IMessageListener
        {
            public List<Message> Received = new List<Message>();

            public void ReceiveMessage(Message message)
            {
                Received.Add(message);
            }
        }

        /// <summary>
        /// A Message subtype, so a subscription by type can be told apart from one by name.
        /// </summary>
        private class SpawnMessage : Message
        {
            public SpawnMessage(string name) : base(name) { }
        }

        [Fact]
        public void DeliversOnlyToSubscribersOfTheName()
        {
            Listener hit = new Listener();
            Listener other = new Listener();
            // Subscribed and then unsubscribed under the same name, to check that Unsubscribe
            // removes just this listener and leaves hit subscribed.
            Listener dropped = new Listener();
            Switchboard.Instance.Subscribe("CoreUtil_Hit", hit);
            Switchboard.Instance.Subscribe("CoreUtil_Other", other);
            Switchboard.Instance.Subscribe("CoreUtil_Hit", dropped);
            Switchboard.Instance.Unsubscribe("CoreUtil_Hit", dropped);
            try
            {
                object sender = new object();
                // BroadcastImmediate delivers before it returns, so the asserts need no frame or
                // SendAllMessages call.
                Switchboard.Instance.BroadcastImmediate(new Message("CoreUtil_Hit", sender));

                Assert.Single(hit.Received);
                // The sender passed to the Message constructor reaches the listener as the same
                // object.
                Assert.Same(sender, hit.Received[0].Sender);
                Assert.Empty(other.Received);
                Assert.Empty(dropped.Received);
            }
            finally
            {
                Switchboard.Instance.Unsubscribe("CoreUtil_Hit", hit);
                Switchboard.Instance.Unsubscribe("CoreUtil_Other", other);
            }
        }

        [Fact]
        public void BroadcastWaitsForTheFrameAndPauseHoldsIt()
        {
            Listener listener = new Listener();
            Switchboard.Instance.Subscribe("CoreUtil_Queued", listener);
            try
            {
                // Paused first, so the queued message has to survive one SendAllMessages without
                // being delivered.
                Switchboard.Instance.Pause();
                Switchboard.Instance.Broadcast(new Message("CoreUtil_Queued"));
                Assert.Empty(listener.Received);

                Switchboard.Instance.SendAllMessages();
                Assert.Empty(listener.Received);

                Switchboard.Instance.Unpause();
                Switchboard.Instance.SendAllMessages();
                // Delivered exactly once after Unpause, so the paused flush neither dropped nor
                // duplicated it.
                Assert.Single(listener.Received);
            }
            finally
            {
                // Unpaused again here so a failed assert cannot leave the shared Switchboard
                // paused for later tests.
                Switchboard.Instance.Unpause();
                Switchboard.Instance.Unsubscribe("CoreUtil_Queued", listener);
            }
        }

        [Fact]
        public void TypeSubscriberGetsEveryMessageOfThatType()
        {
            Listener listener = new Listener();
            Switchboard.Instance.Subscribe(typeof(SpawnMessage), listener);

            // The plain Message is not a SpawnMessage, so the type subscriber ignores it, while
            // the SpawnMessage reaches it whatever its name.
            Switchboard.Instance.BroadcastImmediate(new Message("CoreUtil_Plain"));
            Switchboard.Instance.BroadcastImmediate(new SpawnMessage("CoreUtil_AnyName"));

            Assert.Single(listener.Received);
            Assert.IsType<SpawnMessage>(listener.Received[0]);
        }

        [Fact]
        public void ProfilingEventsMustBeClosedInPairs()
        {
            // Two nested events, one opened with a colour and one without, closed innermost first.
            PIXTools.BeginEvent(Color.Red, "CoreUtil_Outer");
            PIXTools.BeginEvent("CoreUtil_Inner");
            PIXTools.EndEvent();
            PIXTools.EndEvent();

            // With every event closed, one more EndEvent has nothing to close and throws.
            Assert.Throws<PIXToolsException>(() => PIXTools.EndEvent());
        }
    }

    public class CoreUtilTests
    {
        [Fact]
        public void MergedBoxHoldsBothAndContainmentIsClassified()
        {
            BoundingBox2D a = new BoundingBox2D(new Vector2(0, 0), new Vector2(2, 2));
            BoundingBox2D b = new BoundingBox2D(new Vector2(1, -1), new Vector2(4, 1));

            // Min and max are taken per axis: min is (min(0,1), min(0,-1)) = (0,-1) and max is
            // (max(2,4), max(2,1)) = (4,2).
            BoundingBox2D merged = BoundingBox2D.CreateMerged(a, b);
            Assert.Equal(new Vector2(0, -1), merged.Min);
            Assert.Equal(new Vector2(4, 2), merged.Max);
            // Empty adds nothing to what is merged into it.
            BoundingBox2D fromEmpty = BoundingBox2D.CreateMerged(BoundingBox2D.Empty, a);
            Assert.Equal(a.Min, fromEmpty.Min);
            Assert.Equal(a.Max, fromEmpty.Max);

            Assert.Equal(BoundingBox2D.ContainmentType.Contains, merged.Contains(a));
            // a and b share the strip x 1..2, y 0..1, so neither holds the other.
            Assert.Equal(BoundingBox2D.ContainmentType.Intersects, a.Contains(b));
            Assert.Equal(BoundingBox2D.ContainmentType.Disjoint,
                a.Contains(new BoundingBox2D(new Vector2(3, 3), new Vector2(5, 5))));
            // The max edge counts as inside: x = 2 is in and 2.1 is out.
            Assert.True(a.Contains(new Vector2(2, 1)));
            Assert.False(a.Contains(new Vector2(2.1f, 1)));
        }

        [Fact]
        public void OverlapIsTheSharedAreaAndZeroWhenOnlyTouching()
        {
            BoundingBox2D a = new BoundingBox2D(new Vector2(0, 0), new Vector2(4, 4));
            BoundingBox2D b = new BoundingBox2D(new Vector2(2, 3), new Vector2(6, 8));
            BoundingBox2D touching = new BoundingBox2D(new Vector2(4, 0), new Vector2(5, 4));

            // The boxes share x 2..4 and y 3..4, which is 2 by 1, area 2.
            Assert.Equal(2f, a.CalculateOverlap(ref b));
            // Sharing only the edge x = 4 gives zero width, so zero area.
            Assert.Equal(0f, a.CalculateOverlap(ref touching));
        }

        [Fact]
        public void OrientedBoxCornersFollowTheTurnAndMirror()
        {
            // A 4 by 2 box turned a quarter turn stands 2 wide and 4 tall.
            OrientedBoundingBox2D obb = new OrientedBoundingBox2D(new Vector2(10, 0), 4, 2, MathHelper.PiOver2);
            // The axis-aligned box around the turned box has half extents of 1 in X and 2 in Y
            // about (10,0). The four-place comparisons absorb the float error of the quarter turn.
            BoundingBox2D box = BoundingBox2D.CreateFromOBB(obb);
            Assert.Equal(9f, box.Min.X, 4);
            Assert.Equal(11f, box.Max.X, 4);
            Assert.Equal(-2f, box.Min.Y, 4);
            Assert.Equal(2f, box.Max.Y, 4);
            // (10.5,1.5) lies inside the turned 2 by 4 footprint; (11.5,0) is past its X edge at
            // 11.
            Assert.True(obb.Contains(new Vector2(10.5f, 1.5f)));
            Assert.False(obb.Contains(new Vector2(11.5f, 0)));

            // Corner0 is the low-left corner; a negative width mirrors it to the right.
            OrientedBoundingBox2D flat = new OrientedBoundingBox2D(Vector2.Zero, 4, 2, 0);
            Assert.Equal(new Vector2(-2, -1), flat.Corner0);
            // Corner2 is the corner opposite Corner0.
            Assert.Equal(new Vector2(2, 1), flat.Corner2);
            OrientedBoundingBox2D mirrored = new OrientedBoundingBox2D(Vector2.Zero, -4, 2, 0);
            Assert.Equal(new Vector2(2, -1), mirrored.Corner0);
        }

        [Fact]
        public void IntervalStepsToItsEndAndStops()
        {
            // Goes linearly from zero to (10,20) over 1 second.
            Vector2Interval interval = new Vector2Interval(Vector2.Zero, new Vector2(10, 20), 1.0f, false);

            // Half the duration gives half the way.
            Assert.Equal(new Vector2(5, 10), interval.Step(0.5f));
            Assert.True(interval.ShouldStep);

            // Elapsed time reaches 1.1, past the 1 second, and the result stops at the end value
            // instead of overshooting.
            Assert.Equal(new Vector2(10, 20), interval.Step(0.6f));
            Assert.False(interval.ShouldStep);
            // Once finished, further steps keep returning the end value.
            Assert.Equal(new Vector2(10, 20), interval.Step(1.0f));

            // Start runs it again from new values.
            interval.Start(new Vector2(10, 20), Vector2.Zero, 0, false);
            Assert.True(interval.ShouldStep);
            // With zero duration, the first step returns the new end value and finishes, even when
            // it covers no time.
            Assert.Equal(Vector2.Zero, interval.Step(0));
            Assert.False(interval.ShouldStep);
        }

        [Fact]
        public void SmoothVector3IntervalEasesThroughTheMiddle()
        {
            // Smoothed run from x = 0 to 8 over 1 second; each Step adds to the elapsed time, so
            // the three calls sample it at 0.25, 0.5 and 1.0.
            Vector3Interval interval = new Vector3Interval(Vector3.Zero, new Vector3(8, 0, 0), 1.0f, true);

            // Smooth step is slower than linear near the start and exactly halfway at the middle.
            Assert.True(interval.Step(0.25f).X < 2.0f);
            Assert.Equal(4.0f, interval.Step(0.25f).X, 4);
            // The last 0.5 brings the elapsed time to the full second, which ends exactly on the
            // end value.
            Assert.Equal(new Vector3(8, 0, 0), interval.Step(0.5f));
            Assert.False(interval.ShouldStep);
        }

        [Fact]
        public void InsertionSortIsStable()
        {
            // Two items share key 2, with "a" before "c", so a stable sort must keep that order.
            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(2, "a"),
                new KeyValuePair<int, string>(1, "b"),
                new KeyValuePair<int, string>(2, "c"),
                new KeyValuePair<int, string>(0, "d"),
            };

            items.InsertionSort<KeyValuePair<int, string>>((x, y) => x.Key.CompareTo(y.Key));

            // Sorted by keys 0, 1, 2, 2, with "a" still ahead of "c".
            Assert.Equal(new[] { "d", "b", "a", "c" }, items.ConvertAll(p => p.Value).ToArray());
        }

        [Fact]
        public void RayMeetsTheCircleOnTheWayOutOrMisses()
        {
            Vector2 hit;
            // Starting at the circle's centre, the only crossing along +X is on the way out, at
            // (3,0).
            Assert.True(MathUtil.IntersectLineSegCircle(Vector2.Zero, new Vector2(1, 0), Vector2.Zero, 3, out hit));
            Assert.Equal(new Vector2(3, 0), hit);

            // From (0,5), five above the centre, a run along X stays outside radius 3, and on a
            // miss hit comes back as Vector2.Zero.
            Assert.False(MathUtil.IntersectLineSegCircle(new Vector2(0, 5), new Vector2(1, 0), Vector2.Zero, 3, out hit));
            Assert.Equal(Vector2.Zero, hit);
        }

        [Fact]
        public void EllipseIsHitOnlyBySegmentsThatReachIt()
        {
            // Centred at (10,0), with radius 2 along X and 1 along Y, as the crossings at x = 8
            // and 12 below show.
            BoundingEllipse ellipse = new BoundingEllipse(new Vector2(10, 0), 2, 1);
            Vector2 ip1, ip2;

            // The segment along X from 0 to 20 enters at 10 - 2 = 8 and leaves at 10 + 2 = 12.
            Assert.True(ellipse.LineIntersect(Vector2.Zero, new Vector2(20, 0), out ip1, out ip2));
            Assert.Equal(8f, ip1.X, 4);
            Assert.Equal(12f, ip2.X, 4);

            // The line through it, but a segment that stops short.
            Assert.False(ellipse.LineIntersect(Vector2.Zero, new Vector2(7, 0), out ip1, out ip2));
            // Passes above the Y radius.
            Assert.False(ellipse.LineIntersect(new Vector2(0, 1.5f), new Vector2(20, 1.5f), out ip1, out ip2));
        }

        [Fact]
        public void LevelDataSurvivesTheBinarySerializer()
        {
            // A file with one layer, one three-point collision shape, one flag and no actors.
            APTFileData data = new APTFileData();
            data.Layers.Add(new APTFileData.LayerData { Name = "Units", DrawOrder = 40 });
            data.CollisionShapes.Add(new List<Vector2> { new Vector2(0, 0), new Vector2(5, 0), new Vector2(5, 3) });
            data.CollisionFlags.Add(4);

            MemoryStream stream = new MemoryStream();
            FileUtil.SerializeBinarySizeOptimized(data, stream);
            // Rewound because writing leaves the position at the end, where reading would find
            // nothing.
            stream.Position = 0;
            APTFileData read = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;

            Assert.NotNull(read);
            Assert.Equal("Units", read.Layers[0].Name);
            Assert.Equal(40, read.Layers[0].DrawOrder);
            Assert.Equal(new Vector2(5, 3), read.CollisionShapes[0][2]);
            Assert.Equal(new List<int> { 4 }, read.CollisionFlags);
            // The empty actor list comes back as an empty list, not null.
            Assert.Empty(read.Actors);
        }

        [Fact]
        public void OpenStreamAcceptsBackslashPaths()
        {
            // A unique temporary folder, so repeated or parallel runs don't collide.
            string dir = Path.Combine(Path.GetTempPath(), "CoreUtilTests_" + System.Guid.NewGuid().ToString("N"));
            FileUtil.MakeDirIfNeeded(Path.Combine(dir, "Maps"));
            File.WriteAllText(Path.Combine(dir, "Maps", "a.apt"), "x");
            try
            {
                // Joined with backslashes by hand rather than Path.Combine, so the test covers
                // platforms whose separator is '/'.
                using (Stream s = FileUtil.OpenStream(dir + "\\Maps\\a.apt"))
                {
                    // The first byte read is the 'x' written above.
                    Assert.Equal((int)'x', s.ReadByte());
                }
            }
            finally
            {
                // Removes the folder and its file even when the assert fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
