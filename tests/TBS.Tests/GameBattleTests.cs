using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Rules the battle rests on: what terrain does to an attack, how far a unit's move reaches on
    /// the navigation grid, and whose turn comes next. Units, players and the play screen are made
    /// without their constructors (those load sprites and need a window); only the fields the rule
    /// reads are filled in. The last test plays a battle through the play screen's mouse route.
    /// </summary>
    [Collection("World")]
    public class GameBattleTests
    {
        private static T Blank<T>()
        {
            return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        private static void SetField(object target, string name, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        private static Unit MakeUnit(UnitArchetype archetype, Terrain.Types terrain)
        {
            Unit u = Blank<Unit>();
            SetField(u, "m_archetype", archetype);
            SetField(u, "m_terType", terrain);
            SetField(u, "m_healthLeft", 10);
            SetField(u, "m_items", new List<UnitItem.ItemType>());
            SetField(u, "m_effects", new List<UnitFX>());
            return u;
        }

        private static UnitArchetype MakeArchetype(int offense, int defense)
        {
            UnitArchetype a = new UnitArchetype("P1Test");
            a.m_offense = offense;
            a.m_defense = defense;
            return a;
        }

        [Fact]
        public void AttackDamage_AddsAttackerTerrainOffenseAndDefenderTerrainDefense()
        {
            UnitArchetype archetype = MakeArchetype(4, 2);
            Unit attacker = MakeUnit(archetype, Terrain.Types.NORMAL);
            Unit defender = MakeUnit(archetype, Terrain.Types.NORMAL);

            // Damage is offense + 3 - defense: 4 + 3 - 2.
            Assert.Equal(5, attacker.CalcDamage(defender, false));

            Terrain attackFrom = Terrain.AllTypes[(int)Terrain.Types.RICE_PADDY];
            Terrain defendOn = Terrain.AllTypes[(int)Terrain.Types.SUMMONSHRINE];
            int oldOffense = attackFrom.m_offenseBonus;
            int oldDefense = defendOn.m_defenseBonus;
            try
            {
                attackFrom.m_offenseBonus = 1;
                defendOn.m_defenseBonus = 3;
                Unit strongAttacker = MakeUnit(archetype, Terrain.Types.RICE_PADDY);
                Unit shelteredDefender = MakeUnit(archetype, Terrain.Types.SUMMONSHRINE);

                Assert.Equal(6, strongAttacker.CalcDamage(defender, false));
                Assert.Equal(2, attacker.CalcDamage(shelteredDefender, false));
                // Terrain defense never brings a hit below one point.
                defendOn.m_defenseBonus = 20;
                Assert.Equal(1, attacker.CalcDamage(shelteredDefender, false));
            }
            finally
            {
                attackFrom.m_offenseBonus = oldOffense;
                defendOn.m_defenseBonus = oldDefense;
            }
        }

        [Fact]
        public void Attack_OnUnitInBamboo_MissesHalfTheTime()
        {
            UnitArchetype archetype = MakeArchetype(2, 2);
            Unit attacker = MakeUnit(archetype, Terrain.Types.NORMAL);
            Unit inTheOpen = MakeUnit(archetype, Terrain.Types.NORMAL);
            Unit inBamboo = MakeUnit(archetype, Terrain.Types.BAMBOO);

            Assert.Equal(0, attacker.GetMissPercent(inTheOpen));
            Assert.Equal(50, attacker.GetMissPercent(inBamboo));
        }

        [Fact]
        public void Terrain_FromCollisionColour_BlocksMovementOnlyOnWallsAndBlockedGround()
        {
            UnitArchetype archetype = MakeArchetype(2, 2);

            Assert.False(archetype.CanMoveThroughCollisionColor(Terrain.AllTypes[(int)Terrain.Types.WALL].m_color));
            Assert.False(archetype.CanMoveThroughCollisionColor(Terrain.AllTypes[(int)Terrain.Types.BLOCKED].m_color));
            Assert.True(archetype.CanMoveThroughCollisionColor(Terrain.AllTypes[(int)Terrain.Types.ICE].m_color));
            // A colour the collision image does not know is open ground.
            Assert.Equal(Terrain.Types.NORMAL, Terrain.GetTypeFromColor(new Color(1, 2, 3)));
        }

        /// <summary>
        /// A page with no collision anywhere.
        /// </summary>
        private class OpenPage : Map.Page
        {
            public override bool TestPathCollision(BoundingBox2D bb)
            {
                return false;
            }
        }

        [Fact]
        public void MoveRange_StepsInsideTheRadiusCostTheirLength_StepsOutsideCostMore()
        {
            // 7 by 7 unit cells centred on the origin: node centres at -3..3.
            NavigationGrid grid = new NavigationGrid(new OpenPage(), null, 7, 7, Vector2.One, Vector2.Zero);
            Vector2 start = new Vector2(-3, -3);
            // A unit at the corner that can still walk 1.5 cells.
            PathHeuristic_ToGoalMoveRadius h = new PathHeuristic_ToGoalMoveRadius(grid, start, new Vector2(3, 3), start, 1.5f);

            int corner = grid.GetNodeID(start);
            int oneRight = grid.GetNodeID(new Vector2(-2, -3));
            int twoRight = grid.GetNodeID(new Vector2(-1, -3));
            int farCorner = grid.GetNodeID(new Vector2(3, 3));
            int besideFarCorner = grid.GetNodeID(new Vector2(2, 3));

            // Inside the move radius a step costs its length (with a tie-breaking 1.0001).
            Assert.Equal(1.0001f, h.GetCost(corner, oneRight), 3);
            // Beyond the radius, within 5 more, a step costs double.
            Assert.Equal(2.0002f, h.GetCost(oneRight, twoRight), 3);
            // Further out (the far corner is 8.5 away, past 1.5 + 5) a step costs five times.
            Assert.Equal(5.0005f, h.GetCost(besideFarCorner, farCorner), 3);
        }

        private static UnitOwner MakePlayer(bool bDefeated)
        {
            UnitOwner player = Blank<UnitOwner>();
            SetField(player, "m_bDefeated", bDefeated);
            return player;
        }

        [Fact]
        public void TurnOrder_PassesBetweenTwoPlayersAndSkipsTheDefeated()
        {
            ScreenPlayLevel level = Blank<ScreenPlayLevel>();
            SetField(level, "m_players", new List<UnitOwner>() { MakePlayer(false), MakePlayer(false) });

            Assert.Equal(1, level.GetNextTurnMapPos(0));
            Assert.Equal(0, level.GetNextTurnMapPos(1));

            SetField(level, "m_players", new List<UnitOwner>() { MakePlayer(false), MakePlayer(true), MakePlayer(false) });
            Assert.Equal(2, level.GetNextTurnMapPos(0));
            Assert.Equal(0, level.GetNextTurnMapPos(2));
        }

        [Fact]
        public void AI_FacingAnArmyFiveLarger_IsOutNumbered()
        {
            List<Unit> enemies = new List<Unit>();
            for (int i = 0; i < 8; i++)
                enemies.Add(Blank<Unit>());
            UnitOwner opponent = Blank<UnitOwner>();
            SetField(opponent, "m_aliveUnits", enemies);
            UnitOwner_AI ai = Blank<UnitOwner_AI>();
            SetField(ai, "m_aliveUnits", new List<Unit>() { Blank<Unit>(), Blank<Unit>(), Blank<Unit>() });
            SetField(ai, "m_opponents", new List<UnitOwner>() { opponent });
            AIObjectiveList objectives = Blank<AIObjectiveList>();
            SetField(objectives, "m_ai", ai);

            TBSOptionsCampaign.DifficultyType oldDifficulty = TBSOptionsCampaign.Instance.Difficulty;
            try
            {
                // 8 against 3 on Normal: more than 4 units behind.
                TBSOptionsCampaign.Instance.Difficulty = TBSOptionsCampaign.DifficultyType.Normal;
                Assert.True(objectives.IsOutNumbered());
            }
            finally
            {
                TBSOptionsCampaign.Instance.Difficulty = oldDifficulty;
            }
        }

        private static Unit MakeUnitAt(UnitOwner owner, Vector2 pos, bool bInWall)
        {
            Unit u = MakeUnit(MakeArchetype(2, 2), Terrain.Types.NORMAL);
            SetField(u, "m_owner", owner);
            SetField(u, "m_position", pos);
            u.IsInWall = bInWall;
            FarseerPhysics.Dynamics.Body body = FarseerPhysics.Factories.BodyFactory.CreateBody(AngelXNA.Physics.World, pos);
            FarseerPhysics.Dynamics.Fixture f = body.CreateFixture(new FarseerPhysics.Collision.Shapes.PolygonShape(
                FarseerPhysics.Common.PolygonTools.CreateRectangle(0.5f, 0.5f, Vector2.Zero, 0), 1.0f));
            f.CollisionFilter.CollisionCategories = FarseerPhysics.Dynamics.Category.All;
            f.UserData = u;
            return u;
        }

        [Fact]
        public void SpiritWall_ShotFromInsideAnEnemyWall_IsBlockedEvenWhenTheShooterIsFoundFirst()
        {
            AngelXNA.Physics.Init();
            try
            {
                UnitOwner me = MakePlayer(false);
                UnitOwner enemy = MakePlayer(false);
                SpiritWallManager enemyWalls = Blank<SpiritWallManager>();
                enemyWalls.WallsEnabled = true;
                SetField(me, "m_spiritWallMgr", Blank<SpiritWallManager>());
                SetField(enemy, "m_spiritWallMgr", enemyWalls);

                // The shooter stands inside an enemy's spirit wall; its own fixture is met first.
                Unit shooter = MakeUnitAt(me, Vector2.Zero, false);
                MakeUnitAt(enemy, new Vector2(0.2f, 0), true);
                Unit target = MakeUnitAt(enemy, new Vector2(6, 0), false);

                Vector2 pt;
                Assert.True(enemyWalls.TestCollision(shooter.Position, shooter, target, out pt));
            }
            finally
            {
                AngelXNA.Physics.Clear();
            }
        }

        /// <summary>
        /// An army with no units and its own, empty spirit wall manager.
        /// </summary>
        private static UnitOwner MakeArmy()
        {
            UnitOwner army = Blank<UnitOwner>();
            SetField(army, "m_aliveUnits", new List<Unit>());
            SetField(army, "m_teammates", new List<UnitOwner>());
            SetField(army, "m_dynAllies", new List<UnitOwner>());
            SpiritWallManager mgr = Blank<SpiritWallManager>();
            SetField(mgr, "m_player", army);
            SetField(mgr, "m_allies", new List<Unit>());
            SetField(army, "m_spiritWallMgr", mgr);
            return army;
        }

        [Fact]
        public void Alliance_AJoinedArmyTakingANewTeammate_BringsItIntoTheSharedWalls()
        {
            UnitOwner host = MakeArmy();
            UnitOwner joined = MakeArmy();
            UnitOwner newcomer = MakeArmy();
            host.AddTeammate(joined);

            // The joined army, not the host, takes a teammate that is in no alliance yet.
            joined.AddTeammate(newcomer);

            Assert.Same(host.SpiritWallMgr, joined.SpiritWallMgr);
            Assert.Same(host.SpiritWallMgr, newcomer.SpiritWallMgr);
        }

        /// <summary>
        /// An action that logs its steps and is complete after two updates.
        /// </summary>
        private class LoggedAction : UnitAction
        {
            private readonly List<string> m_log;
            private readonly string m_name;
            private int m_updates;

            public LoggedAction(List<string> log, string name)
            {
                m_log = log;
                m_name = name;
            }

            public override bool FrameActors { get { return false; } }

            protected override void Enter() { m_updates = 0; m_log.Add("enter " + m_name); }
            protected override void Update(float dt) { m_updates++; m_log.Add("update " + m_name); }
            protected override void Exit() { m_log.Add("exit " + m_name); }
            public override bool IsComplete() { return m_updates >= 2; }
        }

        [Fact]
        public void UnitActions_RunOneAtATimeInOrder_ImmediateOnesFirst()
        {
            World.Instance.Camera = new Camera(800, 600, new Vector3(0.0f, 0.0f, 20.0f), Vector3.Zero);
            try
            {
                List<string> log = new List<string>();
                UnitActionManager manager = new UnitActionManager();
                manager.Add(new LoggedAction(log, "a"), null, null);
                manager.Add(new LoggedAction(log, "b"), null, null);
                Assert.True(manager.HasActions());

                manager.Update(0.1f);
                manager.Update(0.1f);
                // "a" is done before "b" starts; an immediate action goes ahead of "b".
                manager.Immediate(new LoggedAction(log, "c"), null, null);
                for (int i = 0; i < 4; i++)
                    manager.Update(0.1f);

                Assert.False(manager.HasActions());
                Assert.Equal(new List<string>()
                {
                    "enter a", "update a", "update a", "exit a",
                    "enter c", "update c", "update c", "exit c",
                    "enter b", "update b", "update b", "exit b",
                }, log);
            }
            finally
            {
                World.Finalize();
            }
        }

        /// <summary>
        /// Left (or right) mouse button presses and releases at a world point, through the input layer.
        /// </summary>
        internal static void Click(ClientGame game, Vector2 world, int clicks, bool bRight = false)
        {
            Vector2 p = World.Instance.Camera.WorldToScreen(world);
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            for (int i = 0; i < clicks * 2 + 1; ++i)
            {
                ButtonState b = i % 2 == 1 ? ButtonState.Pressed : ButtonState.Released;
                InputManager.Instance.Update(t, new KeyboardState(), new MouseState((int)p.X, (int)p.Y, 0, bRight ? ButtonState.Released : b, ButtonState.Released, bRight ? b : ButtonState.Released, ButtonState.Released, ButtonState.Released), new GamePadState[4], new TouchCollection());
            }
            LocalGameTests.Frames(game, 2);
        }

        /// <summary>
        /// A local game against the AI, played with the mouse: a click selects the infantry, a
        /// second click gives it its order, a double click on the ground moves it, a double click
        /// orders the general, and a click on an enemy beside the infantry aims the attack that a
        /// second click strikes. The camera stays over the map through the AI's turn.
        /// </summary>
        [Fact]
        public void LocalBattle_MouseSelectsOrdersMovesAndAttacks()
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                    game.RunOneFrame();
                TBSGameManager gm = (TBSGameManager)World.Instance.GameManager;
                Assert.True(LocalGameTests.WaitFor(game, () => LocalGameTests.Current<ScreenStart>() != null, 1200));
                gm.MoveTo("MultiplayerSelect");
                LocalGameTests.Frames(game, 30);
                LocalGameTests.Current<ScreenMultiplayerSelect>().OnSelect(1);
                Assert.True(LocalGameTests.WaitFor(game, () => LocalGameTests.Current<ScreenLocalCreateGame>() != null, 120));
                LocalGameTests.Frames(game, 120);
                LocalGameTests.Key(game, Keys.Enter);
                Assert.True(LocalGameTests.WaitFor(game, () => LocalGameTests.Current<ScreenArmySelect>() != null && !LoadingDisplay.Instance.IsActive, 600));
                LocalGameTests.Frames(game, 30);
                LocalGameTests.Key(game, Keys.Enter);
                LocalGameTests.Frames(game, 10);
                LocalGameTests.Key(game, Keys.Enter);
                Assert.True(LocalGameTests.WaitFor(game, () => LocalGameTests.Current<ScreenPlayLevel>() != null && !LoadingDisplay.Instance.IsLoading, 1200));
                LocalGameTests.Key(game, Keys.Enter);
                ScreenPlayLevel play = LocalGameTests.Current<ScreenPlayLevel>();
                Assert.True(LocalGameTests.WaitFor(game, () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY, 900));
                LocalGameTests.Frames(game, 30);

                UnitOwner me = play.GetCurrentPlayer();
                Unit infantry = me.AliveUnits[1];
                Assert.NotSame(infantry, play.GetSelected());
                Click(game, infantry.Position, 1);
                Assert.Same(infantry, play.GetSelected());
                Click(game, infantry.Position, 1);
                Assert.True(infantry.IsExecutingOrder);

                // It ends within the path's arrival distance of the nav node nearest the click.
                Vector2 to = World.Instance.Camera.WorldToScreen(infantry.Position + new Vector2(6, 0));
                Vector2 goal = ScreenPlayLevel.NavGraph.GetNodePosition(ScreenPlayLevel.NavGraph.FindNearestNode(World.Instance.Camera.ScreenToWorld(new Vector2((int)to.X, (int)to.Y))));
                Click(game, infantry.Position + new Vector2(6, 0), 2);
                LocalGameTests.Frames(game, 60);
                Assert.InRange((infantry.Position - goal).Length(), 0.0f, Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f);

                // Ordering the general (its first order wakes it, once confirmed) takes back the
                // infantry's order; a double click takes the infantry up again.
                Unit general = me.General;
                Click(game, general.Position, 2);
                Assert.IsType<DialogAwakenShogun>(gm.GetCurrentDialog());
                LocalGameTests.Key(game, Keys.Enter);
                LocalGameTests.Frames(game, 60);
                Assert.Same(general, play.GetSelected());
                Assert.True(general.IsExecutingOrder);
                Assert.False(infantry.IsExecutingOrder);
                Click(game, infantry.Position, 2);
                Assert.Same(infantry, play.GetSelected());
                Assert.True(infantry.IsExecutingOrder);

                // The armies start across the map; an enemy is put beside the infantry.
                Unit enemy = me.Opponents[0].AliveUnits[1];
                enemy.Position = infantry.Position + new Vector2(4, 0);
                enemy.Body.Position = enemy.Position;
                LocalGameTests.Frames(game, 10);
                int health = enemy.Health;
                Click(game, enemy.Position, 1);
                Assert.Equal(Unit.Modes.TARGET_SELECT, infantry.GetMode());
                Click(game, enemy.Position, 1);
                LocalGameTests.Frames(game, 90);
                Assert.True(enemy.Health < health);
                Assert.Equal(1, infantry.ActionCount);

                // The turn ends and the AI plays; the camera stays over the 120 by 80 map.
                LocalGameTests.Key(game, Keys.Enter);
                LocalGameTests.Key(game, Keys.Enter);
                float farthest = 0.0f;
                Assert.True(LocalGameTests.WaitFor(game, () =>
                {
                    Vector3 camera = World.Instance.Camera.Position;
                    farthest = Math.Max(farthest, new Vector2(camera.X, camera.Y).Length());
                    return play.GetCurrentPlayer() == me && play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY;
                }, 1500));
                Assert.True(farthest < 100.0f);
            }
            World.Finalize();
        }
    }
}
