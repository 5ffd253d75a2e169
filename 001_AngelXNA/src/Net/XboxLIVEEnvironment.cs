/*
 * Sets the static Xbox LIVE endpoints. LoadEnvironment first assigns default services and
 * title-storage addresses. It then reads config.json from the app's install folder, and if that
 * file holds a non-empty "environment" string, it rebuilds both addresses with that value inserted
 * after the host prefix. Any exception during loading is caught, which leaves whatever values were
 * assigned before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Windows.ApplicationModel;
using Windows.Storage;

namespace AngelXNA.Net
{
    public static class XboxLIVEEnvironment
    {
        public static string ServicesURL { get; private set; }
        public static string ActiveServicesURL { get; private set; }
        public static string TitleStorageURL { get; private set; }
        public static string XSTSAudienceURL { get; private set; }

        [SecuritySafeCritical]
        public static void LoadEnvironment()
        {
            try
            {
                ServicesURL = "https://services.xboxlive.com";
                TitleStorageURL = "https://titlestorage.xboxlive.com";

                StorageFolder installFolder = Package.Current.InstalledLocation;
                // Each async step is blocked on with AsTask().Result, so the call waits
                // synchronously until the file is open.
                Windows.Storage.Streams.IRandomAccessStream stream = installFolder.GetFileAsync("config.json").AsTask().Result.OpenAsync(FileAccessMode.Read).AsTask().Result;
                Stream innnerStream = stream.AsStreamForRead();
                StreamReader reader = new StreamReader(innnerStream, Encoding.UTF8);

                String jsonString = reader.ReadToEnd();

                // Case-insensitive keys mean the lookup below also matches "Environment" or
                // "ENVIRONMENT".
                Dictionary<string, object> jsonObj = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                JSON.ReadObject(jsonString, jsonObj);
                object val = null;
                string env = null;
                // A missing key or a non-string value leaves env null, so the default addresses
                // stay.
                if (jsonObj.TryGetValue("environment", out val))
                    env = val as String;

                if (!String.IsNullOrEmpty(env))
                {
                    
                    // The value is spliced straight after the host prefix, so any separator it
                    // needs must come from the config itself.
                    ServicesURL = String.Format("https://services{0}.xboxlive.com", env);
                    TitleStorageURL = String.Format("https://titlestorage{0}.xboxlive.com", env);
                }
            }
            catch
            {

            }
            if (ServicesURL != null && ServicesURL.EndsWith("/"))
            {
                ServicesURL.Remove(ServicesURL.Length - 1, 1);
            }

            if (ActiveServicesURL != null && ActiveServicesURL.EndsWith("/"))
            {
                ActiveServicesURL.Remove(ActiveServicesURL.Length - 1, 1);
            }

            if (TitleStorageURL != null && TitleStorageURL.EndsWith("/"))
            {
                TitleStorageURL.Remove(TitleStorageURL.Length - 1, 1);
            }
        }
    }
}
