/*
 * Represents one message in an asynchronous game session, carrying sender, session, object and
 * sequence identifiers, a timestamp, and a payload kept both as raw text and as an optional
 * AsyncDataBlob. ReadJSONDictionary fills the fields from a parsed JSON dictionary and derives
 * SenderXUID by hashing the sender string. WriteJSON emits sender, session, sequence number and
 * data as one JSON object, turning SenderXUID back into a sender id through the world's game
 * manager. Clone copies only the queue index, sequence number, sender XUID, timestamp and data
 * string.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AngelXNA.Util;
using AngelXNA.Infrastructure;

namespace AngelXNA.Net
{	
    public class AsyncGameMessage
    {
        /* AsyncGameMessages really only need to know about:
         * 
         * 1) What message was sent (protocol) 
         * 2) Who it was sent to (for a "net message" this is effectively broadcasted - the only mutable recipient is the local player),
         * 3) Who sent it
         * 4) What data was included in the message */

        public string SenderParseId;
        public string SessionId;
        public string ObjId;
        public int QueueIndex;

        public int SequenceNumber;

        public UInt64 SenderXUID;

        public DateTime Timestamp;

        public AsyncDataBlob Data;
        public string DataString;

        public AsyncGameMessage()
        {            
            return;
        }

        public void ReadJSONDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
                return;
            // sequenceNumber and data are read without a key check, so a dictionary missing either
            // throws KeyNotFoundException, and this cast requires a boxed int value.
            SequenceNumber = (int)dict["sequenceNumber"];
            if (dict.ContainsKey("objectId"))
                this.ObjId = dict["objectId"] as string;
            if (dict.ContainsKey("sender"))
            {
                this.SenderParseId = dict["sender"] as string;
                // SenderXUID is not read from the message; it is a hash of the sender id string.
                this.SenderXUID = (UInt64)WebUtil.GetStringHash(this.SenderParseId);
            }

            if (dict.ContainsKey("session"))
                this.SessionId = dict["session"] as string;

            // A missing or unparsable createdAt falls back to the local current time; a parsed
            // value is read with invariant culture and treated as UTC when it carries no zone.
            if (!dict.ContainsKey("createdAt") || !DateTime.TryParse((string)dict["createdAt"], System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AssumeUniversal, out this.Timestamp))
                this.Timestamp = DateTime.Now;

            this.DataString = (string)dict["data"];
            // The blob is filled only if one was attached before this call; otherwise the payload
            // exists only as DataString.
            if (this.Data != null)
                this.Data.ReadJSON(this.DataString);

            return;
        }

        public void WriteJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;
            
            strBldr.Append("{");

            // Requires World.Instance.GameManager to be a NetAsyncGameManager, or the cast throws
            // InvalidCastException.
            WebUtil.JSON.WritePair("sender", ((NetAsyncGameManager)World.Instance.GameManager).GetParseGamerID(this.SenderXUID), strBldr);
            strBldr.Append(",");
            WebUtil.JSON.WritePair("session", this.SessionId, strBldr);
            strBldr.Append(",");
            WebUtil.JSON.WritePair("sequenceNumber", SequenceNumber, strBldr);
            // The data member is written raw by the blob, or as an empty JSON string when no blob
            // is attached.
            strBldr.Append(",\"data\":");
            if (this.Data != null)
                this.Data.WriteJSON(strBldr);
            else
                strBldr.Append("\"\"");

            strBldr.Append("}");
        }

        /// <summary>
        /// The copy leaves SenderParseId, SessionId, ObjId and Data unset.
        /// </summary>
        public AsyncGameMessage Clone()
        {            
            return new AsyncGameMessage()
            {
                QueueIndex = this.QueueIndex,
                SequenceNumber = this.SequenceNumber,
                SenderXUID = this.SenderXUID,
                Timestamp = this.Timestamp,
                DataString = this.DataString
            };
        }
    }	
}
