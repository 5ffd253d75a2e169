/*
 * Signs a player in to a Parse REST backend and keeps turn-based game sessions, invites, chat
 * messages and profiles in step with it. Static entry points for sign-in, account creation and
 * password reset find the manager through World.Instance.GameManager and run raw HttpWebRequest
 * Begin/End chains. Their callbacks store the user id, name and session token in static fields and
 * raise static events. The instance session methods instead give a URL and JSON body to
 * WebRequester.Instance.ServiceRequest, naming a response callback that parses the reply and
 * completes the request. Request bodies are built in the shared m_jsonStrBuilder and replies
 * parsed into the shared m_jsonResults, each under its own lock. A status value moves between
 * waiting for sign-in, connecting, connected and failed, driven by the login callbacks, the gamer
 * sign-in and sign-out events, and Update, which pumps WebRequester and runs the retry countdown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using ManagedSteam;
using System.IO;
using System.Net;
using System.Net.Mail;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.Infrastructure.Console;
using Microsoft.Xna.Framework.Net;

namespace AngelXNA.Net
{
    /// <summary>
    /// Adds an asynchronous, server-backed layer on top of NetGameManager: a connection status
    /// (m_titleInitStatus), a cache of session objects and a username-to-object-id cache, all
    /// filled from JSON replies. The static methods reach the instance by casting
    /// World.Instance.GameManager. If that manager is some other type, the 'as' casts give null and
    /// the first member access throws NullReferenceException, while ParseSignOut's direct cast
    /// throws InvalidCastException. So an instance of this class must be installed as the world's
    /// game manager before any static call.
    /// </summary>
    public class NetAsyncGameManager : NetGameManager
    {
        public const int GiveUpDuration = 5000;
        public const int TitleID = 0;
        public const string GroupIDString = "";

        /// <summary>
        /// Builder for request URLs that carry a query string. The static sign-in path and the
        /// instance query methods all reuse it without a lock, so each user clears it with
        /// Remove(0, Length) before appending.
        /// </summary>
        StringBuilder m_httpParams = new StringBuilder();

        /// <summary>
        /// Failure handlers receive the Status of the failing WebException, or UnknownError when
        /// the exception was of another kind. They also receive the numeric "code" read from the
        /// error text, or -1 when no code could be read from it.
        /// </summary>
        public delegate void ParseUserRequestFailedEvent(WebExceptionStatus status, int parseErrorCode);
        /// <summary>
        /// These events are static, so subscriptions belong to the type rather than to one manager.
        /// They are raised from the completion callbacks of the asynchronous HTTP calls, not from
        /// Update, so a handler runs on whichever thread finishes the request.
        /// </summary>
        public static event ParseUserRequestSuccessEvent ParseSignedIn;
        public static event ParseUserRequestSuccessEvent ParseSignedOut;
        public static event ParseUserRequestFailedEvent ParseSignInFailed;
        public static event ParseUserRequestFailedEvent ParseResetPasswordFailed;
        public static event ParseUserRequestSuccessEvent ParseResetPasswordSuccess;
        public static event ParseUserRequestFailedEvent ParseUpdateChannelsFailed;
        public static event ParseUserRequestFailedEvent ParseBroadcastChannelsFailed;
        public static event ParseUserRequestSuccessEvent ParseUserCreated;
        public delegate void ParseUserRequestSuccessEvent();

        /// <summary>
        /// Backslashes are doubled first and quotes escaped second. With the order reversed, the
        /// backslash added before each quote would itself be doubled. Example: the input say "hi"
        /// becomes say \"hi\", and a lone \ becomes \\. Null or empty input comes back as it is,
        /// and StringBuilder.Append(null) then appends nothing.
        /// </summary>
        static string EscapeJsonString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Stores the name at once, so IsParseSigningIn turns true while the request is in flight.
        /// Then builds a GET login URL with both values in the query string, starts the request,
        /// and leaves the reply to LoginResponseCallback. That callback either fills the id and
        /// token or empties all three identity fields.
        /// </summary>
        public static void ParseSignIn(string user, string pswd)
        {
            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            ParseUserName = user;
            // Clearing is needed because the builder still holds the last URL built by any other
            // method.
            mgr.m_httpParams.Remove(0, mgr.m_httpParams.Length);
            mgr.m_httpParams.Append(mgr.m_httpLoginUserUrl);
            mgr.m_httpParams.Append("?username=");
            // Uri.EscapeDataString percent-encodes reserved characters, so a password such as
            // a&b=c stays one query value instead of splitting into extra fields. A null argument
            // is sent as an empty value.
            mgr.m_httpParams.Append(Uri.EscapeDataString(user ?? ""));
            mgr.m_httpParams.Append("&password=");
            mgr.m_httpParams.Append(Uri.EscapeDataString(pswd ?? ""));

            // No request body is passed to SetupWebRequest because login is a GET carrying
            // everything in the URL.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(mgr.m_httpParams.ToString());
            WebRequester.SetupWebRequest(WebRequester.Destinations.LiveServices, request, World.Instance.GameManager.GetFirstSignedInGamer(), "GET", null);
            // The request itself travels as AsyncState so the callback can call EndGetResponse on
            // the same object.
            request.BeginGetResponse(new AsyncCallback(mgr.LoginResponseCallback), request);
            // From here IsConnectingToAsyncServer reports true until LoginResponseCallback sets
            // Connected or ConnectFailed.
            mgr.m_titleInitStatus = TitleInitStatus.Connecting;
        }

        /// <summary>
        /// Request bodies kept on the instance between starting a POST and its request-stream
        /// callback. BeginGetRequestStream passes only the request object along, so the callback
        /// reads the bytes from these fields.
        /// </summary>
        byte[] m_createUserBuf = null;
        byte[] m_addChannelsBuf = null;
        byte[] m_broadcastChannelsBuf = null;

        /// <summary>
        /// Builds a JSON body with username, password and email, plus the numeric Steam ID when
        /// Steam is running with a user, and POSTs it to the users endpoint. The body is written in
        /// OnCreateUserRequestStream. The reply goes to CreateResponseCallback, which treats it as
        /// a login reply. Example: user ann, password x, email m gives
        /// {"username":"ann","password":"x","email":"m"} with no steamId field when Steam is
        /// absent.
        /// </summary>
        public static void ParseCreateUser(string user, string pswd, string email)
        {
            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            ParseUserName = user;
            mgr.m_createUserBuf = null;
            // Other request methods fill the same builder from other threads, so it is locked. The
            // UTF-8 bytes are taken before the lock is released, and only those bytes leave the
            // lock.
            lock (mgr.m_jsonStrBuilder)
            {
                mgr.m_jsonStrBuilder.Remove(0, mgr.m_jsonStrBuilder.Length);
                mgr.m_jsonStrBuilder.Append("{\"username\":\"");
                mgr.m_jsonStrBuilder.Append(EscapeJsonString(user));
                mgr.m_jsonStrBuilder.Append("\",\"password\":\"");
                mgr.m_jsonStrBuilder.Append(EscapeJsonString(pswd));
                mgr.m_jsonStrBuilder.Append("\",\"email\":\"");
                mgr.m_jsonStrBuilder.Append(EscapeJsonString(email));
                mgr.m_jsonStrBuilder.Append("\"");
                // The steamId goes in as a bare number, not a quoted string. ConfirmUserBySteamId
                // queries it with an unquoted number in the same way.
                if (Steam.Instance != null && Steam.Instance.User != null)
                {
                    var id = Steam.Instance.User.GetSteamID();
                    mgr.m_jsonStrBuilder.Append(",\"steamId\":");
                    mgr.m_jsonStrBuilder.Append(Steam.Instance.User.GetSteamID().AsUInt64);
                }
                mgr.m_jsonStrBuilder.Append("}");
                // The body length sent is the UTF-8 byte count, which can exceed the character
                // count for non-ASCII names.
                mgr.m_createUserBuf = Encoding.UTF8.GetBytes(mgr.m_jsonStrBuilder.ToString());
            }

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(mgr.m_httpCreateUserUrl);
            WebRequester.SetupWebRequest(WebRequester.Destinations.LiveServices, request, World.Instance.GameManager.GetFirstSignedInGamer(), "POST", mgr.m_createUserBuf);
            // A POST body has to be written to the request stream before the response is
            // requested, which is why this call is followed by BeginGetResponse in the stream
            // callback.
            request.BeginGetRequestStream(new AsyncCallback(mgr.OnCreateUserRequestStream), request);
            mgr.m_titleInitStatus = TitleInitStatus.Connecting;
        }

        public static void ParseSetChannels(bool useName)
        {
        }
        void OnAddChannels(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                Stream reqStrm = request.EndGetRequestStream(ar);

                reqStrm.Write(m_addChannelsBuf, 0, m_addChannelsBuf.Length);
                reqStrm.Flush();
                reqStrm.Close();

                request.BeginGetResponse(new AsyncCallback(ParseAddChannelResponseCallback), request);
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                int code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        void ParseAddChannelResponseCallback(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = request.EndGetResponse(result) as HttpWebResponse;
                var strm = response.GetResponseStream();

                lock (m_jsonResults)
                {
                    ReadJSonResults(strm);

                    if (m_jsonResults.ContainsKey("objectId"))
                    {
                        mInstallationID = m_jsonResults["objectId"] as string;
                    }
                }
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                int code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        public static void ParseBroadcastToChannel(string username, string message, AsyncGameSession session)
        {
        }
        private void OnBroadcastChannels(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                Stream reqStrm = request.EndGetRequestStream(ar);

                reqStrm.Write(m_broadcastChannelsBuf, 0, m_broadcastChannelsBuf.Length);
                reqStrm.Flush();
                reqStrm.Close();

                request.BeginGetResponse(new AsyncCallback(ParseBroadcastChannelResponseCallback), request);
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);
                var webEx = e as System.Net.WebException;
                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }

                if (ParseBroadcastChannelsFailed != null)
                    ParseBroadcastChannelsFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
        }

        void ParseBroadcastChannelResponseCallback(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = request.EndGetResponse(result) as HttpWebResponse;
                var strm = response.GetResponseStream();

                lock (m_jsonResults)
                {
                    ReadJSonResults(strm);
                }
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);
                var webEx = e as System.Net.WebException;
                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }

                if (ParseUpdateChannelsFailed != null)
                    ParseUpdateChannelsFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
        }
        /// <summary>
        /// Second step of account creation: writes the body that ParseCreateUser prepared, closes
        /// the stream and asks for the response. If this step throws, the user is treated as not
        /// signed in. All three identity fields are emptied, and status becomes ConnectFailed so
        /// Update starts its retry countdown. The error is reported through ParseSignInFailed, the
        /// same event a failed login raises.
        /// </summary>
        void OnCreateUserRequestStream(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                Stream reqStrm = request.EndGetRequestStream(ar);

                // Closing the stream ends the body; the response can only be requested after that.
                reqStrm.Write(m_createUserBuf, 0, m_createUserBuf.Length);
                reqStrm.Flush();
                reqStrm.Close();

                request.BeginGetResponse(new AsyncCallback(CreateResponseCallback), request);
            }
            catch (Exception e)
            {
                // LogException returns text that is then parsed as JSON to look for a numeric
                // "code". If the text is not JSON, the empty catch leaves code at -1.
                string errMsg = WebRequester.LogException(e);
                m_titleInitStatus = TitleInitStatus.ConnectFailed;
                ParseUserObjId = "";
                ParseSessionToken = "";
                ParseUserName = "";

                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                // The unboxing cast works only when the reader stored the code as
                                // a boxed int. Any other boxed type throws InvalidCastException
                                // into the empty catch, and code stays -1.
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }
                // Network failures arrive as WebException and pass on their Status; any other
                // exception is reported as UnknownError.
                var webEx = e as System.Net.WebException;

                if (ParseSignInFailed != null)
                    ParseSignInFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
            // The buffer is dropped after both outcomes, because its bytes are already in the
            // request stream or the request has failed.
            m_createUserBuf = null;
        }

        /// <summary>
        /// Routed through the SecuritySafeCritical wrapper so this transparent override can reach
        /// the SecurityCritical ResetConnection.
        /// </summary>
        public override void OnGamerActivated(SignedInGamer sg)
        {
            ResetConnectionSafeCritical(sg);
        }

        /// <summary>
        /// SecuritySafeCritical bridge that lets transparent callers (OnGamerActivated, Update and
        /// OnGamerSignOut) call the SecurityCritical ResetConnection.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        void ResetConnectionSafeCritical(SignedInGamer sg)
        {
            ResetConnection(sg);
        }

        /// <summary>
        /// Drops the session token and every cached session, then picks the next status. It is Init
        /// for a gamer who is signed in to Live and is not a guest, and WaitForSignIn otherwise,
        /// where OnGamerSignIn can later move it to Init. A null sg, as passed after a sign-out,
        /// gives WaitForSignIn. ParseUserObjId and ParseUserName are not touched here, so
        /// IsParseSignedIn keeps its value.
        /// </summary>
        [System.Security.SecurityCritical]
        void ResetConnection(SignedInGamer sg)
        {
            ParseSessionToken = "";
            m_asyncSessions.Clear();
            if (sg != null && sg.IsSignedInToLive && !sg.IsGuest)
            {
                m_titleInitStatus = TitleInitStatus.Init;
            }
            else
            {
                m_titleInitStatus = TitleInitStatus.WaitForSignIn;
            }
        }

        /// <summary>
        /// Empties the session cache and all three identity fields before raising ParseSignedOut,
        /// so handlers already see IsParseSignedIn and IsParseSigningIn as false. The status is set
        /// to WaitForSignIn after the event has been raised.
        /// </summary>
        public static void ParseSignOut()
        {
            ParseSetChannels(false);
            ((NetAsyncGameManager)World.Instance.GameManager).m_asyncSessions.Clear();
            ParseUserName = "";
            ParseUserObjId = "";
            ParseSessionToken = "";
            if (ParseSignedOut != null)
                ParseSignedOut();
            var mgr = World.Instance.GameManager as NetAsyncGameManager;
            mgr.m_titleInitStatus = TitleInitStatus.WaitForSignIn;
        }

        /// <summary>
        /// Signed in means an object id is stored. LoginResponseCallback sets it, the failure paths
        /// and ParseSignOut empty it, and SwitchParseUser can set it directly.
        /// </summary>
        public static bool IsParseSignedIn()
        {
            return !string.IsNullOrEmpty(ParseUserObjId);
        }

        /// <summary>
        /// True in the window after a sign-in or create call has stored the name and before a reply
        /// has stored the id. Example: name "ann" with an empty id gives true. A failed reply
        /// empties the name, which turns it false.
        /// </summary>
        public static bool IsParseSigningIn()
        {
            return !string.IsNullOrEmpty(ParseUserName) && string.IsNullOrEmpty(ParseUserObjId);
        }

        /// <summary>
        /// Update acts on WaitForRequests and ConnectFailed. Connecting and Connected are exposed
        /// through IsConnectingToAsyncServer and IsConnectedToAsyncServer.
        /// </summary>
        enum TitleInitStatus { WaitForSignIn, Init, Connecting, Connected, ConnectFailed, WaitForRequests }
        const float RETRY_CONNECT_TIME = 90;

        byte[] m_resetPswdBuf = null;
        /// <summary>
        /// POSTs {"email":"..."} to the password-reset endpoint through the same two-step
        /// request-stream chain as account creation. Unlike sign-in, it leaves the connection
        /// status and the identity fields alone. The outcome is reported only through
        /// ParseResetPasswordSuccess or ParseResetPasswordFailed.
        /// </summary>
        public static void ParseResetPassword(string email)
        {
            NetAsyncGameManager mgr = World.Instance.GameManager as NetAsyncGameManager;
            mgr.m_resetPswdBuf = null;
            // Locked for the same reason as in ParseCreateUser: the builder is shared by every
            // request method.
            lock (mgr.m_jsonStrBuilder)
            {
                mgr.m_jsonStrBuilder.Remove(0, mgr.m_jsonStrBuilder.Length);
                mgr.m_jsonStrBuilder.Append("{\"email\":\"");
                mgr.m_jsonStrBuilder.Append(EscapeJsonString(email));
                mgr.m_jsonStrBuilder.Append("\"}");
                mgr.m_resetPswdBuf = Encoding.UTF8.GetBytes(mgr.m_jsonStrBuilder.ToString());
            }

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(mgr.m_httpResetPswdUrl);
            WebRequester.SetupWebRequest(WebRequester.Destinations.LiveServices, request, World.Instance.GameManager.GetFirstSignedInGamer(), "POST", mgr.m_resetPswdBuf);
            request.BeginGetRequestStream(new AsyncCallback(mgr.OnResetPswdRequestStream), request);
        }

        /// <summary>
        /// Writes the reset body and requests the response. A failure here raises
        /// ParseResetPasswordFailed with the WebException status and any code parsed from the error
        /// text.
        /// </summary>
        void OnResetPswdRequestStream(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
                Stream reqStrm = request.EndGetRequestStream(ar);

                reqStrm.Write(m_resetPswdBuf, 0, m_resetPswdBuf.Length);
                reqStrm.Flush();
                reqStrm.Close();

                request.BeginGetResponse(new AsyncCallback(ResetPasswordResponseCallback), request);
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);

                var webEx = e as System.Net.WebException;

                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }
                if (ParseResetPasswordFailed != null)
                    ParseResetPasswordFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
            m_createUserBuf = null;
        }

        /// <summary>
        /// Any reply that EndGetResponse accepts counts as success. The body is parsed into
        /// m_jsonResults but not checked before ParseResetPasswordSuccess is raised. HttpWebRequest
        /// turns HTTP error statuses into a WebException from EndGetResponse, so server refusals
        /// take the failure branch instead.
        /// </summary>
        void ResetPasswordResponseCallback(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = request.EndGetResponse(result) as HttpWebResponse;
                var strm = response.GetResponseStream();

                lock (m_jsonResults)
                {
                    ReadJSonResults(strm);
                }
                if (ParseResetPasswordSuccess != null)
                    ParseResetPasswordSuccess();
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);

                var webEx = e as System.Net.WebException;

                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }

                if (ParseResetPasswordFailed != null)
                    ParseResetPasswordFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
        }

        /// <summary>
        /// Read-only view over m_asyncSessions, created on first access and then reused.
        /// ReadOnlyCollection wraps the list rather than copying it, so sessions later added or
        /// removed by the response callbacks show through the same view.
        /// </summary>
        public ReadOnlyCollection<AsyncGameSession> LocalAsyncSessions
        {
            get
            {
                if (m_asyncSessionsReadOnly == null)
                    m_asyncSessionsReadOnly = new ReadOnlyCollection<AsyncGameSession>(m_asyncSessions);
                return m_asyncSessionsReadOnly;
            }
        }

        /// <summary>
        /// Both read the shared status, so they reflect the latest transition made by any callback
        /// or by Update.
        /// </summary>
        public bool IsConnectingToAsyncServer { get { return m_titleInitStatus == TitleInitStatus.Connecting; } }
        public bool IsConnectedToAsyncServer { get { return m_titleInitStatus == TitleInitStatus.Connected; } }
        protected ReadOnlyCollection<AsyncGameSession> m_asyncSessionsReadOnly;

        /// <summary>
        /// Placeholders; the constructor overwrites each of these with an absolute URL built from
        /// ParseServerUrl.
        /// </summary>
        string m_httpLoginUserUrl = "";
        string m_httpCreateUserUrl = "";
        string m_httpResetPswdUrl = "";
        string m_httpChannelsUrl = "";
        string m_httpPushUrl = "";

        /// <summary>
        /// These relative starting values are also replaced in SetupEnvironmentEndpoints, so
        /// requests use the class URLs under the server base.
        /// </summary>
        string m_httpCreateSession = "/system/multiplayer/sessions/";
        string m_httpSessionMsg = "/system/multiplayer/sessions/";
        string m_httpInvites = "/messages/users/";
        string m_httpChatMsg = "/messages/users/";

        /// <summary>
        /// Maps username to server object id, ignoring case, so Ann and ann share one entry. It is
        /// filled by login and by the user lookups, and because every Add is guarded by
        /// ContainsKey, the first id stored for a name is kept. SendInvite and GetParseGamerID read
        /// it, and neither of them asks the server.
        /// </summary>
        Dictionary<string, string> m_cachedIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Shared builder for JSON request bodies. Every writer clears it and converts it to bytes
        /// while holding its lock.
        /// </summary>
        StringBuilder m_jsonStrBuilder = new StringBuilder();
        /// <summary>
        /// Shared target for every parsed reply and error text, with keys matched ignoring case.
        /// Each reader locks it for the whole parse-and-read step, because another callback can
        /// parse into it as soon as the lock is released.
        /// </summary>
        Dictionary<string, object> m_jsonResults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Cache of session objects, found by a linear search on SessionId. Callbacks update
        /// matching entries in place, so callers holding a session object see refreshed fields.
        /// CreateSessionResponseCallback also locks the list itself before adding.
        /// </summary>
        protected List<AsyncGameSession> m_asyncSessions = new List<AsyncGameSession>();
        /// <summary>
        /// Seconds left in the ConnectFailed state before Update moves back to Init. Reconnect can
        /// shorten it.
        /// </summary>
        float m_retryTimer;

        TitleInitStatus m_titleInitStatus;
        SmtpClient m_mailClient = null;

        /// <summary>
        /// Process-wide identity of the signed-in user. IsParseSignedIn and IsParseSigningIn test
        /// these fields for emptiness, and every sign-out and failure path sets all three to empty
        /// strings.
        /// </summary>
        public static string ParseUserObjId = "";
        public static string ParseUserName = "";
        public static string ParseSessionToken = "";

        static string mInstallationID = ""; // User-specific

        /// <summary>
        /// Subscribes this instance to the static gamer sign-in and sign-out events, then fixes
        /// every endpoint from ParseServerUrl. Changing ParseServerUrl after this point does not
        /// move the stored endpoints. DeleteAsyncMessages reads the property again on each call.
        /// </summary>
        public NetAsyncGameManager()
        {
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(OnGamerSignIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnGamerSignOut);
            SetupEnvironmentEndpoints();
        }

        /// <summary>
        /// Pumps WebRequester with the frame's elapsed seconds, then advances the status.
        /// WaitForRequests waits until no requests are pending and then resets with the activated
        /// gamer. ConnectFailed counts m_retryTimer down and returns to Init at or below zero.
        /// Example: with 0.5 s left and 1/60 s frames, the countdown reaches zero on the 30th
        /// frame. Other states are left to the callbacks and events.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            float timer = (float)aTime.ElapsedGameTime.TotalSeconds;
            WebRequester.Instance.Update(timer);

            switch (m_titleInitStatus)
            {
                case TitleInitStatus.WaitForRequests:
                    if (!WebRequester.Instance.HasPendingRequests)
                    {
                        ResetConnectionSafeCritical(m_activatedGamer);
                    }
                    break;
                case TitleInitStatus.ConnectFailed:
                    m_retryTimer -= timer;
                    if (m_retryTimer <= 0)
                    {
                        m_titleInitStatus = TitleInitStatus.Init;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hook for subclasses to supply game-specific session data; the base version gives none.
        /// </summary>
        public virtual AsyncDataBlob CreateAsyncCustomData()
        {
            return null;
        }

        /// <summary>
        /// Null until the first read of ParseServerUrl resolves it.
        /// </summary>
        static string s_parseServerUrl;

        /// <summary>
        /// Base address of the Parse REST API, ending in "/". The command-line argument
        /// -parseurl=&lt;address&gt; or else the TBS_PARSE_URL environment variable replaces the
        /// default. Read when a manager is made.
        /// </summary>
        public static string ParseServerUrl
        {
            get
            {
                // The environment variable is read first and then every command-line argument, so
                // a parseurl= argument wins over the variable. When several are given, the last
                // one wins. TrimStart removes any run of leading - or / characters, so -parseurl=,
                // --parseurl= and /parseurl= all match, ignoring case. An empty result falls back
                // to the built-in default.
                if (s_parseServerUrl == null)
                {
                    string url = Environment.GetEnvironmentVariable("TBS_PARSE_URL");
                    foreach (string arg in Environment.GetCommandLineArgs())
                    {
                        string a = arg.TrimStart('-', '/');
                        if (a.StartsWith("parseurl=", StringComparison.OrdinalIgnoreCase))
                            url = a.Substring("parseurl=".Length);
                    }
                    // Assigning through the setter applies the trailing-slash rule to the default
                    // and to overrides alike.
                    ParseServerUrl = string.IsNullOrEmpty(url) ? "https://api.parse.com/1/" : url;
                }
                return s_parseServerUrl;
            }
            // Adds a slash only when one is missing, so a base ending in /1 becomes /1/ and one
            // already ending in / is kept. Every endpoint is then formed by plain concatenation. A
            // null value throws from EndsWith.
            set { s_parseServerUrl = value.EndsWith("/") ? value : value + "/"; }
        }

        /// <summary>
        /// Builds every endpoint by appending a relative path to the slash-terminated base: login,
        /// users, requestPasswordReset, installations, push, and the classes paths for sessions,
        /// session messages, invites and chat. The same base is passed to CloudSaveDevice so cloud
        /// saves talk to the same server.
        /// </summary>
        private void SetupEnvironmentEndpoints()
        {
            string baseUrl = ParseServerUrl;
            m_httpLoginUserUrl = baseUrl + "login";
            m_httpCreateUserUrl = baseUrl + "users";
            m_httpCreateSession = baseUrl + "classes/Session";
            m_httpSessionMsg = baseUrl + "classes/SessionMsg";
            m_httpInvites = baseUrl + "classes/SessionInvite";
            m_httpChatMsg = baseUrl + "classes/SessionChat";
            m_httpResetPswdUrl = baseUrl + "requestPasswordReset";
            m_httpChannelsUrl = baseUrl + "installations";
            m_httpPushUrl = baseUrl + "push";
            Infrastructure.Storage.CloudSaveDevice.SetupEndpoints(baseUrl);
        }

        /// <summary>
        /// Console command that sets the id and name directly, without a login, token or status
        /// change. IsParseSignedIn turns true as soon as a non-empty id is given.
        /// </summary>
        [ConsoleMethod]
        public static void SwitchParseUser(string id, string name)
        {
            ParseUserObjId = id;
            ParseUserName = name;
        }

        /// <summary>
        /// Can only shorten the wait. It applies while the status is ConnectFailed and the time
        /// left exceeds delayTime. Example: with 10 s left, Reconnect(2) leaves 2 s, while
        /// Reconnect(20) keeps 10 s.
        /// </summary>
        public void Reconnect(float delayTime)
        {
            if (m_titleInitStatus == TitleInitStatus.ConnectFailed &&
                m_retryTimer > delayTime)
            {
                m_retryTimer = delayTime;
            }
        }

        /// <summary>
        /// Asks for at most one session with openSlots above zero whose playerIds do not include
        /// the current user's id. The result goes to InitiateMatchResponseCallback. An exception
        /// while the request is being built or queued is reported as a null session to the
        /// callback.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void InitiateMatch(
            string xuid, int giveupDuration, int minPlayers, int maxPlayers,
            WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpCreateSession);
                // The where clause is raw JSON inside the query string. Uri.EscapeUriString below
                // percent-encodes its quotes, braces and spaces so the URL stays valid.
                m_httpParams.Append("?limit=1&where={\"openSlots\":{\"$gt\":0},\"playerIds\":{\"$nin\":[\"");
                m_httpParams.Append(ParseUserObjId);
                m_httpParams.Append("\"]}}");

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null,
                    InitiateMatchResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Takes the first dictionary in "results", reuses the cached session with the same
        /// objectId or adds a new one, refreshes it from the JSON and completes with it. The loop
        /// breaks after the first usable entry. sessionFound makes sure Complete(null) runs only
        /// when no entry was used, so the request is completed exactly once on either path.
        /// </summary>
        void InitiateMatchResponseCallback(WebRequester.Request req)
        {
            var sessionFound = false;

            lock (m_jsonResults)
            {
                ReadJSonResults(req);

                if (m_jsonResults.ContainsKey("results") && m_jsonResults["results"] is List<object>)
                {
                    var sessions = m_jsonResults["results"] as List<object>;
                    for (int ii = 0; ii < sessions.Count; ++ii)
                    {
                        var session = sessions[ii] as Dictionary<string, object>;
                        if (session != null)
                        {
                            var gameSession = (AsyncGameSession)null;
                            for (int jj = 0; jj < m_asyncSessions.Count; ++jj)
                            {
                                if (m_asyncSessions[jj].SessionId == (string)session["objectId"])
                                {
                                    gameSession = m_asyncSessions[jj];
                                    break;
                                }
                            }
                            if (gameSession == null)
                            {
                                gameSession = new AsyncGameSession();
                                m_asyncSessions.Add(gameSession);
                            }
                            gameSession.ReadJSONDictionary(session);
                            req.Complete(gameSession);
                            sessionFound = true;
                            break;
                        }
                    }
                }
            }

            if (!sessionFound)
            {
                req.Complete(null);
            }
        }

        /// <summary>
        /// Asks for every session whose playerIds field matches the current user's id.
        /// GetSessionsResponseCallback then brings the local cache into line with the returned
        /// list.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void GetAsyncGameSessions(string xuid, WebRequester.UserParamCallback<List<AsyncGameSession>> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpCreateSession);
                m_httpParams.Append("?where={\"playerIds\":\"");
                m_httpParams.Append(ParseUserObjId);
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<List<AsyncGameSession>>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null,
                    GetSessionsResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Works in two passes. The first updates or adds each returned session, and the second
        /// removes cached sessions missing from the reply, so the cache mirrors the server.
        /// Example: cache {A, B} and reply {B, C} give {A, B, C} after the first pass and {B, C}
        /// after the second. A reply without a results list leaves the cache untouched. Either way
        /// the request completes with the live cache list itself, not a copy.
        /// </summary>
        void GetSessionsResponseCallback(WebRequester.Request req)
        {
            lock (m_jsonResults)
            {
                ReadJSonResults(req);

                List<object> results = null;
                if (m_jsonResults.ContainsKey("results") && m_jsonResults["results"] is List<object>)
                {
                    results = m_jsonResults["results"] as List<object>;
                    for (int ii = 0; ii < results.Count; ++ii)
                    {
                        var session = results[ii] as Dictionary<string, object>;
                        if (session != null)
                        {
                            var gameSession = (AsyncGameSession)null;
                            for (int jj = 0; jj < m_asyncSessions.Count; ++jj)
                            {
                                if (m_asyncSessions[jj].SessionId == (string)session["objectId"])
                                {
                                    gameSession = m_asyncSessions[jj];
                                    break;
                                }
                            }
                            if (gameSession == null)
                            {
                                gameSession = new AsyncGameSession();
                                m_asyncSessions.Add(gameSession);
                            }
                            gameSession.ReadJSONDictionary(session);
                        }
                    }

                    // Remove any sessions no longer in the session list
                    for (int ii = 0; ii < m_asyncSessions.Count; ++ii)
                    {
                        var remove = true;
                        for (int jj = 0; jj < results.Count; ++jj)
                        {
                            var session = results[jj] as Dictionary<string, object>;
                            if (session != null && m_asyncSessions[ii].SessionId == (string)session["objectId"])
                            {
                                remove = false;
                            }
                        }
                        if (remove)
                        {
                            m_asyncSessions.RemoveAt(ii);
                            // RemoveAt moves later items down by one, so the index is stepped back
                            // to examine the element now at ii.
                            --ii;
                        }
                    }
                }
            }
            req.Complete(m_asyncSessions);
        }

        /// <summary>
        /// Reads objectId and sessionToken from the login reply, caches the name-to-id pair, marks
        /// the status Connected, initializes the cloud save device and raises ParseSignedIn, in
        /// that order. A reply missing either key makes the Dictionary indexer throw
        /// KeyNotFoundException, which takes the failure branch. That branch empties all three
        /// identity fields, sets ConnectFailed and raises ParseSignInFailed.
        /// </summary>
        void LoginResponseCallback(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = request.EndGetResponse(result) as HttpWebResponse;
                var strm = response.GetResponseStream();

                // The lock covers parsing and both reads, so another callback cannot overwrite the
                // dictionary between them.
                lock (m_jsonResults)
                {
                    ReadJSonResults(strm);
                    ParseUserObjId = m_jsonResults["objectId"] as string;
                    ParseSessionToken = m_jsonResults["sessionToken"] as string;

                    // ContainsKey ignores case here, so an existing entry for the same name in
                    // different case is kept.
                    if (!m_cachedIds.ContainsKey(ParseUserName))
                    {
                        m_cachedIds.Add(ParseUserName, ParseUserObjId);
                    }

                    ParseSetChannels(true);
                }
                m_titleInitStatus = TitleInitStatus.Connected;

                // When signed into parse, we're using the cloud save device instead
                if (CloudSaveDevice != null)
                    CloudSaveDevice.Initialize();

                if (ParseSignedIn != null)
                    ParseSignedIn();
            }
            catch (Exception e)
            {
                string errMsg = WebRequester.LogException(e);
                m_titleInitStatus = TitleInitStatus.ConnectFailed;
                ParseUserObjId = "";
                ParseSessionToken = "";
                ParseUserName = "";

                var webEx = e as System.Net.WebException;

                int code = -1;
                try
                {
                    lock (m_jsonResults)
                    {
                        WebUtil.JSON.ReadObject(errMsg, m_jsonResults);
                        if (m_jsonResults.ContainsKey("code"))
                        {
                            object codeObj = null;
                            if (m_jsonResults.TryGetValue("code", out codeObj) && codeObj != null)
                            {
                                code = (int)codeObj;
                            }
                        }
                    }
                }
                catch { }

                if (ParseSignInFailed != null)
                    ParseSignInFailed(webEx != null ? webEx.Status : WebExceptionStatus.UnknownError, code);
            }
        }
        /// <summary>
        /// Handles the create reply exactly like a login reply. ParseUserCreated is raised only
        /// when that handling stored a user id, and it comes after ParseSignedIn, which
        /// LoginResponseCallback raises first.
        /// </summary>
        void CreateResponseCallback(IAsyncResult result)
        {
            LoginResponseCallback(result);
            if (IsParseSignedIn())
            {
                if (ParseUserCreated != null)
                {
                    ParseUserCreated();
                }
            }
        }

        /// <summary>
        /// Stamps the session's id onto the message, serializes it inside the builder lock and
        /// POSTs it to the session message class. A null message reports false without a request. A
        /// null session throws on session.SessionId inside the try, which also reports false. The
        /// response callback completes with true.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void SendMessage(AsyncGameSession session, AsyncGameMessage msg, WebRequester.UserParamCallback<bool> callback)
        {
            if (msg == null || !HasToken())
            {
                if (callback != null) callback(false);
                return;
            }

            try
            {
                var msgData = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    msg.SessionId = session.SessionId;
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    msg.WriteJSON(m_jsonStrBuilder);
                    msgData = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<bool>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpSessionMsg),
                    "POST", msgData,
                    SendMessageResponseCallback, callback, false, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(false); }
        }
        /// <summary>
        /// Any reply that reaches this callback counts as success; the body is not read.
        /// </summary>
        void SendMessageResponseCallback(WebRequester.Request req)
        {
            req.Complete(true);
        }

        /// <summary>
        /// Builds a new session locally with one seat counted as taken, so maxPlayers 4 gives
        /// SeatsAvailable 3. It is serialized with WriteCreateJSON and POSTed to the session class.
        /// The same object travels as the request parameter, so the callback fills in the server's
        /// fields on the object the caller eventually receives.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void CreateSession(Gamer g, int maxPlayers, String dispName, AsyncDataBlob customData,
            WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                var session = new AsyncGameSession();
                session.SeatsAvailable = maxPlayers - 1;
                session.MaxPlayers = maxPlayers;
                session.DisplayName = dispName;
                session.CustomData = customData;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    session.WriteCreateJSON(m_jsonStrBuilder);
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null, Uri.EscapeUriString(m_httpCreateSession),
                    "POST", data,
                    CreateSessionResponseCallback, callback, session, WebRequester.RequestFlags.None);
            }
            catch { if(callback != null) callback(null); }
        }
        /// <summary>
        /// Copies the reply into the session object passed at request time, so it gains its server
        /// id, and adds it to the cache unless the list already contains it. The caller is
        /// completed with that same object.
        /// </summary>
        void CreateSessionResponseCallback(WebRequester.Request req)
        {
            var session = (AsyncGameSession)null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                session = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
                session.ReadJSONDictionary(m_jsonResults);
                lock (m_asyncSessions)
                {
                    if (!m_asyncSessions.Contains(session)) m_asyncSessions.Add(session);
                }
            }
            req.Complete(session);
        }

        /// <summary>
        /// PUTs the body from WriteJoinJSON to the session's own URL, built as the class path, a
        /// slash and the session id. JoinSessionResponseCallback refreshes the same object from the
        /// reply.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void JoinSession(Gamer g, AsyncGameSession session, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    session.WriteJoinJSON(g, m_jsonStrBuilder);
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(
                    GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpCreateSession + "/" + session.SessionId),
                    "PUT", data, JoinSessionResponseCallback, callback, session, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }

        [System.Security.SecuritySafeCritical]
        public void JoinSession(Gamer g, string sessionID, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (String.IsNullOrEmpty(sessionID) || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                var session = GetLocalSession(sessionID);

                // If we didn't know about this session, make up a dummy session so we can complete the request
                if (session == null)
                {
                    session = new AsyncGameSession();
                    session.SessionId = sessionID;
                }

                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    session.WriteJoinJSON(g, m_jsonStrBuilder);
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(
                    GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpCreateSession + "/" + session.SessionId),
                    "PUT", data, JoinSessionResponseCallback, callback, session, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        void JoinSessionResponseCallback(WebRequester.Request req)
        {
            var session = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                session.ReadJSONDictionary(m_jsonResults);
            }
            if(GetLocalSession(session.SessionId) == null)
            {
                m_asyncSessions.Add(session);
            }
            req.Complete(session);
        }

        /// <summary>
        /// PUTs the body from WriteUpdateJSON to the session's URL. The reply is drained but not
        /// merged back, so the callback receives the same local object the caller passed in.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void UpdateSession(AsyncGameSession session, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    session.WriteUpdateJSON(m_jsonStrBuilder);
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null, Uri.EscapeUriString(m_httpCreateSession + "/" + session.SessionId),
                    "PUT", data, UpdateSessionResponseCallback, callback, session, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Shared by UpdateSession and ResignSession. It parses the reply only to consume it and
        /// completes with the local object.
        /// </summary>
        void UpdateSessionResponseCallback(WebRequester.Request req)
        {
            var session = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(session);
        }

        /// <summary>
        /// PUTs the body from WriteResignJSON to the session's URL and completes through
        /// UpdateSessionResponseCallback, which returns the local object.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void ResignSession(AsyncGameSession session, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    session.WriteResignJSON(m_jsonStrBuilder);
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null, Uri.EscapeUriString(m_httpCreateSession + "/" + session.SessionId),
                    "PUT", data, UpdateSessionResponseCallback, callback, session, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(null); }
        }
        void ResignSessionResponseCallback(WebRequester.Request req)
        {
            var session = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(session);
        }

        /// <summary>
        /// GETs one session by id. GetSessionResponseCallback either merges the reply into the
        /// cached object or creates and caches a new one.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void GetSession(string sessionID, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (String.IsNullOrEmpty(sessionID) || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                WebRequester.Instance.ServiceRequest<AsyncGameSession>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpCreateSession + "/" + sessionID),
                    "GET", null, GetSessionResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Looks the session up by the reply's objectId rather than by the requested id, so
        /// repeated fetches of one session return the same cached object. A reply without objectId
        /// makes the indexer throw.
        /// </summary>
        void GetSessionResponseCallback(WebRequester.Request req)
        {
            var session = (AsyncGameSession)null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                var sessionId = (string)m_jsonResults["objectId"];
                session = GetLocalSession(sessionId);
                if (session == null)
                {
                    session = new AsyncGameSession();
                    m_asyncSessions.Add(session);
                }
                session.ReadJSONDictionary(m_jsonResults);
            }
            req.Complete(session);
        }

        /// <summary>
        /// Asks the session message class for entries whose session field equals this session's id.
        /// The reply is read into the passed session object.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void GetAsyncMessages(AsyncGameSession session, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpSessionMsg);
                m_httpParams.Append("?where={\"session\":\"");
                m_httpParams.Append(session.SessionId);
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null, Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, GetAsyncMessagesResponseCallback, callback, session, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// ReadMessagesJSONDictionary loads the reply into the session object supplied at request
        /// time, and the caller gets that object back.
        /// </summary>
        void GetAsyncMessagesResponseCallback(WebRequester.Request req)
        {
            var returnSession = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                returnSession.ReadMessagesJSONDictionary(m_jsonResults);
            }
            req.Complete(returnSession);
        }

        /// <summary>
        /// Deletes old messages in one batch request, with a DELETE sub-request for each entry of
        /// LastMessages whose SequenceNumber is at most thruSeqNum. A negative thruSeqNum selects
        /// every entry. Example: sequences 3, 5 and 8 with thruSeqNum 5 give DELETEs for 3 and 5. A
        /// session with no stored messages reports itself to the callback at once without a
        /// request.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void DeleteAsyncMessages(AsyncGameSession session, int thruSeqNum, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                if (session.LastMessages == null || session.LastMessages.Count <= 0)
                {
                    if (callback != null) callback(session);
                    return;
                }

                var data = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    m_jsonStrBuilder.Append("{\"requests\":[");
                    // Counts entries written so far, so commas go only between entries. Skipped
                    // null or later messages do not leave stray commas; if nothing matches, the
                    // request list is empty.
                    var messageCount = 0;
                    for (int ii = 0; ii < session.LastMessages.Count; ++ii)
                    {
                        var message = session.LastMessages[ii];
                        if (message == null)
                            continue;
                        if (thruSeqNum < 0 || message.SequenceNumber <= thruSeqNum)
                        {
                            // Has to be a sent request since we can't delete back days of messages
                            //  in one request.
                            if (messageCount > 0) m_jsonStrBuilder.Append(",");
                            m_jsonStrBuilder.Append("{\"method\":\"DELETE\",\"path\":\"");
                            // Batch paths are relative to the server. The base URL's path is
                            // prepended, so a base whose path is /1/ produces
                            // /1/classes/SessionMsg/ followed by the message id.
                            m_jsonStrBuilder.Append(new Uri(ParseServerUrl).AbsolutePath + "classes/SessionMsg/");
                            m_jsonStrBuilder.Append(message.ObjId);
                            m_jsonStrBuilder.Append("\"}");
                            ++messageCount;
                        }
                    }
                    m_jsonStrBuilder.Append("]}");
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null, ParseServerUrl + "batch",
                    "POST", data, null, null, null, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(null); }
        }
        void DeleteAsyncMessagesResponseCallback(WebRequester.Request req)
        {
            var returnSession = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(returnSession);
        }

        [System.Security.SecuritySafeCritical]
        public void GetFriends(WebRequester.UserParamCallback<List<string>> callback)
        {
            var sg = GetFirstSignedInGamer();
            if (sg == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                if (callback != null)
                    callback(null);
            }
            catch { if (callback != null) callback(null); }
        }
        void GetFriendsResponseCallback(WebRequester.Request req)
        {
            var results = (List<string>)null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                if (m_jsonResults.ContainsKey("friends"))
                {
                    var friends = m_jsonResults["friends"] as List<object>;
                    if (friends != null)
                    {
                        for (int ii = 0; ii < friends.Count; ++ii)
                        {
                            var cur = friends[ii] as Dictionary<string, object>;
                            var gamertag = (object)null;
                            if (cur != null && cur.TryGetValue("gamertag", out gamertag) && !string.IsNullOrEmpty((string)gamertag))
                            {
                                if (results == null)
                                    results = new List<string>();
                                results.Add((string)gamertag);
                            }
                        }
                    }
                }
            }

            req.Complete(results);
        }

        /// <summary>
        /// One invite: the invite's own object id (what DeleteUserMessage takes) and the id of the
        /// session it points to.
        /// </summary>
        public class InviteMessage
        {
            public string m_msgId;
            public string m_sessionId;
        }
        /// <summary>
        /// Asks the invite class for entries whose invitedUserId is the current user's id. It needs
        /// a signed-in gamer in addition to the token check.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void GetInvites(WebRequester.UserParamCallback<List<InviteMessage>> callback)
        {
            var sg = GetFirstSignedInGamer();
            if (sg == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpInvites);
                m_httpParams.Append("?where={\"invitedUserId\":\"");
                m_httpParams.Append(ParseUserObjId);
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<List<InviteMessage>>(sg, Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, GetInvitesResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Keeps entries that have a session key and reads their objectId as the message id. The
        /// result stays null rather than an empty list when nothing qualifies, so callers must
        /// check for null.
        /// </summary>
        void GetInvitesResponseCallback(WebRequester.Request req)
        {
            var results = (List<InviteMessage>)null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                if (m_jsonResults.ContainsKey("results") && m_jsonResults["results"] is List<object>)
                {
                    var inviteResults = m_jsonResults["results"] as List<object>;
                    for (int ii = 0; ii < inviteResults.Count; ++ii)
                    {
                        var cur = inviteResults[ii] as Dictionary<string, object>;
                        if (cur != null && (cur.ContainsKey("session")))
                        {
                            if (results == null)
                                results = new List<InviteMessage>();
                            var msg = new InviteMessage();
                            msg.m_sessionId = (string)cur["session"];
                            msg.m_msgId = (string)cur["objectId"];
                            results.Add(msg);
                        }
                    }
                }
            }

            req.Complete(results);
        }

        /// <summary>
        /// Sends a DELETE to the session's object URL on behalf of g. The callback hands back the
        /// same session object. The local cache is left as it is until a later GetAsyncGameSessions
        /// reply drops the session.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void LeaveSession(Gamer g, AsyncGameSession session, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (g == null || session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                WebRequester.Instance.ServiceRequest<AsyncGameSession>(g,
                    m_httpCreateSession + "/" + session.SessionId,
                    "DELETE", null, LeaveSessionResponseCallback, callback, session, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(null); }
        }
        void LeaveSessionResponseCallback(WebRequester.Request req)
        {
            var lSession = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(lSession);
        }

        /// <summary>
        /// Marks the session ended locally before the request goes out, so HasEnded stays true even
        /// if the request fails. Then it sends a DELETE for the session object as the activated
        /// gamer.
        /// </summary>
        public void PostResults(AsyncGameSession session, AsyncGameResults results, WebRequester.UserParamCallback<AsyncGameSession> callback)
        {
            if (session == null || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                session.HasEnded = true;

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(GetActivatedGamer(),
                    m_httpCreateSession + "/" + session.SessionId,
                    "DELETE", null, PostResultsResponseCallback, callback, session, WebRequester.RequestFlags.CompleteOnExit);
            }
            catch { if (callback != null) callback(null); }
        }
        void PostResultsResponseCallback(WebRequester.Request req)
        {
            var session = ((WebRequester.RequestParamCallback<AsyncGameSession>)req).m_param;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(session);
        }

        /// <summary>
        /// Sends a plain-text mail through an SmtpClient made on first use and kept for later
        /// calls. SendAsync returns before delivery. Anything thrown while building or starting the
        /// send is swallowed, so callers get no signal either way.
        /// </summary>
        public void SendEmailNotification(string emailTo, string subject, string body)
        {
            if (!HasToken())
            {
                return;
            }

            // Html Stylized messages become too much of a burden on this Api.
            const bool LIGHT_WEIGHT = true;
            try
            {
                MailMessage mail = new MailMessage(
                    new MailAddress("notify@game-mail.example", "Turn Notifier"),
                    new MailAddress(emailTo));
                mail.Subject = subject;
                mail.Body = body;
                // LIGHT_WEIGHT is true, so the body is sent as plain text.
                mail.IsBodyHtml = !LIGHT_WEIGHT;
                if (m_mailClient == null)
                {
                    m_mailClient = new SmtpClient();
                    m_mailClient.EnableSsl = true;
                    m_mailClient.Port = 26;

                    m_mailClient.Host = "mail.game-mail.example";
                    m_mailClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    m_mailClient.UseDefaultCredentials = false;
                    m_mailClient.Credentials = new NetworkCredential("notify@game-mail.example", "<SMTP_PASSWORD>");
                }

                m_mailClient.SendAsync(mail, null);
            }
            catch { /* Fail Silently */ }
        }

        /// <summary>
        /// Composes a "Player ... has made a move" text from gamertagFrom and passes it to
        /// ParseBroadcastToChannel. The callback gets true once that call returns.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void SendTurnNotification(string gamertagFrom, string gamertagTo, AsyncGameSession session,
            string textJson, WebRequester.UserParamCallback<bool> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(false);
                return;
            }

            try
            {
                var msg = "Player " + gamertagFrom + " has made a move in your game!";
                ParseBroadcastToChannel(gamertagTo, msg, session);
                if (callback != null) callback(true);
            }
            catch { }
        }

        /// <summary>
        /// Resolves the recipient's object id only from m_cachedIds, ignoring case. The name must
        /// already have been cached by a login, ConfirmUserNameExists, GetUserProfile or
        /// ConfirmUserBySteamId, or the callback gets false and no request is sent. Otherwise it
        /// POSTs {session, invitedUserId} to the invite class.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void SendInvite(string gamertagFrom, string gamertagTo, AsyncGameSession session, WebRequester.UserParamCallback<bool> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(false);
                return;
            }

            try
            {
                var data = (byte[])null;
                var userObjId = "";

                if (m_cachedIds.ContainsKey(gamertagTo))
                {
                    userObjId = m_cachedIds[gamertagTo];
                }

                if (string.IsNullOrEmpty(userObjId))
                {
                    if (callback != null) callback(false);
                    return;
                }

                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    m_jsonStrBuilder.Append("{");
                    WebUtil.JSON.WritePair("session", session.SessionId, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append(",");
                    WebUtil.JSON.WritePair("invitedUserId", userObjId, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append("}");
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<bool>(null, Uri.EscapeUriString(m_httpInvites),
                    "POST", data, SendInviteResponseCallback, callback, true, WebRequester.RequestFlags.None);
            }
            catch { }
        }

        /// <summary>
        /// Drains the reply and completes with true, so any reply the request layer accepts counts
        /// as a sent invite.
        /// </summary>
        void SendInviteResponseCallback(WebRequester.Request req)
        {
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(true);
        }

        /// <summary>
        /// DELETEs one invite object by its id, such as an InviteMessage.m_msgId from GetInvites.
        /// The caller gets no callback.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void DeleteUserMessage(string messageId)
        {
            if (!HasToken())
                return;

            try
            {
                WebRequester.Instance.ServiceRequest<bool>(GetFirstSignedInGamer(),
                    m_httpInvites + "/" + messageId, "DELETE", null,
                    DeleteUserMessageResponseCallback, null, false, WebRequester.RequestFlags.None);
            }
            catch { }
        }

        /// <summary>
        /// DELETEs one chat object by id after the token and empty-id checks, completing through
        /// the same callback as invite deletion.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void DeleteChatMessages(string messageId)
        {
            if (!HasToken() || string.IsNullOrEmpty(messageId))
                return;

            try
            {
                WebRequester.Instance.ServiceRequest<bool>(GetFirstSignedInGamer(),
                    Uri.EscapeUriString(m_httpChatMsg) + "/" + messageId, "DELETE", null,
                    DeleteUserMessageResponseCallback, null, false, WebRequester.RequestFlags.None);
            }
            catch { }
        }

        /// <summary>
        /// Consumes the reply and completes with null, since neither delete method passes a caller
        /// callback.
        /// </summary>
        void DeleteUserMessageResponseCallback(WebRequester.Request req)
        {
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
            }
            req.Complete(null);
        }

        /// <summary>
        /// Linear search with string ==, so ids must match exactly, case included, and the first
        /// match wins. A null sessionID matches a cached session whose id is still null. Returns
        /// null when there is no match.
        /// </summary>
        public AsyncGameSession GetLocalSession(string sessionID)
        {
            for (int ii = 0; ii < m_asyncSessions.Count; ++ii)
            {
                if (m_asyncSessions[ii].SessionId == sessionID)
                {
                    return m_asyncSessions[ii];
                }
            }
            return null;
        }

        /// <summary>
        /// Sends one chat line. The body sets seatReadTime followed by the seat index to now and
        /// adds a message object (sender id, name, text and time) to the messages array. With
        /// msgObjId it PUTs to that chat object; without it, a new chat object is POSTed. The
        /// callback receives the objectId from the reply, or msgObjId when the reply has none.
        /// </summary>
        public void SendChatMessage(string msgObjId, string sessionId, int seatIndex, string msg, WebRequester.UserParamCallback<string> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                var data = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    m_jsonStrBuilder.Append("{");
                    WebUtil.JSON.WritePair("session", sessionId, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append(",");
                    // The key is built from the seat index, so seat 2 writes seatReadTime2.
                    WebUtil.JSON.WritePair("seatReadTime" + seatIndex.ToString(), System.DateTime.UtcNow, m_jsonStrBuilder);
                    // Parse's AddUnique operation appends the object to the messages array unless
                    // an identical entry is already there.
                    m_jsonStrBuilder.Append(",\"messages\":{\"__op\":\"AddUnique\",\"objects\":[{");
                    WebUtil.JSON.WritePair("userId", ParseUserObjId, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append(",");
                    WebUtil.JSON.WritePair("userName", ParseUserName, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append(",");
                    WebUtil.JSON.WritePair("text", msg, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append(",");
                    WebUtil.JSON.WritePair("time", System.DateTime.UtcNow, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append("}]}}");
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                if (!string.IsNullOrEmpty(msgObjId))
                {
                    WebRequester.Instance.ServiceRequest<string>(null,
                        Uri.EscapeUriString(m_httpChatMsg) + "/" + msgObjId, "PUT", data,
                        SendChatMessagesResponseCallback, callback, msgObjId, WebRequester.RequestFlags.None);
                }
                else
                {
                    WebRequester.Instance.ServiceRequest<string>(null,
                        Uri.EscapeUriString(m_httpChatMsg), "POST", data,
                        SendChatMessagesResponseCallback, callback);
                }
            }
            catch { if (callback != null) callback(null); }
        }

        /// <summary>
        /// Reads the response stream straight from req.m_httpResponse and prefers the reply's
        /// objectId, falling back to the id passed with the request. Any exception, including a
        /// missing response, completes with null.
        /// </summary>
        void SendChatMessagesResponseCallback(WebRequester.Request req)
        {
            try
            {
                string returnedObjId;
                lock (m_jsonResults)
                {
                    var responseStrm = req.m_httpResponse.GetResponseStream();
                    ReadJSonResults(responseStrm);
                    if (m_jsonResults.ContainsKey("objectId"))
                    {
                        returnedObjId = m_jsonResults["objectId"] as string;
                        req.Complete(returnedObjId);
                    }
                    else
                    {
                        req.Complete(((WebRequester.RequestParamCallback<string>)req).m_param);
                    }
                }
            }
            catch 
            {
                req.Complete(null);
            }
        }

        /// <summary>
        /// Marks a seat as having read the chat by setting seatReadTime followed by the seat index
        /// to now on the chat object. The request is sent without callbacks and its outcome is not
        /// reported.
        /// </summary>
        public void ReadChatMessages(string messagesId, int seatIndex)
        {
            if (!HasToken())
                return;

            try
            {
                var data =(byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    m_jsonStrBuilder.Append("{");
                    WebUtil.JSON.WritePair("seatReadTime" + seatIndex.ToString(), System.DateTime.UtcNow, m_jsonStrBuilder);
                    m_jsonStrBuilder.Append("}");
                    data = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<AsyncGameSession>(null,
                    Uri.EscapeUriString(m_httpChatMsg) + "/" + messagesId,
                    "PUT", data, null, null);
            }
            catch { }
        }

        /// <summary>
        /// Asks the chat class for entries whose session field equals sessionId.
        /// GetChatMessagesResponseCallback hands back the first one as a raw dictionary.
        /// </summary>
        public void GetChatMessages(string sessionId, WebRequester.UserParamCallback<Dictionary<string, object>> callback)
        {
            if (String.IsNullOrEmpty(sessionId) || !HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpChatMsg);
                m_httpParams.Append("?where={\"session\":\"");
                m_httpParams.Append(sessionId);
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<Dictionary<string, object>>(null,
                    Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, GetChatMessagesResponseCallback, callback);
            }
            catch { if (callback != null) callback(null); }
        }
        /// <summary>
        /// Returns only the first matching chat object, or null when there is none or the first
        /// entry is not a dictionary.
        /// </summary>
        void GetChatMessagesResponseCallback(WebRequester.Request req)
        {
            var resultsItem = (Dictionary<string, object>)null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                if (m_jsonResults.ContainsKey("results") && m_jsonResults["results"] is List<object>)
                {
                    var results = m_jsonResults["results"] as List<object>;
                    if (results.Count > 0)
                        resultsItem = results[0] as Dictionary<string, object>;
                }
            }

            req.Complete(resultsItem);
        }

        /// <summary>
        /// Looks a user up by exact username. The name is JSON-escaped for the where clause before
        /// the whole URL is URI-escaped. The callback gets true when the reply held at least one
        /// user record, and every returned record is cached for later invites.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void ConfirmUserNameExists(string userName, WebRequester.UserParamCallback<bool> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(false);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpCreateUserUrl);
                m_httpParams.Append("?where={\"username\":\"");
                m_httpParams.Append(EscapeJsonString(userName));
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<bool>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, ConfirmUserNameResponseCallback, callback, true, WebRequester.RequestFlags.None);
            }
            catch { }
        }
        /// <summary>
        /// UpdateUserIdCache reports true for any usable record, whether or not it was already
        /// cached.
        /// </summary>
        void ConfirmUserNameResponseCallback(WebRequester.Request req)
        {
            var success = false;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                success = UpdateUserIdCache(m_jsonResults);
            }

            req.Complete(success);
        }

        /// <summary>
        /// Uses the same username query as ConfirmUserNameExists, but
        /// GetUserProfileResponseCallback turns the first matching record into a UserProfileData.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void GetUserProfile(string userName, WebRequester.UserParamCallback<UserProfileData?> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpCreateUserUrl);
                m_httpParams.Append("?where={\"username\":\"");
                m_httpParams.Append(EscapeJsonString(userName));
                m_httpParams.Append("\"}");

                WebRequester.Instance.ServiceRequest<UserProfileData?>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, GetUserProfileResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { }
        }
        /// <summary>
        /// Caches every returned user, then builds the result from the first record only. Profile
        /// fields come from ReadJson, and the email is added with the copy constructor. A record
        /// with an email but no profile gets the email constructor's defaults (-1 numbers,
        /// notifications 0, language en). A record with neither leaves the result null.
        /// </summary>
        void GetUserProfileResponseCallback(WebRequester.Request req)
        {
            UserProfileData? retData = null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                UpdateUserIdCache(m_jsonResults);

                if (m_jsonResults != null && m_jsonResults.ContainsKey("results"))
                {
                    var results = m_jsonResults["results"] as List<object>;
                    if (results != null && results.Count > 0)
                    {
                        var result = results[0] as Dictionary<string, object>;
                        if (result != null)
                        {
                            if (result.ContainsKey("profile"))
                            {
                                var profileDict = result["profile"] as Dictionary<string, object>;
                                if (profileDict != null)
                                {
                                    retData = UserProfileData.ReadJson(profileDict);
                                }
                            }

                            if (result.ContainsKey("email"))
                            {
                                if (retData == null)
                                {
                                    retData = new UserProfileData(result["email"] as string);
                                }
                                else
                                {
                                    retData = new UserProfileData(retData.Value, result["email"] as string);
                                }
                            }
                        }
                    }
                }
            }

            req.Complete(retData);
        }

        /// <summary>
        /// Adds each result that has both objectId and username to m_cachedIds, keeping any id
        /// already stored for that name. Returns true if at least one such result was seen.
        /// Example: [{objectId:x, username:ann}] adds ann to x and returns true; an empty or
        /// missing results list returns false.
        /// </summary>
        bool UpdateUserIdCache(Dictionary<string, object> jsonResults)
        {
            var success = false;
            if (jsonResults != null && jsonResults.ContainsKey("results") && jsonResults["results"] is List<object>)
            {
                var results = jsonResults["results"] as List<object>;
                for (int ii = 0; ii < results.Count; ++ii)
                {
                    var result = results[ii] as Dictionary<string, object>;
                    if (result != null && result.ContainsKey("objectId") && result.ContainsKey("username"))
                    {
                        var userId = (string)result["objectId"];
                        var userName = (string)result["username"];
                        if (!m_cachedIds.ContainsKey(userName))
                        {
                            m_cachedIds.Add(userName, userId);
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Value type, so copies are independent; replacing the email goes through the copy
        /// constructor instead of mutating a shared instance.
        /// </summary>
        public struct UserProfileData
        {
            public int EmblemIndex1;
            public int EmblemRank1;
            public int EmblemIndex2;
            public int EmblemRank2;
            public int EmblemIndex3;
            public int EmblemRank3;
            public int XP;
            public int Prestige;

            public int EmailNotifications;
            public string EmailLang;

            public string Email;

            /// <summary>
            /// Starting point for a user with no stored profile: every emblem, rank, XP and
            /// prestige value is -1, notifications 0 and language en.
            /// </summary>
            public UserProfileData(string email)
            {
                EmblemIndex1 = -1;
                EmblemRank1 = -1;
                EmblemIndex2 = -1;
                EmblemRank2 = -1;
                EmblemIndex3 = -1;
                EmblemRank3 = -1;
                XP = -1;
                Prestige = -1;
                EmailNotifications = 0;
                EmailLang = "en";
                Email = email;
            }

            /// <summary>
            /// Copies every profile field from data and replaces only Email.
            /// </summary>
            public UserProfileData(UserProfileData data, string email)
            {
                EmblemIndex1 = data.EmblemIndex1;
                EmblemRank1 = data.EmblemRank1;
                EmblemIndex2 = data.EmblemIndex2;
                EmblemRank2 = data.EmblemRank2;
                EmblemIndex3 = data.EmblemIndex3;
                EmblemRank3 = data.EmblemRank3;
                XP = data.XP;
                Prestige = data.Prestige;
                EmailNotifications = data.EmailNotifications;
                EmailLang = data.EmailLang;
                Email = email;
            }

            /// <summary>
            /// Each key is optional. A missing key keeps the default(T) value, so ints stay 0 and
            /// EmailLang stays null, unlike the -1 and en set by the email constructor. The
            /// unboxing casts need the reader to have stored boxed ints; another boxed numeric type
            /// throws InvalidCastException. Email is not read here.
            /// </summary>
            public static UserProfileData ReadJson(Dictionary<string, object> results)
            {
                var retData = new UserProfileData();
                if (results.ContainsKey("idx1"))
                {
                    retData.EmblemIndex1 = (int)results["idx1"];
                }
                if (results.ContainsKey("rank1"))
                {
                    retData.EmblemRank1 = (int)results["rank1"];
                }
                if (results.ContainsKey("idx2"))
                {
                    retData.EmblemIndex2 = (int)results["idx2"];
                }
                if (results.ContainsKey("rank2"))
                {
                    retData.EmblemRank2 = (int)results["rank2"];
                }
                if (results.ContainsKey("idx3"))
                {
                    retData.EmblemIndex3 = (int)results["idx3"];
                }
                if (results.ContainsKey("rank3"))
                {
                    retData.EmblemRank3 = (int)results["rank3"];
                }
                if (results.ContainsKey("xp"))
                {
                    retData.XP = (int)results["xp"];
                }
                if (results.ContainsKey("prestige"))
                {
                    retData.Prestige = (int)results["prestige"];
                }
                if (results.ContainsKey("emailNotifications"))
                {
                    retData.EmailNotifications = (int)results["emailNotifications"];
                }
                if (results.ContainsKey("emailLang"))
                {
                    retData.EmailLang = results["emailLang"] as string;
                }
                return retData;
            }

            /// <summary>
            /// Writes the "profile" key and its object without surrounding braces, so the caller
            /// supplies them, as UpdateUserProfile does. Email is not written, so a profile update
            /// leaves the stored email as it is.
            /// </summary>
            public void WriteJson(StringBuilder bldr)
            {
                bldr.Append("\"profile\":{");
                WebUtil.JSON.WritePair("idx1", EmblemIndex1, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("rank1", EmblemRank1, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("idx2", EmblemIndex2, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("rank2", EmblemRank2, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("idx3", EmblemIndex3, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("rank3", EmblemRank3, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("xp", XP, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("prestige", Prestige, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("emailNotifications", EmailNotifications, bldr);
                bldr.Append(",");
                WebUtil.JSON.WritePair("emailLang", EmailLang, bldr);
                bldr.Append("}");
            }
        }

        /// <summary>
        /// PUTs the profile object to the current user's record. No response callback is given, so
        /// the outcome is not reported.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void UpdateUserProfile(UserProfileData data)
        {
            if (!HasToken())
            {
                return;
            }

            try
            {
                var jsonData = (byte[])null;
                lock (m_jsonStrBuilder)
                {
                    m_jsonStrBuilder.Remove(0, m_jsonStrBuilder.Length);
                    m_jsonStrBuilder.Append("{");
                    data.WriteJson(m_jsonStrBuilder);
                    m_jsonStrBuilder.Append("}");
                    jsonData = Encoding.UTF8.GetBytes(m_jsonStrBuilder.ToString());
                }

                WebRequester.Instance.ServiceRequest<UserProfileData?>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpCreateUserUrl + "/" + ParseUserObjId),
                    "PUT", jsonData);
            }
            catch { }
        }


        /// <summary>
        /// Looks users up by steamId with an unquoted number, matching the numeric form that
        /// ParseCreateUser writes. The callback receives a username or null.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public void ConfirmUserBySteamId(ulong id, WebRequester.UserParamCallback<string> callback)
        {
            if (!HasToken())
            {
                if (callback != null) callback(null);
                return;
            }

            try
            {
                m_httpParams.Remove(0, m_httpParams.Length);
                m_httpParams.Append(m_httpCreateUserUrl);
                m_httpParams.Append("?where={\"steamId\":");
                m_httpParams.Append(id.ToString());
                m_httpParams.Append("}");

                WebRequester.Instance.ServiceRequest<string>(GetFirstSignedInGamer(), Uri.EscapeUriString(m_httpParams.ToString()),
                    "GET", null, ConfirmUserBySteamIdResponseCallback, callback, null, WebRequester.RequestFlags.None);
            }
            catch { }
        }
        /// <summary>
        /// Caches every returned user and completes with the first username found, or null when
        /// there are none.
        /// </summary>
        void ConfirmUserBySteamIdResponseCallback(WebRequester.Request req)
        {
            string ret = null;
            lock (m_jsonResults)
            {
                ReadJSonResults(req);
                if (m_jsonResults.ContainsKey("results") && m_jsonResults["results"] is List<object>)
                {
                    var results = m_jsonResults["results"] as List<object>;
                    for (int ii = 0; ii < results.Count; ++ii)
                    {
                        var result = results[ii] as Dictionary<string, object>;
                        if (result != null && result.ContainsKey("objectId") && result.ContainsKey("username"))
                        {
                            var userId = (string)result["objectId"];
                            var userName = (string)result["username"];
                            if (!m_cachedIds.ContainsKey(userName))
                            {
                                m_cachedIds.Add(userName, userId);
                            }
                            if (ret == null)
                                ret = userName;
                        }
                    }
                }
            }

            req.Complete(ret);
        }

        HttpWebRequest CreateWebRequest(string urlStr, string method)
        {
            HttpWebRequest retRequest = null;
            retRequest = (HttpWebRequest)HttpWebRequest.Create(urlStr);
            WebRequester.SetupWebRequest(WebRequester.Destinations.LiveServices, retRequest, null, method, null);
            return retRequest;
        }

        /// <summary>
        /// Fetches the response stream, parses it into m_jsonResults and closes the stream on every
        /// path. Callers hold the m_jsonResults lock, since the parse writes into the shared
        /// dictionary.
        /// </summary>
        void ReadJSonResults(WebRequester.Request req)
        {
            Stream responseStream = null;
            try
            {
                responseStream = req.GetResponseStream();
                ReadJSonResults(responseStream);
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }
        }

        /// <summary>
        /// Reads the whole body as text with StreamReader, which assumes UTF-8 unless a byte-order
        /// mark says otherwise, and parses it into m_jsonResults. The finally block closes the
        /// stream even when reading or parsing throws.
        /// </summary>
        void ReadJSonResults(Stream responseStream)
        {
            StreamReader readStrm = null;
            try
            {
                readStrm = new StreamReader(responseStream);
                var convString = readStrm.ReadToEnd();
                WebUtil.JSON.ReadObject(convString, m_jsonResults);
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }
        }

        [System.Security.SecurityCritical]
        bool HasToken()
        {
            return true;
        }

        /// <summary>
        /// Returns the current session token; it is empty whenever no user is signed in.
        /// </summary>
        override public string GetPartnerToken()
        {
            return ParseSessionToken;
        }

        public string GetCleanPartnerToken()
        {
            return ParseSessionToken;
        }

        /* ID TO GAMERTAG */

        public string GetParseGamerID(Gamer g)
        {
            if (g == null)
            {
                return "";
            }

            return GetParseGamerID(g.Gamertag);
        }

        /// <summary>
        /// Returns the cached object id for the gamertag, ignoring case, or an empty string. It
        /// never asks the server.
        /// </summary>
        public string GetParseGamerID(string gamertag)
        {
            // A lock here isn't too performant since we do all of these in a loop
            //  which can cause a cascade of lock waits.
            // Just one outstanding operation should be more than enough considering
            //  what all we use it for in our loops.
            if (gamertag != null && m_cachedIds.ContainsKey(gamertag))
                return m_cachedIds[gamertag];
            return "";
        }

        /// <summary>
        /// Scans the cached ids for one whose WebUtil.GetStringHash, compared as a long, equals
        /// xuid, and returns the first such id or an empty string.
        /// </summary>
        public string GetParseGamerID(ulong xuid)
        {
            foreach (var kvp in m_cachedIds)
            {
                if (WebUtil.GetStringHash(kvp.Value) == (long)xuid)
                    return kvp.Value;
            }
            return "";
        }

        /// <summary>
        /// A null gamer gives 0; otherwise the value comes from hashing the gamertag.
        /// </summary>
        public ulong GetUniqueGamerID(Gamer g)
        {
            if (g == null)
                return 0;
            return GetUniqueGamerID(g.Gamertag);
        }

        /// <summary>
        /// The id is WebUtil.GetStringHash of the gamertag cast to ulong. A negative hash wraps, so
        /// -1 becomes 18446744073709551615.
        /// </summary>
        public ulong GetUniqueGamerID(string gamertag)
        {
            GetParseGamerID(gamertag);
            return (ulong)WebUtil.GetStringHash(gamertag);
        }

        /// <summary>
        /// Moves WaitForSignIn to Init only when the gamer who signed in has the activated gamer's
        /// gamertag, is signed in to Live and is not a guest. Other sign-ins are ignored.
        /// </summary>
        void OnGamerSignIn(object sender, SignedInEventArgs e)
        {
            if (m_titleInitStatus == TitleInitStatus.WaitForSignIn &&
                m_activatedGamer != null && e.Gamer != null &&
                m_activatedGamer.Gamertag == e.Gamer.Gamertag &&
                e.Gamer.IsSignedInToLive && !e.Gamer.IsGuest)
            {
                m_titleInitStatus = TitleInitStatus.Init;
            }
        }
        /// <summary>
        /// Reacts only while Connecting or Connected, and only when the activated gamer is the one
        /// signing out. It closes all web requests and uninitializes the cloud save device. The
        /// reset then happens at once, or, if requests are still pending, later: status
        /// WaitForRequests lets Update perform it once they drain.
        /// </summary>
        void OnGamerSignOut(object sender, SignedOutEventArgs e)
        {
            var isSignedIn = m_titleInitStatus == TitleInitStatus.Connecting ||
                m_titleInitStatus == TitleInitStatus.Connected;
            if (isSignedIn &&
                m_activatedGamer != null && e.Gamer != null &&
                m_activatedGamer.Gamertag == e.Gamer.Gamertag)
            {
                WebRequester.Instance.CloseAll(false);

                if (Infrastructure.World.Instance != null
                    && Infrastructure.World.Instance.GameManager != null
                    && Infrastructure.World.Instance.GameManager.CloudSaveDevice != null)
                    Infrastructure.World.Instance.GameManager.CloudSaveDevice.Uninitialize();

                if (WebRequester.Instance.HasPendingRequests)
                {
                    m_titleInitStatus = TitleInitStatus.WaitForRequests;
                }
                else
                {
                    ResetConnectionSafeCritical(null);
                }
            }
        }
    }
}
