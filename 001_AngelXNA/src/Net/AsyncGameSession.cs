/*
 * Holds the client-side state of an asynchronous multiplayer game session, fills it from a parsed
 * server JSON dictionary, and writes JSON request bodies back out. ReadJSONDictionary sets fields
 * from a response. It rebuilds the roster, reusing existing player objects whose hashed id
 * matches, and passes the same dictionary to a game-specific custom data blob that it gets from
 * the world's game manager. The Write methods append create, update, join and resign JSON objects
 * to a StringBuilder the caller supplies. Create and join take the local user's id and name from
 * static NetAsyncGameManager members, not from Roster. Lookup helpers scan Roster linearly, and
 * Clone copies the session with its own message and roster lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using System.Text;
using System.Globalization;
using AngelXNA.Util;
using AngelXNA.Infrastructure;

namespace AngelXNA.Net
{
    public class AsyncGameSession
    {
        //Game Session properties 
        public string SessionId = "";            //can be a Parse objectId 
        public int TitleId;                     //e.g. Reach/Halo4, etc
        public int Variant;                 //associated variant, if any
        public DateTime CreationTime;           //when the session was saved to server    
        public string DisplayName = "";          //name of session
        public AsyncDataBlob CustomData;         //used to pass arbitrary game data
        public string CustomDataString;         //untyped content blob (could be XML string, JSON string, etc)
        public int MaxPlayers;                  //maximum number of players who can join this session
        public int SeatsAvailable;              //number of seats currently in session
        public bool IsClosed;                   //is the session no longer accepting new members? 
        public bool HasEnded;                   //session has ended
        public DateTime LastModified;           //last-modified time which can be used to detect when the server session object has been updated
        public List<AsyncGameMessage> LastMessages; //latest messages
        public List<AsyncPlayer> Roster;        //playerList

        //will be blank unless associated with a matchmaking session...
        public string MatchmakingRequestId;       //used to tie this game session to a matchmaking request 

        /// <summary>
        /// CreationTime starts at the current UTC time, so a session that has not yet been read
        /// from the server still has a timestamp; ReadJSONDictionary overwrites it when createdAt
        /// is present.
        /// </summary>
        public AsyncGameSession()
        {
            CreationTime = DateTime.Now.ToUniversalTime();
            TitleId = 0;
        }

        /// <summary>
        /// Only keys present in dict overwrite fields, so a partial dictionary leaves the other
        /// fields at their earlier values. The direct casts need values already boxed as exactly
        /// string, int or bool; any other boxed type throws InvalidCastException.
        /// </summary>
        public void ReadJSONDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
                return;

            if (dict.ContainsKey("objectId")) //this is for a query result which has nested sub-objects with automatic JSON parsing 
            {
                SessionId = (string)dict["objectId"];
            }

            //creation time
            if (dict.ContainsKey("createdAt"))
            {
                // If parsing fails, TryParse still assigns its out argument, so CreationTime
                // becomes DateTime.MinValue rather than keeping its old value.
                DateTime.TryParse((string)dict["createdAt"], CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal, out CreationTime);
            }

            // Short-circuit evaluation runs TryParse only when updatedAt exists; a missing or
            // unparsable value falls back to CreationTime, so LastModified always holds a usable
            // time.
            if (!dict.ContainsKey("updatedAt") || !DateTime.TryParse((string)dict["updatedAt"], CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal, out LastModified))
            {
                LastModified = CreationTime;
            }

            if (dict.ContainsKey("playerIds"))
            {
                // playerNames is read as a list parallel to playerIds: the name at index i belongs
                // to the id at index i.
                var playerIdList = dict["playerIds"] as List<object>;
                var playerGamertagList = dict.ContainsKey("playerNames") ? dict["playerNames"] as List<object> : null;
                // An absent or empty playerIds list leaves the previous Roster untouched rather
                // than clearing it.
                if (playerIdList != null && playerIdList.Count > 0)
                {
                    // The new list is built separately and assigned only at the end, because
                    // GetPlayerByXuid below still searches the old Roster to find players to
                    // reuse.
                    List<AsyncPlayer> tmpList = new List<AsyncPlayer>(playerIdList.Count);
                    for (int playerIndex = 0; playerIndex < playerIdList.Count; playerIndex++)
                    {
                        AsyncPlayer p;
                        // The Xuid is the id string's hash cast to ulong; GetPlayerByXuid hashes
                        // each existing ParseId the same way. A returning player therefore keeps
                        // its object and fields such as IsCurrentlyInSession, while an unseen id
                        // gets a new player marked as in session.
                        ulong parsedXuid = (ulong)WebUtil.GetStringHash(playerIdList[playerIndex] as string);
                        p = GetPlayerByXuid(parsedXuid);
                        if (p == null)
                        {
                            p = new AsyncPlayer();
                            p.IsCurrentlyInSession = true;
                            p.Xuid = parsedXuid;
                        }
                        tmpList.Add(p);
                        // Seat index is simply the position in playerIds; for example, the third
                        // id gets seat 2.
                        p.SeatIndex = playerIndex;
                        p.ParseId = playerIdList[playerIndex] as string;
                        // If playerNames is shorter than playerIds, players past its end keep
                        // whatever Gamertag they already had.
                        if (playerGamertagList != null && playerIndex < playerGamertagList.Count)
                        {
                            p.Gamertag = playerGamertagList[playerIndex] as string;
                        }
                    }
                    Roster = tmpList;
                }
            }

            if (CustomData == null)
            {
                // The blob is created once, through the game manager cast to NetAsyncGameManager,
                // and reused on later reads. The cast throws if the world's manager is a different
                // type.
                CustomData = ((NetAsyncGameManager)World.Instance.GameManager).CreateAsyncCustomData();
            }
            if (CustomData != null)
            {
                // The whole dictionary is handed over, so the blob picks out its own keys.
                CustomData.ReadJSON(dict);
            }

            if (dict.ContainsKey("displayName"))
            {
                DisplayName = (string)dict["displayName"];
            }

            if (dict.ContainsKey("maxPlayers"))
            {
                MaxPlayers = (int)dict["maxPlayers"];
            }

            if (dict.ContainsKey("hasEnded"))
            {
                HasEnded = (bool)dict["hasEnded"];
            }

            if (dict.ContainsKey("lastMessages"))
            {
                var messagesList = dict["lastMessages"] as List<object>;
                // As with the roster, an empty or missing message list keeps the previous
                // LastMessages.
                if (messagesList != null && messagesList.Count > 0)
                {
                    LastMessages = new List<AsyncGameMessage>(messagesList.Count);
                    for (int msgIndex = 0; msgIndex < messagesList.Count; msgIndex++)
                    {
                        AsyncGameMessage msg = new AsyncGameMessage();
                        msg.ReadJSONDictionary(messagesList[msgIndex] as Dictionary<string, object>);
                        LastMessages.Add(msg);
                    }
                }
            }

            if (dict.ContainsKey("seatsAvailable"))
            {
                SeatsAvailable = (int)dict["seatsAvailable"];
            }
        }

        /// <summary>
        /// Reads a query response whose results array holds message dictionaries and replaces
        /// LastMessages; it does nothing if results is absent or empty.
        /// </summary>
        public void ReadMessagesJSONDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
                return;

            if (!dict.ContainsKey("results"))
                return;

            var messagesList = dict["results"] as List<object>;
            if (messagesList != null && messagesList.Count > 0)
            {
                LastMessages = new List<AsyncGameMessage>(messagesList.Count);
                for (int msgIndex = 0; msgIndex < messagesList.Count; msgIndex++)
                {
                    AsyncGameMessage msg = new AsyncGameMessage();
                    msg.ReadJSONDictionary(messagesList[msgIndex] as Dictionary<string, object>);
                    LastMessages.Add(msg);
                }
            }
        }

        /// <summary>
        /// when creating a session, we write the JSON to create the object on the server and to seed the player roster
        /// </summary>
        public void WriteCreateJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;

            // Produces for example
            // {"displayName":"X","maxPlayers":4,"playerIds":["id"],"playerNames":["name"]}
            // followed by any custom data members. The roster is seeded with the local user only,
            // whatever Roster holds.
            strBldr.Append("{");
            WebUtil.JSON.WritePair("displayName", DisplayName, strBldr);
            strBldr.Append(",");

            WebUtil.JSON.WritePair("maxPlayers", MaxPlayers, strBldr);

            //init roster
            strBldr.Append(",\"playerIds\":[\"");
            strBldr.Append(NetAsyncGameManager.ParseUserObjId);
            strBldr.Append("\"],\"playerNames\":[\"");
            strBldr.Append(NetAsyncGameManager.ParseUserName);
            strBldr.Append("\"]");

            if (CustomData != null)
            {
                // The braces are written here, so the blob's output becomes members of this same
                // object after the comma.
                strBldr.Append(",");
                CustomData.WriteJSON(strBldr);
            }

            strBldr.Append("}");
        }

        //when updating a session, don't update the roster or it could cause trouble...
        //instead use separate methods to add / update players
        public void WriteUpdateJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;

            strBldr.Append("{");

            // displayName is skipped when empty; its trailing comma is written only with it, so
            // the object stays valid either way.
            if (!String.IsNullOrEmpty(DisplayName))
            {
                WebUtil.JSON.WritePair("displayName", DisplayName, strBldr);
                strBldr.Append(",");
            }

            // hasEnded is always written, which gives the optional custom data below a member to
            // follow. The object cast selects the object overload of WritePair.
            WebUtil.JSON.WritePair("hasEnded", (object)HasEnded, strBldr);

            if (CustomData != null)
            {
                strBldr.Append(",");
                CustomData.WriteJSON(strBldr);
            }

            strBldr.Append("}");
        }

        //to update session when joining add player onto roster
        public void WriteJoinJSON(Gamer g, StringBuilder strBldr)
        {
            // The gamer argument is only null-checked; the id and name that are added come from
            // NetAsyncGameManager statics.
            if (strBldr == null || g == null)
                return;

            strBldr.Append("{");
            strBldr.Append("\"playerIds\":{");
            // AddUnique asks the server to append to each array only if the value is not already
            // there, so joining twice does not duplicate the entry.
            strBldr.Append("\"__op\":\"AddUnique\",\"objects\":[\"");
            strBldr.Append(NetAsyncGameManager.ParseUserObjId);
            strBldr.Append("\"]},\"playerNames\":{");
            strBldr.Append("\"__op\":\"AddUnique\",\"objects\":[\"");
            strBldr.Append(NetAsyncGameManager.ParseUserName);
            strBldr.Append("\"]}");

            strBldr.Append("}");
        }

        //update player roster to note player resigned, note this should likely be custom per game, as currently we
        //are just updating the roster to mark player as not in session anymore
        public void WriteResignJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;

            // All resign content comes from the custom data blob; without one the body is just {}.
            strBldr.Append("{");
            if (CustomData != null)
            {
                CustomData.WriteResignJSON(strBldr);
            }
            strBldr.Append("}");
        }

        public AsyncPlayer GetPlayerByXuid(ulong xuid)
        {
            if (Roster == null)
                return null;

            for (int i = 0; i < Roster.Count; i++)
            {
                // The hash is compared as long against xuid cast back to long, which undoes the
                // ulong cast in ReadJSONDictionary and gives back the original hash. The first
                // matching player is returned.
                if (WebUtil.GetStringHash(Roster[i].ParseId) == (long)xuid)
                {
                    return Roster[i];
                }
            }
            return null;
        }

        public AsyncPlayer GetPlayerBySeatIndex(int seat)
        {
            if (Roster == null)
                return null;

            for (int i = 0; i < Roster.Count; i++)
            {
                // Returns the first player holding that seat; seats come from list position in
                // ReadJSONDictionary.
                if (Roster[i].SeatIndex == seat)
                {
                    return Roster[i];
                }
            }
            return null;
        }

        public AsyncPlayer GetPlayerByGamertag(string gamertag)
        {
            if (Roster == null)
                return null;

            for (int i = 0; i < Roster.Count; i++)
            {
                // Uses ordinal, case-sensitive string equality; a null gamertag matches the first
                // player whose Gamertag is null.
                if (Roster[i].Gamertag == gamertag)
                {
                    return Roster[i];
                }
            }
            return null;
        }

        public int GetNumPlayers()
        {
            if (Roster == null)
                return 0;

            int numberOfActivePlayers = 0;
            for (int i = 0; i < Roster.Count; i++)
            {
                // Counts only non-null players flagged as in session, so the result can be lower
                // than Roster.Count.
                if (null != Roster[i] && Roster[i].IsCurrentlyInSession)
                {
                    numberOfActivePlayers++;
                }
            }
            return numberOfActivePlayers;
        }

        public AsyncGameSession Clone()
        {
            AsyncGameSession newSession = new AsyncGameSession();

            newSession.SessionId = this.SessionId;
            newSession.TitleId = this.TitleId;
            newSession.Variant = this.Variant;
            newSession.CreationTime = this.CreationTime;
            newSession.DisplayName = this.DisplayName;
            newSession.CustomDataString = this.CustomDataString;
            newSession.MaxPlayers = this.MaxPlayers;
            newSession.SeatsAvailable = this.SeatsAvailable;
            newSession.IsClosed = this.IsClosed;
            newSession.HasEnded = this.HasEnded;
            newSession.LastModified = this.LastModified;
            if (this.LastMessages != null)
            {
                newSession.LastMessages = new List<AsyncGameMessage>();
                for (int i = 0; i < this.LastMessages.Count; i++)
                {
                    // Each message is cloned individually, so editing a cloned session's messages
                    // leaves this session's messages unchanged.
                    newSession.LastMessages.Add(this.LastMessages[i].Clone());
                }
            }
            if (this.Roster != null)
            {
                newSession.Roster = new List<AsyncPlayer>();
                // The roster list is new but holds the same player objects. Adding or removing
                // entries affects only one session, while changes to a player show in both.
                newSession.Roster.AddRange(this.Roster);
            }
            newSession.MatchmakingRequestId = this.MatchmakingRequestId;
            return newSession;
        }
    }
}
