namespace AngelXNA.Messaging
{
    /// <summary>
    /// A named notice sent through the Switchboard. Listeners tell messages apart by Name;
    /// Sender is whoever sent it, or null.
    /// </summary>
    public class Message
    {
        protected string _name;
        protected object _sender;

        public Message(string name)
            : this(name, null)
        {
        }

        public Message(string name, object sender)
        {
            _name = name;
            _sender = sender;
        }

        public string Name
        {
            get { return _name; }
        }

        public object Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }
    }
}
