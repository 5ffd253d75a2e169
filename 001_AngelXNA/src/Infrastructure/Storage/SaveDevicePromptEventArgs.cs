/*
 * Event arguments with a flag saying whether to show the device selector.
 */
using System;

namespace AngelXNA.Infrastructure.Storage
{
    public sealed class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector { get; internal set; }
    }
}
