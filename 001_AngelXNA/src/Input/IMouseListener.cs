/*
 * Mouse callbacks given screen coordinates; button events also get an InputManager.MouseButton,
 * and the wheel event gets a scroll value and delta. Each returns bool.
 */
using Microsoft.Xna.Framework;

namespace AngelXNA.Input
{
	public interface IMouseListener
	{
		bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button);
		bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button);

		bool MouseMotionEvent(Vector2 screenCoordinates);
		bool MouseWheelEvent(int scrollValue, int delta);

		bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button);
	}
}
