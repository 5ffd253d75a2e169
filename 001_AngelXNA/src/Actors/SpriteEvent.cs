/*
 * Defines sprite events tied to a frame that play a sound, periodic sound or music cue when
 * triggered, and stores them in a binary stream. Write emits a type byte, the frame index and the
 * loop flag, then each subclass appends its cue string. ReadEvent reads the type byte back, builds
 * the matching subclass and lets its Read consume the rest in the same order. Clone builds a fresh
 * instance of the same subclass and copies the shared fields through CopyTo. Periodic sound events
 * share one static table of last play times keyed by cue name, so instances with the same cue
 * throttle each other.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using System.IO;
using AngelXNA.UI;
using Microsoft.Xna.Framework;

namespace AngelXNA.Actors {
    public abstract class SpriteEvent {
        #region Variables
        /// <summary>
        /// The numeric values are the leading byte that Write stores and ReadEvent dispatches on,
        /// so renumbering them would misread existing streams.
        /// </summary>
        public enum EventType : byte {
            Invalid = 0,
            Sound = 1,
            Message = 2,
            DisplayText = 3,
            Music = 4,
            Ambient = 5,
            SoundPeriodic = 6
        }

        /// <summary>
        /// Defaults to true, and streams too old to hold the flag leave it at this value.
        /// </summary>
        private bool m_bTriggerOnLoop = true;

        #endregion Variables

        #region Properties
        public int FrameIndex { get; set; }
        public bool TriggerOnLoop
        {
            get { return m_bTriggerOnLoop; }
            set { m_bTriggerOnLoop = value; }
        }
        /// <summary>
        /// The base event has no payload: it reads as null and ignores writes. Subclasses map it to
        /// their cue name so that CopyTo can move it generically.
        /// </summary>
        public virtual string Data { get { return null; } set { ; } }

        public virtual EventType Type
        {
            get { return EventType.Invalid; }
        }
        #endregion Properties

        public virtual void OnTrigger() { }

        /// <summary>
        /// Copies through the virtual Data property, so the target's own cue field receives the
        /// value even when that field lives in a subclass.
        /// </summary>
        protected void CopyTo(SpriteEvent e)
        {
            e.FrameIndex = FrameIndex;
            e.TriggerOnLoop = TriggerOnLoop;
            e.Data = Data;
        }

        /// <summary>
        /// Hands the event itself to the sound manager as the object the cue is played for.
        /// </summary>
        protected object GetTriggerObject()
        {
            return this;
        }

        /// <summary>
        /// Reads the fields Write emits after the type byte, which ReadEvent has already consumed.
        /// The loop flag is read when the minor version is 9 or more or the major is above 2. For
        /// 2.9 or 3.0 it is read, but for 2.8 it is not and stays true.
        /// </summary>
        protected virtual void Read(BinaryReader b, int majorVersion, int minorVersion)
        {
            FrameIndex = b.ReadInt32();
            if (majorVersion > 2 || minorVersion >= 9)
            {
                m_bTriggerOnLoop = b.ReadBoolean();
            }
        }

        public virtual void Write(BinaryWriter b)
        {
            // Type goes first so ReadEvent can pick the subclass before any payload is read.
            b.Write((byte)Type);
            b.Write(FrameIndex);
            b.Write(m_bTriggerOnLoop);
        }

        /// <summary>
        /// Returns null for Invalid or any byte without a case here, and then leaves the event's
        /// remaining bytes unread in the stream.
        /// </summary>
        public static SpriteEvent ReadEvent(BinaryReader b, int majorVersion, int minorVersion)
        {
            EventType t = (EventType)b.ReadByte();
            SpriteEvent newEvent = null;
            if (t == EventType.Sound)
            {
                newEvent = new SpriteEvent_Sound();
            }
            else if (t == EventType.Message)
            {
                newEvent = new SpriteEvent_Message();
            }
            else if (t == EventType.DisplayText)
            {
                newEvent = new SpriteEvent_DisplayText();
            }
            else if (t == EventType.Music)
            {
                newEvent = new SpriteEvent_Music();
            }
            else if (t == EventType.Ambient)
            {
                newEvent = new SpriteEvent_Ambient();
            }
            else if (t == EventType.SoundPeriodic)
            {
                newEvent = new SpriteEvent_SoundPeriodic();
            }
            if (newEvent != null)
            {
                newEvent.Read(b, majorVersion, minorVersion);
            }
            return newEvent;
        }

        public abstract SpriteEvent Clone();
    }

    public class SpriteEvent_Sound : SpriteEvent {
        #region Variables
        private string m_soundCueName = "";
        #endregion Variables

        #region Properties
        public string SoundCue { get { return m_soundCueName; } set { m_soundCueName = value; } }

        public override EventType Type
        {
            get { return EventType.Sound; }
        }
        public override string Data
        {
            get { return m_soundCueName; }
            set { m_soundCueName = value; }
        }
        #endregion Properties

        public override void OnTrigger()
        {
            // Plays nothing when the world has no sound manager or while the loading display is
            // active. Triggers fired in that state are dropped, not queued.
            if (AngelXNA.Infrastructure.World.Instance.SoundManager != null && !LoadingDisplay.Instance.IsLoading)
            {
                AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound(m_soundCueName, GetTriggerObject());
            }
        }

        protected override void Read(BinaryReader b, int majorVersion, int minorVersion)
        {
            base.Read(b, majorVersion, minorVersion);
            m_soundCueName = b.ReadString();
        }

        public override void Write(BinaryWriter b)
        {
            base.Write(b);
            b.Write(m_soundCueName);
        }

        public override SpriteEvent Clone()
        {
            SpriteEvent_Sound e = new SpriteEvent_Sound();
            CopyTo(e);
            return e;
        }
    }

    public class SpriteEvent_SoundPeriodic : SpriteEvent_Sound {
        #region Variables
        private string m_soundCueName = "";
        /// <summary>
        /// Static, so every periodic event with the same cue name shares one last play time, taken
        /// from the world's elapsed seconds.
        /// </summary>
        private static Dictionary<string, float> s_cueTimes = new Dictionary<string, float>();
        #endregion Variables

        #region Properties
        public string SoundCue { get { return m_soundCueName; } set { m_soundCueName = value; } }

        public override EventType Type
        {
            get { return EventType.SoundPeriodic; }
        }
        public override string Data
        {
            get { return m_soundCueName; }
            set { m_soundCueName = value; }
        }
        #endregion Properties

        public override void OnTrigger()
        {
            if (AngelXNA.Infrastructure.World.Instance.SoundManager != null && !LoadingDisplay.Instance.IsLoading)
            {
                float lastTriggerTime = GetLastTriggerTime(m_soundCueName);
                float curTime = AngelXNA.Infrastructure.World.Instance.GetElapsedSeconds();
                // Plays when the cue has no stored time (sentinel -1) or more than 40 seconds have
                // passed. For example, with a last play at 10, a trigger at 50 is skipped because
                // 40 is not greater than 40, and a trigger at 51 plays and stores 51. Skipped
                // triggers leave the stored time unchanged.
                if (lastTriggerTime < 0 || (curTime - lastTriggerTime) > 40)
                {
                    AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound(m_soundCueName, GetTriggerObject());
                    if (!s_cueTimes.ContainsKey(m_soundCueName))
                    {
                        s_cueTimes.Add(m_soundCueName, curTime);
                    }
                    else
                    {
                        s_cueTimes[m_soundCueName] = curTime;
                    }
                }
            }
        }

        /// <summary>
        /// Global GetLastTriggerTime, tracking all cues for all periodic sounds.
        /// </summary>
        private static float GetLastTriggerTime(string soundCue)
        {
            float lastTimeTriggered = -1;
            if (s_cueTimes.TryGetValue(soundCue, out lastTimeTriggered))
            {
                return lastTimeTriggered;
            }
            return -1;
        }

        /// <summary>
        /// The sound base's Read already reads one cue string, and this reads a second into this
        /// class's own field. Write mirrors this with two strings in the same order.
        /// </summary>
        protected override void Read(BinaryReader b, int majorVersion, int minorVersion)
        {
            base.Read(b, majorVersion, minorVersion);
            m_soundCueName = b.ReadString();
        }

        public override void Write(BinaryWriter b)
        {
            base.Write(b);
            b.Write(m_soundCueName);
        }

        public override SpriteEvent Clone()
        {
            SpriteEvent_SoundPeriodic e = new SpriteEvent_SoundPeriodic();
            CopyTo(e);
            return e;
        }
    }

    public class SpriteEvent_Music : SpriteEvent {
        #region Variables
        private string m_musicCueName = "";
        #endregion Variables

        #region Properties
        public string MusicCue { get { return m_musicCueName; } set { m_musicCueName = value; } }

        public override EventType Type
        {
            get { return EventType.Music; }
        }
        public override string Data
        {
            get { return m_musicCueName; }
            set { m_musicCueName = value; }
        }
        #endregion Properties

        public override void OnTrigger()
        {
            if (AngelXNA.Infrastructure.World.Instance.SoundManager != null && !LoadingDisplay.Instance.IsLoading)
            {
                // Passes the cue to PlayMusic under the same sound manager and loading guards that
                // the sound events use.
                AngelXNA.Infrastructure.World.Instance.SoundManager.PlayMusic(m_musicCueName, GetTriggerObject());
            }
        }

        protected override void Read(BinaryReader b, int majorVersion, int minorVersion)
        {
            base.Read(b, majorVersion, minorVersion);
            m_musicCueName = b.ReadString();
        }

        public override void Write(BinaryWriter b)
        {
            base.Write(b);
            b.Write(m_musicCueName);
        }

        public override SpriteEvent Clone()
        {
            SpriteEvent_Music e = new SpriteEvent_Music();
            CopyTo(e);
            return e;
        }
    }
}
