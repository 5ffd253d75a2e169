/*
 * Holds the settings for a match request and writes them as one JSON object into a caller-supplied
 * StringBuilder. The fields are written in a fixed order: SessionId, TitleId, GiveupDuration, the
 * three seat counts, then whatever MatchCriteria writes, followed by the closing brace.
 */
using System;
using System.Linq;
using System.Text;

using AngelXNA.Util;

namespace AngelXNA.Net
{
    public class AsyncInitiateMatchRequest
    {
	    /// <summary>
	    /// Uses a give-up time of 5000.
	    /// </summary>
	    public AsyncInitiateMatchRequest(int min, int max)
            : this(min, max, 5000)
        {
        }

        public AsyncInitiateMatchRequest(int min, int max, int giveUpTime)
        {
		    // SeatsOccupied starts at 1 and TitleId at 0. SessionId is left null, so WriteJSON
		    // writes "SessionId":null until it is set.
		    SeatsOccupied = 1;
		    MinSeats = min;
		    MaxSeats = max;
		    TitleId = 0;
		    GiveUpDuration = giveUpTime;
        }

        public void WriteJSON(StringBuilder strBldr)
        {
            // A null builder writes nothing and raises no error.
            if(strBldr == null)
            {
                return;
            }

            strBldr.Append("{");
                if (String.IsNullOrEmpty(SessionId))
		            strBldr.Append("\"SessionId\":null");
                else
                    WebUtil.JSON.WritePair("SessionId", SessionId, strBldr);
	        strBldr.Append(",");
            WebUtil.JSON.WritePair("TitleId", TitleId, strBldr);
	        strBldr.Append(",");
            WebUtil.JSON.WritePair("GiveupDuration", GiveUpDuration, strBldr);
	        strBldr.Append(",");
            WebUtil.JSON.WritePair("SeatsOccupied", SeatsOccupied, strBldr);
	        strBldr.Append(",");
            WebUtil.JSON.WritePair("MinSeats", MinSeats, strBldr);
	        strBldr.Append(",");
            WebUtil.JSON.WritePair("MaxSeats", MaxSeats, strBldr);
	        strBldr.Append(",");
            // Everything between this comma and the closing brace comes from MatchCriteria, so it
            // must not be null here.
            MatchCriteria.WriteJSON(strBldr);
            strBldr.Append("}");
        }

        public int		MinSeats;
        public int		MaxSeats;
        public int		GiveUpDuration = 5000;
        public int		SeatsOccupied;
        public int		TitleId;
        public AsyncMatchCriteria MatchCriteria = new AsyncMatchCriteria();
        public string SessionId;
    }
}
