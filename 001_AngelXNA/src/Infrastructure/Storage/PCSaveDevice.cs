using System;
using System.IO;

using Microsoft.Xna.Framework.Storage;

namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// The one shared save device of the PC: containers are folders under the game's folder of
    /// the storage root. The device is selected as it is made, so it is ready at once.
    /// </summary>
    public class PCSaveDevice : SaveDevice
    {
        private readonly string m_gameName;

        public PCSaveDevice(string gameName)
        {
            m_gameName = gameName;
            PromptForDevice();
        }

        protected override IAsyncResult BeginSelectDevice(AsyncCallback callback)
        {
            return StorageDevice.BeginShowSelector(callback, null);
        }

        protected override string GetContainerPath(string containerName)
        {
            return string.IsNullOrEmpty(m_gameName) ? containerName : Path.Combine(m_gameName, containerName);
        }
    }
}
