/*
 * Runs a network session search on a background thread and reports the result through events.
 * Those events are raised on that thread, not on the caller's. Each pass waits until a profile is
 * signed in, calls NetworkSession.Find, and takes the first session the filter accepts. A match
 * raises OnSuccess and ends the search. A miss or an exception raises OnFailure, and the search
 * only continues if the handler sets ContinueSearch. Starting again stops and joins any running
 * search first. StopThread sets the stop flag and releases the shared results from the caller's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Infrastructure;

namespace AngelXNA.Net
{
    public class NetGameSearch
    {
        public class SearchSuccessEventArgs : EventArgs
        {
            public AvailableNetworkSession AvailableSession { get; internal set; }
        }

        /// <summary>
        /// ContinueSearch defaults to false, so a handler must set it to true to retry. SignInError
        /// is set only when Find threw.
        /// </summary>
        public class SearchFailedEventArgs : EventArgs
        {
            public bool ContinueSearch { get; set; }
            public bool SignInError { get; set; }
        }

        /// <summary>
        /// Returns true to accept a session. When no filter is given, the first session found is
        /// accepted.
        /// </summary>
        public delegate bool AvailNetSessionFilter(AvailableNetworkSession session);

        public delegate void SearchSuccessHandler(object sender, SearchSuccessEventArgs e);
        public delegate void SearchFailedHandler(object sender, SearchFailedEventArgs e);

        /// <summary>
        /// Created lazily on the first Instance access.
        /// </summary>
        private static NetGameSearch s_instance = null;

        Thread m_thread;
        /// <summary>
        /// Results of the latest Find. They are disposed before each new Find and in Cleanup.
        /// </summary>
        AvailableNetworkSessionCollection m_availSessions;
        
        NetworkSessionType m_sessionType;
        int m_maxLocalPlayers;
        IEnumerable<SignedInGamer> m_localGamers;
        NetworkSessionProperties m_sessionProperties;
        /// <summary>
        /// True from StartThread until the loop in Update exits.
        /// </summary>
        bool m_bStarted = false;
        bool m_bStop = false;
        /// <summary>
        /// Set by StopThread so that Update does not run Cleanup a second time when its loop ends.
        /// </summary>
        bool m_bCleanedUp = false;
        AvailNetSessionFilter m_filterDelegate = null;

        public static NetGameSearch Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new NetGameSearch();
                return s_instance;
            }
        }

        public event SearchSuccessHandler OnSuccess;
        public event SearchFailedHandler OnFailure;

        public bool IsActive { get { return m_bStarted; } }

        //Start a new standard game search
        public void StartThread(NetworkSessionType sessionType, int maxLocalPlayers, NetworkSessionProperties sessionProps, AvailNetSessionFilter filter)
        {
            // Waits for a previous search to end before reusing the fields. The current-thread
            // check avoids joining itself when this is called from an event handler on the search
            // thread.
            if (m_thread != null && m_thread.IsAlive && m_thread != Thread.CurrentThread)
            {
                m_bStop = true;
                m_thread.Join();
            }
            m_bStop = false;
            m_bStarted = true;
            m_availSessions = null;

            m_sessionType = sessionType;
            m_maxLocalPlayers = maxLocalPlayers;
            // A null gamer list makes Update use the Find overload that takes a local player
            // count.
            m_localGamers = null;
            m_sessionProperties = sessionProps;
            m_filterDelegate = filter;

            m_thread = new Thread(Update);
            m_thread.Name = "NetGameSearch";
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.Normal;
            m_thread.Start();
        }

        //Start a search for joining a game
        public void StartThread(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties sessionProps, AvailNetSessionFilter filter)
        {
            if (m_thread != null && m_thread.IsAlive && m_thread != Thread.CurrentThread)
            {
                m_bStop = true;
                m_thread.Join();
            }
            m_bStop = false;
            m_bStarted = true;
            m_availSessions = null;

            m_sessionType = sessionType;
            // A non-null gamer list selects the Find overload that takes specific gamers.
            m_localGamers = localGamers;
            m_sessionProperties = sessionProps;
            m_filterDelegate = filter;

            m_thread = new Thread(Update);
            m_thread.Name = "NetGameSearch";
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.Normal;
            m_thread.Start();
        }

        /// <summary>
        /// Does not wait for the thread. The loop stops at its next check of m_bStop.
        /// </summary>
        public void StopThread()
        {
            m_bStop = true;
            m_bCleanedUp = true;
            this.Cleanup();
        }

        private void Cleanup()
        {
            m_sessionProperties = null;
            m_localGamers = null;
            if (m_availSessions != null)
            {
                m_availSessions.Dispose();
                m_availSessions = null;
            }
        }

        private void Update()
        {
            while (!m_bStop)
            {
                bool bDone = false;

                // SystemLink only needs a local sign-in, while other session types need an online
                // sign-in. Until then the loop polls every 10 ms.
                if (m_sessionType == NetworkSessionType.SystemLink)
                {
			        if (World.Instance.NetGameManager.IsProfileSignedIn() == false)
			        {
                        Thread.Sleep(10);
                        continue;
                    }
                }
                else
                {
			        if (World.Instance.NetGameManager.IsProfileSignedInOnline() == false)
			        {
                        Thread.Sleep(10);
                        continue;
                    }
                }

                // Previous results are disposed before a fresh Find replaces them.
                if(m_availSessions != null)
                {
                    m_availSessions.Dispose();
                    m_availSessions = null;
                }

                try
                {
                    // Find blocks this background thread until the search completes.
                    if (m_localGamers != null)
                        m_availSessions = NetworkSession.Find(m_sessionType, m_localGamers, m_sessionProperties);
                    else
                        m_availSessions = NetworkSession.Find(m_sessionType, m_maxLocalPlayers, m_sessionProperties);

                    AvailableNetworkSession theSession = null;

                    for (int i = 0; i < m_availSessions.Count; ++i)
                    {
                        if (m_filterDelegate == null || m_filterDelegate(m_availSessions[i]))
                        {
                            theSession = m_availSessions[i];
                            break;
                        }
                    }

                    //if we didn't find a session call the failed event
                    if (theSession == null)
                    {
                        // With no failure handler, a miss ends the search.
                        if (OnFailure != null)
                        {
                            SearchFailedEventArgs args = new SearchFailedEventArgs();
                            OnFailure(this, args);
                            if (!args.ContinueSearch)
                            {
                                bDone = true;
                                break;
                            }
                        }
                        else
                        {
                            bDone = true;
                            break;
                        }
                    }
                    else
                    {
                        // A match always ends the search, whether or not anyone listens.
                        if (OnSuccess != null)
                        {
                            SearchSuccessEventArgs args = new SearchSuccessEventArgs();
                            args.AvailableSession = theSession;
                            OnSuccess(this, args);
                        }
                        bDone = true;
                        break;
                    }
                }
                catch
                {
                    // Any exception from Find or the filter is reported as a sign-in error. With
                    // no handler, ContinueSearch stays false and the search ends.
                    SearchFailedEventArgs args = new SearchFailedEventArgs();
                    args.SignInError = true;

                    if (OnFailure != null)
                        OnFailure(this, args);
                    if (!args.ContinueSearch)
                    {
                        bDone = true;
                        break;
                    }
                }

                // Pauses 10 ms before the next Find.
                if (!bDone)
                    Thread.Sleep(10);
                else
                    m_bStop = true;
            }

            // Resets the flags so the singleton can be started again and IsActive reads false.
            if(!m_bCleanedUp)
                Cleanup();
            m_bCleanedUp = false;
            m_bStarted = false;
        }
    }
}
