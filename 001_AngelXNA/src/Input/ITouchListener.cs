/*
 * Touch callbacks keyed by an int id with screen coordinates, a two-point gesture callback with
 * positions and deltas, and TouchReset, which returns nothing.
 */
using Microsoft.Xna.Framework;

namespace AngelXNA.Input
{
	public interface ITouchListener
	{
		bool TouchDownEvent(int id, Vector2 screenCoordinates);
		bool TouchUpEvent(int id, Vector2 screenCoordinates);
		bool TouchMotionEvent(int id, Vector2 screenCoordinates);

		bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2);

		void TouchReset();
	}
}
