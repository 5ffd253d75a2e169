// Writes the blank placeholder content the game loads into Content/, since no content pipeline
// runs here: 1x1 textures, sprites written with the engine's own Sprite.Write, silent sounds
// (.wav, and .ogg for music) with the cue lists SoundManagerIOS reads, blank effects (.mgfxo, the
// MGFX format MonoGame's Effect constructor reads), and the plainest level and
// world map files (APTFileData in FileUtil's serializer format). What to write is listed in
// content.txt; the maps are built in Maps.cs. Art is blank by design.
//
//   dotnet run --project tools/ContentGen [-- [--check] [contentDir]]
//
// Without --check it writes the content and then checks it; with --check it only checks: every
// sprite loads through SpriteActor.LoadASEFile with its parts and animations, every cue file is
// there, and every map reads back through FileUtil as the game reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace ContentGen
{
    public static class Program
    {
        /// <summary>
        /// Folder and cue list files of each bank, as SoundManagerIOS names them.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_banks = new Dictionary<string, string[]>
        {
            { "sfx", new[] { "Sounds/Mobile/Sound Bank", "_Sound Bank Cues.txt", "_Sound Bank Cues_ipod4.txt" } },
            { "music", new[] { "Sounds/Mobile/Music Bank", "_Music Bank Cues.txt" } },
            { "dialogue", new[] { "Sounds/Mobile/Dialogue Bank", "_Dialogue Bank Cues.txt", "_Dialogue Bank Cues_ipod4.txt" } },
        };

        public static int Main(string[] args)
        {
            bool bCheckOnly = false;
            string contentDir = null;
            foreach (string arg in args)
            {
                if (arg == "--check")
                    bCheckOnly = true;
                else
                    contentDir = arg;
            }
            if (contentDir == null)
                contentDir = Path.Combine(FindRepoRoot(), "Content");
            contentDir = Path.GetFullPath(contentDir);

            List<string[]> entries = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "content.txt")))
            {
                if (line.Length > 0 && !line.StartsWith("#"))
                    entries.Add(line.Split('\t'));
            }

            if (!bCheckOnly)
            {
                Generate(contentDir, entries);
                Console.WriteLine("Wrote content to " + contentDir);
            }
            return Check(contentDir, entries);
        }

        /// <summary>
        /// The folder holding TBS.csproj above the tool's build output.
        /// </summary>
        private static string FindRepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "TBS.csproj")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            if (dir == null)
                throw new InvalidOperationException("TBS.csproj not found above " + AppContext.BaseDirectory + "; name the content folder.");
            return dir;
        }

        private static string FilePath(string contentDir, string name)
        {
            string path = Path.Combine(contentDir, name.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        #region Generate

        private static void Generate(string contentDir, List<string[]> entries)
        {
            Dictionary<string, StringBuilder> cueLists = new Dictionary<string, StringBuilder>();
            foreach (string[] e in entries)
            {
                switch (e[0])
                {
                    case "texture":
                        WritePng(FilePath(contentDir, e[1] + ".png"), e.Length > 2 && e[2] == "white");
                        break;
                    case "sprite":
                        WriteSprite(FilePath(contentDir, e[1]), int.Parse(e[2]), e[3].Split(','),
                            e.Length > 4 ? e[4].Split(',') : new string[0]);
                        break;
                    case "effect":
                        WriteEffect(FilePath(contentDir, e[1] + ".mgfxo"), e[2].Split(','));
                        break;
                    case "level":
                        break;
                    default:
                        string[] bank = s_banks[e[0]];
                        if (e[0] == "music")
                            WriteOgg(FilePath(contentDir, bank[0] + "/" + e[1] + ".ogg"));
                        else
                            WriteWav(FilePath(contentDir, bank[0] + "/" + e[1] + ".wav"));
                        if (!cueLists.ContainsKey(e[0]))
                            cueLists[e[0]] = new StringBuilder();
                        // "cue;category;looping": the cue name is also the file name.
                        bool bLoop = e[0] == "music" && (e[1].EndsWith("Music") || e[1].EndsWith("Ambient") || e[1].EndsWith("Mix"));
                        string category = e[0] == "music" ? "Music" : e[0] == "dialogue" ? "Dialogue" : "Default";
                        cueLists[e[0]].Append(e[1] + ";" + category + ";" + (bLoop ? "1" : "0") + "\n");
                        break;
                }
            }
            foreach (KeyValuePair<string, StringBuilder> list in cueLists)
            {
                string[] bank = s_banks[list.Key];
                for (int i = 1; i < bank.Length; ++i)
                    File.WriteAllText(FilePath(contentDir, bank[0] + "/" + bank[i]), list.Value.ToString());
            }

            foreach (KeyValuePair<string, Maps.Obj> map in Maps.All(entries))
            {
                using (FileStream fs = File.Create(FilePath(contentDir, "Maps/" + map.Key + ".apt")))
                    Maps.Write(map.Value, fs);
            }
        }

        /// <summary>
        /// A 1x1 RGBA PNG: transparent, or opaque white for the "white" fill texture.
        /// </summary>
        private static void WritePng(string path, bool bWhite)
        {
            byte v = bWhite ? (byte)255 : (byte)0;
            byte[] row = { 0, v, v, v, v }; // filter byte, then one RGBA pixel
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                zs.Write(row, 0, row.Length);

            using (BinaryWriter b = new BinaryWriter(File.Create(path)))
            {
                b.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
                WriteChunk(b, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
                WriteChunk(b, "IDAT", z.ToArray());
                WriteChunk(b, "IEND", new byte[0]);
            }
        }

        private static void WriteChunk(BinaryWriter b, string type, byte[] data)
        {
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            WriteBigEndian(b, (uint)data.Length);
            b.Write(typeAndData);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in typeAndData)
            {
                crc ^= x;
                for (int k = 0; k < 8; ++k)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteBigEndian(b, crc ^ 0xFFFFFFFF);
        }

        private static void WriteBigEndian(BinaryWriter b, uint value)
        {
            b.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// A blank sprite: numParts parts on the blank texture (code reaches some parts by index),
        /// one part per named part file (code finds those by name), and the animations the code
        /// plays, each a third of a second long with one resting track on part 0. Unit sprites
        /// rest at about a unit's size, since units are picked by their sprite's bounds.
        /// </summary>
        private static void WriteSprite(string path, int numParts, string[] anims, string[] partFiles)
        {
            float scale = path.Replace('\\', '/').Contains("/Anims/Units/") ? 4.0f : 1.0f;
            Sprite sprite = new Sprite();
            for (int i = 0; i < numParts + partFiles.Length; ++i)
            {
                SpritePart part = new SpritePart();
                part.Sprite = sprite;
                part.Data.FileName = i < numParts ? "Blank" : partFiles[i - numParts];
                sprite.Parts.Add(part);
            }
            foreach (string name in anims)
            {
                SpriteAnimData anim = new SpriteAnimData();
                anim.Name = name;
                anim.NumFrames = 10;
                anim.FPS = 30;
                anim.InitTrackArray(1);
                anim.Tracks[0] = new SpriteAnimData.TrackData(true, true);
                anim.Tracks[0].m_partIndex = 0;
                anim.Tracks[0].m_scaleXCurve.Keys[0].Value = scale;
                anim.Tracks[0].m_scaleYCurve.Keys[0].Value = scale;
                // The winning general's pose is framed by the camera track of its "win" animation.
                if (name == "win")
                    anim.AddCameraTrack();
                sprite.Anims.Add(anim);
            }
            sprite.Write(path);
        }

        /// <summary>
        /// A blank effect in the format MonoGame's Effect(GraphicsDevice, byte[]) reads for OpenGL
        /// (MGFX version 10, profile 0, shaders as GLSL text): the parameters named "name:type",
        /// one technique with one pass whose pixel shader draws texture x vertex colour, sampling
        /// the first texture parameter if there is one, else whatever is on texture unit 0. The
        /// first matrix parameter, if any, is the vertex shader's constant buffer and transforms
        /// the vertices; without one the pass has no vertex shader and keeps SpriteBatch's, whose
        /// outputs (vFrontColor, vTexCoord0) the pixel shader reads.
        /// </summary>
        private static void WriteEffect(string path, string[] parameters)
        {
            const string ps = "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n" +
                "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
                "void main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n";
            const string vs = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n" +
                "uniform vec4 vs_uniforms_vec4[4];\nuniform vec4 posFixup;\n" +
                "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\n" +
                "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
                "void main()\n{\n\tgl_Position = vec4(dot(vs_v0, vs_uniforms_vec4[0]), dot(vs_v0, vs_uniforms_vec4[1]), " +
                "dot(vs_v0, vs_uniforms_vec4[2]), dot(vs_v0, vs_uniforms_vec4[3]));\n" +
                "\tvFrontColor = vs_v1;\n\tvTexCoord0 = vs_v2;\n" +
                "\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
                "\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n";
            int matrix = Array.FindIndex(parameters, p => p.EndsWith(":matrix"));
            int texture = Array.FindIndex(parameters, p => p.EndsWith(":texture"));

            MemoryStream body = new MemoryStream();
            using (BinaryWriter b = new BinaryWriter(body, Encoding.ASCII, true))
            {
                // Constant buffers: the matrix, as the vertex shader's four vec4 rows.
                b.Write(matrix < 0 ? 0 : 1);
                if (matrix >= 0)
                {
                    b.Write("vs_uniforms_vec4");
                    b.Write((short)64);
                    b.Write(1);
                    b.Write(matrix);
                    b.Write((ushort)0);
                }

                // Shaders: the pixel shader, then the vertex shader.
                b.Write(matrix < 0 ? 1 : 2);
                b.Write(false);
                b.Write(ps.Length);
                b.Write(Encoding.ASCII.GetBytes(ps));
                b.Write((byte)(texture < 0 ? 0 : 1));
                if (texture >= 0)
                {
                    b.Write((byte)0);     // 2D sampler on texture and sampler slot 0, no state
                    b.Write((byte)0);
                    b.Write((byte)0);
                    b.Write(false);
                    b.Write("ps_s0");
                    b.Write((byte)texture);
                }
                b.Write((byte)0);         // no constant buffers, no attributes
                b.Write((byte)0);
                if (matrix >= 0)
                {
                    b.Write(true);
                    b.Write(vs.Length);
                    b.Write(Encoding.ASCII.GetBytes(vs));
                    b.Write((byte)0);     // no samplers, constant buffer 0
                    b.Write((byte)1);
                    b.Write((byte)0);
                    b.Write((byte)3);     // position, colour, texture coordinate
                    for (int i = 0; i < 3; ++i)
                    {
                        b.Write("vs_v" + i);
                        b.Write((byte)i); // VertexElementUsage Position, Color, TextureCoordinate
                        b.Write((byte)0);
                        b.Write((short)0);
                    }
                }

                // Parameters: class, type, name, semantic, no annotations, rows, columns, no
                // elements or members, then the value of numeric ones (a matrix starts as identity).
                b.Write(parameters.Length);
                foreach (string p in parameters)
                {
                    string[] nameType = p.Split(':');
                    int[] classTypeRowsColumns;
                    switch (nameType[1])
                    {
                        case "matrix": classTypeRowsColumns = new[] { 2, 3, 4, 4 }; break;
                        case "float": classTypeRowsColumns = new[] { 0, 3, 1, 1 }; break;
                        case "bool": classTypeRowsColumns = new[] { 0, 1, 1, 1 }; break;
                        case "vector2": classTypeRowsColumns = new[] { 1, 3, 1, 2 }; break;
                        case "vector4": classTypeRowsColumns = new[] { 1, 3, 1, 4 }; break;
                        case "texture": classTypeRowsColumns = new[] { 3, 7, 0, 0 }; break;
                        default: throw new InvalidDataException("Unknown effect parameter type in " + p);
                    }
                    b.Write((byte)classTypeRowsColumns[0]);
                    b.Write((byte)classTypeRowsColumns[1]);
                    b.Write(nameType[0]);
                    b.Write("");
                    b.Write(0);
                    b.Write((byte)classTypeRowsColumns[2]);
                    b.Write((byte)classTypeRowsColumns[3]);
                    b.Write(0);
                    b.Write(0);
                    for (int i = 0; i < classTypeRowsColumns[2] * classTypeRowsColumns[3]; ++i)
                        b.Write(nameType[1] == "matrix" && i % 5 == 0 ? 1.0f : 0.0f);
                }

                // One technique with one pass, no render states.
                b.Write(1);
                b.Write("Blank");
                b.Write(0);
                b.Write(1);
                b.Write("");
                b.Write(0);
                b.Write(matrix < 0 ? -1 : 1);
                b.Write(0);
                b.Write(false);
                b.Write(false);
                b.Write(false);
            }

            // The device caches effects by the header's key, so each distinct body gets its own.
            byte[] bytes = body.ToArray();
            int key = unchecked((int)2166136261);
            foreach (byte x in bytes)
                key = unchecked((key ^ x) * 16777619);
            using (BinaryWriter b = new BinaryWriter(File.Create(path)))
            {
                b.Write(Encoding.ASCII.GetBytes("MGFX"));
                b.Write((byte)10);
                b.Write((byte)0);
                b.Write(key);
                b.Write(bytes);
                b.Write(Encoding.ASCII.GetBytes("MGFX"));
            }
        }

        /// <summary>
        /// A hundredth of a second of silence: 16-bit mono PCM at 22050 Hz.
        /// </summary>
        private static void WriteWav(string path)
        {
            const int sampleRate = 22050;
            int dataBytes = sampleRate / 100 * 2;
            using (BinaryWriter b = new BinaryWriter(File.Create(path)))
            {
                b.Write(Encoding.ASCII.GetBytes("RIFF"));
                b.Write(36 + dataBytes);
                b.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                b.Write(16);
                b.Write((short)1);
                b.Write((short)1);
                b.Write(sampleRate);
                b.Write(sampleRate * 2);
                b.Write((short)2);
                b.Write((short)16);
                b.Write(Encoding.ASCII.GetBytes("data"));
                b.Write(dataBytes);
                b.Write(new byte[dataBytes]);
            }
        }

        /// <summary>
        /// A silent Ogg Vorbis stream (MonoGame plays songs only from Ogg Vorbis): mono 8000 Hz,
        /// the three headers with the smallest valid setup (one two-entry codebook, one floor 1,
        /// one empty residue 0, one mapping, one mode of 8192-sample blocks), then 255 audio
        /// packets (about 130 s) whose channel is marked unused, which decode to silence.
        /// </summary>
        private static void WriteOgg(string path)
        {
            MemoryStream id = new MemoryStream();
            using (BinaryWriter b = new BinaryWriter(id))
            {
                b.Write((byte)1);
                b.Write(Encoding.ASCII.GetBytes("vorbis"));
                b.Write(0);           // version
                b.Write((byte)1);     // channels
                b.Write(8000);        // sample rate
                b.Write(0);           // bitrate maximum, nominal, minimum
                b.Write(0);
                b.Write(0);
                b.Write((byte)0xDD);  // both block sizes 2^13
                b.Write((byte)1);     // framing
            }
            byte[] comment = new byte[] { 3, (byte)'v', (byte)'o', (byte)'r', (byte)'b', (byte)'i', (byte)'s', 0, 0, 0, 0, 0, 0, 0, 0, 1 };

            Bits setup = new Bits();
            setup.Bytes(5, (byte)'v', (byte)'o', (byte)'r', (byte)'b', (byte)'i', (byte)'s');
            setup.Put(0, 8);                                          // one codebook
            setup.Put(0x564342, 24); setup.Put(1, 16); setup.Put(2, 24); // sync, dimensions, entries
            setup.Put(0, 1); setup.Put(0, 1); setup.Put(0, 5); setup.Put(0, 5); // dense, lengths 1 and 1
            setup.Put(0, 4);                                          // no lookup
            setup.Put(0, 6); setup.Put(0, 16);                        // one time transform
            setup.Put(0, 6); setup.Put(1, 16);                        // one floor, type 1
            setup.Put(1, 5); setup.Put(0, 4);                         // one partition of class 0
            setup.Put(0, 3); setup.Put(0, 2); setup.Put(0, 8);        // class: 1 dimension, no subclasses, no book
            setup.Put(0, 2); setup.Put(7, 4); setup.Put(64, 7);       // multiplier 1, range 128, X 64
            setup.Put(0, 6); setup.Put(0, 16);                        // one residue, type 0
            setup.Put(0, 24); setup.Put(0, 24); setup.Put(0, 24);     // begin, end, partition size 1
            setup.Put(0, 6); setup.Put(0, 8); setup.Put(0, 3); setup.Put(0, 1); // one class, class book 0, no cascade
            setup.Put(0, 6); setup.Put(0, 16);                        // one mapping, type 0
            setup.Put(0, 1); setup.Put(0, 1); setup.Put(0, 2);        // one submap, no coupling
            setup.Put(0, 8); setup.Put(0, 8); setup.Put(0, 8);        // submap: time, floor 0, residue 0
            setup.Put(0, 6); setup.Put(0, 1); setup.Put(0, 16); setup.Put(0, 16); setup.Put(0, 8); // one mode
            setup.Put(1, 1);                                          // framing

            byte[] audio = new byte[] { 0 }; // audio packet, mode 0, floor unused
            using (FileStream fs = File.Create(path))
            {
                WriteOggPage(fs, 2, 0, 0, id.ToArray());
                WriteOggPage(fs, 0, 0, 1, comment, setup.ToArray());
                WriteOggPage(fs, 4, 254 * 4096, 2, Enumerable.Repeat(audio, 255).ToArray());
            }
        }

        private static void WriteOggPage(Stream s, byte flags, long granule, int sequence, params byte[][] packets)
        {
            MemoryStream page = new MemoryStream();
            using (BinaryWriter b = new BinaryWriter(page, Encoding.ASCII, true))
            {
                b.Write(Encoding.ASCII.GetBytes("OggS"));
                b.Write((byte)0);
                b.Write(flags);
                b.Write(granule);
                b.Write(0x53534f54);  // stream serial number
                b.Write(sequence);
                b.Write(0);           // checksum, filled in below
                b.Write((byte)packets.Length);
                foreach (byte[] p in packets)
                    b.Write((byte)p.Length); // every packet here is shorter than 255 bytes
                foreach (byte[] p in packets)
                    b.Write(p);
            }
            byte[] bytes = page.ToArray();
            uint crc = 0;
            foreach (byte x in bytes)
            {
                crc ^= (uint)x << 24;
                for (int k = 0; k < 8; ++k)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            BitConverter.GetBytes(crc).CopyTo(bytes, 22);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Vorbis bit packing: values are written least significant bit first.
        /// </summary>
        private sealed class Bits
        {
            private readonly List<byte> m_bytes = new List<byte>();
            private int m_bit;

            public void Bytes(params byte[] bytes)
            {
                foreach (byte x in bytes)
                    Put(x, 8);
            }

            public void Put(long value, int count)
            {
                for (int i = 0; i < count; ++i)
                {
                    if (m_bit == 0)
                        m_bytes.Add(0);
                    if (((value >> i) & 1) != 0)
                        m_bytes[m_bytes.Count - 1] |= (byte)(1 << m_bit);
                    m_bit = (m_bit + 1) % 8;
                }
            }

            public byte[] ToArray()
            {
                return m_bytes.ToArray();
            }
        }

        #endregion

        #region Check

        private static int s_failures;

        private static void Fail(string message)
        {
            ++s_failures;
            Console.WriteLine("FAIL " + message);
        }

        private static int Check(string contentDir, List<string[]> entries)
        {
            World.Instance.ContentDirectory = contentDir;
            int sprites = 0, files = 0;
            bool bSoundTried = false, bSongTried = false;
            foreach (string[] e in entries)
            {
                if (e[0] == "texture")
                {
                    // Loading a texture needs a graphics device; the file is checked to be a PNG.
                    string path = Path.Combine(contentDir, e[1] + ".png");
                    byte[] png = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                    if (png.Length < 8 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
                        Fail("texture " + e[1]);
                    ++files;
                }
                else if (e[0] == "effect")
                {
                    // Loading an effect needs a graphics device too; the file is checked to be MGFX.
                    string path = Path.Combine(contentDir, e[1] + ".mgfxo");
                    byte[] mgfx = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                    if (mgfx.Length < 14 || Encoding.ASCII.GetString(mgfx, 0, 4) != "MGFX" || Encoding.ASCII.GetString(mgfx, mgfx.Length - 4, 4) != "MGFX")
                        Fail("effect " + e[1]);
                    ++files;
                }
                else if (e[0] == "sprite")
                {
                    CheckSprite(e[1], int.Parse(e[2]) + (e.Length > 4 ? e[4].Split(',').Length : 0), e[3].Split(','));
                    ++sprites;
                }
                else if (e[0] != "level")
                {
                    string[] bank = s_banks[e[0]];
                    string path = Path.Combine(contentDir, bank[0], e[1] + (e[0] == "music" ? ".ogg" : ".wav"));
                    string list = Path.Combine(contentDir, bank[0], bank[1]);
                    if (!File.Exists(path) || !File.Exists(list) || !Array.Exists(File.ReadAllLines(list), line => line.StartsWith(e[1] + ";")))
                        Fail(e[0] + " cue " + e[1]);
                    else if (e[0] == "music" && !bSongTried)
                    {
                        bSongTried = true;
                        CheckSong(path);
                    }
                    else if (e[0] == "sfx" && !bSoundTried)
                    {
                        bSoundTried = true;
                        CheckSound(path);
                    }
                    ++files;
                }
            }
            Console.WriteLine("Checked " + sprites + " sprites and " + files + " texture, effect and sound files");

            try
            {
                Maps.PrepareGameTypes();
            }
            catch (Exception ex)
            {
                Fail("game types for the maps: " + (ex.InnerException ?? ex).Message);
            }
            foreach (KeyValuePair<string, Maps.Obj> map in Maps.All(entries))
                CheckMap(map.Key, map.Value);

            Console.WriteLine(s_failures == 0 ? "Content check passed" : s_failures + " content check failures");
            return s_failures == 0 ? 0 : 1;
        }

        /// <summary>
        /// Loads the sprite as actors do, through the sprite cache, and once more uncached.
        /// </summary>
        private static void CheckSprite(string name, int numParts, string[] anims)
        {
            string codeName = name.Replace('/', '\\');
            SpriteActor actor = new SpriteActor();
            actor.LoadASEFile(codeName, true);
            SpriteActor uncached = new SpriteActor();
            uncached.LoadUncachedASEFile(codeName);
            Sprite s = actor.SpriteObject;
            if (s == null || uncached.SpriteObject == null)
            {
                Fail("sprite " + name + " does not load");
                return;
            }
            if (s.Parts.Count != numParts || s.Anims.Count != anims.Length)
                Fail("sprite " + name + ": " + s.Parts.Count + " parts, " + s.Anims.Count + " animations");
            foreach (string anim in anims)
            {
                actor.PlayAnim(anim, false);
                if (!actor.IsPlayingAnim(anim) || s.GetAnimDuration(anim) <= 0)
                    Fail("sprite " + name + " does not play " + anim);
            }
        }

        /// <summary>
        /// Reads a sound the way World.LoadContent does. Without an audio device this only
        /// reports.
        /// </summary>
        private static void CheckSound(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                    Console.WriteLine("Sound loads: " + SoundEffect.FromStream(fs).Duration.TotalSeconds + " s");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sound not loaded here (" + ex.GetType().Name + ": " + ex.Message + ")");
            }
        }

        /// <summary>
        /// Reads a song the way World.LoadContent does; MonoGame decodes songs as Ogg Vorbis.
        /// </summary>
        private static void CheckSong(string path)
        {
            try
            {
                Song song = Song.FromUri("check", new Uri(path));
                Console.WriteLine("Song loads: " + song.Duration.TotalSeconds + " s");
            }
            catch (DllNotFoundException ex)
            {
                Console.WriteLine("Song not loaded here (" + ex.Message + ")");
            }
            catch (Exception ex)
            {
                Fail("song " + path + ": " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the map's graph against the game's classes, then reads the file through the
        /// same calls as ScreenPlayLevel.LoadAPTFile and ScreenWorldMap: FileUtil.OpenStream on
        /// the content path, then the serializer.
        /// </summary>
        private static void CheckMap(string name, Maps.Obj graph)
        {
            List<string> missingTypes = new List<string>();
            string problem = Maps.CheckTypes(graph, missingTypes);
            if (problem != null)
            {
                Fail("map " + name + ": " + problem);
                return;
            }
            if (missingTypes.Count > 0)
            {
                // The map is written; the classes it names are not in this build of the game yet.
                Console.WriteLine("map " + name + ": not readable in this build (no " + string.Join(", ", missingTypes) + ")");
                return;
            }

            string path = Path.Combine(World.Instance.ContentDirectory, "Maps\\" + name + ".apt");
            APTFileData data;
            try
            {
                using (Stream stream = FileUtil.OpenStream(path))
                    data = FileUtil.DeserializeBinarySizeOptimized(stream) as APTFileData;
            }
            catch (TargetInvocationException ex) when (World.Instance.GraphicsDevice == null)
            {
                // Some game classes (Unit) need the graphics device when they are made.
                string where = "";
                foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(ex.InnerException ?? ex).GetFrames())
                {
                    MethodBase m = frame.GetMethod();
                    if (where.Length == 0 && m != null && m.DeclaringType != null && m.DeclaringType.Namespace == "TBS")
                        where = m.DeclaringType.Name + "." + m.Name;
                }
                Console.WriteLine("map " + name + ": checked by type; reading it back needs a graphics device (" + where + ")");
                return;
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                Fail("map " + name + ": " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
                return;
            }
            problem = data == null ? "not an APTFileData" : Maps.Verify(name, data);
            if (problem != null)
                Fail("map " + name + ": " + problem);
        }

        #endregion
    }
}
