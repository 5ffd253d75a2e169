// The plainest level and world map files: APTFileData graphs written in the binary format of
// FileUtil's serializer (stubs/SharpSerializer). The graphs name the game's classes by type name
// and set only the properties the loaders (ScreenPlayLevel.LoadAPTStream, ScreenWorldMap) read,
// so they are written without needing those classes.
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

        private static readonly string[] s_campaignLevels = { "beach\\beach_1" };

        /// <summary>
        /// The cameras the first level's script (Script_Beach1_Remix) cuts to; each frames the
        /// whole map, so the units it talks about and the attack it plays are in view.
        /// </summary>
        private static readonly string[] s_campaignCameras =
        {
            "scene_opening_1", "scene1cam", "fight1cam", "scene_opening_2", "scene2cam", "ledge_intro", "scene3cam",
            "general_line_cam", "general_unit_talk_cam", "general_what_cam",
        };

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

        public static IEnumerable<KeyValuePair<string, Obj>> All()
        {
            yield return new KeyValuePair<string, Obj>(WORLD_MAP, WorldMap());
            foreach (string name in s_campaignLevels)
                yield return new KeyValuePair<string, Obj>(name, Level(2, name));
            for (int i = 0; i < s_versusMaps.Length; ++i)
                foreach (string name in s_versusMaps[i])
                    yield return new KeyValuePair<string, Obj>(name, Level(i + 2, null));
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
        /// A 120x80 map: the territory map, one summon shrine nobody owns, one skull, and a
        /// general, an infantry and an archer for each army in its own corner. In the campaign
        /// level a cavalry stands in for the archer, and the first general and the enemy cavalry
        /// carry the names the level script gives the hero and the first enemy ("Hero",
        /// "CavGuard"). A campaign level's territory map names its script (ScreenWorldMap's map
        /// list), as ScreenPlayLevel looks the script up by it.
        /// </summary>
        private static Obj Level(int numArmies, string scriptFileName)
        {
            bool bCampaign = scriptFileName != null;
            Items teamColors = new Items { TypeName = "TBS.UnitArchetype+TeamColor[], TBS", IsArray = true };
            for (int i = 0; i < 4; ++i)
                teamColors.List.Add(new EnumValue { TypeName = TEAM_COLOR, Value = i });

            List<object> actors = new List<object>();
            Obj map = Placed("TBS.TerritoryMap, TBS", "Map", "Background", Vector2.Zero)
                .Set("Size", new Vector2(120, 80))
                .Set("Sprite", "Blank")
                .Set("TeamColors", teamColors);
            if (bCampaign)
                map.Set("ScriptFileName", scriptFileName);
            actors.Add(map);
            if (bCampaign)
            {
                foreach (string camera in s_campaignCameras)
                    actors.Add(Placed(typeof(ScenarioCameraData).AssemblyQualifiedName, camera, "ScriptActors", Vector2.Zero).Set("Size", new Vector2(120, 80)));
            }
            actors.Add(Placed("TBS.SummonShrine, TBS", "Shrine1", "Buildings", new Vector2(0, 15))
                .Set("OwningTeam", new EnumValue { TypeName = TEAM_COLOR, Value = TEAM_MAX }));
            actors.Add(Placed("TBS.Skull, TBS", "Skull1", "Skulls", new Vector2(0, -15)));

            Vector2[] corners = { new Vector2(-40, -20), new Vector2(40, 20), new Vector2(40, -20), new Vector2(-40, 20) };
            string[] archetypes = { "General", "Infantry", bCampaign ? "Cavalry" : "Archer" };
            for (int army = 0; army < numArmies; ++army)
            {
                for (int u = 0; u < archetypes.Length; ++u)
                {
                    string archetype = "P" + (army + 1) + archetypes[u];
                    Vector2 offset = new Vector2(0, (u - 1) * 10 * Math.Sign(-corners[army].Y));
                    string name = !bCampaign ? archetype : archetype == "P1General" ? "Hero" : archetype == "P2Cavalry" ? "CavGuard" : archetype;
                    actors.Add(new Obj("TBS.Unit, TBS").Set("Name", name).Set("LayerName", "Units")
                        .Set("ArchetypeName", archetype).Set("Position", corners[army] + offset));
                }
            }
            return File(s_levelLayers, actors);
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
            return maps == 1 && units >= 6 ? null : maps + " territory maps, " + units + " units";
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
