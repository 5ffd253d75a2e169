/*
 * Checks path search on a navigation grid and contact handling in the physics engine, each test
 * building its own small setup. The grid tests share one 5 by 5 grid layout whose blocked cells
 * come from a page that answers collision queries from a point list. They also share one search
 * helper that runs a goal-directed search with a chosen reservation flag to ignore. The physics
 * test builds a private Farseer world with a moving box and a fixed wall and steps it for one
 * simulated second.
 */
using System.Collections.Generic;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Xunit;

namespace TBS.Tests
{
    public class NavPhysicsTests
    {
        /// <summary>
        /// A page that reports a path collision in every cell holding one of the given points.
        /// </summary>
        private class BlockedPage : Map.Page
        {
            private readonly List<Vector2> m_blockedPoints;

            public BlockedPage(params Vector2[] blockedPoints)
            {
                m_blockedPoints = new List<Vector2>(blockedPoints);
            }

            public override bool TestPathCollision(BoundingBox2D bb)
            {
                foreach (Vector2 p in m_blockedPoints)
                {
                    // Comparisons are strict, so a point lying exactly on a box edge blocks
                    // neither of the cells that share that edge.
                    if (p.X > bb.Min.X && p.X < bb.Max.X && p.Y > bb.Min.Y && p.Y < bb.Max.Y)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A 5 by 5 grid of unit cells centred on the origin, cell centres at -2..2.
        /// </summary>
        private static NavigationGrid MakeGrid(params Vector2[] blockedPoints)
        {
            return new NavigationGrid(new BlockedPage(blockedPoints), null, 5, 5, Vector2.One, Vector2.Zero);
        }

        private static Path Search(NavigationGrid grid, Vector2 start, Vector2 goal, ushort ignoreReserveFlag)
        {
            Path path = new Path();
            path.SetGoal(goal);
            PathHeuristic_ToGoal h = new PathHeuristic_ToGoal(grid, start, goal);
            h.IgnoreReserveFlag = ignoreReserveFlag;
            // Callers read Status straight after this returns, so the tests depend on the request
            // having reached FINISHED or FAILED by then.
            Pathfinder.Instance.RequestPath(grid, h, path);
            return path;
        }

        [Fact]
        public void GridSearchGoesAroundBlockedCells()
        {
            // A wall of three cells at x = 0 stands between start and goal.
            NavigationGrid grid = MakeGrid(new Vector2(0, -1), new Vector2(0, 0), new Vector2(0, 1));
            Vector2 start = new Vector2(-2, 0);
            Vector2 goal = new Vector2(2, 0);

            Path path = Search(grid, start, goal, 0);

            Assert.Equal(Path.StatusType.FINISHED, path.Status);
            Assert.Equal(goal, path.Waypoints[path.Waypoints.Count - 1]);
            // Each leg is checked from the previous waypoint, beginning at start, so no straight
            // step between waypoints may cut through the wall; a route through the open row at y =
            // 2, such as (-2,0) to (0,2) to (2,0), is about 5.66 units.
            Vector2 prev = start;
            foreach (Vector2 wp in path.Waypoints)
            {
                Assert.False(grid.IsNodeBlocked(grid.GetNodeID(wp)));
                Assert.True(grid.CanSee(prev, wp, 0xFFFF), "leg " + prev + " to " + wp + " crosses a blocked cell");
                prev = wp;
            }
            // Around the wall is longer than the straight 4 units.
            Assert.True(path.Length() > 4.5f);
        }

        [Fact]
        public void GridSearchFailsWhenGoalIsEnclosed()
        {
            List<Vector2> ring = new List<Vector2>();
            for (int x = -1; x <= 1; ++x)
            {
                for (int y = -1; y <= 1; ++y)
                {
                    // Skips the centre so the goal cell stays open while its eight neighbours,
                    // diagonals included, are all blocked, leaving no way in.
                    if (x != 0 || y != 0)
                    {
                        ring.Add(new Vector2(x, y));
                    }
                }
            }
            NavigationGrid grid = MakeGrid(ring.ToArray());

            Path path = Search(grid, new Vector2(-2, -2), Vector2.Zero, 0);

            Assert.Equal(Path.StatusType.FAILED, path.Status);
        }

        [Fact]
        public void GridSearchPassesOwnTeamReservationsOnly()
        {
            NavigationGrid grid = MakeGrid();
            ushort enemyGroup;
            // A full-height column of cells at x = 0 reserved by team bit 2.
            grid.ReserveNodes(Vector2.Zero, 0.5f, 5.0f, 1 << 2, out enemyGroup);
            Vector2 start = new Vector2(-2, 0);
            Vector2 goal = new Vector2(2, 0);

            // Ignoring only bit 1 leaves the bit 2 column in force; since it spans all five rows,
            // no route around it exists and the search fails.
            Assert.Equal(Path.StatusType.FAILED, Search(grid, start, goal, 1 << 1).Status);
            // A searcher whose ignore flag matches the reserving bit passes through those reserved
            // cells.
            Assert.Equal(Path.StatusType.FINISHED, Search(grid, start, goal, 1 << 2).Status);

            // Releasing with the same centre, sizes and bit clears the column, so the bit 1 search
            // that failed above now finishes.
            grid.UnreserveNodes(Vector2.Zero, 0.5f, 5.0f, 1 << 2);
            Assert.Equal(Path.StatusType.FINISHED, Search(grid, start, goal, 1 << 1).Status);
        }

        [Fact]
        public void ImpulseMovesBodyAndReportsItsContact()
        {
            // A world of its own, so tests that use the shared Physics.World cannot interfere.
            FarseerPhysics.Dynamics.World world = new FarseerPhysics.Dynamics.World(Vector2.Zero);
            Body mover = BodyFactory.CreateBody(world, new Vector2(0, 0));
            mover.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(0.5f, 0.5f, Vector2.Zero, 0), 1.0f));
            mover.BodyType = BodyType.Dynamic;
            mover.IgnoreGravity = true;

            Body wall = BodyFactory.CreateBody(world, new Vector2(3, 0));
            Fixture wallFixture = wall.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(0.5f, 2.0f, Vector2.Zero, 0), 1.0f));

            List<Fixture> hits = new List<Fixture>();
            // Returning true keeps the contact solid; b is the fixture touched, so the wall's
            // fixture should appear in hits.
            mover.FixtureList[0].OnCollision += (Fixture a, Fixture b, Contact c) => { hits.Add(b); return true; };

            // The 1 by 1 box at density 1 has mass 1, so this impulse gives 8 units per second;
            // over the 60 steps of 1/60 second below it would reach x = 8 unhindered, well past
            // the wall.
            mover.ApplyLinearImpulse(new Vector2(8, 0), mover.Position);
            for (int i = 0; i < 60; ++i)
            {
                world.Step(1.0f / 60.0f);
            }

            Assert.True(mover.Position.X > 1.5f, "body did not move: " + mover.Position);
            Assert.Contains(wallFixture, hits);
            Assert.NotNull(mover.ContactList);
            // The mover's first contact edge points at the wall, the only other body in this
            // world.
            Assert.Same(wall, mover.ContactList.Other);
            // The solid contact keeps the box out of the wall: its right edge stays at the wall's
            // left edge (2.5).
            Assert.True(mover.Position.X <= 2.0f + 0.01f, "body passed into the wall: " + mover.Position);
        }
    }
}
