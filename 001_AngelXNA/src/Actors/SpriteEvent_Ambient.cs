using System;
using System.Linq;
using AngelXNA.Infrastructure;

namespace AngelXNA.Actors
{
    // SpriteEvent:  Plays an Ambient sound
    public class SpriteEvent_Ambient : SpriteEvent
    {
        /// <summary>
        /// Starts empty rather than null so a fresh event writes an empty string instead of failing
        /// in BinaryWriter.Write.
        /// </summary>
        private string m_ambientCueName = "";

        public string AmbientCue
        {
            get { return m_ambientCueName; }
            set { m_ambientCueName = value; }
        }

        #region Overrides

        /// <summary>
        /// Get the type of SpriteEvent
        /// </summary>
        public override EventType Type { get { return EventType.Ambient; } }

        /// <summary>
        /// Get/Set the data, which for this is just the ambient cue name.
        /// </summary>
        public override string Data
        {
            // Same field as AmbientCue, so setting either one changes both.
            get { return m_ambientCueName; }
            set { m_ambientCueName = value; }
        }

        /// <summary>
        /// Play the ambient sound
        /// </summary>
        public override void OnTrigger()
        {
            // If loading, do not play ambient sound
            if ((World.Instance.SoundManager != null) && (!AngelXNA.UI.LoadingDisplay.Instance.IsLoading))
            {
                // Skipped when there is no sound manager or a load is in progress. Nothing here
                // queues the cue for later, so that trigger plays no sound.
                World.Instance.SoundManager.PlayAmbient(m_ambientCueName, GetTriggerObject());
            }
        }

        /// <summary>
        /// Read data from the BinaryReader into this event
        /// </summary>
        /// <param name="b">The BinaryReader to read from</param>
        /// <param name="majorVersion">The version for items written to the file by the Placement tool</param>
        /// <param name="minorVersion">The version for items written to the file by this object</param>
        protected override void Read(System.IO.BinaryReader b, int majorVersion, int minorVersion)
        {
            // Base fields come first in the stream, so this must run before reading the cue name,
            // matching the order in Write.
            base.Read(b, majorVersion, minorVersion);

            m_ambientCueName = b.ReadString();
        }


        /// <summary>
        /// Write data from this into the BinaryWriter
        /// </summary>
        /// <param name="b">The BinaryWriter to write to</param>
        public override void Write(System.IO.BinaryWriter b)
        {
            base.Write(b);

            // Written after the base fields to mirror the order in Read.
            b.Write(m_ambientCueName);
        }

        /// <summary>
        /// Make a copy of this SpriteEvent
        /// </summary>
        /// <returns>The copy</returns>
        public override SpriteEvent Clone()
        {
            SpriteEvent_Ambient copy = new SpriteEvent_Ambient();
            CopyTo(copy);
            return copy;
        }

        #endregion
    }
} // namespace AngelXNA.Actors
