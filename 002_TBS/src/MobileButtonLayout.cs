using Microsoft.Xna.Framework;

using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// Where the on-screen buttons of a battle sit. The action buttons stack up from the
    /// bottom corner by row and column; the pause/end turn pair sits in the top corner on the
    /// same side; the info and chat buttons in the top corner of the other side.
    /// </summary>
    public static class MobileButtonLayout
    {
        public static float ColumnX(int col)
        {
            return MobileButton.OFFSET_X + MobileButton.BTN_SIZE / 2 + col * MobileButton.OFFSET_WIDTH;
        }

        /// <summary>
        /// Offset from the bottom right corner.
        /// </summary>
        public static Vector2 Bottom(int row, int col)
        {
            return new Vector2(-ColumnX(col), -(MobileButton.OFFSET_Y + row * MobileButton.OFFSET_HEIGHT));
        }

        /// <summary>
        /// Offset from the top right corner.
        /// </summary>
        public static Vector2 Top(int col)
        {
            return new Vector2(-ColumnX(col), MobileButton.OFFSET_Y);
        }

        /// <summary>
        /// Offset from the middle of the left edge to the top row.
        /// </summary>
        public static Vector2 TopOfLeftEdge(int col)
        {
            float halfHeight = World.Instance.Camera.WindowHeight * 0.5f;
            return new Vector2(ColumnX(col), -halfHeight + MobileButton.OFFSET_Y);
        }

        /// <summary>
        /// The battle screen, when it is the current screen.
        /// </summary>
        public static ScreenPlayLevel CurrentLevel
        {
            get { return World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel; }
        }
    }
}
