/*
 * Event data carrying one screen-space position as a two-component vector.
 */
using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.UI
{
    public class UIPositionEventArgs : EventArgs
    {
        public Vector2 ScreenPosition { get; set; }
    }
}
