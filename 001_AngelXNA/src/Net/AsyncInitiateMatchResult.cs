/*
 * Fills a match search result from a dictionary of already-parsed JSON: the session id, a search
 * status and a list of players. The players are merged by xuid into any list already held. Entries
 * with a known xuid are updated in place, and all other entries are appended. Because of this,
 * repeated calls accumulate players rather than replacing them. The two lookup methods scan that
 * list linearly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AngelXNA.Net
{
    public class AsyncInitiateMatchResult
    {
        public enum SearchStatus
        {
            MatchFound,
            Searching,
            MatchNotFound,
            Canceled
        }

        public string SessionId;
        public SearchStatus Status;
        public List<AsyncPlayer> AllPlayers;

        public void ReadJSONDictionary(Dictionary<string, object> dict)
        {           
            // A null dictionary leaves every field unchanged. Each missing key below does the same
            // for its own field.
            if (dict == null)
                return;               

            if (dict.ContainsKey("SessionId"))
            {
                SessionId = (string)dict["SessionId"];
            }

            if (dict.ContainsKey("Status"))
            {
                // Matching ignores case. Any string other than the three names, including
                // "Searching", maps to Searching.
                if (string.Compare("MatchFound", (string)dict["Status"], StringComparison.OrdinalIgnoreCase) == 0)
                    Status = SearchStatus.MatchFound;
                else if (string.Compare("MatchNotFound", (string)dict["Status"], StringComparison.OrdinalIgnoreCase) == 0)
                    Status = SearchStatus.MatchNotFound;
                else if (string.Compare("Canceled", (string)dict["Status"], StringComparison.OrdinalIgnoreCase) == 0)
                    Status = SearchStatus.Canceled;
                else
                    Status = SearchStatus.Searching;
            }

            if (dict.ContainsKey("AllPlayers"))
            {
                // The `as` cast yields null for any other value type, so the key is then ignored.
                List<object> allPlayers = dict["AllPlayers"] as List<object>;
                
                if (allPlayers != null && allPlayers.Count > 0)
                {
                    // The list is created only once. Later calls add to it and never remove
                    // players absent from the new data.
                    if (AllPlayers == null)
                        AllPlayers = new List<AsyncPlayer>(allPlayers.Count);

                    for (int i = 0; i < allPlayers.Count; ++i)
                    {
                        Dictionary<string, object> dictItem = allPlayers[i] as Dictionary<string, object>;
                        if (dictItem != null)
                        {
                            AsyncPlayer p = null;
                            if (dictItem.ContainsKey("xuid"))
                            {
                                // Unboxing needs the exact boxed type. A small xuid may arrive
                                // boxed as int, so it is unboxed as int first and then widened.
                                // For example, boxed int 42 becomes (int)42 and then (ulong)42.
                                if (dictItem["xuid"] is int)
                                    p = GetPlayerByXuid((ulong)(int)dictItem["xuid"]);
                                else
                                    p = GetPlayerByXuid((ulong)dictItem["xuid"]);
                            }
                            // Items with no xuid, or with an xuid not yet in the list, become new
                            // players.
                            if (p == null)
                            {
                                p = new AsyncPlayer();
                                AllPlayers.Add(p);
                            }
                            // Both reused and new players read their own fields from the same
                            // item.
                            p.ReadJSONDictionary(dictItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first player with a matching xuid, or null if none matches or no list exists
        /// yet.
        /// </summary>
        public AsyncPlayer GetPlayerByXuid(ulong xuid)
        {
            if (AllPlayers == null)
                return null;

            for (int i = 0; i < AllPlayers.Count; ++i)
            {
                if (AllPlayers[i].Xuid == xuid)
                    return AllPlayers[i];
            }

            return null;
        }

        public AsyncPlayer GetPlayerByGamertag(string gamertag)
        {
            if (AllPlayers == null)
                return null;

            for(int i = 0; i < AllPlayers.Count; ++i)
            {
                // This is an ordinal, case-sensitive string comparison.
                if (AllPlayers[i].Gamertag == gamertag)
                    return AllPlayers[i];
            }

            return null;
        }
    }
}
