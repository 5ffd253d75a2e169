#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
#endregion

/* ***********************************************
 * namespace AngelXNA.UI
 * *********************************************** */
#region Namespace AngelXNA.UI
namespace AngelXNA.UI
{
    /* ***********************************************
     * public class TutorialData
     * *********************************************** */
    #region Class TutorialData
    public class TutorialData
    {
       
        /// <summary>
        /// Save data for the tutorial: IDs of tips completed for good, and pending messages, each
        /// stored as a hash and a count.
        /// </summary>
        public TutorialData()
        {
            CompletedTipIDs = new List<int>(32);
            PendingMessages = new List<MessageCount>(8);
        }

        public List<int> CompletedTipIDs { get; set; }

        public struct MessageCount
        {
            public int MsgHash;
            public int MsgCount;

            public MessageCount( int hash, int count )
            {
                MsgHash = hash;
                MsgCount = count;
            }
        }

        public List<MessageCount> PendingMessages { get; set; }
    }
    #endregion
   
    /* ***********************************************
     * public class TutorialTipManager
     * *********************************************** */
    #region Class TutorialTipManager
    public class TutorialTipManager
    {
        /// <summary>
        /// Category of the tips a level script registers for itself, so it can remove them all
        /// when it ends. It is apart from the general categories of TutorialTip.TTCategory.
        /// </summary>
        public const int CATEGORY_LEVEL_SCRIPT = 2;

        /// <summary>
        /// Categories of tips that tell the story.
        /// </summary>
        public static class PriorityCategory
        {
            public const int STORY = 3;
        }

        /// <summary>
        /// A single shared instance, created on first use of Instance.
        /// </summary>
        static private TutorialTipManager s_instance;
        private bool m_bEnabled;
        private bool m_bVisible;
        private List<TutorialTip> m_tips = new List<TutorialTip>();
        private float m_nextTimer = 0;
        private TutorialTip m_curTip = null;
        private TutorialData m_tipsCompleted;
        private float m_minDisplayTime = 1.5F;

        /// <summary>
        /// Sound to play when stepping through tutorial when a button press is required 
        /// </summary>
        public string SoundCue_MessageStart { get; set; }
        public string SoundCue_MessageStop { get; set; }
        public string SoundCue_ActionStart { get; set; }
        public string SoundCue_ActionStop { get; set; }

        /// <summary>
        /// Local wall-clock time, updated whenever a tip ends or is marked performed.
        /// </summary>
        private DateTime m_lastTipSeenTime = DateTime.Now;

        public delegate bool AllowNewTip();
        /// <summary>
        /// When this is set and returns false, no new tip is picked, but the current tip still runs
        /// its course.
        /// </summary>
        public AllowNewTip AllowNewTipFunc;


        public static TutorialTipManager Instance
        {
            get { if ( s_instance == null ) s_instance = new TutorialTipManager(); return s_instance; }
        }

        private TutorialTipManager()
        {
            m_tipsCompleted = new TutorialData();
        }

        public bool Enabled 
        {
            get { return m_bEnabled; }
            set 
            { 
                m_bEnabled = value;
                // Turning the manager off clears the current tip, unless that tip has
                // ClearWhenPaused turned off.
                if ( !m_bEnabled ) ClearTip( true ); 
            }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set 
            { 
                m_bVisible = value;
                if ( !m_bVisible ) ClearTip( true );
            }
        }

        public bool StartTipsDisabled { get; set; }

        /// <summary>
        /// The last time the user switched to a new tip
        /// </summary>
        public DateTime LastTipSeenTime { get { return m_lastTipSeenTime; } }

        public TutorialData TipsCompleted
        {
            get { return m_tipsCompleted; }
            set 
            {
                // Null does not replace the data. It empties the completed IDs and leaves pending
                // messages in place.
                if ( value != null )
                {
                    m_tipsCompleted = value;
                }
                else
                {
                    // empty it
                    m_tipsCompleted.CompletedTipIDs.Clear();
                }
            }
        }

        public float MinTipDisplayTime
        {
            get { return m_minDisplayTime;}
            set { m_minDisplayTime = value; }
        }

        public bool IsChangingTip
        {
            get { return m_nextTimer > 0; }
        }

        /// <summary>
        /// Background, tip and text draw in that order, as their draw orders rise from 1001 to
        /// 1003.
        /// </summary>
        public void PrepareLayers()
        {
            World.Instance.SetLayerDrawOrder( "TutorialTipBkgd", 1001 );
            World.Instance.SetLayerSort( "TutorialTipBkgd", false );  // all these have the same draw order (1001) so turn off sort so they draw in the order added

            World.Instance.SetLayerDrawOrder( "TutorialTip", 1002 );
            World.Instance.SetLayerSort( "TutorialTip", false );

            World.Instance.SetLayerDrawOrder( "TutorialTipText", 1003 );
            World.Instance.SetLayerSort( "TutorialTipText", false );
        }

        public void RegisterTip( TutorialTip tip, int category )
        {
            tip.Category = category;
            RegisterTip( tip );
        }

        /// <summary>
        /// Tips are checked in registration order, so earlier tips win when several are ready. Set
        /// TipsCompleted before registering, or saved completion is not applied.
        /// </summary>
        public void RegisterTip( TutorialTip tip )
        {
            if ( tip == null )
                return;

            m_tips.Add( tip );

            // if the ID is saved as complete, then set that now
            if ( tip.ShouldSaveCompleted && TipsCompleted.CompletedTipIDs.Contains( tip.GetID() ) )
            {
                tip.Complete = true;
            }
        }

        public void UnRegisterAll()
        {
            m_tips.Clear();
        }

        public bool Contains( Type tipClass )
        {
            if ( tipClass == null ) return false;
            for ( int i =0; i < m_tips.Count; i++ )
            {
                // Only an exact type match counts; subclasses of tipClass do not.
                if ( tipClass == m_tips[i].GetType() )
                {
                    return true;
                }
            }
            return false;
        }

        public void UnRegisterCategory( int category )
        {
            // The index only advances when nothing was removed, so adjacent matches are not
            // skipped.
            for ( int i = 0; i < m_tips.Count; )
            {
                if ( m_tips[i].Category == category )
                {
                    m_tips.RemoveAt( i );
                }
                else
                {
                    i++;
                }
            }

            if ( m_curTip != null && m_curTip.Category == category )
            {
                ClearTip( false );
            }
        }

        public bool IsTipActive()
        {
            return m_bEnabled && m_bVisible && m_curTip != null;
        }

        public TutorialTip GetActiveTip()
        {
            return m_curTip;
        }

        public void ClearTip()
        {
            ClearTip( false );
        }

        public void ClearTip( bool bCheckTipFlag )
        {
            if ( m_curTip != null )
            {
                // If flag for checking ClearWhenPaused is set (because we are setting Enabled or Visible to false)
                // and the current tip wishes to remain active when pausing, skip clearing the tip.
                if ( !(bCheckTipFlag && !m_curTip.ClearWhenPaused) )
                {
                    // Check to see if we should count clearing the tip as completing the tip
                    m_curTip.CheckPerformed();
                    // CheckPerformed must run first so that WasPerformed reflects the latest
                    // state.
                    if ( m_curTip.WasPerformed )
                    {
                        CompletedTip( m_curTip );
                        m_lastTipSeenTime = DateTime.Now;
                    }

                    m_nextTimer = 0;
                    m_curTip.Stop(); 
                    m_curTip = null; 
                }
            }
        }

        protected void CompletedTip( TutorialTip tip )
        {
            if ( tip == null )
                return;

            tip.Complete = true;

            // Each ID is stored once, and only for tips that opt into saving.
            if ( tip.ShouldSaveCompleted && !m_tipsCompleted.CompletedTipIDs.Contains( tip.GetID() ) )
            {
                m_tipsCompleted.CompletedTipIDs.Add( tip.GetID() );
            }
        }

        public void Reset()
        {
            // clear the tip
            ClearTip();

            // reset any tips so they can be re-played
            for ( int i = 0; i < m_tips.Count; i++ )
            {
                m_tips[i].Reset();
            }

            // got back before a mission was launched and played again
            // pending messages are typically launched when launching a mission, 
            // need to clear them here so they don't get launched in a new game
            if ( TipsCompleted != null && TipsCompleted.PendingMessages != null )
            {
                TipsCompleted.PendingMessages.Clear();
            }
        }

        public void Update( float dt )
        {
            if ( !m_bEnabled || !m_bVisible )
            {
                return;
            }

            // Wait until the current tip has been started after previous tip is hidden.
            if ( m_curTip != null && !m_curTip.HasBeenStarted)
            {
                // Not waiting to start, start it
                if (!StartTipsDisabled)
                {
                    m_curTip.Start();
                }
                return;
            }

            // This is the delay between tips; no new tip is chosen while it runs.
            if ( m_nextTimer > 0 )
            {
                m_nextTimer -= dt;
                return;
            }

            TutorialTip newTip = null;
            if ( AllowNewTipFunc == null || AllowNewTipFunc() )
            {
                // Picks the first eligible tip in registration order; the current tip is never
                // picked again.
                for ( int i = 0; i < m_tips.Count; i++ )
                {
                    TutorialTip t = m_tips[i];
                    if ( t.Triggerable && !t.Complete && t.HasPreRequisites() && t.CheckRequirements( dt ) && t != m_curTip )
                    {
                        newTip = t;
                        break;
                    }
                }
            }

            // we just ended a tip (for playing the right sound when we get a new tip)
            bool bEndedTip = false;

            // wait at least N seconds before waiting for an action
            if ( m_curTip != null )
            {
                m_curTip.DisplayTime += dt;

                // flow from "short" tip (message) to "long" tip (action):
                // force tip to clear with a delay rather than waiting for bare minimum
                // display time to elapse in the code block below
                bool bWasPerformed = m_curTip.WasPerformed;
                m_curTip.CheckPerformed();
                if ( m_curTip.WasPerformed && !bWasPerformed && m_curTip.PostPerformDisplayDuration > 0 )
                {
                    m_nextTimer = m_curTip.PostPerformDisplayDuration;                    
                    PlayStopSound( m_curTip );
                    m_lastTipSeenTime = DateTime.Now;
                }
                else // keep displaying current tip
                {
                    // The minimum display time is waived when the next tip needs no button press.
                    // With the default 1.5 s, a finished tip stays up that long unless an action
                    // tip is waiting.
                    bool bMinTime = m_curTip.DisplayTime > m_minDisplayTime || (newTip != null && !newTip.RequireButtonPress);
                    bool bTimeComplete = m_curTip.DisplayTimeComplete || m_curTip.WasPerformed;
                    bool bFailed = false;
                    // Failure is only checked for tips not yet done. A failed tip is not marked
                    // complete, so it can trigger again.
                    if ( !bTimeComplete && m_curTip.HasFailed() )
                    {
                        bFailed = true;
                    }

                    if ( (bMinTime && bTimeComplete) || bFailed )
                    {
                        m_curTip.Stop();
                        if ( !bFailed )
                        {
                            CompletedTip( m_curTip );

                            // if no other tip is coming we can play "stop" sound/voice (if we have a sound set for this tip)
                            if ( newTip == null && m_curTip.PostPerformDisplayDuration <= 0 )
                            {
                                PlayStopSound( m_curTip );
                            }
                        }

                        // if we have a new tip, wait a bit to push the new tip
                        if ( newTip != null )
                        {
                            // Without a waiting tip the timer stays at 0.
                            m_nextTimer = m_curTip.NextTipDelay;
                        }

                        m_curTip = null;
                        m_lastTipSeenTime = DateTime.Now;

                        bEndedTip = true;
                    }
                }
            }

            // if we don't have a tip but we have an event to trigger, do that here
            if ( m_curTip == null && newTip != null && m_nextTimer <= 0 )
            {
                if ( bEndedTip )
                {
                    // this flushes the layers so scrolling/fading/popping layers don't flicker during tip transitions
                    World.Instance.ProcessDeferredLayerChanges();
                }

                // play sound
                PlayStartSound( newTip );

                m_curTip = newTip;
                if ( !StartTipsDisabled )
                {
                    m_curTip.Start();
                }
            }
        }

        private void PlayStartSound( TutorialTip t )
        {
            if ( t == null || !t.PlaySound ) return;
            // Button-press tips use the message cues and other tips the action cues. Empty cue
            // names play nothing.
            if ( t.RequireButtonPress )
            {
                if ( !String.IsNullOrEmpty( SoundCue_MessageStart ) )
                    World.Instance.SoundManager.PlayInGameSound( SoundCue_MessageStart, this );
            }
            else
            {
                if ( !String.IsNullOrEmpty( SoundCue_ActionStart ) )
                    World.Instance.SoundManager.PlayInGameSound( SoundCue_ActionStart, this );
            }
        }

        private void PlayStopSound( TutorialTip t )
        {
            if ( t == null || !t.PlaySound ) return;
            if ( t.RequireButtonPress )
            {
                if ( !String.IsNullOrEmpty( SoundCue_MessageStop ) )
                    World.Instance.SoundManager.PlayInGameSound( SoundCue_MessageStop, this );
            }
            else
            {
                if ( !String.IsNullOrEmpty( SoundCue_ActionStop ) )
                    World.Instance.SoundManager.PlayInGameSound( SoundCue_ActionStop, this );
            }
        }
    }
    #endregion
}
#endregion
