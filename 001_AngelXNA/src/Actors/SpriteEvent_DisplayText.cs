using System;
using System.Linq;

namespace AngelXNA.Actors
{
    // SpriteEvent:  Displays Text
    public class SpriteEvent_DisplayText : SpriteEvent
    {
        /// <summary>
        /// Starts empty so a fresh event writes an empty string rather than null.
        /// </summary>
        private string m_testResourceName = "";

        public string TextResourceName
        {
            get { return m_testResourceName; }
            set { m_testResourceName = value; }
        }

        #region Overrides

        /// <summary>
        /// Get the type of SpriteEvent
        /// </summary>
        public override EventType Type { get { return EventType.DisplayText; } }

        /// <summary>
        /// Get/Set the data, which for this is the name of the text resource to display
        /// </summary>
        public override string Data
        {
            // Same field as TextResourceName, so setting either one changes both.
            get { return m_testResourceName; }
            set { m_testResourceName = value; }
        }

        /// <summary>
        /// Triggering does nothing in this class; the resource name is only stored, saved, loaded
        /// and copied.
        /// </summary>
        public override void OnTrigger() { }

        /// <summary>
        /// Read data from the BinaryReader into this event
        /// </summary>
        /// <param name="b">The BinaryReader to read from</param>
        /// <param name="majorVersion">The version for items written to the file by the Placement tool</param>
        /// <param name="minorVersion">The version for items written to the file by this object</param>
        protected override void Read(System.IO.BinaryReader b, int majorVersion, int minorVersion)
        {
            // Base fields are read first, so this must stay before the resource name, matching
            // Write.
            base.Read(b, majorVersion, minorVersion);

            m_testResourceName = b.ReadString();
        }


        /// <summary>
        /// Write data from this into the BinaryWriter
        /// </summary>
        /// <param name="b">The BinaryWriter to write to</param>
        public override void Write(System.IO.BinaryWriter b)
        {
            base.Write(b);

            // Follows the base fields to mirror the order in Read.
            b.Write(m_testResourceName);
        }

        /// <summary>
        /// Make a copy of this SpriteEvent
        /// </summary>
        /// <returns>The copy</returns>
        public override SpriteEvent Clone()
        {
            SpriteEvent_DisplayText copy = new SpriteEvent_DisplayText();
            CopyTo(copy);
            return copy;
        }
        #endregion
    }
} // namespace AngelXNA.Actors
