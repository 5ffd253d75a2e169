/*
 * UI event delegate taking a sender and UIPositionEventArgs, returning nothing.
 */
using System;
using Microsoft.Xna.Framework;

namespace AngelXNA.UI
{
	public delegate void UIPosEventHandler(Object sender, UIPositionEventArgs e);
}
