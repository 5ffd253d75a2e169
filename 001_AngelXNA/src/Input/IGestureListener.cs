/*
 * Down, motion and up events get one GestureManager.Touch; TouchGestureEvent gets an array. Each
 * returns bool.
 */
using AngelXNA.Input;
namespace AngelXNA.Input
{
	public interface IGestureListener
	{
		bool TouchGestureDownEvent(GestureManager.Touch touch);
		bool TouchGestureMotionEvent(GestureManager.Touch touch);
		bool TouchGestureUpEvent(GestureManager.Touch touch);

		bool TouchGestureEvent(GestureManager.Touch[] touches);
	}
}
