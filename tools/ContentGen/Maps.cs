// The plainest level and world map files: APTFileData graphs written in the binary format of
// FileUtil's serializer (stubs/SharpSerializer). The graphs name the game's classes by type name
// and set only the properties the loaders (ScreenPlayLevel.LoadAPTStream, ScreenWorldMap) and the
// level scripts read, so they are written without needing those classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;

namespace ContentGen
{
    public static class Maps
    {
        /// <summary>
        /// An object of the graph: its type name and the properties set on it, in order.
        /// </summary>
        public sealed class Obj
        {
            public readonly string TypeName;
            public readonly List<KeyValuePair<string, object>> Props = new List<KeyValuePair<string, object>>();

            public Obj(string typeName)
            {
                TypeName = typeName;
            }

            public Obj Set(string name, object value)
            {
                Props.Add(new KeyValuePair<string, object>(name, value));
                return this;
            }
        }

        /// <summary>
        /// A list (IsArray false) or one-dimensional array of the named type.
        /// </summary>
        public sealed class Items
        {
            public string TypeName;
            public bool IsArray;
            public List<object> List = new List<object>();
        }

        public sealed class EnumValue
        {
            public string TypeName;
            public long Value;
        }

        private const string TEAM_COLOR = "TBS.UnitArchetype+TeamColor, TBS";
        private const long TEAM_MAX = 8; // UnitArchetype.TeamColor.Max: owned by nobody

        /// <summary>
        /// The local and network game maps OptionSelectorMapList offers, by number of armies.
        /// </summary>
        private static readonly string[][] s_versusMaps =
        {
            new[] { "MP2\\mp2beach_1", "MP2\\mp2spring_1", "MP2\\mp2spring_2", "MP2\\mp2spring_3", "MP2\\mp2spring_4",
                "MP2\\mp2spring_5", "MP2\\mp2summer_1", "MP2\\mp2summer_2", "MP2\\mp2summer_3", "MP2\\mp2summer_5",
                "MP2\\mp2fall_2", "MP2\\mp2fall_3", "MP2\\mp2fall_4", "MP2\\mp2fall_5", "MP2\\mp2winter_1",
                "MP2\\mp2winter_2", "MP2\\mp2winter_5", "MP2\\mp2island_1", "MP2\\mp2island_2", "MP2\\mp2island_3" },
            new[] { "MP3\\MP3Beach_1", "MP3\\MP3spring_2", "MP3\\MP3summer_1", "MP3\\MP3Summer_2", "MP3\\MP3fall_1",
                "MP3\\MP3fall_2", "MP3\\MP3Winter_1", "MP3\\MP3island_2" },
            new[] { "MP4\\MP4spring_1", "MP4\\MP4summer_1", "MP4\\MP4summer_2", "MP4\\MP4fall_1", "MP4\\MP4fall_2",
                "MP4\\MP4winter_1", "MP4\\MP4island_2", "MP4\\MP4island_3" },
        };

        /// <summary>
        /// A campaign level's size: wide enough to hold its named actors apart.
        /// </summary>
        private static readonly Vector2 s_mapSize = new Vector2(200, 120);
        private const float GRID = 8;

        /// <summary>
        /// Where each kind of a campaign level's actors stands (x, y, width, height): the
        /// player's army on the left, the enemy's on the right, spawn points at the top, marks
        /// and small trigger areas in the middle, other actors at the bottom.
        /// </summary>
        private static readonly Vector4[] s_bands =
        {
            new Vector4(-96, -56, 40, 112), new Vector4(56, -56, 40, 112), new Vector4(-48, 32, 96, 24),
            new Vector4(-48, -24, 96, 56), new Vector4(-48, -56, 96, 32),
        };

        /// <summary>
        /// WeatherManager.WeatherType and SpawnPoint.ArchetypeType by name, in their order.
        /// </summary>
        private static readonly string[] s_weathers = { "None", "Rain", "Snow", "Ash" };

        private static readonly string[] s_spawnTypes =
            { "INFANTRY", "CAVALRY", "ARCHER", "GENERAL", "FOXMONK", "CROWMONK", "SALMONK", "GUARD", "ONI", "SHOGUN", "RIFLEMAN", "TANUKIMONK" };

        /// <summary>
        /// The sprite UnitDecorative.Load loads for each of the first ArchetypeTypes.
        /// </summary>
        private static readonly string[] s_decorativeSprites = { "Infantry", "Cavalry", "Archer", "General", "Fox", "Crow", "Salamander" };

        private const string WORLD_MAP = "Overworld Map\\Overworld_Map";

        /// <summary>
        /// World map markers in campaign order (ScreenWorldMap.LoadMapData), then the demo marker.
        /// </summary>
        private static readonly string[] s_markers =
        {
            "MarkerBeach1", "MarkerBeach2", "MarkerBeach3", "MarkerBeach4",
            "MarkerSpring1", "MarkerSpring2", "MarkerSpring3", "MarkerSpring4",
            "MarkerSummer1", "MarkerSummer2", "MarkerSummer3", "MarkerSummer4",
            "MarkerFall1", "MarkerFall2", "MarkerFall3", "MarkerFall4",
            "MarkerWinter1", "MarkerWinter2", "MarkerWinter3", "MarkerWinter4",
            "MarkerExpansion1", "MarkerExpansion2", "MarkerExpansion3", "MarkerExpansion4",
            "MarkerSpringMPDemo",
        };
        private static readonly string[] s_cameras = { "BigCamera", "BeachCamera", "SpringCamera", "SummerCamera", "FallCamera" };
        private static readonly string[] s_clouds = { "SpringClouds", "SummerClouds", "FallClouds", "WinterClouds", "WinterClouds2", "IslandClouds" };

        /// <summary>
        /// Layers of a level. GleamLayer must exist (UnitGleamManager adds to it by name); the
        /// others are the ones level actors are placed on.
        /// </summary>
        private static readonly string[] s_levelLayers =
            { "Background", "RicePaddyOutlines", "TargetHighlights", "Buildings", "Skulls", "Units", "GleamLayer", "ScriptActors", "Flames", "OrderFlames" };
        private static readonly string[] s_worldMapLayers = { "Background", "Markers", "Clouds", "Script" };

        /// <summary>
        /// The maps: the world map, the campaign levels content.txt lists ("level" lines) and the
        /// versus maps.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, Obj>> All(List<string[]> entries)
        {
            yield return new KeyValuePair<string, Obj>(WORLD_MAP, WorldMap());
            List<string> levels = new List<string>();
            foreach (string[] e in entries)
            {
                if (e[0] == "level" && !levels.Contains(e[1]))
                    levels.Add(e[1]);
            }
            foreach (string name in levels)
                yield return new KeyValuePair<string, Obj>(name, CampaignLevel(name, entries));
            for (int i = 0; i < s_versusMaps.Length; ++i)
                foreach (string name in s_versusMaps[i])
                    yield return new KeyValuePair<string, Obj>(name, Level(i + 2));
        }

        #region Maps

        private static Obj File(string[] layers, List<object> actors)
        {
            Items layerList = new Items { TypeName = typeof(List<APTFileData.LayerData>).AssemblyQualifiedName };
            for (int i = 0; i < layers.Length; ++i)
            {
                layerList.List.Add(new Obj(typeof(APTFileData.LayerData).AssemblyQualifiedName)
                    .Set("Name", layers[i]).Set("DrawOrder", i * 10));
            }
            Items actorList = new Items { TypeName = typeof(List<Actor>).AssemblyQualifiedName, List = actors };
            return new Obj(typeof(APTFileData).AssemblyQualifiedName)
                .Set("Actors", actorList)
                .Set("Layers", layerList)
                .Set("CollisionShapes", new Items { TypeName = typeof(List<List<Vector2>>).AssemblyQualifiedName })
                .Set("CollisionFlags", new Items { TypeName = typeof(List<int>).AssemblyQualifiedName });
        }

        private static Obj Placed(string typeName, string name, string layer, Vector2 position)
        {
            return new Obj(typeName).Set("Name", name).Set("LayerName", layer).Set("Position", position);
        }

        /// <summary>
        /// The territory map of a level with the four team colors. A campaign level's territory
        /// map names its script (ScreenWorldMap's map list), as ScreenPlayLevel looks the script
        /// up by it.
        /// </summary>
        private static Obj TerritoryMap(string scriptFileName, Vector2 size)
        {
            Items teamColors = new Items { TypeName = "TBS.UnitArchetype+TeamColor[], TBS", IsArray = true };
            for (int i = 0; i < 4; ++i)
                teamColors.List.Add(new EnumValue { TypeName = TEAM_COLOR, Value = i });
            Obj map = Placed("TBS.TerritoryMap, TBS", "Map", "Background", Vector2.Zero)
                .Set("Size", size)
                .Set("Sprite", "Blank")
                .Set("TeamColors", teamColors);
            return scriptFileName == null ? map : map.Set("ScriptFileName", scriptFileName);
        }

        /// <summary>
        /// A versus map: the territory map, one summon shrine nobody owns, one skull, and a
        /// general, an infantry and an archer for each army in its own corner.
        /// </summary>
        private static Obj Level(int numArmies)
        {
            List<object> actors = new List<object>();
            actors.Add(TerritoryMap(null, new Vector2(120, 80)));
            actors.Add(Placed("TBS.SummonShrine, TBS", "Shrine1", "Buildings", new Vector2(0, 15))
                .Set("OwningTeam", new EnumValue { TypeName = TEAM_COLOR, Value = TEAM_MAX }));
            actors.Add(Placed("TBS.Skull, TBS", "Skull1", "Skulls", new Vector2(0, -15)));

            Vector2[] corners = { new Vector2(-40, -20), new Vector2(40, 20), new Vector2(40, -20), new Vector2(-40, 20) };
            string[] archetypes = { "General", "Infantry", "Archer" };
            for (int army = 0; army < numArmies; ++army)
            {
                for (int u = 0; u < archetypes.Length; ++u)
                {
                    string archetype = "P" + (army + 1) + archetypes[u];
                    Vector2 offset = new Vector2(0, (u - 1) * 10 * Math.Sign(-corners[army].Y));
                    actors.Add(new Obj("TBS.Unit, TBS").Set("Name", archetype).Set("LayerName", "Units")
                        .Set("ArchetypeName", archetype).Set("Position", corners[army] + offset));
                }
            }
            return File(s_levelLayers, actors);
        }

        /// <summary>
        /// A campaign level from its content.txt lines ("level", map, kind, comma-separated
        /// items): the territory map and the actors and marks its script looks up by name. Kinds:
        /// "army0"/"army1" units (Name=Archetype without the P1/P2); "spawn msg" spawn points
        /// answering SpawnMsg msg (Name=SpawnPoint.ArchetypeType, an empty name spawning an
        /// unnamed unit); "marks" position marks; "cameras" scenario cameras framing the map;
        /// "trigger msg" a unit trigger area sending msg when a player unit enters it: a strip
        /// across the map the army crosses when it advances on the enemy, or, enabled later by
        /// the script, with Name=off the whole map and with Name=ArrowName the square under that
        /// go-arrow ("trigger" alone: a small area the script only tests); "weather" the map's
        /// weather; or a class name (Name=value: a building's owning army, a decorative unit's
        /// type). Each kind stands on a grid in its band of the map, none at the origin (MoveTo
        /// takes that for "not found").
        /// </summary>
        private static Obj CampaignLevel(string name, List<string[]> entries)
        {
            Obj map = TerritoryMap(name, s_mapSize);
            List<object> actors = new List<object> { map };
            int[] used = new int[s_bands.Length];
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string[] e in entries)
            {
                if (e[0] != "level" || e[1] != name)
                    continue;
                string[] kind = e[2].Split(' ');
                foreach (string item in e[3].Split(','))
                {
                    string[] nv = item.Split('=');
                    string actorName = nv[0];
                    string value = nv.Length > 1 ? nv[1] : null;
                    if (kind[0] == "weather")
                    {
                        map.Set("Weather", new EnumValue { TypeName = "TBS.WeatherManager+WeatherType, TBS", Value = Array.IndexOf(s_weathers, actorName) });
                        continue;
                    }
                    // A spawn point's name may come back: a later spawn takes the name of a unit that died.
                    if (kind[0] != "spawn" && actorName.Length > 0 && !names.Add(actorName))
                        throw new InvalidOperationException(name + ": two actors named " + actorName);
                    Obj o;
                    switch (kind[0])
                    {
                        case "army0":
                        case "army1":
                            o = Placed("TBS.Unit, TBS", actorName, "Units", GridPosition(name, kind[0] == "army0" ? 0 : 1, used))
                                .Set("ArchetypeName", "P" + (kind[0][4] - '0' + 1) + value);
                            break;
                        case "spawn":
                            o = Placed("TBS.SpawnPoint, TBS", kind[1] + "_" + used[2], "ScriptActors", GridPosition(name, 2, used))
                                .Set("ArchetypeToSpawn", new EnumValue { TypeName = "TBS.SpawnPoint+ArchetypeType, TBS", Value = Array.IndexOf(s_spawnTypes, value) })
                                .Set("SpawnMessage", kind[1]);
                            if (actorName.Length > 0)
                                o.Set("SpawnedActorName", actorName);
                            break;
                        case "marks":
                            o = Placed("TBS.MoveToPoint, TBS", actorName, "ScriptActors", GridPosition(name, 3, used));
                            break;
                        case "cameras":
                            o = Placed(typeof(ScenarioCameraData).AssemblyQualifiedName, actorName, "ScriptActors", Vector2.Zero).Set("Size", s_mapSize);
                            break;
                        case "trigger":
                            if (kind.Length == 1)
                            {
                                o = Placed("TBS.UnitTriggerArea, TBS", actorName, "ScriptActors", GridPosition(name, 3, used));
                                break;
                            }
                            bool bWholeMap = value == "off";
                            Obj arrow = (Obj)actors.Find(a => ((Obj)a).Props.Contains(new KeyValuePair<string, object>("Name", value)));
                            o = Placed("TBS.UnitTriggerArea, TBS", actorName, "ScriptActors", arrow != null ? (Vector2)arrow.Props.Find(p => p.Key == "Position").Value : bWholeMap ? Vector2.Zero : new Vector2(52, 0))
                                .Set("Size", arrow != null ? new Vector2(2 * GRID) : bWholeMap ? s_mapSize : new Vector2(4, s_mapSize.Y))
                                .Set("EnterMessageToTrigger", kind[1]).Set("TriggerEnabled", value == null);
                            break;
                        default:
                            o = Placed(kind[0] + ", TBS", actorName, kind[0] == "TBS.Skull" ? "Skulls" : "Buildings", GridPosition(name, 4, used));
                            if (kind[0] == "TBS.UnitDecorative")
                            {
                                int type = value == null ? 0 : Array.IndexOf(s_spawnTypes, value);
                                if (value != null)
                                    o.Set("UnitType", new EnumValue { TypeName = "TBS.SpawnPoint+ArchetypeType, TBS", Value = type });
                                // The prop stands in its neutral idle, the animation StartTalk reads at
                                // this index and StopTalk plays again.
                                string[] sprite = entries.Find(s => s[0] == "sprite" && s[1] == "Anims/Units/" + s_decorativeSprites[type] + ".ase");
                                o.Set("AnimIndex", Array.IndexOf(sprite[3].Split(','), "neutral_non_playable"));
                            }
                            else if (value != null)
                                o.Set("OwningTeam", new EnumValue { TypeName = TEAM_COLOR, Value = int.Parse(value) });
                            break;
                    }
                    actors.Add(o);
                }
            }
            return File(s_levelLayers, actors);
        }

        /// <summary>
        /// The next free place on the grid of the band.
        /// </summary>
        private static Vector2 GridPosition(string name, int band, int[] used)
        {
            Vector4 b = s_bands[band];
            int columns = (int)(b.Z / GRID);
            if (used[band] >= columns * (int)(b.W / GRID))
                throw new InvalidOperationException(name + ": no room left in band " + band);
            Vector2 pos = new Vector2(b.X + GRID * (used[band] % columns + 0.5f), b.Y + GRID * (used[band] / columns + 0.5f));
            ++used[band];
            return pos;
        }

        /// <summary>
        /// The world map: the markers in six rows of four (one row a season, the island last),
        /// the cameras the season views use and the cloud decorations.
        /// </summary>
        private static Obj WorldMap()
        {
            List<object> actors = new List<object>();
            for (int i = 0; i < s_markers.Length; ++i)
            {
                Vector2 pos = new Vector2(-45 + (i % 4) * 30, 30 - (i / 4) * 12);
                actors.Add(Placed("TBS.WorldMapMarker, TBS", s_markers[i], "Markers", pos));
            }
            for (int i = 0; i < s_cameras.Length; ++i)
            {
                // BigCamera frames all the markers; each season camera frames its row.
                Vector2 pos = i == 0 ? Vector2.Zero : new Vector2(0, 30 - (i - 1) * 12);
                Vector2 size = i == 0 ? new Vector2(160, 90) : new Vector2(120, 24);
                actors.Add(Placed(typeof(ScenarioCameraData).AssemblyQualifiedName, s_cameras[i], "Script", pos).Set("Size", size));
            }
            for (int i = 0; i < s_clouds.Length; ++i)
                actors.Add(Placed("TBS.WorldMapClouds, TBS", s_clouds[i], "Clouds", new Vector2(0, 30 - i * 12)));
            return File(s_worldMapLayers, actors);
        }

        #endregion

        #region Verify

        /// <summary>
        /// Readies what reading units needs, as the game does at start: the string table under
        /// its resource name (ClientGame.InitResources) and the unit archetypes registered by
        /// name (an unknown ArchetypeName is ignored).
        /// </summary>
        public static void PrepareGameTypes()
        {
            Type resources = Type.GetType("TBS.Properties.AllResources, TBS");
            Type archetypes = Type.GetType("TBS.UnitArchetypes, TBS");
            if (resources == null || archetypes == null)
                return;
            resources.GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new ResourceManager("Skullsoftheshogun.Properties.AllResources", resources.Assembly));
            RuntimeHelpers.RunClassConstructor(archetypes.TypeHandle);
        }

        /// <summary>
        /// Checks the graph against the game's classes: every type exists and every property
        /// set is a public property with a setter (the reader skips unknown names silently).
        /// Returns the problem, or null. Types not in this build are listed in missingTypes.
        /// </summary>
        public static string CheckTypes(object value, List<string> missingTypes)
        {
            Items items = value as Items;
            if (items != null)
            {
                foreach (object item in items.List)
                {
                    string problem = CheckTypes(item, missingTypes);
                    if (problem != null)
                        return problem;
                }
                return null;
            }
            Obj o = value as Obj;
            if (o == null)
                return null;
            Type type = Type.GetType(o.TypeName);
            if (type == null)
            {
                if (!missingTypes.Contains(o.TypeName))
                    missingTypes.Add(o.TypeName);
                return null;
            }
            foreach (KeyValuePair<string, object> prop in o.Props)
            {
                PropertyInfo found = null;
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (p.Name == prop.Key && p.GetSetMethod() != null)
                        found = p;
                }
                if (found == null)
                    return type.Name + "." + prop.Key + " is no public settable property";
                string problem = CheckTypes(prop.Value, missingTypes);
                if (problem != null)
                    return problem;
            }
            return null;
        }

        /// <summary>
        /// What the loaders need of a map that was read back, or null when all is there.
        /// </summary>
        public static string Verify(string name, APTFileData data)
        {
            List<string> layers = new List<string>();
            foreach (APTFileData.LayerData layer in data.Layers)
                layers.Add(layer.Name);
            Dictionary<string, Actor> byName = new Dictionary<string, Actor>();
            foreach (Actor a in data.Actors)
            {
                if (a.LayerName == null || !layers.Contains(a.LayerName))
                    return a.Name + " is on no layer of the file";
                byName[a.Name] = a;
            }

            if (name == WORLD_MAP)
            {
                foreach (string[] names in new[] { s_markers, s_cameras, s_clouds })
                    foreach (string n in names)
                        if (!byName.ContainsKey(n))
                            return "no actor " + n;
                return byName["BigCamera"] is ScenarioCameraData ? null : "BigCamera is no ScenarioCameraData";
            }

            if (!layers.Contains("GleamLayer"))
                return "no GleamLayer";
            int maps = 0, units = 0;
            foreach (Actor a in data.Actors)
            {
                if (a.GetType().Name == "TerritoryMap")
                    ++maps;
                if (a.GetType().Name == "Unit")
                {
                    if (string.IsNullOrEmpty(a.ArchetypeName))
                        return a.Name + " has no archetype";
                    ++units;
                }
            }
            // A versus map holds three units an army, a campaign level at least one an army.
            return maps == 1 && units >= (name.StartsWith("MP") ? 6 : 2) ? null : maps + " territory maps, " + units + " units";
        }

        #endregion

        #region Writer

        /// <summary>
        /// Writes the graph the way FileUtil.SerializeBinarySizeOptimized writes objects: the
        /// stream starts "SSB" 1, then one node per value (kind, name, type name, reference id,
        /// properties, items, dictionary entries), each name written once and then referred to
        /// by number.
        /// </summary>
        public static void Write(Obj root, Stream stream)
        {
            using (BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                w.Write(new byte[] { (byte)'S', (byte)'S', (byte)'B', 1 });
                new Writer(w).Node("Root", root);
            }
        }

        private sealed class Writer
        {
            private readonly BinaryWriter m_w;
            private readonly Dictionary<string, int> m_names = new Dictionary<string, int>();
            private int m_nextRefId = 1;

            public Writer(BinaryWriter w)
            {
                m_w = w;
            }

            private void Name(string name)
            {
                int index;
                if (name == null)
                {
                    m_w.Write7BitEncodedInt(-1);
                }
                else if (m_names.TryGetValue(name, out index))
                {
                    m_w.Write7BitEncodedInt(index);
                }
                else
                {
                    m_w.Write7BitEncodedInt(0);
                    m_w.Write(name);
                    m_names.Add(name, m_names.Count + 1);
                }
            }

            private void Head(byte kind, string name, string typeName)
            {
                m_w.Write(kind);
                Name(name);
                Name(typeName);
            }

            public void Node(string name, object value)
            {
                if (value is Vector2)
                {
                    // A struct: a complex node without reference id, holding its fields.
                    Vector2 v = (Vector2)value;
                    Head(2, name, typeof(Vector2).AssemblyQualifiedName);
                    m_w.Write7BitEncodedInt(0);
                    m_w.Write7BitEncodedInt(2);
                    Node("X", v.X);
                    Node("Y", v.Y);
                    m_w.Write7BitEncodedInt(0);
                    m_w.Write7BitEncodedInt(0);
                }
                else if (value is EnumValue)
                {
                    Head(1, name, ((EnumValue)value).TypeName);
                    m_w.Write(((EnumValue)value).Value);
                }
                else if (value is string)
                {
                    Head(1, name, typeof(string).AssemblyQualifiedName);
                    m_w.Write((string)value);
                }
                else if (value is bool)
                {
                    Head(1, name, typeof(bool).AssemblyQualifiedName);
                    m_w.Write((bool)value);
                }
                else if (value is int)
                {
                    Head(1, name, typeof(int).AssemblyQualifiedName);
                    m_w.Write((int)value);
                }
                else if (value is float)
                {
                    Head(1, name, typeof(float).AssemblyQualifiedName);
                    m_w.Write((float)value);
                }
                else if (value is Obj)
                {
                    Obj o = (Obj)value;
                    Head(2, name, o.TypeName);
                    m_w.Write7BitEncodedInt(m_nextRefId++);
                    m_w.Write7BitEncodedInt(o.Props.Count);
                    foreach (KeyValuePair<string, object> p in o.Props)
                        Node(p.Key, p.Value);
                    m_w.Write7BitEncodedInt(0);
                    m_w.Write7BitEncodedInt(0);
                }
                else
                {
                    Items items = (Items)value;
                    Head(items.IsArray ? (byte)6 : (byte)4, name, items.TypeName);
                    m_w.Write7BitEncodedInt(m_nextRefId++);
                    m_w.Write7BitEncodedInt(0);
                    m_w.Write7BitEncodedInt(items.List.Count);
                    foreach (object item in items.List)
                        Node(null, item);
                    m_w.Write7BitEncodedInt(0);
                }
            }
        }

        #endregion
    }
}
