/*
 * Declares P/Invoke bindings into the native CustomInterop library for HTTP requests, auth tokens,
 * network startup and service endpoints, plus the numeric constants those calls take. Every method
 * is a static extern with no managed body, so all behaviour lives on the native side, and the
 * class keeps no managed state beyond constants and a private enum. Handles come back as IntPtr
 * and are threaded between calls by parameter: the one from XHttpOpen is the session argument of
 * XHttpConnect and XHttpDoWork. XHttpConnect's result feeds XHttpOpenRequest, whose request handle
 * is what the send, receive, header and read calls take.
 */
using System;
using System.Runtime.InteropServices;

namespace CustomMethod
{
    public class CustomMethodClass
    {
        /// <summary>
        /// Steps of a staged sequence in the order listed, valued consecutively from 0, so Init is
        /// 0, PutFile is 5 and Done is 8.
        /// </summary>
        private enum TestState
        {
            Init = 0,
            XHttpStartUp,
            XAuthStartUp,
            XHttpOpen,
            XAuthGetToken,
            PutFile,
            UnInit,
            Wait,
            Done
        }

        #region XHTTP const

        /// <summary>
        /// Status flags are single powers of two, from 2048 (2^11) to 4194304 (2^22), so any set of
        /// them can be OR-ed into one UInt32 mask without bits colliding, such as the notification
        /// flags argument of XHttpSetStatusCallback.
        /// </summary>
        public const UInt32 XHTTP_CALLBACK_STATUS_HANDLE_CLOSING = 2048U;

        public const UInt32 XHTTP_CALLBACK_STATUS_REDIRECT = 16384U;

        public const UInt32 XHTTP_CALLBACK_STATUS_INTERMEDIATE_RESPONSE = 32768U;

        public const UInt32 XHTTP_CALLBACK_STATUS_HEADERS_AVAILABLE = 131072U;

        public const UInt32 XHTTP_CALLBACK_STATUS_READ_COMPLETE = 524288U;

        public const UInt32 XHTTP_CALLBACK_STATUS_WRITE_COMPLETE = 1048576U;

        public const UInt32 XHTTP_CALLBACK_STATUS_REQUEST_ERROR = 2097152U;

        public const UInt32 XHTTP_CALLBACK_STATUS_SENDREQUEST_COMPLETE = 4194304U;

        /// <summary>
        /// Query levels are plain indexes below 65536 rather than bit flags, and they are not
        /// declared in numeric order: CONTENT_RANGE is 42 while RAW_HEADERS_CRLF is 22.
        /// </summary>
        public const UInt32 XHTTP_QUERY_ACCEPT = 0U;

        public const UInt32 XHTTP_QUERY_ACCEPT_CHARSET = 1U;

        public const UInt32 XHTTP_QUERY_ACCEPT_ENCODING = 2U;

        public const UInt32 XHTTP_QUERY_ACCEPT_LANGUAGE = 3U;

        public const UInt32 XHTTP_QUERY_ACCEPT_RANGES = 4U;

        public const UInt32 XHTTP_QUERY_ALLOW = 5U;

        public const UInt32 XHTTP_QUERY_CACHE_CONTROL = 6U;

        public const UInt32 XHTTP_QUERY_CONNECTION = 7U;

        public const UInt32 XHTTP_QUERY_CONTENT_LANGUAGE = 8U;

        public const UInt32 XHTTP_QUERY_CONTENT_LENGTH = 9U;

        public const UInt32 XHTTP_QUERY_CONTENT_RANGE = 42U;

        public const UInt32 XHTTP_QUERY_CONTENT_TRANSFER_ENCODING = 10U;

        public const UInt32 XHTTP_QUERY_CONTENT_TYPE = 11U;

        public const UInt32 XHTTP_QUERY_DATE = 12U;

        public const UInt32 XHTTP_QUERY_EXPIRES = 13U;

        public const UInt32 XHTTP_QUERY_EXT = 14U;

        public const UInt32 XHTTP_QUERY_HOST = 15U;

        public const UInt32 XHTTP_QUERY_IF_MATCH = 16U;

        public const UInt32 XHTTP_QUERY_IF_MODIFIED_SINCE = 17U;

        public const UInt32 XHTTP_QUERY_IF_NONE_MATCH = 18U;

        public const UInt32 XHTTP_QUERY_IF_RANGE = 19U;

        public const UInt32 XHTTP_QUERY_IF_UNMODIFIED_SINCE = 20U;

        public const UInt32 XHTTP_QUERY_LAST_MODIFIED = 21U;

        public const UInt32 XHTTP_QUERY_MAN = 23U;

        public const UInt32 XHTTP_QUERY_MIME_VERSION = 24U;

        public const UInt32 XHTTP_QUERY_MX = 25U;

        public const UInt32 XHTTP_QUERY_NT = 26U;

        public const UInt32 XHTTP_QUERY_NTS = 27U;

        public const UInt32 XHTTP_QUERY_RANGE = 28U;

        public const UInt32 XHTTP_QUERY_RAW_HEADERS_CRLF = 22U;

        public const UInt32 XHTTP_QUERY_REFERRER = 29U;

        public const UInt32 XHTTP_QUERY_SERVER = 30U;

        public const UInt32 XHTTP_QUERY_SEQ = 31U;

        public const UInt32 XHTTP_QUERY_SID = 32U;

        public const UInt32 XHTTP_QUERY_ST = 33U;

        public const UInt32 XHTTP_QUERY_TIMEOUT = 34U;

        public const UInt32 XHTTP_QUERY_TRANSFER_ENCODING = 35U;

        public const UInt32 XHTTP_QUERY_UNLESS_MODIFIED_SINCE = 36U;

        public const UInt32 XHTTP_QUERY_USER_AGENT = 37U;

        public const UInt32 XHTTP_QUERY_USN = 38U;

        public const UInt32 XHTTP_QUERY_X_DELAY = 39U;

        public const UInt32 XHTTP_QUERY_X_DELAYFLAGS = 40U;

        public const UInt32 XHTTP_QUERY_X_ERR = 41U;

        public const UInt32 XHTTP_QUERY_MAX = 42U;

        /// <summary>
        /// These two sit at the top of the 16-bit range, apart from the small sequential levels
        /// above.
        /// </summary>
        public const UInt32 XHTTP_QUERY_STATUS_CODE = 65534U;

        public const UInt32 XHTTP_QUERY_CUSTOM = 65535U;

        /// <summary>
        /// The query flags use bits 31 down to 28, which no query level above touches, so OR-ing a
        /// flag onto a level keeps both intact: CONTENT_LENGTH | FLAG_NUMBER is 9 + 536870912 =
        /// 536870921.
        /// </summary>
        public const UInt32 XHTTP_QUERY_FLAG_REQUEST_HEADERS = 2147483648U;

        public const UInt32 XHTTP_QUERY_FLAG_SYSTEMTIME = 1073741824U;

        public const UInt32 XHTTP_QUERY_FLAG_NUMBER = 536870912U;

        public const UInt32 XHTTP_QUERY_FLAG_FILETIME = 268435456U;

        /// <summary>
        /// Private codes 1 through 5, one per named API call.
        /// </summary>
        private const int CALLBACK_ERROR_API_RECEIVE_RESPONSE = 1;

        private const int CALLBACK_ERROR_API_QUERY_DATA_AVAILABLE = 2;

        private const int CALLBACK_ERROR_API_READ_DATA = 3;

        private const int CALLBACK_ERROR_API_WRITE_DATA = 4;

        private const int CALLBACK_ERROR_API_SEND_REQUEST = 5;

        /// <summary>
        /// Because context is a ref parameter, native code passes a pointer, and a value the
        /// managed handler writes into context is seen by the caller on return.
        /// </summary>
        public delegate void Xhttp_Status_Callback([In] IntPtr hInternet, [In] [Out] ref UInt32 context, [In] UInt32 internetStatus, [In] IntPtr statusInformation, [In] UInt32 statusInformationLength);

        /// <summary>
        /// Each import binds to CustomInterop with an entry point equal to the managed name plus
        /// "_interop". None sets CharSet, so string parameters marshal by default as ANSI char
        /// pointers, and their lengths are passed as separate arguments.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpStartup_interop")]
        public static extern int XHttpStartup();

        [DllImport("CustomInterop", EntryPoint = "XHttpShutdown_interop")]
        public static extern void XHttpShutdown();

        [DllImport("CustomInterop", EntryPoint = "XAuthStartup_interop")]
        public static extern UInt32 XAuthStartup();

        [DllImport("CustomInterop", EntryPoint = "XAuthShutdown_interop")]
        public static extern UInt32 XAuthShutdown();

        /// <summary>
        /// The marshaler sizes the native buffer from the StringBuilder's capacity, so give
        /// out_buffer a capacity of at least in_size before calling, or native writes can run past
        /// it.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XAuthGetToken_interop")]
        public static extern UInt32 XAuthGetToken(UInt32 in_userIndex,
            UInt32 in_urlLength, [In] string in_url, UInt32 in_size, [Out] System.Text.StringBuilder out_buffer);

        [DllImport("CustomInterop", EntryPoint = "GetLastError_interop")]
        public static extern UInt32 GetLastError();

        [DllImport("CustomInterop", EntryPoint = "XHttpOpen_interop")]
        public static extern IntPtr XHttpOpen([In] string in_UserAgent, UInt32 in_UserAgentLength, int in_UseHttps);

        [DllImport("CustomInterop", EntryPoint = "XHttpCloseHandle_interop")]
        public static extern int XHttpCloseHandle(IntPtr in_hInternet);

        [DllImport("CustomInterop", EntryPoint = "XHttpConnect_interop")]
        public static extern IntPtr XHttpConnect(IntPtr in_hSession, [In] string in_ServerName, UInt32 in_ServerNameLength, ushort in_Port, int in_UseHttps);

        [DllImport("CustomInterop", EntryPoint = "XHttpOpenRequest_interop")]
        public static extern IntPtr XHttpOpenRequest(IntPtr in_hConnect, [In] string in_Verb, UInt32 in_VerbLength, [In] string in_ObjectName, UInt32 in_ObjectLength);

        /// <summary>
        /// Only a raw function pointer reaches native code, so the delegate instance passed here
        /// must stay referenced from managed code for as long as native code may invoke it;
        /// otherwise the garbage collector can reclaim it and a later callback jumps into freed
        /// memory.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpSetStatusCallback_interop")]
        public static extern Xhttp_Status_Callback XHttpSetStatusCallback(IntPtr in_hInternet, [In] [MarshalAs(UnmanagedType.FunctionPtr)] Xhttp_Status_Callback in_InternetCallback, UInt32 in_NotificationFlags);

        /// <summary>
        /// The byte array arrives as a pointer to its first element with no length attached, which
        /// is why the optional and total lengths travel as their own arguments.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpSendRequest_interop")]
        public static extern int XHttpSendRequest(IntPtr in_hRequest, [In] string in_Headers, UInt32 in_HeadersLength, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] in_Optional, UInt32 in_OptionalLength, UInt32 in_TotalLength);

        [DllImport("CustomInterop", EntryPoint = "XHttpDoWork_interop")]
        public static extern int XHttpDoWork(IntPtr in_hSession, UInt32 in_Milliseconds);

        /// <summary>
        /// out_buffer is a raw IntPtr, so the caller allocates and frees the unmanaged memory
        /// itself; the length and index go by reference, letting native code write updated values
        /// back.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpQueryHeaders_interop")]
        public static extern int XHttpQueryHeaders(IntPtr in_hRequest, UInt32 in_InfoLevel, [In] string in_Name, UInt32 in_NameLength, IntPtr out_buffer, ref UInt32 in_out_BufferLength, ref UInt32 in_out_Index);

        /// <summary>
        /// Writes a single UInt32 result through the ref argument instead of filling a buffer.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpQueryHeadersStatusCode_interop")]
        public static extern int XHttpQueryHeadersStatusCode(IntPtr in_hRequest, ref UInt32 out_statusCode);

        [DllImport("CustomInterop", EntryPoint = "XHttpQueryHeadersContentLength_interop")]
        public static extern int XHttpQueryHeadersContentLength(IntPtr in_hRequest, ref UInt32 out_contentLen);

        [DllImport("CustomInterop", EntryPoint = "XHttpReceiveResponse_interop")]
        public static extern int XHttpReceiveResponse(IntPtr in_hRequest);

        /// <summary>
        /// The array is passed as a pointer to its first element, with offset and byte count given
        /// separately because native code cannot see the array's length.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XHttpReadData_interop")]
        public static extern int XHttpReadData(IntPtr in_hRequest, [MarshalAs(UnmanagedType.LPArray)] byte[] in_buf, UInt32 offset, UInt32 in_bytesToRead);

        [DllImport("CustomInterop", EntryPoint = "XHttpGetCallbackStatus_interop")]
        public static extern UInt32 XHttpGetCallbackStatus();

        [DllImport("CustomInterop", EntryPoint = "XHttpGetCallbackError_interop")]
        public static extern int XHttpGetCallbackError(ref UInt32 out_error, ref UInt32 out_hresult);

        [DllImport("CustomInterop", EntryPoint = "XHttpGetCallbackSizeRead_interop")]
        public static extern UInt32 XHttpGetCallbackSizeRead();

        [DllImport("CustomInterop", EntryPoint = "XNetStartup_interop")]
        public static extern void XNetStartup();

        [DllImport("CustomInterop", EntryPoint = "XNetCleanup_interop")]
        public static extern void XNetCleanup();

        /// <summary>
        /// Same rule as XAuthGetToken: the StringBuilder needs a capacity of at least
        /// in_ServiceEndpointLength before the call.
        /// </summary>
        [DllImport("CustomInterop", EntryPoint = "XGetServiceEndpoint_interop")]
        public static extern UInt32 XGetServiceEndpoint(
            [In] string in_ServiceName,
            UInt32 in_ServiceNameLength,
            [Out] System.Text.StringBuilder out_ServiceEndpoint,
            UInt32 in_ServiceEndpointLength);

        [DllImport("CustomInterop", EntryPoint = "IsSimplifiedChinese_interop")]
        public static extern int IsSimplifiedChinese();

        #endregion
    }

}
