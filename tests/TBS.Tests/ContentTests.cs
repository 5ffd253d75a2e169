/*
 * Checks that the content under Content/ reads with the engine's own loaders. That covers the
 * sprites and effects listed in tools/ContentGen/content.txt and the overworld map file. The
 * constructor finds the checkout root by walking up from the test binary to the folder holding
 * TBS.csproj, then points World's content directory at its Content folder. Dispose puts the old
 * directory back, and xunit builds and disposes one instance per test. Each list-driven test reads
 * content.txt as tab-separated lines, keeps only lines whose first field names its kind, and fails
 * if it kept none, so an empty or misspelled list cannot pass.
 */
using System;
using System.IO;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// The blank content in Content/ that tools/ContentGen writes: it must read with the engine's
    /// own readers, with the animations the code plays and the actors the world map looks up.
    /// When a reader changes its format, these fail until the content is written again.
    /// </summary>
    public class ContentTests : IDisposable
    {
        /// <summary>
        /// World's content directory before this instance changed it, put back by Dispose.
        /// </summary>
        private readonly string m_oldContentDir;
        /// <summary>
        /// The checkout root: the nearest folder, at or above the test binary, that holds
        /// TBS.csproj.
        /// </summary>
        private readonly string m_root;

        public ContentTests()
        {
            string dir = AppContext.BaseDirectory;
            // TrimEnd drops a trailing separator first, because GetDirectoryName of "a\b\" returns
            // "a\b" and the loop would then never climb.
            while (!File.Exists(Path.Combine(dir, "TBS.csproj")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            m_root = dir;
            m_oldContentDir = World.Instance.ContentDirectory;
            World.Instance.ContentDirectory = Path.Combine(m_root, "Content");
        }

        public void Dispose()
        {
            World.Instance.ContentDirectory = m_oldContentDir;
        }

        [Fact]
        public void EveryListedSpriteLoadsWithTheAnimationsTheCodePlays()
        {
            int count = 0;
            foreach (string line in File.ReadAllLines(Path.Combine(m_root, "tools", "ContentGen", "content.txt")))
            {
                // Fields: kind, path with '/' separators, least part count, and comma-separated
                // animation names.
                string[] e = line.Split('\t');
                if (e[0] != "sprite")
                    continue;
                SpriteActor actor = new SpriteActor();
                // The path is turned to backslashes as the engine's content paths use them, and
                // the listed path doubles as the failure message below.
                actor.LoadUncachedASEFile(e[1].Replace('/', '\\'));
                Assert.NotNull(actor.SpriteObject);
                // The listed count is a minimum, so a sprite may carry more parts than listed.
                Assert.True(actor.SpriteObject.Parts.Count >= int.Parse(e[2]), e[1]);
                foreach (string anim in e[3].Split(','))
                    Assert.True(actor.SpriteObject.HasAnim(anim), e[1] + " has no " + anim);
                ++count;
            }
            Assert.True(count > 0);
        }

        [Fact]
        public void WorldMapHasTheMarkersCamerasAndCloudsTheWorldMapLooksUp()
        {
            APTFileData data;
            using (Stream stream = FileUtil.OpenStream(Path.Combine(World.Instance.ContentDirectory, "Maps\\Overworld Map\\Overworld_Map.apt")))
                data = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;
            Assert.NotNull(data);

            // Six seasons times four markers gives 24 names, MarkerBeach1 through
            // MarkerExpansion4, each looked up by Find ignoring case.
            string[] seasons = { "Beach", "Spring", "Summer", "Fall", "Winter", "Expansion" };
            foreach (string season in seasons)
            {
                for (int i = 1; i <= 4; ++i)
                    Assert.IsType<WorldMapMarker>(Find(data, "Marker" + season + i));
            }
            Assert.IsType<WorldMapMarker>(Find(data, "MarkerSpringMPDemo"));
            foreach (string camera in new[] { "BigCamera", "BeachCamera", "SpringCamera", "SummerCamera", "FallCamera" })
                Assert.IsType<ScenarioCameraData>(Find(data, camera));
            foreach (string clouds in new[] { "SpringClouds", "SummerClouds", "FallClouds", "WinterClouds", "WinterClouds2", "IslandClouds" })
                Assert.IsAssignableFrom<SpriteActor>(Find(data, clouds));
        }

        /// <summary>
        /// Every listed effect loads through World.LoadContent as its callers load it, takes the
        /// values its callers set on each parameter, and draws through SpriteBatch (which compiles
        /// and links its shaders).
        /// </summary>
        [Fact]
        public void EveryListedEffectLoadsTakesItsParametersAndDraws()
        {
            World.Finalize();
            // The screen size is set before ClientGame is constructed.
            skullsoftheshogun.droid.MainActivity.SetScreenSize(1280, 720);
            using (ClientGame game = new ClientGame(new string[0]))
            {
                // RunOneFrame starts the game and runs a single frame, so
                // World.Instance.GraphicsDevice exists before the SpriteBatch is made from it.
                game.RunOneFrame();
                // Set again after Finalize and game start-up, so the loads below read this
                // checkout's Content folder whatever those steps left in the setting.
                World.Instance.ContentDirectory = Path.Combine(m_root, "Content");
                SpriteBatch batch = new SpriteBatch(World.Instance.GraphicsDevice);
                Texture2D blank = World.Instance.LoadContent<Texture2D>("Blank");
                int count = 0;
                foreach (string line in File.ReadAllLines(Path.Combine(m_root, "tools", "ContentGen", "content.txt")))
                {
                    // Fields: kind, path, and comma-separated name:type pairs, for example a float
                    // parameter written as name:float.
                    string[] e = line.Split('\t');
                    if (e[0] != "effect")
                        continue;
                    Effect effect = World.Instance.LoadContent<Effect>(e[1].Replace('/', '\\'));
                    Assert.True(effect != null, e[1]);
                    foreach (string p in e[2].Split(','))
                    {
                        string[] nameType = p.Split(':');
                        EffectParameter param = effect.Parameters[nameType[0]];
                        Assert.True(param != null, e[1] + " has no " + nameType[0]);
                        // Each type gets a fixed value; vector4 adds one to the current value, and
                        // any type not listed is taken as a texture and given the blank one.
                        if (nameType[1] == "matrix")
                            param.SetValue(Matrix.Identity);
                        else if (nameType[1] == "float")
                            param.SetValue(0.5f);
                        else if (nameType[1] == "bool")
                            param.SetValue(true);
                        else if (nameType[1] == "vector2")
                            param.SetValue(Vector2.One);
                        else if (nameType[1] == "vector4")
                            param.SetValue(param.GetValueVector4() + Vector4.One);
                        else
                            param.SetValue((Texture)blank);
                    }
                    // The effect goes in as the SpriteBatch effect, and End flushes the deferred
                    // draw, so a shader that does not compile or link fails here.
                    batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
                    batch.Draw(blank, Vector2.Zero, Color.White);
                    batch.End();
                    ++count;
                }
                Assert.True(count > 0);
            }
            World.Finalize();
        }

        /// <summary>
        /// Linear scan of the map's actors by name, ignoring case; the first match wins and null
        /// means none.
        /// </summary>
        private static Actor Find(APTFileData data, string name)
        {
            foreach (Actor a in data.Actors)
            {
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            return null;
        }
    }
}
