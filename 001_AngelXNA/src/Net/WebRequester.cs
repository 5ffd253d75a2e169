using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using Microsoft.Xna.Framework.GamerServices;

using AngelXNA.Infrastructure.Logging;

namespace AngelXNA.Net
{
    /// <summary>
    /// Runs HTTP requests against the online services. The network part runs on a worker thread;
    /// finished requests are handed back on the game thread in Update, where the response callback
    /// reads the answer and completes the request, which calls the caller's callback.
    /// </summary>
    public class WebRequester
    {
        /// <summary>
        /// Which service a request goes to; it picks the headers SetupWebRequest adds.
        /// </summary>
        public enum Destinations
        {
            LiveServices
        }

        [Flags]
        public enum RequestFlags
        {
            None = 0,
            /// <summary>
            /// The request is left to finish when the others are closed (sign out, exit).
            /// </summary>
            CompleteOnExit = 1
        }

        public delegate void UserParamCallback<T>(T param);
        public delegate void ResponseCallback(Request req);

        /// <summary>
        /// One request in flight. Complete hands the result to the caller's callback once.
        /// </summary>
        public abstract class Request
        {
            public HttpWebRequest m_httpRequest;
            public HttpWebResponse m_httpResponse;
            public byte[] m_data;
            public ResponseCallback m_responseCallback;
            public RequestFlags m_flags;
            public Exception m_error;

            private int m_completed;

            public bool IsCompleted
            {
                get { return m_completed != 0; }
            }

            public Stream GetResponseStream()
            {
                if (m_httpResponse == null)
                    throw new InvalidOperationException("The request has no response.", m_error);
                return m_httpResponse.GetResponseStream();
            }

            public void Complete(object result)
            {
                if (Interlocked.Exchange(ref m_completed, 1) != 0)
                    return;
                try
                {
                    OnComplete(result);
                }
                finally
                {
                    if (m_httpResponse != null)
                        m_httpResponse.Close();
                }
            }

            /// <summary>
            /// Marks the request done without calling back.
            /// </summary>
            internal void Abandon()
            {
                Interlocked.Exchange(ref m_completed, 1);
            }

            protected abstract void OnComplete(object result);
        }

        /// <summary>
        /// A request carrying a value of the caller's (m_param) and the callback that gets the
        /// result; a null result reaches the callback as default(T).
        /// </summary>
        public class RequestParamCallback<T> : Request
        {
            public T m_param;
            public UserParamCallback<T> m_userCallback;

            protected override void OnComplete(object result)
            {
                if (m_userCallback != null)
                    m_userCallback(result == null ? default(T) : (T)result);
            }
        }

        private static string s_applicationId;
        private static string s_restApiKey;
        private static readonly WebRequester s_instance = new WebRequester();

        private readonly List<Request> m_pending = new List<Request>();
        private readonly Queue<Request> m_finished = new Queue<Request>();

        public static WebRequester Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Application id sent to the services; TBS_PARSE_APP_ID in the environment, else "TBS".
        /// </summary>
        public static string ApplicationId
        {
            get
            {
                if (s_applicationId == null)
                    s_applicationId = Environment.GetEnvironmentVariable("TBS_PARSE_APP_ID") ?? "TBS";
                return s_applicationId;
            }
            set { s_applicationId = value; }
        }

        /// <summary>
        /// REST key sent to the services; TBS_PARSE_REST_KEY in the environment, else none.
        /// </summary>
        public static string RestApiKey
        {
            get
            {
                if (s_restApiKey == null)
                    s_restApiKey = Environment.GetEnvironmentVariable("TBS_PARSE_REST_KEY") ?? "";
                return s_restApiKey;
            }
            set { s_restApiKey = value; }
        }

        private int m_storageRequests;

        /// <summary>
        /// True while a background request of the cloud save device is under way.
        /// </summary>
        public bool IsProcessingStorageRequest
        {
            get { return m_storageRequests > 0; }
        }

        internal void StorageRequestStarted()
        {
            Interlocked.Increment(ref m_storageRequests);
        }

        internal void StorageRequestEnded()
        {
            Interlocked.Decrement(ref m_storageRequests);
        }

        /// <summary>
        /// True while a request has not been completed yet.
        /// </summary>
        public bool HasPendingRequests
        {
            get
            {
                lock (m_pending)
                {
                    return m_pending.Count > 0;
                }
            }
        }

        /// <summary>
        /// Sets the method, the JSON content type, the length of the body and the service's
        /// headers, with the signed-in user's session token when there is one.
        /// </summary>
        public static void SetupWebRequest(Destinations destination, HttpWebRequest request, Gamer gamer, string method, byte[] data)
        {
            request.Method = method;
            request.ContentType = "application/json";
            request.Accept = "application/json";
            if (data != null)
                request.ContentLength = data.Length;

            switch (destination)
            {
                case Destinations.LiveServices:
                    request.Headers["X-Parse-Application-Id"] = ApplicationId;
                    if (!string.IsNullOrEmpty(RestApiKey))
                        request.Headers["X-Parse-REST-API-Key"] = RestApiKey;
                    if (!string.IsNullOrEmpty(NetAsyncGameManager.ParseSessionToken))
                        request.Headers["X-Parse-Session-Token"] = NetAsyncGameManager.ParseSessionToken;
                    break;
            }
        }

        /// <summary>
        /// Logs the exception and returns the service's error text: the body of the error
        /// response when there is one (the service answers errors in JSON), else the message.
        /// </summary>
        public static string LogException(Exception e)
        {
            if (e == null)
                return "";

            string text = e.Message;
            WebException we = e as WebException;
            if (we != null && we.Response != null)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(we.Response.GetResponseStream()))
                    {
                        string body = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(body))
                            text = body;
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                Log.Instance.Log("[Web] " + e.GetType().Name + ": " + e.Message + (text != e.Message ? " " + text : ""));
            }
            catch (Exception)
            {
            }
            return text;
        }

        public void ServiceRequest<T>(Gamer gamer, string url, string method, byte[] data)
        {
            ServiceRequest<T>(gamer, url, method, data, null, null, default(T), RequestFlags.None);
        }

        public void ServiceRequest<T>(Gamer gamer, string url, string method, byte[] data,
            ResponseCallback responseCallback, UserParamCallback<T> userCallback)
        {
            ServiceRequest<T>(gamer, url, method, data, responseCallback, userCallback, default(T), RequestFlags.None);
        }

        /// <summary>
        /// Starts the request. Once it has finished, Update calls responseCallback on the game
        /// thread, which reads the response and calls Complete; a request that failed, or has no
        /// response callback, is completed with null.
        /// </summary>
        public void ServiceRequest<T>(Gamer gamer, string url, string method, byte[] data,
            ResponseCallback responseCallback, UserParamCallback<T> userCallback, T param, RequestFlags flags)
        {
            RequestParamCallback<T> req = new RequestParamCallback<T>();
            req.m_httpRequest = (HttpWebRequest)WebRequest.Create(url);
            req.m_data = data;
            req.m_responseCallback = responseCallback;
            req.m_userCallback = userCallback;
            req.m_param = param;
            req.m_flags = flags;
            SetupWebRequest(Destinations.LiveServices, req.m_httpRequest, gamer, method, data);

            lock (m_pending)
            {
                m_pending.Add(req);
            }
            ThreadPool.QueueUserWorkItem(Run, req);
        }

        private void Run(object o)
        {
            Request req = (Request)o;
            try
            {
                if (req.m_data != null)
                {
                    using (Stream s = req.m_httpRequest.GetRequestStream())
                    {
                        s.Write(req.m_data, 0, req.m_data.Length);
                    }
                }
                req.m_httpResponse = (HttpWebResponse)req.m_httpRequest.GetResponse();
            }
            catch (Exception e)
            {
                req.m_error = e;
            }

            lock (m_finished)
            {
                m_finished.Enqueue(req);
            }
        }

        /// <summary>
        /// Hands finished requests to their response callbacks; called once a frame.
        /// </summary>
        public void Update(float dt)
        {
            while (true)
            {
                Request req;
                lock (m_finished)
                {
                    if (m_finished.Count == 0)
                        break;
                    req = m_finished.Dequeue();
                }

                try
                {
                    if (req.IsCompleted)
                        continue;
                    if (req.m_error != null)
                    {
                        LogException(req.m_error);
                        req.Complete(null);
                    }
                    else if (req.m_responseCallback != null)
                    {
                        req.m_responseCallback(req);
                    }
                }
                catch (Exception e)
                {
                    LogException(e);
                }
                finally
                {
                    req.Complete(null);
                    lock (m_pending)
                    {
                        m_pending.Remove(req);
                    }
                }
            }
        }

        /// <summary>
        /// Abandons the requests in flight; their callbacks are not called. Requests flagged
        /// CompleteOnExit are left to finish unless bIncludeCompleteOnExit is set.
        /// </summary>
        public void CloseAll(bool bIncludeCompleteOnExit)
        {
            List<Request> closing = new List<Request>();
            lock (m_pending)
            {
                for (int i = 0; i < m_pending.Count; i++)
                {
                    if (bIncludeCompleteOnExit || (m_pending[i].m_flags & RequestFlags.CompleteOnExit) == 0)
                        closing.Add(m_pending[i]);
                }
                for (int i = 0; i < closing.Count; i++)
                    m_pending.Remove(closing[i]);
            }

            for (int i = 0; i < closing.Count; i++)
            {
                closing[i].Abandon();
                try
                {
                    closing[i].m_httpRequest.Abort();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
