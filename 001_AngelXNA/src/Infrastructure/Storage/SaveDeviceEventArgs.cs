using System;

namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// Passed to a save device's selector-canceled and disconnected events. A handler sets
    /// Response to tell the device what to do next.
    /// </summary>
    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }
}
