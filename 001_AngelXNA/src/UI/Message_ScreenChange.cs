using AngelXNA.Messaging;

namespace AngelXNA.UI
{
    /// <summary>
    /// Asks the game manager to move to the screen registered under ScreenName.
    /// </summary>
    public class Message_ScreenChange : Message
    {
        public string ScreenName;

        public Message_ScreenChange(string screenName) : base("ScreenChange")
        {
            ScreenName = screenName;
        }
    }
}
