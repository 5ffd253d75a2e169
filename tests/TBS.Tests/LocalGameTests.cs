using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Local game on one device: the multiplayer menu's local entry, create game, army select and
    /// the battle, driven through the keys and calls the player's input makes.
    /// </summary>
    [Collection("World")]
    public class LocalGameTests
    {
        private static readonly MethodInfo s_update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo s_draw = typeof(Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        private static TimeSpan s_total;

        /// <summary>
        /// One frame of the game's own update and draw, a thirtieth of a second long whatever the
        /// machine's speed, so timers run out in a known number of frames.
        /// </summary>
        private static void Frame(ClientGame game)
        {
            TimeSpan dt = TimeSpan.FromSeconds(1.0 / 30.0);
            s_total += dt;
            GameTime t = new GameTime(s_total, dt);
            s_update.Invoke(game, new object[] { t });
            s_draw.Invoke(game, new object[] { t });
        }

        internal static void Frames(ClientGame game, int count)
        {
            for (int i = 0; i < count; ++i)
                Frame(game);
        }

        /// <summary>
        /// One key press as the keyboard would give it: down on one frame, up on the next.
        /// </summary>
        internal static void Key(ClientGame game, Keys key)
        {
            GameTime t = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            InputManager.Instance.Update(t, new KeyboardState(key), new MouseState(), new GamePadState[4], new TouchCollection());
            InputManager.Instance.Update(t, new KeyboardState(), new MouseState(), new GamePadState[4], new TouchCollection());
            Frames(game, 2);
        }

        internal static bool WaitFor(ClientGame game, Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (done())
                    return true;
                Frame(game);
            }
            return done();
        }

        internal static T Current<T>() where T : Screen
        {
            return World.Instance.GameManager.GetCurrentScreen() as T;
        }

        [Fact]
        public void LocalGameVsAIPlaysARoundFromTheMenu()
        {
            World.Finalize();
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                for (int i = 0; i < 5 && !(World.Instance.GameManager is TBSGameManager); ++i)
                    game.RunOneFrame();
                TBSGameManager gm = World.Instance.GameManager as TBSGameManager;
                Assert.NotNull(gm);

                // The logos hand on to the start menu by themselves.
                Assert.True(WaitFor(game, () => Current<ScreenStart>() != null, 1200));
                gm.MoveTo("MultiplayerSelect");
                Frames(game, 30);
                Current<ScreenMultiplayerSelect>().OnSelect(1);
                Assert.True(WaitFor(game, () => Current<ScreenLocalCreateGame>() != null, 120));
                Frames(game, 120);

                // Create the game with the first map, then take the highlighted army; the other
                // army is left to the AI.
                Key(game, Keys.Enter);
                Assert.True(WaitFor(game, () => Current<ScreenArmySelect>() != null && !LoadingDisplay.Instance.IsActive, 600));
                Frames(game, 30);
                Key(game, Keys.Enter);
                Frames(game, 10);
                Key(game, Keys.Enter);
                Assert.True(WaitFor(game, () => Current<ScreenPlayLevel>() != null, 120));
                Assert.True(WaitFor(game, () => !LoadingDisplay.Instance.IsLoading, 1200));
                Key(game, Keys.Enter);

                ScreenPlayLevel play = Current<ScreenPlayLevel>();
                Assert.NotNull(play);
                Assert.Equal(2, play.Players.Count);
                Assert.True(WaitFor(game, () => play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY, 900));
                UnitOwner human = play.GetCurrentPlayer();
                Assert.IsType<UnitOwner_Player>(human);

                // The AI's army crowds the human's archer, where it reaches more strongly than the
                // archer's own army.
                Unit archer = human.AliveUnits.First(u => u.GetArchetype() is UnitArchetype_Archer);
                UnitOwner ai = play.Players.First(p => p != human);
                for (int i = 0; i < ai.AliveUnits.Count; ++i)
                {
                    Unit u = ai.AliveUnits[i];
                    u.Position = archer.Position + new Vector2(2, 2 * i - 2);
                    u.Body.Position = u.Position + u.CollisionOffset;
                }

                // A lethal patch in the map's middle, in its collision shapes as a level file gives
                // them, before the terrain maps are built from the level as the game starts.
                TerritoryMap map = (TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage;
                map.CollisionShapes = new List<Vertices> { new Vertices(new[] { new Vector2(-2, -2), new Vector2(2, -2), new Vector2(2, 2), new Vector2(-2, 2) }) };
                map.CollisionFlags = new List<int> { (int)AngelXNA.Physics.CollisionLayer.Lethal };
                map.CreatePhysics();
                InfluenceMapManager.Instance.StartGame(play.Players);

                // Pick a unit, then end the turn through the confirm dialog.
                Key(game, Keys.D);
                Frames(game, 10);
                Assert.NotNull(play.GetSelected());
                Key(game, Keys.Enter);
                Frames(game, 10);
                Assert.IsType<DialogEndTurn>(gm.GetCurrentDialog());
                Key(game, Keys.Enter);

                // The AI plays its turn and the next round, which starts with an autosave, comes
                // back to the player.
                Assert.True(WaitFor(game, () => play.GetCurrentPlayer() is UnitOwner_AI, 900));
                // Its terrain damage map reads the lethal patch.
                Assert.Equal(InfluenceMapManager.LETHAL_DAMAGE_VALUE, InfluenceMapManager.Instance.GetTerrainDamageValue(Vector2.Zero));
                // Its targets are ranked from its own side of the map as its turn starts, above zero
                // even where its own units crowd them.
                AIObjective_Enemy[] targets = ((UnitOwner_AI)play.GetCurrentPlayer()).AIObjectives.All.OfType<AIObjective_Enemy>().ToArray();
                Assert.NotEmpty(targets);
                Assert.All(targets, o => Assert.True(o.Rank > 0, o.Enemy.Name + " ranked " + o.Rank));
                Assert.True(WaitFor(game, () => play.GetCurrentPlayer() == human && play.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY, 1500));
                Assert.False(ScreenPlayLevel.IsSaving);
            }
            World.Finalize();
        }

        /// <summary>
        /// Saves serialize the map's actors while the game runs on; what an actor writes must not
        /// reach through the world's layers to everything else in the world.
        /// </summary>
        [Fact]
        public void AnActorSavesTheSameInTheWorldAsOutOfIt()
        {
            World.Finalize();
            try
            {
                FileUtil.CreateBinarySizeOptimizedSerializer();
                Actor actor = new Actor();
                actor.Position = new Vector2(3, 4);
                actor.LayerName = "Units";
                MemoryStream outside = new MemoryStream();
                FileUtil.SerializeBinarySizeOptimized(actor, outside);

                World.Instance.CreateLayer(5, "Units");
                World.Instance.Add(new Actor(), "Units");
                World.Instance.Add(actor, "Units");
                MemoryStream inside = new MemoryStream();
                FileUtil.SerializeBinarySizeOptimized(actor, inside);

                Assert.Equal(outside.ToArray(), inside.ToArray());
            }
            finally
            {
                World.Finalize();
            }
        }
    }
}
