/*
 * Event data whose settable Cancel flag lets handlers signal cancellation.
 */
using System;

namespace AngelXNA.UI
{
    public class UICancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
