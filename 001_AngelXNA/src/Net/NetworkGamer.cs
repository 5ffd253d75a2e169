/*
 * Gamer with a public byte Id; IsLocal always returns false.
 */
namespace AngelXNA.Net
{
    public class NetworkGamer
    {
        public byte Id;

        public bool IsLocal
        {
            get { return false; }
        }
    }
}
