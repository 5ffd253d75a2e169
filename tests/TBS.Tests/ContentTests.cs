using System;
using System.IO;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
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
        private readonly string m_oldContentDir;
        private readonly string m_root;

        public ContentTests()
        {
            string dir = AppContext.BaseDirectory;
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
                string[] e = line.Split('\t');
                if (e[0] != "sprite")
                    continue;
                SpriteActor actor = new SpriteActor();
                actor.LoadUncachedASEFile(e[1].Replace('/', '\\'));
                Assert.NotNull(actor.SpriteObject);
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
