// Stands in for XNA 4's Microsoft.Xna.Framework.Storage (StorageDevice, StorageContainer): a small
// working replacement that keeps every container as a real folder under one root folder on disk.
// Written from the engine's save devices; not XNA's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A place to keep saves: a folder under RootDirectory, one per player (or one shared).
    /// Selecting a device never shows a selector; it completes at once.
    /// </summary>
    public sealed class StorageDevice
    {
        private static string s_rootDirectory;

        private readonly string m_path;

        /// <summary>
        /// Folder that holds every device. Taken from the TBS_SAVE_DIR environment variable when
        /// set, else a "SavedGames" folder under the user's local application data.
        /// </summary>
        public static string RootDirectory
        {
            get
            {
                if (s_rootDirectory == null)
                {
                    string dir = Environment.GetEnvironmentVariable("TBS_SAVE_DIR");
                    if (string.IsNullOrEmpty(dir))
                    {
                        string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (string.IsNullOrEmpty(baseDir))
                            baseDir = AppContext.BaseDirectory;
                        dir = System.IO.Path.Combine(baseDir, "TBS", "SavedGames");
                    }
                    s_rootDirectory = dir;
                }
                return s_rootDirectory;
            }
            set { s_rootDirectory = value; }
        }

        private StorageDevice(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Full path of this device's folder.
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// True while the root folder can be reached (it is created when missing).
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(m_path);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Free bytes on the drive that holds the device folder.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                try
                {
                    Directory.CreateDirectory(m_path);
                    return new DriveInfo(System.IO.Path.GetFullPath(m_path)).AvailableFreeSpace;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(RootDirectory), callback, state);
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(System.IO.Path.Combine(RootDirectory, "Player" + ((int)player + 1))), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Result;
        }

        /// <summary>
        /// Opens (creating when missing) the container folder of that name.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            if (string.IsNullOrEmpty(displayName))
                throw new ArgumentNullException("displayName");
            string dir = System.IO.Path.Combine(m_path, displayName);
            Directory.CreateDirectory(dir);
            return Complete(new StorageContainer(this, displayName, dir), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Result;
        }

        private static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            CompletedResult ar = new CompletedResult(result, state);
            if (callback != null)
                callback(ar);
            return ar;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            private readonly ManualResetEvent m_event = new ManualResetEvent(true);

            public CompletedResult(object result, object state)
            {
                Result = result;
                AsyncState = state;
            }

            public object Result { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return m_event; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    /// <summary>
    /// A folder of save files. File names are relative to the folder and may hold sub folders.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly StorageDevice m_device;
        private readonly string m_displayName;
        private readonly string m_path;
        private bool m_bDisposed;

        internal StorageContainer(StorageDevice device, string displayName, string path)
        {
            m_device = device;
            m_displayName = displayName;
            m_path = path;
        }

        public string DisplayName { get { return m_displayName; } }
        public StorageDevice StorageDevice { get { return m_device; } }
        public bool IsDisposed { get { return m_bDisposed; } }

        private string FullPath(string file)
        {
            if (m_bDisposed)
                throw new ObjectDisposedException("StorageContainer");
            if (string.IsNullOrEmpty(file))
                throw new ArgumentNullException("file");
            return Path.Combine(m_path, file.Replace('\\', Path.DirectorySeparatorChar));
        }

        public bool FileExists(string file)
        {
            return File.Exists(FullPath(file));
        }

        public Stream OpenFile(string file, FileMode mode, FileAccess access)
        {
            string path = FullPath(file);
            if (mode != FileMode.Open)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
            }
            return new FileStream(path, mode, access);
        }

        public Stream CreateFile(string file)
        {
            return OpenFile(file, FileMode.Create, FileAccess.Write);
        }

        public void DeleteFile(string file)
        {
            string path = FullPath(file);
            if (!File.Exists(path))
                throw new FileNotFoundException("No such file in the container", file);
            File.Delete(path);
        }

        public DateTime GetLastWriteTime(string file)
        {
            return File.GetLastWriteTime(FullPath(file));
        }

        /// <summary>
        /// Names (relative to the container, "/" between folders) of the files matching the
        /// pattern, in this folder and below.
        /// </summary>
        public string[] GetFileNames(string searchPattern)
        {
            if (m_bDisposed)
                throw new ObjectDisposedException("StorageContainer");
            if (!Directory.Exists(m_path))
                return new string[0];
            string[] files = Directory.GetFiles(m_path, string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern, SearchOption.AllDirectories);
            List<string> names = new List<string>(files.Length);
            for (int i = 0; i < files.Length; i++)
                names.Add(Path.GetRelativePath(m_path, files[i]).Replace(Path.DirectorySeparatorChar, '/'));
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        public string[] GetFileNames()
        {
            return GetFileNames("*");
        }

        public void Dispose()
        {
            m_bDisposed = true;
        }
    }
}
