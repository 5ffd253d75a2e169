/*
 * Two xUnit tests run against the game's own assembly. The first fills an APTFileData with a plain
 * Actor and a LinkedActor that points at it. It writes them with FileUtil's size-optimized binary
 * serializer into a memory stream, reads them back, and checks types, placed properties, the
 * shared link and the excluded property. The second runs ClientGame's non-public InitResources
 * through reflection, then expects each AllResources string to come back as its own key, with the
 * format slots kept in order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Xunit;

namespace TBS.Tests
{
    public class StubsStringsTests
    {
        /// <summary>
        /// A placed actor type with a link to another actor and runtime-only state marked the way
        /// the game marks it.
        /// </summary>
        public class LinkedActor : Actor
        {
            public int Charges { get; set; }

            public Actor Target { get; set; }

            [Polenter.Serialization.ExcludeFromSerialization]
            public int RuntimeTicks { get; set; }
        }

        [Fact]
        public void SavedActorsComeBackAsTheirOwnTypesWithLinksKept()
        {
            Actor plain = new Actor();
            plain.Position = new Vector2(3, -4);
            plain.Color = new Color(10, 20, 30, 40);
            plain.LayerName = "Units";
            plain.ArchetypeName = "P1Infantry";
            LinkedActor linked = new LinkedActor();
            linked.Charges = 3;
            linked.Target = plain;
            linked.RuntimeTicks = 99;

            APTFileData data = new APTFileData();
            data.Actors.Add(plain);
            data.Actors.Add(linked);

            MemoryStream stream = new MemoryStream();
            FileUtil.SerializeBinarySizeOptimized(data, stream);
            // Rewinding is needed because writing leaves the stream at its end, where the reader
            // would find nothing to read.
            stream.Position = 0;
            APTFileData read = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;

            Assert.NotNull(read);
            // This compares exact types, so the plain actor must not come back as a subclass.
            Assert.Equal(typeof(Actor), read.Actors[0].GetType());
            Assert.Equal(new Vector2(3, -4), read.Actors[0].Position);
            Assert.Equal(new Color(10, 20, 30, 40), read.Actors[0].Color);
            Assert.Equal("Units", read.Actors[0].LayerName);
            Assert.Equal("P1Infantry", read.Actors[0].ArchetypeName);

            // IsType asserts the exact type and also returns the cast actor for the checks that
            // follow.
            LinkedActor readLinked = Assert.IsType<LinkedActor>(read.Actors[1]);
            Assert.Equal(3, readLinked.Charges);
            // The link points at the loaded actor itself, not at a second copy.
            Assert.Same(read.Actors[0], readLinked.Target);
            // Runtime-only state is not saved.
            Assert.Equal(0, readLinked.RuntimeTicks);
        }

        [Fact]
        public void StringTableClientGameLoadsAnswersKeysWithTheirFormatSlots()
        {
            Assembly game = typeof(FileUtil).Assembly;
            Type clientGame = game.GetType("TBS.ClientGame");
            Assert.NotNull(clientGame);
            // InitResources only swaps the string table's ResourceManager; it needs no window.
            object instance = RuntimeHelpers.GetUninitializedObject(clientGame);
            // The object skipped its constructor, so its finalizer is kept from running over
            // fields that were never set up.
            GC.SuppressFinalize(instance);
            clientGame.GetMethod("InitResources", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, null);

            Type strings = game.GetType("TBS.Properties.AllResources");
            // Public and non-public flags together find the property whichever accessibility the
            // class gives it.
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            Assert.Equal("ACTION_ATTACK", strings.GetProperty("ACTION_ATTACK", flags).GetValue(null));
            string changeUser = (string)strings.GetProperty("DLG_PARSE_CHANGEUSERWARN", flags).GetValue(null);
            // For example, a value of "DLG_PARSE_CHANGEUSERWARN {0} {1}" yields the expected text.
            Assert.Equal("DLG_PARSE_CHANGEUSERWARN old new", string.Format(changeUser, "old", "new"));
        }
    }
}
