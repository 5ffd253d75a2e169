/*
 * Base type whose empty virtual hooks let subclasses read JSON and write JSON, including a resign
 * variant.
 */
using System.Text;

namespace AngelXNA.Net
{
    public class AsyncDataBlob
    {
        public virtual void ReadJSON(object o) { }
        public virtual void WriteJSON(StringBuilder strBldr) { }
        public virtual void WriteResignJSON(StringBuilder strBldr) { }
    }
}
