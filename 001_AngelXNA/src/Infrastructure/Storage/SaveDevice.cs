using System;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework.Storage;

namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// Save device on top of a StorageDevice: each call opens the named container, runs the file
    /// action on the file's stream and closes it again. Subclasses decide which StorageDevice
    /// is selected.
    /// </summary>
    public abstract class SaveDevice : IAsyncSaveDevice
    {
        protected StorageDevice m_storageDevice;

        private int m_pendingSaves;

        /// <summary>
        /// Raised when a device has been selected.
        /// </summary>
        public event EventHandler<EventArgs> DeviceSelected;

        /// <summary>
        /// Raised when selecting a device gave none.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;

        /// <summary>
        /// Raised after a selector-canceled or disconnected handler asked to prompt; tells whether
        /// the selector is shown again.
        /// </summary>
        public event EventHandler<SaveDevicePromptEventArgs> DeviceReselectPromptClosed;

        /// <summary>
        /// Raised when the selected device can no longer be reached.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        /// <summary>
        /// Raised on the worker thread when a SaveAsync finishes, with the error if it failed.
        /// </summary>
        public event SaveCompletedEventHandler SaveCompleted;

        public bool IsReady
        {
            get { return m_storageDevice != null && m_storageDevice.IsConnected; }
        }

        public long FreeSpace
        {
            get { return m_storageDevice != null ? m_storageDevice.FreeSpace : 0; }
        }

        public bool IsBusy
        {
            get { return m_pendingSaves > 0; }
        }

        /// <summary>
        /// Starts a StorageDevice selection for this device.
        /// </summary>
        protected abstract IAsyncResult BeginSelectDevice(AsyncCallback callback);

        /// <summary>
        /// The container path opened for a container name.
        /// </summary>
        protected virtual string GetContainerPath(string containerName)
        {
            return containerName;
        }

        /// <summary>
        /// Selects a device. A selection that gives no usable device raises DeviceSelectorCanceled;
        /// a handler answering Prompt or Force gets one more selection, announced through
        /// DeviceReselectPromptClosed.
        /// </summary>
        public void PromptForDevice()
        {
            StorageDevice device = StorageDevice.EndShowSelector(BeginSelectDevice(null));
            if (device != null && device.IsConnected)
            {
                m_storageDevice = device;
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
                return;
            }

            SaveDeviceEventArgs args = new SaveDeviceEventArgs();
            if (DeviceSelectorCanceled != null)
                DeviceSelectorCanceled(this, args);
            Reselect(args.Response);
        }

        private void Reselect(SaveDeviceEventResponse response)
        {
            if (response == SaveDeviceEventResponse.Nothing)
                return;

            SaveDevicePromptEventArgs promptArgs = new SaveDevicePromptEventArgs();
            promptArgs.ShowDeviceSelector = true;
            if (DeviceReselectPromptClosed != null)
                DeviceReselectPromptClosed(this, promptArgs);
            if (!promptArgs.ShowDeviceSelector)
                return;

            StorageDevice device = StorageDevice.EndShowSelector(BeginSelectDevice(null));
            if (device != null && device.IsConnected)
            {
                m_storageDevice = device;
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the container, raising DeviceDisconnected first when the device is gone.
        /// </summary>
        private StorageContainer OpenContainer(string containerName)
        {
            if (m_storageDevice == null || !m_storageDevice.IsConnected)
            {
                SaveDeviceEventArgs args = new SaveDeviceEventArgs();
                if (m_storageDevice != null && DeviceDisconnected != null)
                    DeviceDisconnected(this, args);
                m_storageDevice = null;
                Reselect(args.Response);
                if (m_storageDevice == null)
                    throw new InvalidOperationException("No save device is connected.");
            }

            StorageDevice device = m_storageDevice;
            return device.EndOpenContainer(device.BeginOpenContainer(GetContainerPath(containerName), null, null));
        }

        public void Save(string containerName, string fileName, FileAction saveAction, object userState)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                using (Stream stream = container.CreateFile(fileName))
                {
                    saveAction(stream, userState);
                }
            }
        }

        /// <summary>
        /// Saves on a worker thread; IsBusy stays true until it has finished.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction, object userState)
        {
            Interlocked.Increment(ref m_pendingSaves);
            AngelXNA.UI.SaveAsyncIcon.Instance.IsActive = true;
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                Exception error = null;
                try
                {
                    Save(containerName, fileName, saveAction, userState);
                }
                catch (Exception e)
                {
                    error = e;
                }

                if (Interlocked.Decrement(ref m_pendingSaves) == 0)
                    AngelXNA.UI.SaveAsyncIcon.Instance.IsActive = false;
                if (SaveCompleted != null)
                    SaveCompleted(this, new FileActionCompletedEventArgs(error, userState));
            });
        }

        public void Load(string containerName, string fileName, FileAction loadAction, object userState)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                {
                    loadAction(stream, userState);
                }
            }
        }

        public void Delete(string containerName, string fileName)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                if (container.FileExists(fileName))
                    container.DeleteFile(fileName);
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                return container.FileExists(fileName);
            }
        }

        public string[] GetFiles(string containerName)
        {
            return GetFiles(containerName, null);
        }

        public string[] GetFiles(string containerName, string pattern)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                return container.GetFileNames(pattern);
            }
        }

        /// <summary>
        /// Copies one file of the container to another name; the file action is not used.
        /// </summary>
        public void Copy(string containerName, string fromFileName, string toFileName, FileAction loadAction)
        {
            using (StorageContainer container = OpenContainer(containerName))
            {
                using (Stream from = container.OpenFile(fromFileName, FileMode.Open, FileAccess.Read))
                {
                    using (Stream to = container.CreateFile(toFileName))
                    {
                        from.CopyTo(to);
                    }
                }
            }
        }
    }
}
