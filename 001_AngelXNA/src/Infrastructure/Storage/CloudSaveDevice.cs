/*
 * Keeps the signed-in user's save files as objects on a remote REST service, one object per file,
 * filtered by owner, container and name. The synchronous operations build a where-query through
 * QueryUrl, read the matching objects with Query and then send PUT, POST or DELETE requests
 * through Send, all on the calling thread. SaveAsync, DeleteAsync and CopyFromDevice run the same
 * helpers on the thread pool through RunInBackground. GetFilesAsync goes through
 * WebRequester.ServiceRequest and reports through GetFilesCompleted. All of these share the
 * pending counter behind IsBusy. SetupEndpoints must run before Initialize, or the device never
 * becomes ready.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using AngelXNA.Net;
using AngelXNA.Util;

namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// Save device kept on the online service for the signed-in user: each file is one object
    /// (owner, container, name, base64 data) of the CloudSave class, readable and writable only
    /// by its owner. It is ready once the user has signed in and Initialize has been called.
    /// </summary>
    public class CloudSaveDevice : ISaveDevice
    {
        /// <summary>
        /// Shared by every instance and read by every request; it stays null until SetupEndpoints
        /// runs.
        /// </summary>
        private static string s_classUrl;

        /// <summary>
        /// Only Initialize and Uninitialize set this flag; IsReady also rechecks the sign-in, so
        /// signing out makes the device not ready without any call here.
        /// </summary>
        private volatile bool m_bReady;
        /// <summary>
        /// Counts background uploads, deletes and list requests in flight; worker threads decrement
        /// it, so it changes only through Interlocked.
        /// </summary>
        private int m_pending;

        /// <summary>
        /// Raised on the game thread with the names and dates of the files GetFilesAsync listed.
        /// </summary>
        public event GetFilesCompletedEventHandler GetFilesCompleted;

        /// <summary>
        /// Sets the base address of the service (ending in "/").
        /// </summary>
        public static void SetupEndpoints(string baseUrl)
        {
            // For example, a base of "base/" gives "base/classes/CloudSave"; the object ids of
            // single files are appended after a further "/".
            s_classUrl = baseUrl + "classes/CloudSave";
        }

        public void Initialize()
        {
            // Readiness is captured at this call, so a user who signs in later needs Initialize to
            // be called again.
            m_bReady = s_classUrl != null && NetAsyncGameManager.IsParseSignedIn();
        }

        public void Uninitialize()
        {
            m_bReady = false;
        }

        public bool IsReady
        {
            get { return m_bReady && NetAsyncGameManager.IsParseSignedIn(); }
        }

        /// <summary>
        /// True while the user's sign-in, which makes the device ready, is under way.
        /// </summary>
        public bool IsConnecting
        {
            get { return !IsReady && NetAsyncGameManager.IsParseSigningIn(); }
        }

        public bool IsBusy
        {
            get { return m_pending > 0; }
        }

        /// <summary>
        /// The service sets no limit on the space of a user.
        /// </summary>
        public long FreeSpace
        {
            get { return long.MaxValue; }
        }

        #region Requests
        private void CheckReady()
        {
            // Every synchronous operation calls this first; Load is the exception, because it
            // catches the throw and hands on a null stream instead.
            if (!IsReady)
                throw new InvalidOperationException("The cloud save device is not connected.");
        }

        /// <summary>
        /// Blocks until the whole response has been read; errors from creating or sending the
        /// request, or from reading the response, reach the caller unchanged.
        /// </summary>
        private static string Send(string method, string url, string body)
        {
            byte[] data = body != null ? Encoding.UTF8.GetBytes(body) : null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The request is set up before the body is written, because headers cannot change once
            // the request stream has been opened.
            WebRequester.SetupWebRequest(WebRequester.Destinations.LiveServices, request, null, method, data);
            if (data != null)
            {
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static string QueryUrl(string containerName, string fileName)
        {
            // Builds a JSON filter such as {"owner":id,"container":"saves"}; a null file name
            // leaves out the name pair, so the query matches every file of the container.
            StringBuilder where = new StringBuilder();
            where.Append('{');
            WebUtil.JSON.WritePair("owner", NetAsyncGameManager.ParseUserObjId, where);
            where.Append(',');
            WebUtil.JSON.WritePair("container", containerName, where);
            if (fileName != null)
            {
                where.Append(',');
                WebUtil.JSON.WritePair("name", fileName, where);
            }
            where.Append('}');
            return s_classUrl + "?where=" + Uri.EscapeDataString(where.ToString());
        }

        /// <summary>
        /// The objects of the container (or of the one file) of the signed-in user.
        /// </summary>
        private static List<Dictionary<string, object>> Query(string containerName, string fileName)
        {
            // Only top-level keys such as "results" are matched regardless of case.
            Dictionary<string, object> answer = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            WebUtil.JSON.ReadObject(Send("GET", QueryUrl(containerName, fileName), null), answer);
            return ReadResults(answer);
        }

        private static List<Dictionary<string, object>> ReadResults(Dictionary<string, object> answer)
        {
            List<Dictionary<string, object>> found = new List<Dictionary<string, object>>();
            // A missing or non-list "results" gives an empty list, and entries that are not
            // objects are skipped, so a malformed answer reads as no files.
            List<object> results = answer.ContainsKey("results") ? answer["results"] as List<object> : null;
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    Dictionary<string, object> o = results[i] as Dictionary<string, object>;
                    if (o != null)
                        found.Add(o);
                }
            }
            return found;
        }

        private static void Upload(string containerName, string fileName, byte[] bytes)
        {
            // Queries first to choose between updating an existing object and creating a new one,
            // which costs two round trips for each save.
            List<Dictionary<string, object>> existing = Query(containerName, fileName);
            StringBuilder body = new StringBuilder();
            body.Append('{');
            WebUtil.JSON.WritePair("data", Convert.ToBase64String(bytes), body);
            // When the file exists, only the first match is updated, and the body carries just the
            // new data.
            if (existing.Count > 0)
            {
                body.Append('}');
                Send("PUT", s_classUrl + "/" + (string)existing[0]["objectId"], body.ToString());
                return;
            }

            // A new object also carries its owner, container and name, plus an ACL keyed by the
            // owner's id.
            string owner = NetAsyncGameManager.ParseUserObjId;
            body.Append(',');
            WebUtil.JSON.WritePair("owner", owner, body);
            body.Append(',');
            WebUtil.JSON.WritePair("container", containerName, body);
            body.Append(',');
            WebUtil.JSON.WritePair("name", fileName, body);
            body.Append(",\"ACL\":{");
            WebUtil.JSON.WriteString(owner, body);
            // The three closing braces end the permission object, the ACL and the body, giving
            // {"data":…,"owner":…,"container":…,"name":…,"ACL":{id:{"read":true,"write":true}}}.
            body.Append(":{\"read\":true,\"write\":true}}}");
            Send("POST", s_classUrl, body.ToString());
        }

        private static void Remove(string containerName, string fileName)
        {
            // Deletes every match, so duplicate objects for one name all go; when nothing matches,
            // no request is sent.
            List<Dictionary<string, object>> existing = Query(containerName, fileName);
            for (int i = 0; i < existing.Count; i++)
                Send("DELETE", s_classUrl + "/" + (string)existing[i]["objectId"], null);
        }

        private void RunInBackground(WaitCallback work)
        {
            // The counter is raised before the work is queued, so IsBusy is already true when the
            // caller gets control back.
            Interlocked.Increment(ref m_pending);
            WebRequester.Instance.StorageRequestStarted();
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                try
                {
                    work(o);
                }
                catch (Exception e)
                {
                    // Failures are only logged; the caller is told nothing beyond IsBusy turning
                    // false.
                    WebRequester.LogException(e);
                }
                finally
                {
                    // The finally block keeps the counter and the started/ended notifications
                    // balanced even when the work throws.
                    Interlocked.Decrement(ref m_pending);
                    WebRequester.Instance.StorageRequestEnded();
                }
            });
        }
        #endregion

        #region ISaveDevice
        public void Save(string containerName, string fileName, FileAction saveAction, object userState)
        {
            CheckReady();
            using (MemoryStream ms = new MemoryStream())
            {
                // The action writes into memory first, and the upload then runs on this thread;
                // any upload error propagates to the caller.
                saveAction(ms, userState);
                Upload(containerName, fileName, ms.ToArray());
            }
        }

        /// <summary>
        /// Hands the file's content to the action; a file that is missing, or could not be
        /// fetched, is handed on as a null stream.
        /// </summary>
        public void Load(string containerName, string fileName, FileAction loadAction, object userState)
        {
            byte[] bytes = null;
            try
            {
                // This check sits inside the try, so a device that is not ready also gives the
                // action a null stream instead of throwing.
                CheckReady();
                List<Dictionary<string, object>> found = Query(containerName, fileName);
                if (found.Count > 0 && found[0].ContainsKey("data"))
                    bytes = Convert.FromBase64String((string)found[0]["data"]);
            }
            catch (Exception e)
            {
                WebRequester.LogException(e);
            }

            if (bytes == null)
            {
                loadAction(null, userState);
                return;
            }
            // The stream is read-only, because writable is false.
            using (MemoryStream ms = new MemoryStream(bytes, false))
            {
                loadAction(ms, userState);
            }
        }

        public void Delete(string containerName, string fileName)
        {
            CheckReady();
            Remove(containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            CheckReady();
            return Query(containerName, fileName).Count > 0;
        }

        public string[] GetFiles(string containerName)
        {
            return GetFiles(containerName, null);
        }

        /// <summary>
        /// Names of the container's files; the pattern may hold * and ? wildcards.
        /// </summary>
        public string[] GetFiles(string containerName, string pattern)
        {
            CheckReady();
            List<Dictionary<string, object>> found = Query(containerName, null);
            List<string> names = new List<string>();
            System.Text.RegularExpressions.Regex match = null;
            // Escapes the pattern and then restores the wildcards: "save?.dat" becomes
            // "^save.\.dat$", which matches "SAVE1.dat". A null or empty pattern lists every file.
            if (!string.IsNullOrEmpty(pattern))
                match = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            for (int i = 0; i < found.Count; i++)
            {
                // Objects without a string name are left out of the list.
                string name = found[i].ContainsKey("name") ? found[i]["name"] as string : null;
                if (name != null && (match == null || match.IsMatch(name)))
                    names.Add(name);
            }
            return names.ToArray();
        }

        public void Copy(string containerName, string fromFileName, string toFileName, FileAction loadAction)
        {
            CheckReady();
            List<Dictionary<string, object>> found = Query(containerName, fromFileName);
            // Unlike Load, a missing source throws here; the upload then replaces any existing
            // file with the target name, and loadAction is never used.
            if (found.Count == 0 || !found[0].ContainsKey("data"))
                throw new FileNotFoundException("No such file in the cloud", fromFileName);
            Upload(containerName, toFileName, Convert.FromBase64String((string)found[0]["data"]));
        }
        #endregion

        #region Background operations
        /// <summary>
        /// Saves in the background; IsBusy stays true until it is done.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction, object userState)
        {
            CheckReady();
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                // The action runs on the calling thread, and only the finished bytes are captured
                // for the background upload.
                saveAction(ms, userState);
                bytes = ms.ToArray();
            }
            RunInBackground(delegate(object o) { Upload(containerName, fileName, bytes); });
        }

        public void DeleteAsync(string containerName, string fileName, object userState)
        {
            CheckReady();
            RunInBackground(delegate(object o) { Remove(containerName, fileName); });
        }

        /// <summary>
        /// Copies a file of another device to the cloud in the background.
        /// </summary>
        public void CopyFromDevice(ISaveDevice device, string containerName, string fileName, object userState)
        {
            CheckReady();
            byte[] bytes = null;
            // The bytes are filled inside the callback and read after Load returns, so the
            // background upload sees them only if the other device calls the action before Load
            // returns.
            device.Load(containerName, fileName, delegate(Stream stream, object data)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }, userState);
            RunInBackground(delegate(object o) { Upload(containerName, fileName, bytes); });
        }

        /// <summary>
        /// Lists the container's files; GetFilesCompleted brings the names and their dates, or
        /// the error.
        /// </summary>
        public void GetFilesAsync(string containerName)
        {
            if (!IsReady)
            {
                // A device that is not ready reports through the event with empty arrays rather
                // than throwing.
                if (GetFilesCompleted != null)
                    GetFilesCompleted(this, new GetFilesCompletedEventArgs(new InvalidOperationException("The cloud save device is not connected."), new string[0], new DateTime[0], null));
                return;
            }

            // Raised here and lowered again in OnGetFilesDone.
            Interlocked.Increment(ref m_pending);
            WebRequester.Instance.StorageRequestStarted();
            // The answer is parsed in OnGetFilesResponse, and OnGetFilesDone handles the end of
            // the request.
            WebRequester.Instance.ServiceRequest<bool>(null, QueryUrl(containerName, null), "GET", null,
                OnGetFilesResponse, OnGetFilesDone, false, WebRequester.RequestFlags.None);
        }

        private void OnGetFilesResponse(WebRequester.Request req)
        {
            List<string> names = new List<string>();
            List<DateTime> dates = new List<DateTime>();
            Exception error = null;
            try
            {
                Dictionary<string, object> answer = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                using (StreamReader reader = new StreamReader(req.GetResponseStream()))
                {
                    WebUtil.JSON.ReadObject(reader.ReadToEnd(), answer);
                }
                List<Dictionary<string, object>> found = ReadResults(answer);
                for (int i = 0; i < found.Count; i++)
                {
                    string name = found[i].ContainsKey("name") ? found[i]["name"] as string : null;
                    // Entries without a name are skipped before either list grows, so names and
                    // dates stay aligned index for index.
                    if (name == null)
                        continue;
                    // A missing or unparseable updatedAt leaves DateTime.MinValue; a time with no
                    // zone is read as UTC.
                    DateTime date = DateTime.MinValue;
                    if (found[i].ContainsKey("updatedAt"))
                        DateTime.TryParse(found[i]["updatedAt"] as string, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
                    names.Add(name);
                    dates.Add(date);
                }
            }
            catch (Exception e)
            {
                // A parse error goes out in the event together with whatever names were collected
                // before it.
                error = e;
            }

            if (GetFilesCompleted != null)
                GetFilesCompleted(this, new GetFilesCompletedEventArgs(error, names.ToArray(), dates.ToArray(), null));
            req.Complete(true);
        }

        /// <summary>
        /// A request that failed before an answer came still reports, with an error.
        /// </summary>
        private void OnGetFilesDone(bool bAnswered)
        {
            // This balances the increment and the started notification made in GetFilesAsync.
            Interlocked.Decrement(ref m_pending);
            WebRequester.Instance.StorageRequestEnded();
            // When bAnswered is true, the event is left to OnGetFilesResponse, so a listing is not
            // reported twice.
            if (!bAnswered && GetFilesCompleted != null)
                GetFilesCompleted(this, new GetFilesCompletedEventArgs(new WebException("The cloud file list could not be fetched."), new string[0], new DateTime[0], null));
        }
        #endregion
    }
}
