using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    /// <summary>
    /// The pointer the player steers with the mouse. Menus ask it whether it is showing before
    /// they let the mouse move their highlight. The game's own cursor derives from it and takes
    /// over Instance when it is created.
    /// </summary>
    public class MouseCursor
    {
        private static MouseCursor s_instance;
        public static MouseCursor Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new MouseCursor();
                return s_instance;
            }
        }

        private bool m_bVisible = true;

        protected MouseCursor()
        {
            s_instance = this;
        }

        /// <summary>
        /// Shows or hides the system pointer over the game window.
        /// </summary>
        public virtual bool Visible
        {
            get { return m_bVisible; }
            set
            {
                m_bVisible = value;
                Game game = World.Instance.Game;
                if (game != null)
                    game.IsMouseVisible = value;
            }
        }
    }
}
