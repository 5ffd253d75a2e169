using System.Text;

namespace AngelXNA.Net
{
    /// <summary>
    /// What a match request asks of the sessions it may join. It holds no conditions, so any
    /// session with an open seat matches.
    /// </summary>
    public class AsyncMatchCriteria
    {
        /// <summary>
        /// Writes the criteria as the pair "MatchCriteria":{...} of the enclosing request.
        /// </summary>
        public void WriteJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;

            strBldr.Append("\"MatchCriteria\":{}");
        }
    }
}
