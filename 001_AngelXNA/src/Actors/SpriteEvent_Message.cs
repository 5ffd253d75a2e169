using System;
using System.Linq;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;

namespace AngelXNA.Actors
{
    // SpriteEvent:  Sends a message
    public class SpriteEvent_Message : SpriteEvent
    {
        private string m_msgName = "";
        /// <summary>
        /// Built on the first trigger and then reused for every later broadcast.
        /// </summary>
        private Message m_msg;

        public string MessageName
        {
            get { return m_msgName; }
            set { m_msgName = value; }
        }

        #region Overrides

        /// <summary>
        /// Get the type of SpriteEvent
        /// </summary>
        public override EventType Type { get { return EventType.Message; } }

        /// <summary>
        /// Get/Set the data, which for this is just the message name.
        /// </summary>
        public override string Data
        { 
            get { return m_msgName; }
            set { m_msgName = value; }
        }

        /// <summary>
        /// Send the message
        /// </summary>
        public override void OnTrigger()
        {
            // The cached message keeps the name and trigger object from the first trigger. Setting
            // MessageName later does not change what is sent; only Read clears the cache.
            if ( m_msg == null )
            {
                m_msg = new Message( m_msgName, GetTriggerObject() );
            }

            Switchboard.Instance.Broadcast( m_msg );
        }

        /// <summary>
        /// Read data from the BinaryReader into this event
        /// </summary>
        /// <param name="b">The BinaryReader to read from</param>
        /// <param name="majorVersion">The version for items written to the file by the Placement tool</param>
        /// <param name="minorVersion">The version for items written to the file by this object</param>
        protected override void Read(System.IO.BinaryReader b, int majorVersion, int minorVersion)
        {
            base.Read(b, majorVersion, minorVersion);

            // Read after the base fields, in the same order Write uses.
            m_msgName = b.ReadString();
            // Clears the cached message so the next trigger builds one from the name just loaded.
            m_msg = null;
        }


        /// <summary>
        /// Write data from this into the BinaryWriter
        /// </summary>
        /// <param name="b">The BinaryWriter to write to</param>
        public override void Write(System.IO.BinaryWriter b)
        {
            base.Write(b);

            b.Write(m_msgName);
        }
        
        /// <summary>
        /// Make a copy of this SpriteEvent
        /// </summary>
        /// <returns>The copy</returns>
        public override SpriteEvent Clone()
        {
            SpriteEvent_Message copy = new SpriteEvent_Message();
            CopyTo(copy);
            return copy;
        }

        #endregion

    }
} // namespace AngelXNA.Actors
