/*
 * Produces game results as JSON: reading a parsed dictionary does nothing, and writing always
 * emits an object whose results field is null.
 */
using System.Collections.Generic;
using System.Text;

namespace AngelXNA.Net
{
    public class AsyncGameResults
    {
        public AsyncGameResults()
        {
        }

        public void ReadJSONDictionary(Dictionary<string, object> dict)
        {

        }

        public void WriteJSON(StringBuilder strBldr)
        {
            if (strBldr == null)
                return;

            strBldr.Append("{\"results\":null}");
        }
    }
}
