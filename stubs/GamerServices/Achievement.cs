// Stands in for Microsoft.Xna.Framework.GamerServices.Achievement and AchievementCollection
// (XNA 4 gamer services), plus the IAsyncResult the stand-in's Begin/End calls hand out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Achievement
    {
        internal Achievement(string key, bool bEarned)
        {
            Key = key;
            // In this stub, Name repeats the key, whereas XNA's Achievement gives the title's
            // display name for it; GamerScore is never set here and stays 0.
            Name = key;
            IsEarned = bEarned;
        }

        public string Key { get; private set; }
        public string Name { get; private set; }
        public bool IsEarned { get; private set; }
        public int GamerScore { get; private set; }
    }

    public class AchievementCollection : ReadOnlyCollection<Achievement>
    {
        internal AchievementCollection(IList<Achievement> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// An operation that completed when it began; the callback runs before Begin returns.
    /// </summary>
    internal class GamerServicesAsyncResult : IAsyncResult
    {
        private readonly object m_result;
        private ManualResetEvent m_waitHandle;
        private bool m_bEnded;

        private GamerServicesAsyncResult(object result, object state)
        {
            m_result = result;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (m_waitHandle == null)
                    m_waitHandle = new ManualResetEvent(true);
                return m_waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        public static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            GamerServicesAsyncResult ar = new GamerServicesAsyncResult(result, state);
            if (callback != null)
                callback(ar);
            return ar;
        }

        public static object End(IAsyncResult result)
        {
            GamerServicesAsyncResult ar = result as GamerServicesAsyncResult;
            if (ar == null)
                throw new ArgumentException("The IAsyncResult did not come from gamer services.", "result");
            if (ar.m_bEnded)
                throw new InvalidOperationException("End was already called for this IAsyncResult.");
            ar.m_bEnded = true;
            return ar.m_result;
        }
    }
}
