using System.IO;
using Microsoft.Xna.Framework;
using Polenter.Serialization;

namespace AngelXNA.Util
{
    /// <summary>
    /// File helpers: opening content files, making folders, and the size-optimized binary
    /// serializer that levels, the world map and saved games (APTFileData) are written and read
    /// with. The serializer is the same on every host, so a file written on one reads on all.
    /// </summary>
    public static class FileUtil
    {
        private static SharpSerializer s_binarySizeOptimizedSerializer;
        private static object s_serializerLock = new object();

        /// <summary>
        /// Opens a file for reading. Either separator ('\' or '/') may be used. A path that is
        /// rooted or found from the working folder is opened as it is; any other is read from the
        /// title's content beside the program.
        /// </summary>
        public static Stream OpenStream(string path)
        {
            string localPath = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(localPath) || File.Exists(localPath))
            {
                return File.OpenRead(localPath);
            }
            return TitleContainer.OpenStream(localPath);
        }

        public static void MakeDirIfNeeded(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Creates the shared size-optimized binary serializer if it does not exist yet; loaders
        /// call this before a load so the first file does not pay for it.
        /// </summary>
        public static void CreateBinarySizeOptimizedSerializer()
        {
            lock (s_serializerLock)
            {
                if (s_binarySizeOptimizedSerializer == null)
                {
                    SharpSerializerBinarySettings settings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                    s_binarySizeOptimizedSerializer = new SharpSerializer(settings);
                }
            }
        }

        /// <summary>
        /// Writes the object's public properties (and everything they hold) to the stream. The
        /// stream is left open.
        /// </summary>
        public static void SerializeBinarySizeOptimized(object data, Stream stream)
        {
            CreateBinarySizeOptimizedSerializer();
            lock (s_serializerLock)
            {
                s_binarySizeOptimizedSerializer.Serialize(data, stream);
            }
        }

        /// <summary>
        /// Reads back an object written by SerializeBinarySizeOptimized. The stream is left open.
        /// </summary>
        public static object DeserializeBinarySizeOptimized(Stream stream)
        {
            CreateBinarySizeOptimizedSerializer();
            lock (s_serializerLock)
            {
                return s_binarySizeOptimizedSerializer.Deserialize(stream);
            }
        }
    }
}
