/*
 * Describes a participant in an asynchronous session: a server-side id, gamertag, seat index and
 * whether the player is in the session. Wherever the id is set here, Xuid is derived by hashing
 * the id string. A player can be built from an XNA gamer through the world's game manager, filled
 * from a parsed JSON dictionary, or written back as a JSON object holding the id, gamertag and
 * seat index.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AngelXNA.Util;
using AngelXNA.Infrastructure;

namespace AngelXNA.Net
{
    public class AsyncPlayer
    {
        public string ParseId;
        public string Gamertag;
        public int TitleId;
        public UInt64 Xuid;

        public string RequestId;

        public int SeatIndex;
        public bool IsCurrentlyInSession;

        public AsyncPlayer(Microsoft.Xna.Framework.GamerServices.Gamer g)
        {
            TitleId = 0;
            try
            {
                ParseId = ((NetAsyncGameManager)World.Instance.GameManager).GetParseGamerID(g);
                Xuid = (UInt64)WebUtil.GetStringHash(ParseId);
            }
            catch
            {
                ParseId = "";
            }
            // A null gamer gives an empty gamertag here, though the lookup above may already have
            // failed for it.
            Gamertag = (g != null) ? g.Gamertag : "";

            
            return;
        }

        public AsyncPlayer()
        {

        }

        public void ReadJSONDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
                return;

            if (dict.ContainsKey("objectId"))
            {
                ParseId = dict["objectId"] as string;
                Xuid = (UInt64)WebUtil.GetStringHash(ParseId);
            }

            if (dict.ContainsKey("gamertag"))
                Gamertag = (string)dict["gamertag"];

            if (dict.ContainsKey("seatIndex"))
                SeatIndex = (int)dict["seatIndex"];

            // A record without isCurrentlyInSession counts as in session.
            IsCurrentlyInSession = dict.ContainsKey("isCurrentlyInSession") ? (bool)dict["isCurrentlyInSession"] : true;
        }

        /// <summary>
        /// strBldr must not be null; TitleId, Xuid and IsCurrentlyInSession are not written, so a
        /// read-back keeps only id, gamertag and seat.
        /// </summary>
        public void WriteJSON(StringBuilder strBldr)
        {
            strBldr.Append("{");

            WebUtil.JSON.WritePair("objectId", ParseId, strBldr);
            strBldr.Append(",");
            //WriteJSON Note: Cannot include TitleID, because it is not of type string - that means you cannot send ulongs, longs, booleans, etc. as JSON fields right now.
            WebUtil.JSON.WritePair("gamertag", Gamertag, strBldr);
            strBldr.Append(",");
            WebUtil.JSON.WritePair("seatIndex", SeatIndex, strBldr);
            
            strBldr.Append("}");
        }
    }
}
