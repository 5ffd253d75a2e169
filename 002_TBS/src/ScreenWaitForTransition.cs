using Microsoft.Xna.Framework;
using AngelXNA.UI;
using AngelXNA.Infrastructure;

namespace TBS
{
    /// <summary>
    /// ScreenWaitForTransition is a subclass of AngelXNA.UI.ScreenMenu.
    /// This class's job is to insure that screens in Skulls are proper portrayed during transition states.
    /// Specifically, most of the subscreens are displayed during the transition, but we don't want the selection list
    /// to show up until after the transition.  This class delays the start of the list until after the transition has completed.
    /// </summary>
    public class ScreenWaitForTransition : ScreenMenu
    {
        /// <summary>
        /// This is the LetterBoxedListBox that contains the buttons.
        /// </summary>
        protected LetterBoxedListBox m_options;
        
        /// <summary>
        /// This stores whether or not the transition has finished.
        /// </summary>
        protected bool m_bTransitionFinished;
        /// <summary>
        /// This stores the type of transition.
        /// </summary>
        protected TBSScreenMenu.MenuAnim m_menuAnim = TBSScreenMenu.MenuAnim.CreateGame;

        /// <summary>
        /// Starts the screen processing for a transition situation.
        /// </summary>
        /// <remarks>Also adds the appropriate background for the transition.</remarks>
        public override void Start()
        {
            // Reset on every Start so a reused screen waits for its new transition again.
            m_bTransitionFinished = false;

            base.Start();

            // The menu animation is chosen by m_menuAnim, which subclasses set before Start runs.
            TBSScreenMenu.Menu(m_menuAnim);
            TBSScreenMenu.AddBkgd();
        }

        /// <summary>
        /// Handles any update processing specific to waiting 
        /// for the transition to be over and potentially 
        /// changing the enable color of the buttons in the 
        /// list.  If the transition is over, calls the 
        /// ScreenMenu.Update().  Also, if the transition is 
        /// over, it will call UpdateAfterTransition(), a 
        /// virutal override available to subclasses.
        /// </summary>
        /// <param name="aTime">The time interval since the last update call.</param>
        public override void Update(GameTime aTime)
        {
            // First wait until the menu transition is done
            if(!m_bTransitionFinished)
            {
                // Until the transition ends, base.Update is skipped, so the option list receives
                // no updates or input.
                if(!TBSScreenMenu.IsInTransition())
                {
                    m_bTransitionFinished = true;
                    // Subclass setup runs before the fade so items it adds or enables get faded in
                    // too.
                    StartAfterTransition();
                    FadeInOptions();
                }
                // The frame that detects the end of the transition still skips the regular update;
                // normal updating starts on the next frame.
                return;
            }

            if (m_options != null)
            {
                // Update the fade-in on the buttons
                for (int i = 0; i < m_options.Items.Count; i++)
                    // assume that anything not enabled is disabled, dimmed out white
                    // and if it was made enabled, consider the color change completly optional
                    if ( (m_options.Items[i].InChangeColorTo()) 
                         && (!m_options.Items[i].Enabled)
                         )
                        m_options.Items[i].UpdateIntervals((float)aTime.ElapsedGameTime.TotalSeconds);
            }

            // get the rest of the stuff rolling
            base.Update(aTime);

            // Called only after the transition has finished and after the base update for this
            // frame.
            UpdateAfterTransition(aTime);
        }

        /// <summary>
        /// This virtual function is available to sub-classes for doing additional update processing after the transition has finished.
        /// </summary>
        /// <param name="aTime">The time interval since the last update call.</param>
        protected virtual void UpdateAfterTransition(GameTime aTime)
        { }

        private void FadeInOptions()
        {
            if (m_options == null)
                return;

            // Update the fade-in on the buttons
            for (int i = 0; i < m_options.Items.Count; i++)
            {
                // Each item fades to the colour it would normally show: disabled beats selected,
                // and selected beats unselected.
                Color destColor = m_options.Color_Unselected;
                // assume that anything not enabled is disabled, dimmed out white
                // and if it was made enabled, we need to color it normally so it can be seen
                if (!m_options.Items[i].Enabled)
                    destColor = m_options.Color_Disabled;
                else if (i == m_options.SelectedIndex)
                    destColor = m_options.Color_Selected;

                // Starting fully transparent makes every item fade in from invisible over 0.3
                // seconds.
                m_options.Items[i].Color = new Color(0, 0, 0, 0);
                m_options.Items[i].ChangeColorTo(destColor, .3f, true);
            }
        }

        /// <summary>
        /// Handles the ending of the Start, including removing the background image.
        /// </summary>
        public override void Stop()
        {
            // The base stops first, then the background added in Start is removed.
            base.Stop();

            TBSScreenMenu.RemoveBkgd();

            // The subclass stop hook runs only if StartAfterTransition ran, keeping the two hooks
            // paired.
            if (m_bTransitionFinished)
                StopHavingTransitioned();
        }

        /// <summary>
        /// This virtual function is available to sub-classes to do additional processing after it is sure that the transition has finished.
        /// </summary>
        protected virtual void StartAfterTransition()
        {}
        /// <summary>
        /// This virtual function is available to sub-classes to do some additional processing after the transition is finished and the the screen has stopped.
        /// </summary>
        protected virtual void StopHavingTransitioned()
        {}

    }
}
