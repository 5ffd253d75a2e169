/*
 * Two rotation directions: LeftRotate is zero and the default, RightRotate is one.
 */
namespace AngelXNA.Infrastructure
{
	public enum ScreenOrientation
	{
		LeftRotate,
		RightRotate
	}
}
