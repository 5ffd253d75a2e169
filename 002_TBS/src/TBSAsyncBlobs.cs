/*
 * Defines two JSON-serializable data blobs: one holds a match's setup and per-seat status, and the
 * other holds a turn's raw bytes. The setup blob keeps up to four seats as numbered fields and
 * reads and writes them under short keys such as S1 or A3. Its seat-indexed getters and setters
 * are keyed by AsyncPlayer.SeatIndex. Both of its writers share one static StringBuilder, which
 * each call clears, fills and then copies into the caller's builder. When a local player is seated
 * in a game, WriteJSON writes only that seat's fields, and WriteResignJSON writes only the state
 * and message count of resigned seats.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AngelXNA.Net;
using AngelXNA.Util;
using JSON = AngelXNA.Util.WebUtil.JSON;

namespace TBS
{
	/// <summary>
	/// Match setup and per-seat status for up to four seats, where seat index 0 maps to the P1
	/// fields and index 3 maps to the P4 fields.
	/// </summary>
	public class TBSAsyncBlob_StartGame : AsyncDataBlob
	{
		public string MapFileName;
        public int GameType;
        /// <summary>
        /// Defaults to 2 until a blob carrying key "A" is read.
        /// </summary>
        public int NumArmies = 2;
        public int StartingRice;
        /// <summary>
        /// Stays -1 until set or read from key "L".
        /// </summary>
        public int LastTurnMapPos = -1;
        public DateTime LastMatchmakingRequestTime;

        /// <summary>
        /// Serialized as its int value (Playing 0, Finished 1, Resigned 2), and ReadJSON casts the
        /// int straight back without checking its range.
        /// </summary>
        public enum PlayerState
        {
            Playing = 0,
            Finished,
            Resigned
        }

        public PlayerState P1State;
        public PlayerState P2State;
        public PlayerState P3State;
        public PlayerState P4State;

        /// <summary>
        /// -1 marks a seat with no army; GetPlayerArmy also returns -1 for a null player or an
        /// unknown seat.
        /// </summary>
        public int P1Army = -1;
        public int P2Army = -1;
        public int P3Army = -1;
        public int P4Army = -1;

        /// <summary>
        /// -1 marks a seat with no team, which matches the fallback returned by GetPlayerTeam.
        /// </summary>
        public int P1Team = -1;
        public int P2Team = -1;
        public int P3Team = -1;
        public int P4Team = -1;

        /// <summary>
        /// Counters start at 1 rather than 0, and GetPlayerSentMessages returns 1 as its fallback
        /// for the same reason.
        /// </summary>
        public int P1SentMessages = 1;
        public int P2SentMessages = 1;
        public int P3SentMessages = 1;
        public int P4SentMessages = 1;

        /// <summary>
        /// -1 means no round has been recorded for the seat; GetPlayerRound uses the same fallback.
        /// </summary>
        public int P1Round = -1;
        public int P2Round = -1;
        public int P3Round = -1;
        public int P4Round = -1;

        /// <summary>
        /// Chosen at construction but replaced by the "RS" value whenever ReadJSON sees that key,
        /// so every reader of the same blob ends up with the writer's seed.
        /// </summary>
        public int RandomSeed;

        /// <summary>
        /// Empty or null slots are not counted by GetNumInvites.
        /// </summary>
        public string InvitedGamertag1;
        public string InvitedGamertag2;
        public string InvitedGamertag3;

        /// <summary>
        /// Scratch buffer shared by WriteJSON and WriteResignJSON across all instances; each call
        /// empties it first, so its contents only last until the next write.
        /// </summary>
        static StringBuilder s_strBuilder = new StringBuilder(100);
		/// <summary>
		/// The case-insensitive dictionary created here is replaced on the first ReadJSON call,
		/// after which lookups use whatever comparer the incoming dictionary has.
		/// </summary>
		static Dictionary<string, object> s_dict = new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);

        public TBSAsyncBlob_StartGame()
        {
            // Upper bound is Int32.MaxValue so the seed always fits a non-negative int.
            RandomSeed = MathUtil.RandomInt(0, Int32.MaxValue);
        }

        /// <summary>
        /// Copies each field whose short key is present and leaves every other field at its current
        /// value, so a partial blob only updates the seats it carries. The input must be a
        /// Dictionary&lt;string, object&gt; whose numbers are boxed ints, because a boxed long or
        /// double makes the (int) unboxing cast throw InvalidCastException.
        /// </summary>
        public override void ReadJSON(object o)
        {
            if (o == null)
            {
                // A null input changes nothing, which keeps constructor defaults such as NumArmies
                // = 2 and the -1 markers.
                return;
            }

            // If o is not a Dictionary<string, object>, the "as" cast yields null and the
            // following ContainsKey call throws.
            s_dict = o as Dictionary<string, object>;

            if (s_dict.ContainsKey("M"))
			{
				MapFileName = (string)s_dict["M"];
			}

            if (s_dict.ContainsKey("GT"))
            {
                GameType = (int)s_dict["GT"];
            }
            if (s_dict.ContainsKey("A"))
            {
                NumArmies = (int)s_dict["A"];
            }
            if (s_dict.ContainsKey("R"))
            {
                StartingRice = (int)s_dict["R"];
            }
            if (s_dict.ContainsKey("L"))
            {
                LastTurnMapPos = (int)s_dict["L"];
            }
            if (s_dict.ContainsKey("S1"))
            {
                // Two casts are needed because the value is boxed as an int, so it must be unboxed
                // to int before it can become the enum.
                P1State = (PlayerState)(int)s_dict["S1"];
            }
            if (s_dict.ContainsKey("S2"))
            {
                P2State = (PlayerState)(int)s_dict["S2"];
            }
            if (s_dict.ContainsKey("S3"))
            {
                P3State = (PlayerState)(int)s_dict["S3"];
            }
            if (s_dict.ContainsKey("S4"))
            {
                P4State = (PlayerState)(int)s_dict["S4"];
            }
            if (s_dict.ContainsKey("A1"))
            {
                P1Army = (int)s_dict["A1"];
            }
            if (s_dict.ContainsKey("A2"))
            {
                P2Army = (int)s_dict["A2"];
            }
            if (s_dict.ContainsKey("A3"))
            {
                P3Army = (int)s_dict["A3"];
            }
            if (s_dict.ContainsKey("A4"))
            {
                P4Army = (int)s_dict["A4"];
            }

            if (s_dict.ContainsKey("T1"))
            {
                P1Team = (int)s_dict["T1"];
            }
            if (s_dict.ContainsKey("T2"))
            {
                P2Team = (int)s_dict["T2"];
            }
            if (s_dict.ContainsKey("T3"))
            {
                P3Team = (int)s_dict["T3"];
            }
            if (s_dict.ContainsKey("T4"))
            {
                P4Team = (int)s_dict["T4"];
            }

            if (s_dict.ContainsKey("M1"))
            {
                P1SentMessages = (int)s_dict["M1"];
            }
            if (s_dict.ContainsKey("M2"))
            {
                P2SentMessages = (int)s_dict["M2"];
            }
            if (s_dict.ContainsKey("M3"))
            {
                P3SentMessages = (int)s_dict["M3"];
            }
            if (s_dict.ContainsKey("M4"))
            {
                P4SentMessages = (int)s_dict["M4"];
            }

            if (s_dict.ContainsKey("R1"))
            {
                P1Round = (int)s_dict["R1"];
            }
            if (s_dict.ContainsKey("R2"))
            {
                P2Round = (int)s_dict["R2"];
            }
            if (s_dict.ContainsKey("R3"))
            {
                P3Round = (int)s_dict["R3"];
            }
            if (s_dict.ContainsKey("R4"))
            {
                P4Round = (int)s_dict["R4"];
            }

            if (s_dict.ContainsKey("I1"))
            {
                InvitedGamertag1 = (string)s_dict["I1"];
            }
            if (s_dict.ContainsKey("I2"))
            {
                InvitedGamertag2 = (string)s_dict["I2"];
            }
            if (s_dict.ContainsKey("I3"))
            {
                InvitedGamertag3 = (string)s_dict["I3"];
            }

            if (s_dict.ContainsKey("RS"))
            {
                RandomSeed = (int)s_dict["RS"];
            }
        }

        /// <summary>
        /// Writes comma-separated key/value pairs in a fixed order and ends with "RS", which is the
        /// only pair without a trailing comma. Seat blocks are filtered by the local seat, while
        /// map, game settings, invites and seed are always written.
        /// </summary>
        public override void WriteJSON(StringBuilder strBldr)
        {
            // Clearing the shared buffer stops text from an earlier call, on this or any other
            // instance, from leaking into this output.
            s_strBuilder.Remove(0, s_strBuilder.Length);

            JSON.WritePair("M", MapFileName, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("GT", GameType, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("A", NumArmies, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("R", StartingRice, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("L", LastTurnMapPos, s_strBuilder);
            s_strBuilder.Append(",");

            // Stays -1 when no game is active or there is no local player, and in that case all
            // four seat blocks are written.
            int playerIndex = -1;

            if (AsyncTurnLog.Instance.IsInGame && (AsyncTurnLog.Instance.GetLocalAsyncPlayer() != null))
            {
                playerIndex = AsyncTurnLog.Instance.GetLocalAsyncPlayer().SeatIndex;
            }

            // Example: with the local player at SeatIndex 2, only the S3, A3, T3, M3 and R3 pairs
            // are written. A SeatIndex outside 0 to 3 matches no block, so no seat data is written
            // at all.
            if ((playerIndex == -1) || (playerIndex == 0))
            {
                JSON.WritePair("S1", (int)P1State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("A1", P1Army, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("T1", P1Team, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M1", P1SentMessages, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("R1", P1Round, s_strBuilder);
                s_strBuilder.Append(",");
            }

            if ((playerIndex == -1) || (playerIndex == 1))
            {
                JSON.WritePair("S2", (int)P2State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("A2", P2Army, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("T2", P2Team, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M2", P2SentMessages, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("R2", P2Round, s_strBuilder);
                s_strBuilder.Append(",");
            }

            if ((playerIndex == -1) || (playerIndex == 2))
            {
                JSON.WritePair("S3", (int)P3State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("A3", P3Army, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("T3", P3Team, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M3", P3SentMessages, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("R3", P3Round, s_strBuilder);
                s_strBuilder.Append(",");
            }

            if ((playerIndex == -1) || (playerIndex == 3))
            {
                JSON.WritePair("S4", (int)P4State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("A4", P4Army, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("T4", P4Team, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M4", P4SentMessages, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("R4", P4Round, s_strBuilder);
                s_strBuilder.Append(",");
            }

            // Invites are written even when null, so a reader always receives all three keys.
            JSON.WritePair("I1", InvitedGamertag1, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("I2", InvitedGamertag2, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("I3", InvitedGamertag3, s_strBuilder);
            s_strBuilder.Append(",");

            JSON.WritePair("RS", RandomSeed, s_strBuilder);

            // The buffer's text is copied into the caller's builder here, so it can be reused by
            // the next write.
            strBldr.Append(s_strBuilder);

        }

        /// <summary>
        /// Writes only seats whose state is Resigned, each as an S pair and an M pair, and writes
        /// nothing if no seat has resigned.
        /// </summary>
        public override void WriteResignJSON(StringBuilder strBldr)
        {
            s_strBuilder.Remove(0, s_strBuilder.Length);

            // A separating comma is added before a block only once an earlier block has been
            // written, so the output never starts or ends with a comma. Example: with seats 2 and
            // 4 resigned, the output is S2, M2, S4, M4, joined by three commas.
            bool hasPrevValue = false;

            if (P1State == PlayerState.Resigned)
            {
                JSON.WritePair("S1", (int)P1State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M1", P1SentMessages, s_strBuilder);

                hasPrevValue = true;
            }


            if (P2State == PlayerState.Resigned)
            {
                if (hasPrevValue)
                {
                    s_strBuilder.Append(",");
                }

                JSON.WritePair("S2", (int)P2State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M2", P2SentMessages, s_strBuilder);

                hasPrevValue = true;
            }

            if (P3State == PlayerState.Resigned)
            {
                if (hasPrevValue)
                {
                    s_strBuilder.Append(",");
                }

                JSON.WritePair("S3", (int)P3State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M3", P3SentMessages, s_strBuilder);

                hasPrevValue = true;
            }

            if (P4State == PlayerState.Resigned)
            {
                if (hasPrevValue)
                {
                    s_strBuilder.Append(",");
                }

                JSON.WritePair("S4", (int)P4State, s_strBuilder);
                s_strBuilder.Append(",");

                JSON.WritePair("M4", P4SentMessages, s_strBuilder);

                hasPrevValue = true;
            }

            strBldr.Append(s_strBuilder);
        }

        /// <summary>
        /// Maps the player's SeatIndex to the matching army field; a null player or a seat outside
        /// 0 to 3 gives -1.
        /// </summary>
        public int GetPlayerArmy(AsyncPlayer p)
        {
            if (p == null)
            {
                return -1;
            }

            if (p.SeatIndex == 0)
            {
                return P1Army;
            }
            else if (p.SeatIndex == 1)
            {
                return P2Army;
            }
            else if (p.SeatIndex == 2)
            {
                return P3Army;
            }
            else if (p.SeatIndex == 3)
            {
                return P4Army;
            }

            return -1;
        }

        /// <summary>
        /// Ignores a null player and any seat outside 0 to 3, so an invalid seat is dropped without
        /// any signal.
        /// </summary>
        public void SetPlayerArmy(AsyncPlayer p, int army)
        {
            if (p == null)
            {
                return;
            }

            if (p.SeatIndex == 0)
            {
                P1Army = army;
            }
            else if (p.SeatIndex == 1)
            {
                P2Army = army;
            }
            else if (p.SeatIndex == 2)
            {
                P3Army = army;
            }
            else if (p.SeatIndex == 3)
            {
                P4Army = army;
            }
        }

        /// <summary>
        /// Uses the same seat mapping and -1 fallback as GetPlayerArmy.
        /// </summary>
        public int GetPlayerTeam(AsyncPlayer p)
        {
            if (p == null)
            {
                return -1;
            }

            if (p.SeatIndex == 0)
            {
                return P1Team;
            }
            else if (p.SeatIndex == 1)
            {
                return P2Team;
            }
            else if (p.SeatIndex == 2)
            {
                return P3Team;
            }
            else if (p.SeatIndex == 3)
            {
                return P4Team;
            }

            return -1;
        }

        /// <summary>
        /// Like SetPlayerArmy, a null player or an unknown seat leaves every field unchanged.
        /// </summary>
        public void SetPlayerTeam(AsyncPlayer p, int team)
        {
            if (p == null)
            {
                return;
            }

            if (p.SeatIndex == 0)
            {
                P1Team = team;
            }
            else if (p.SeatIndex == 1)
            {
                P2Team = team;
            }
            else if (p.SeatIndex == 2)
            {
                P3Team = team;
            }
            else if (p.SeatIndex == 3)
            {
                P4Team = team;
            }
        }

        /// <summary>
        /// Returns the seat's stored round, or -1 for a null player or an unknown seat.
        /// </summary>
        public int GetPlayerRound(AsyncPlayer p)
        {
            if (p == null)
            {
                return -1;
            }

            if (p.SeatIndex == 0)
            {
                return P1Round;
            }
            else if (p.SeatIndex == 1)
            {
                return P2Round;
            }
            else if (p.SeatIndex == 2)
            {
                return P3Round;
            }
            else if (p.SeatIndex == 3)
            {
                return P4Round;
            }

            return -1;
        }

        /// <summary>
        /// Only seats 0 to 3 are stored; any other seat index is ignored.
        /// </summary>
        public void SetPlayerRound(AsyncPlayer p, int round)
        {
            if (p == null)
            {
                return;
            }

            if (p.SeatIndex == 0)
            {
                P1Round = round;
            }
            else if (p.SeatIndex == 1)
            {
                P2Round = round;
            }
            else if (p.SeatIndex == 2)
            {
                P3Round = round;
            }
            else if (p.SeatIndex == 3)
            {
                P4Round = round;
            }
        }

        /// <summary>
        /// Falls back to 1, the same starting value the counter fields use, rather than -1 as the
        /// other getters do.
        /// </summary>
        public int GetPlayerSentMessages(AsyncPlayer p)
        {
            if (p == null)
            {
                return 1;
            }

            if (p.SeatIndex == 0)
            {
                return P1SentMessages;
            }
            else if (p.SeatIndex == 1)
            {
                return P2SentMessages;
            }
            else if (p.SeatIndex == 2)
            {
                return P3SentMessages;
            }
            else if (p.SeatIndex == 3)
            {
                return P4SentMessages;
            }

            return 1;
        }

        public void SetPlayerSentMessages(AsyncPlayer p, int numMsgs)
        {
            if (p == null)
            {
                return;
            }

            if (p.SeatIndex == 0)
            {
                P1SentMessages = numMsgs;
            }
            else if (p.SeatIndex == 1)
            {
                P2SentMessages = numMsgs;
            }
            else if (p.SeatIndex == 2)
            {
                P3SentMessages = numMsgs;
            }
            else if (p.SeatIndex == 3)
            {
                P4SentMessages = numMsgs;
            }
        }

        /// <summary>
        /// A null player is treated as Resigned; otherwise the call defers to the index overload.
        /// </summary>
        public PlayerState GetPlayerState(AsyncPlayer p)
        {
            if (p == null)
            {
                return PlayerState.Resigned;
            }

            return GetPlayerState(p.SeatIndex);
        }


        /// <summary>
        /// The index here is the same seat index as AsyncPlayer.SeatIndex, so 0 reads P1State.
        /// </summary>
        public PlayerState GetPlayerState(int mapPos)
        {
            if (mapPos == 0)
            {
                return P1State;
            }

            if (mapPos == 1)
            {
                return P2State;
            }

            if (mapPos == 2)
            {
                return P3State;
            }

            if (mapPos == 3)
            {
                return P4State;
            }

            // Any index outside 0 to 3 reports Resigned, so an unknown seat never counts as still
            // playing.
            return PlayerState.Resigned;
        }

        public void SetPlayerState(AsyncPlayer p, PlayerState state)
        {
            if (p == null)
            {
                return;
            }

            SetPlayerState(p.SeatIndex, state);
        }

        /// <summary>
        /// Returns as soon as a matching seat is set; an index outside 0 to 3 changes nothing.
        /// </summary>
        public void SetPlayerState(int mapPos, PlayerState state)
        {
            if (mapPos == 0)
            {
                P1State = state;
                return;
            }

            if (mapPos == 1)
            {
                P2State = state;
                return;
            }

            if (mapPos == 2)
            {
                P3State = state;
                return;
            }

            if (mapPos == 3)
            {
                P4State = state;
                return;
            }
        }

        /// <summary>
        /// Counts invite slots that are neither null nor empty, giving a result from 0 to 3.
        /// </summary>
        public int GetNumInvites()
        {
            int numInvites = 0;
            if (!String.IsNullOrEmpty(InvitedGamertag1))
            {
                numInvites++;
            }
            if (!String.IsNullOrEmpty(InvitedGamertag2))
            {
                numInvites++;
            }
            if (!String.IsNullOrEmpty(InvitedGamertag3))
            {
                numInvites++;
            }

            return numInvites;
        }
	}

	/// <summary>
	/// Carries a turn's payload as bytes, stored in JSON as a single base64 string instead of a
	/// key/value object.
	/// </summary>
	public class TBSAsyncBlob_TurnData : AsyncDataBlob
	{
		public byte[] Data;

		public override void ReadJSON(object o)
		{
			string base64Str = o as string;
			
			// Convert.FromBase64String throws ArgumentNullException when o is not a string and
			// FormatException when the text is not valid base64.
			Data = Convert.FromBase64String(base64Str);
		}

        /// <summary>
        /// Writes the whole byte array as one JSON string value.
        /// </summary>
        public override void WriteJSON(StringBuilder strBldr)
        {
            if (Data != null)
            {
                JSON.WriteString(Convert.ToBase64String(Data, 0, Data.Length), strBldr);
            }
            else
            {
                // A null payload is written as the JSON literal null rather than an empty string.
                strBldr.Append("null");
            }
        }

        public TBSAsyncBlob_TurnData()
		{
		}
	}
}
