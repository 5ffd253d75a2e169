// Stands in for the Android host API (Xamarin.Android: Android.Util.Log, Android.OS.Environment,
// Android.App.Activity, Android.Content.Context, Android.Content.PM package info,
// Android.Net.ConnectivityManager) for the called members only. No Android runs here: logs go to
// standard error, external storage is the user's local application data folder, the package
// data comes from the entry assembly and the connectivity state from this machine's network.
using System;
using System.Reflection;

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            string line = "E/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        /// <summary>
        /// The user's local application data folder takes the place of the SD card.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Directory.GetCurrentDirectory();
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";

        /// <summary>
        /// The service registered under that name, or null.
        /// </summary>
        public virtual object GetSystemService(string name)
        {
            if (name == ConnectivityService)
                return new Android.Net.ConnectivityManager();
            return null;
        }

        public virtual PM.ApplicationInfo ApplicationInfo
        {
            get { return new PM.ApplicationInfo(PackageName); }
        }

        public virtual PM.PackageManager PackageManager
        {
            get { return new PM.PackageManager(); }
        }

        /// <summary>
        /// The entry assembly's name stands for the package name.
        /// </summary>
        public virtual string PackageName
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Name : "app";
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80,
    }

    public class ApplicationInfo
    {
        public ApplicationInfo(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; set; }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// The version code is the entry assembly's major version (1 if it has none).
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            Version v = entry != null ? entry.GetName().Version : null;
            PackageInfo info = new PackageInfo();
            info.PackageName = packageName;
            info.VersionCode = v != null && v.Major > 0 ? v.Major : 1;
            info.VersionName = v != null ? v.ToString() : "1.0";
            return info;
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }

    public class NetworkInfo
    {
        public enum State
        {
            Connecting,
            Connected,
            Suspended,
            Disconnecting,
            Disconnected,
            Unknown,
        }

        private readonly State m_state;

        internal NetworkInfo(State state)
        {
            m_state = state;
        }

        public State GetState()
        {
            return m_state;
        }
    }

    public class ConnectivityManager
    {
        /// <summary>
        /// Any network of this machine that is up counts as the Wi-Fi network; there is no
        /// mobile network.
        /// </summary>
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
        {
            if (networkType != ConnectivityType.Wifi)
                return null;
            bool bUp = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            return new NetworkInfo(bUp ? NetworkInfo.State.Connected : NetworkInfo.State.Disconnected);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; private set; }
    }
}

namespace Java.Lang
{
    public class Runtime
    {
        private static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return s_runtime;
        }

        /// <summary>
        /// Bytes the managed heap may still grow by before reaching the memory available to it.
        /// </summary>
        public long FreeMemory()
        {
            long available = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            long used = GC.GetTotalMemory(false);
            return System.Math.Max(0L, available - used);
        }
    }
}
