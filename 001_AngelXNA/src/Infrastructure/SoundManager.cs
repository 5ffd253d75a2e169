using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Base of the sound managers (XACT, SoundEffect/Song). Cues are played by name from a bank;
    /// volumes are kept per category, and category fades are advanced by the subclass in Update.
    /// </summary>
    public abstract class SoundManager : IDisposable
    {
        /// <summary>
        /// Bank a cue is looked up in; the value is the bank's index. ANY names no bank.
        /// </summary>
        public enum SoundBankType
        {
            InGame = 0,
            Music,
            Dialogue,
            Ambient,
            ANY
        }

        /// <summary>
        /// AsAuthored lets a cue play its release; Immediate cuts it off.
        /// </summary>
        public enum AudioStopOptions
        {
            AsAuthored,
            Immediate
        }

        /// <summary>
        /// One running category fade: m_volume moves by m_volRate per second until m_timer runs out.
        /// </summary>
        protected class FadeVolumeData
        {
            public string m_categoryName;
            public float m_volume;
            public float m_volRate;
            public float m_timer;
        }

        /// <summary>
        /// The level of each category that Unmute restores.
        /// </summary>
        protected Dictionary<string, float> m_catVolumes = new Dictionary<string, float>();
        protected List<FadeVolumeData> m_fadeVols = new List<FadeVolumeData>();

        public abstract void LoadXACT(string xactProjectName, string xactFileName);

        /// <summary>
        /// Loads what LoadXACT left for later; nothing by default.
        /// </summary>
        public virtual void LoadFullXACT()
        {
        }

        public abstract void Update(GameTime gameTime);

        public virtual void Dispose()
        {
        }

        #region Categories
        public abstract void Mute(string categoryName);
        public abstract void Unmute(string categoryName);
        public abstract void SetVolume(string categoryName, float volumeAmount);
        public abstract void SetVolumeMuted(string categoryName, float volumeAmount);
        public abstract float GetVolume(string categoryName);
        public abstract void FadeVolume(string categoryName, float startVolume, float endVolume, float duration);
        public abstract void PauseCategory(string categoryName);
        public abstract void ResumeCategory(string categoryName);
        public abstract void StopCategory(string categoryName, AudioStopOptions stopOptions);
        public abstract void SetGlobalVariable(string name, float amount);
        public abstract void SetVariable(string varName, float val);
        #endregion

        #region Cues
        public abstract bool IsPlaying(string cueName, object owner);
        public abstract bool IsPlaying(string cueName);
        public abstract bool Play(string cueName, object owner, SoundBankType sbType);
        public abstract void Pause(string cueName, object owner);
        public abstract void Resume(string cueName, object owner);
        public abstract void StopAll(AudioStopOptions stopOptions);
        public abstract void Stop(string cueName, object owner, AudioStopOptions stopOptions);
        public abstract void Stop(object owner, AudioStopOptions stopOptions);

        public bool PlayInGameSound(string cueName)
        {
            return Play(cueName, null, SoundBankType.InGame);
        }

        public bool PlayInGameSound(string cueName, object owner)
        {
            return Play(cueName, owner, SoundBankType.InGame);
        }

        public bool PlayMusic(string cueName)
        {
            return Play(cueName, null, SoundBankType.Music);
        }

        public bool PlayMusic(string cueName, object owner)
        {
            return Play(cueName, owner, SoundBankType.Music);
        }

        public bool PlayDialogue(string cueName, object owner)
        {
            return Play(cueName, owner, SoundBankType.Dialogue);
        }

        public bool PlayAmbient(string cueName, object owner)
        {
            return Play(cueName, owner, SoundBankType.Ambient);
        }

        public void StopAll()
        {
            StopAll(AudioStopOptions.Immediate);
        }

        public void Stop(string cueName)
        {
            Stop(cueName, null, AudioStopOptions.Immediate);
        }

        public void Stop(string cueName, object owner)
        {
            Stop(cueName, owner, AudioStopOptions.Immediate);
        }
        #endregion
    }
}
