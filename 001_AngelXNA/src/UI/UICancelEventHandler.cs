/*
 * UI event delegate taking a sender and UICancelEventArgs, returning nothing.
 */
using System;

namespace AngelXNA.UI
{
    public delegate void UICancelEventHandler(Object sender, UICancelEventArgs e);
}
