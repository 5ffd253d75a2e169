/*
 * Persists option objects as XML through the game's save device, under the game manager's save
 * path. TBSOptionsStorage.Save and Load wrap an XmlSerializer in the device's stream callbacks,
 * and both return without doing anything when no save device is available. TBSOptionsLocalDevice
 * keeps one lazily created instance, and that instance is what gets serialized. Its Load replaces
 * the instance only when a readable file exists, then always calls Apply, which pushes the two
 * volumes onto five sound categories.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;

namespace TBS
{
    /// <summary>
    /// Writes and reads an options object as XML in a file of the save device.
    /// </summary>
    public static class TBSOptionsStorage
    {
        public static void Write<T>(Stream stream, T options)
        {
            // XmlSerializer writes public instance fields and properties, so a
            // TBSOptionsLocalDevice file holds MusicVolume, SFXVolume and LanguageCodeOverride but
            // not the static instance.
            new XmlSerializer(typeof(T)).Serialize(stream, options);
        }

        public static T Read<T>(Stream stream) where T : class
        {
            return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
        }

        public static void Save<T>(string fileName, T options)
        {
            ISaveDevice device = TBSGameManager.GetSaveDevice();
            // A null options object is not written, so any existing file keeps its contents.
            if (device == null || options == null)
                return;
            device.Save(World.Instance.GameManager.SavePath, fileName, delegate(Stream stream, object userData)
            {
                Write(stream, options);
            }, null);
        }

        /// <summary>
        /// The stored options, or null when there are none or they cannot be read.
        /// </summary>
        public static T Load<T>(string fileName) where T : class
        {
            ISaveDevice device = TBSGameManager.GetSaveDevice();
            if (device == null || !device.FileExists(World.Instance.GameManager.SavePath, fileName))
                return null;
            // result is set only inside the callback; if the device has not run it by the time
            // Load returns, the caller gets null.
            T result = null;
            device.Load(World.Instance.GameManager.SavePath, fileName, delegate(Stream stream, object userData)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException,
                // which is treated as no stored options; any other exception propagates to the
                // caller.
                try
                {
                    result = Read<T>(stream);
                }
                catch (InvalidOperationException)
                {
                    result = null;
                }
            }, null);
            return result;
        }
    }

    /// <summary>
    /// Options of this device: volumes and language.
    /// </summary>
    public class TBSOptionsLocalDevice
    {
        public const string FILE_NAME = "options_device.xml";

        private static TBSOptionsLocalDevice s_instance;

        public static TBSOptionsLocalDevice Instance
        {
            get
            {
                // The first access creates defaults: both volumes at 1.0 and no language override.
                if (s_instance == null)
                    s_instance = new TBSOptionsLocalDevice();
                return s_instance;
            }
            set { s_instance = value; }
        }

        public float MusicVolume = 1.0f;
        public float SFXVolume = 1.0f;

        /// <summary>
        /// Language chosen in the settings; null follows the system language.
        /// </summary>
        public string LanguageCodeOverride;

        public static void Save()
        {
            TBSOptionsStorage.Save(FILE_NAME, Instance);
        }

        public static void Load()
        {
            TBSOptionsLocalDevice loaded = TBSOptionsStorage.Load<TBSOptionsLocalDevice>(FILE_NAME);
            // A missing or unreadable file keeps the current instance, and its values are still
            // applied.
            if (loaded != null)
                s_instance = loaded;
            Apply();
        }

        /// <summary>
        /// Applies the volumes to the sound manager.
        /// </summary>
        public static void Apply()
        {
            // Without a sound manager nothing is set, so the volumes take effect only on a later
            // call.
            if (World.Instance.SoundManager == null)
                return;
            // The music volume drives the Music and Ambient categories, and the SFX volume drives
            // Default, Dialogue and Menu.
            World.Instance.SoundManager.SetVolume("Music", Instance.MusicVolume);
            World.Instance.SoundManager.SetVolume("Ambient", Instance.MusicVolume);
            World.Instance.SoundManager.SetVolume("Default", Instance.SFXVolume);
            World.Instance.SoundManager.SetVolume("Dialogue", Instance.SFXVolume);
            World.Instance.SoundManager.SetVolume("Menu", Instance.SFXVolume);
        }
    }
}
