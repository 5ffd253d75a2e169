/*
 * Plays and tracks XACT audio through XNA's AudioEngine and the wave and sound banks loaded from
 * the content "Sounds" directory. LoadXACT must succeed before anything else does useful work,
 * because most methods return early while m_engine is null. Play takes a cue from a chosen sound
 * bank and files it under its cue name and an owner object in m_cues, so Stop, Pause, Resume and
 * IsPlaying can find it again by that same pair. Update, called once per frame, steps any category
 * volume fades, disposes and drops stopped cues, then pumps the engine. Category volumes are
 * cached by name in m_catVolumes, which lets Unmute restore the level that Mute silenced.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using AngelXNA.Infrastructure.Logging;
using AngelXNA.UI;
using AngelXNA.Util;

namespace AngelXNA.Infrastructure
{
    public class SoundManagerXACT : SoundManager
    {
        /// <summary>
        /// Pairs a cue with the object that asked for it; owners are compared with object ==, which
        /// is reference equality, so a null owner matches only other null owners.
        /// </summary>
        struct CueData
        {
            public Cue m_cue;
            public object m_owner;

            public CueData(Cue c, object owner)
            {
                m_cue = c;
                m_owner = owner;
            }
        }
        AudioEngine m_engine;
        List<WaveBank> m_waveBanks = new List<WaveBank>();
        List<SoundBank> m_soundBanks = new List<SoundBank>();
        
        /// <summary>
        /// Keyed by cue name, one entry per owner. Update prunes entries but never removes a key,
        /// so an emptied list stays here and later Play calls take the already-known branch.
        /// </summary>
        Dictionary<string, List<CueData>> m_cues = new Dictionary<string, List<CueData>>();

        /// <summary>
        /// Filled lazily by CheckCategory and cleared on each LoadXACT, so categories are fetched
        /// again from whichever engine is current.
        /// </summary>
        Dictionary<string, AudioCategory> m_categories = new Dictionary<string,AudioCategory>();


        public SoundManagerXACT()
        {
        }

        [System.Security.SecuritySafeCritical]
        public override void LoadXACT(string xactProjectName, string xactFileName)
        {
            // Banks are disposed before the engine they were created against, and the category and
            // fade caches are cleared because they refer to the old engine.
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    m_soundBanks[i].Dispose();
                }
            }
            for (int i = 0; i < m_waveBanks.Count; i++)
            {
                if (m_waveBanks[i] != null)
                {
                    m_waveBanks[i].Dispose();
                }
            }
            m_waveBanks.Clear();
            m_soundBanks.Clear();
            m_categories.Clear();
            m_catVolumes.Clear();
            m_fadeVols.Clear();

            if (m_engine != null)
            {
                m_engine.Dispose();
            }

            // Builds a backslash-separated path such as "<content>\Sounds\", which is used for the
            // engine settings file and for every bank.
            string dirContentName = World.Instance.ContentDirectory + "\\" + "Sounds" + "\\";
            string xactPath = dirContentName;

            // Accepts the project file name with or without its extension: "Game.xap" becomes
            // "Game", and the engine then opens "Game.xgs".
            xactFileName = xactFileName.Replace(".xap", "");

            try
            {
                m_engine = new AudioEngine(xactPath + xactFileName + ".xgs");
                DirectoryInfo dirInfo = new DirectoryInfo(dirContentName);
                FileInfo[] dirFiles = dirInfo.GetFiles("*.xwb", SearchOption.TopDirectoryOnly);
                foreach (FileInfo info in dirFiles)
                {
                    WaveBank b = null;
                    try
                    {
                        // Wave banks whose file name contains "Streaming" go through the streaming
                        // constructor with offset 0 and packet size 16; the others are loaded into
                        // memory.
                        if (info.Name.Contains("Streaming"))
                        {
                            b = new WaveBank(m_engine, dirContentName + info.Name, 0, 16);
                        }
                        else
                        {
                            b = new WaveBank(m_engine, dirContentName + info.Name);
                        }
                    }
                    catch
                    {
                    }
                    if (b != null)
                    {
                        m_waveBanks.Add(b);
                    }
                }

                dirFiles = dirInfo.GetFiles("*.xsb", SearchOption.TopDirectoryOnly);
                // Four null slots let the list be indexed directly by SoundBankType values. Slots
                // left unassigned stay null, and FindCue treats a null slot as holding no cues.
                m_soundBanks.Add(null);
                m_soundBanks.Add(null);
                m_soundBanks.Add(null);
                m_soundBanks.Add(null);
                m_soundBanks[(int)SoundManager.SoundBankType.InGame] = new SoundBank(m_engine, dirContentName + "Sound Bank.xsb");
                m_soundBanks[(int)SoundManager.SoundBankType.Music] = new SoundBank(m_engine, dirContentName + "Music Bank.xsb");
                m_soundBanks[(int)SoundManager.SoundBankType.Dialogue] = new SoundBank(m_engine, dirContentName + "Dialogue Bank.xsb");
            }
            catch
            {
                Log.Instance.Log("Sound: Could not load XACT file" + xactFileName + ", sound will be disabled");
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (m_engine == null)
            {
                return;
            }
            // Fades are stepped by the real frame time, so their duration is in seconds regardless
            // of frame rate.
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //Volumes update
            for (int a = 0; a < m_fadeVols.Count; a++)
            {
                // Once the timer runs out, only the time that was left is applied. For example,
                // volume 0.5, rate -0.5/s, timer 0.1 and elapsed 0.25 give timer -0.15, so the
                // final volume is 0.5 + 0.1 * -0.5 = 0.45. That is the intended end value, and the
                // entry is then dropped.
                m_fadeVols[a].m_timer -= elapsedSeconds;
                if (m_fadeVols[a].m_timer < 0)
                {
                    float volume = m_fadeVols[a].m_volume + (elapsedSeconds + m_fadeVols[a].m_timer) * m_fadeVols[a].m_volRate;
                    volume = MathUtil.Clamp(volume, 0, 1);
                    AudioCategory cat = m_categories[m_fadeVols[a].m_categoryName];
                    cat.SetVolume(volume);
                    m_catVolumes[m_fadeVols[a].m_categoryName] = volume;
                    // Stepping the index back keeps the entry that slid into this slot from being
                    // skipped.
                    m_fadeVols.RemoveAt(a);
                    a--;
                }
                else
                {
                    // While a fade is running, both the live category and the cached volume follow
                    // it, so GetVolume reports the current step.
                    m_fadeVols[a].m_volume += elapsedSeconds * m_fadeVols[a].m_volRate;
                    m_fadeVols[a].m_volume = MathUtil.Clamp(m_fadeVols[a].m_volume, 0, 1);
                    m_categories[m_fadeVols[a].m_categoryName].SetVolume(m_fadeVols[a].m_volume);
                    m_catVolumes[m_fadeVols[a].m_categoryName] = m_fadeVols[a].m_volume;
                }
            }

            //Cue update all stopped cues
            if (!LoadingDisplay.Instance.IsActive)
            {
                try
                {
                    foreach (KeyValuePair<string, List<CueData>> cueList in m_cues)
                    {
                        if (cueList.Value.Count > 0)
                        {
                            for (int i = 0; i < cueList.Value.Count; i++)
                            {
                                Cue c = cueList.Value[i].m_cue;
                                if (c != null)
                                {
                                    // Entries whose cue has already been disposed are just
                                    // dropped. Stopped cues are disposed here first, which ties
                                    // the lifetime of every tracked cue to this sweep.
                                    if (c.IsDisposed)
                                    {
                                        cueList.Value.RemoveAt(i);
                                        i--;
                                    }
                                    else if (c.IsStopped)
                                    {
                                        cueList.Value[i].m_cue.Dispose();
                                        cueList.Value.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            try
            {
                // XACT needs this call every frame to advance playback and cue states; exceptions
                // from it are swallowed.
                m_engine.Update();
            }
            catch
            {
            }

            if (Overlay.Instance.IsChannelEnabled(Overlay.Channel.SOUND))
            {
                DebugDisplay();
            }
        }
        
        /// <summary>
        /// After this, m_engine is null, so the public cue and category methods return early,
        /// including those that would otherwise touch the nulled m_cues.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    m_soundBanks[i].Dispose();
                }
            }
            for (int i = 0; i < m_waveBanks.Count; i++)
            {
                if (m_waveBanks[i] != null)
                {
                    m_waveBanks[i].Dispose();
                }
            }
            m_waveBanks.Clear();
            m_soundBanks.Clear();

            if (m_engine != null)
            {
                m_engine.Dispose();
            }
            m_cues = null;
            m_engine = null;
        }
        
        public override void SetGlobalVariable(string name, float amount)
        {
            if (m_engine != null)
            {
                m_engine.SetGlobalVariable(name, amount);
            }
        }

        #region Category Management
        /// <summary>
        /// Fetches a category from the engine the first time its name is used and gives it a cached
        /// volume of 1. Every category method calls this before indexing either dictionary.
        /// </summary>
        void CheckCategory(string categoryName)
        {
            if (m_engine != null)
            {
                if (!m_categories.ContainsKey(categoryName))
                {
                    m_categories.Add(categoryName, m_engine.GetCategory(categoryName));
                    m_catVolumes.Add(categoryName, 1);
                }
            }
        }
        /// <summary>
        /// Only the live category is set to 0. The cached volume is kept so that Unmute can restore
        /// it.
        /// </summary>
        public override void Mute(string categoryName)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            m_categories[categoryName].SetVolume(0);
        }
        public override void Unmute(string categoryName)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            m_categories[categoryName].SetVolume(m_catVolumes[categoryName]);
        }
        /// <summary>
        /// Setting a volume directly cancels every pending fade on this category, so Update will
        /// not overwrite the new value on the next frame.
        /// </summary>
        public override void SetVolume(string categoryName, float volumeAmount)
        {
            if (m_engine == null)
            {
                return;
            }

            CheckCategory(categoryName);
            m_categories[categoryName].SetVolume(volumeAmount);
            m_catVolumes[categoryName] = volumeAmount;
            for (int i = 0; i < m_fadeVols.Count; i++)
            {
                if (m_fadeVols[i].m_categoryName == categoryName)
                {
                    m_fadeVols.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Changes only the cached level. A muted category stays silent, and a later Unmute applies
        /// this value.
        /// </summary>
        public override void SetVolumeMuted(string categoryName, float volumeAmount)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            m_catVolumes[categoryName] = volumeAmount;
        }
        /// <summary>
        /// Returns the cached level, not the live one. While muted it is the level Unmute would
        /// restore; with no engine it is 0.
        /// </summary>
        public override float GetVolume(string categoryName)
        {
            if (m_engine == null)
            {
                return 0;
            }
            CheckCategory(categoryName);

            return m_catVolumes[categoryName];
        }
        /// <summary>
        /// A duration of 0.0001 s or less becomes an immediate SetVolume. Otherwise the rate is
        /// linear, for example start 1, end 0 and duration 2 give -0.5 per second. The start volume
        /// is not applied now; the first Update applies start plus one step. Existing fades on the
        /// same category are kept, and Update applies each of them in list order.
        /// </summary>
        public override void FadeVolume(string categoryName, float startVolume, float endVolume, float duration)
        {
            if (m_engine == null)
            {
                return;
            }
            if (duration <= 0.0001f)
            {
                SetVolume(categoryName, endVolume);
                return;
            }

            CheckCategory(categoryName);
            FadeVolumeData fvd = new FadeVolumeData();
            fvd.m_categoryName = categoryName;
            fvd.m_volume = startVolume;
            fvd.m_volRate = (endVolume - startVolume) / duration;
            fvd.m_timer = duration;
            m_fadeVols.Add(fvd);
        }
        public override void PauseCategory(string categoryName)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            m_categories[categoryName].Pause();
        }
        public override void ResumeCategory(string categoryName)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            m_categories[categoryName].Resume();
        }
        /// <summary>
        /// Any option other than AsAuthored is mapped to the engine's Immediate stop.
        /// </summary>
        public override void StopCategory(string categoryName, SoundManager.AudioStopOptions stopOptions)
        {
            if (m_engine == null)
            {
                return;
            }
            CheckCategory(categoryName);
            if (stopOptions == AudioStopOptions.AsAuthored)
            {
                AudioCategory c = m_categories[categoryName];
                c.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
            }
            else
            {
                m_categories[categoryName].Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            }
        }
        #endregion Category Management

        #region Cue Management
        /// <summary>
        /// A cue that is still preparing, or is stopping through its authored release, counts as
        /// playing.
        /// </summary>
        public override bool IsPlaying(string cueName, object owner)
        {
            if (m_engine == null)
            {
                return false;
            }
            Cue c = GetCue(cueName, owner);
            if (c != null)
            {
                return c.IsPlaying || c.IsStopping || c.IsPreparing;
            }
            return false;
        }
        /// <summary>
        /// True if any owner's copy of the cue is active.
        /// </summary>
        public override bool IsPlaying(string cueName)
        {
            if (m_engine == null)
            {
                return false;
            }
            if (!m_cues.ContainsKey(cueName))
            {
                return false;
            }
            List<CueData> owners = m_cues[cueName];
            for (int i = 0; i < owners.Count; i++)
            {
                CueData c = owners[i];
                if (c.m_cue != null)
                {
                    if (c.m_cue.IsPlaying || c.m_cue.IsStopping || c.m_cue.IsPreparing)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// There are three paths. For a new cue name, a list is created with this owner. For a
        /// known name that this owner has not used, an entry is appended. If the owner already has
        /// an entry, a fresh Cue is fetched, because XNA cues cannot be played again once played,
        /// and it replaces every entry held by that owner. If FindCue returns null, nothing is
        /// recorded and the call returns false.
        /// </summary>
        public override bool Play(string cueName, object owner, SoundManager.SoundBankType sbType)
        {
            if (cueName == null || m_engine == null)
            {
                return false;
            }
            Cue c = null;
            if (!m_cues.ContainsKey(cueName))
            {
                c = FindCue(cueName, sbType);
                if (c != null)
                {
                    List<CueData> l = new List<CueData>();
                    l.Add(new CueData(c, owner));
                    m_cues.Add(cueName, l);
                }
            }
            else
            {
                c = GetCue(cueName, owner);
                if (c == null)
                {
                    c = FindCue(cueName, sbType);
                    if (c != null)
                    {
                        m_cues[cueName].Add(new CueData(c, owner));
                    }
                }
                else
                {
                    c = FindCue(cueName, sbType);
                    for (int i = 0; c != null && i < m_cues[cueName].Count; i++)
                    {
                        if (owner == m_cues[cueName][i].m_owner)
                        {
                            m_cues[cueName][i] = new CueData(c, owner);
                        }
                    }
                }
            }

            try
            {
                if (c != null)
                {
                    c.Play();
                    return true;
                }
            }
            catch (InstancePlayLimitException e)
            {
                Log.Instance.Log("[Sound] Exception on cue " + cueName + ": " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Exceptions from pausing are swallowed; an unknown cue or owner is ignored.
        /// </summary>
        public override void Pause(string cueName, object owner)
        {
            Cue c = GetCue(cueName, owner);
            if (c != null)
            {
                try
                {
                    c.Pause();
                }
                catch
                {
                }
            }
        }
        public override void Resume(string cueName, object owner)
        {
            Cue c = GetCue(cueName, owner);
            if (c != null)
            {
                try
                {
                    c.Resume();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Every tracked cue is stopped and then the whole table is cleared. These cues therefore
        /// leave Update's sweep, and IsPlaying reports false for them.
        /// </summary>
        public override void StopAll(SoundManager.AudioStopOptions stopOptions)
        {
            if (m_engine == null)
            {
                return;
            }

            foreach (List<CueData> owners in m_cues.Values)
            {
                foreach (CueData c in owners)
                {
                    if (stopOptions == AudioStopOptions.AsAuthored)
                    {
                        c.m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    }
                    else
                    {
                        c.m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                    }
                }
            }
            m_cues.Clear();
        }
        /// <summary>
        /// AsAuthored keeps the entry so the cue can play its release, and Update disposes it once
        /// it reports stopped. Immediate removes the entry at once.
        /// </summary>
        public override void Stop(string cueName, object owner, SoundManager.AudioStopOptions stopOptions)
        {
            if (cueName == null || m_engine == null || m_cues == null || !m_cues.ContainsKey(cueName))
            {
                return;
            }
            for (int i = 0; i < m_cues[cueName].Count; i++)
            {
                if (m_cues[cueName][i].m_owner == owner)
                {
                    if (stopOptions == AudioStopOptions.AsAuthored)
                    {
                        m_cues[cueName][i].m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    }
                    else
                    {
                        m_cues[cueName][i].m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                        m_cues[cueName].RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        /// <summary>
        /// Same rules as the named Stop, applied across every cue name held by this owner.
        /// </summary>
        public override void Stop(object owner, SoundManager.AudioStopOptions stopOptions)
        {
            if (m_cues == null || m_engine == null)
            {
                return;
            }
            foreach (KeyValuePair<string, List<CueData>> cueList in m_cues)
            {
                List<CueData> l = cueList.Value;
                for (int i = 0; i < l.Count; i++)
                {
                    if (l[i].m_owner == owner)
                    {
                        if (stopOptions == AudioStopOptions.AsAuthored)
                        {
                            l[i].m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                        }
                        else
                        {
                            l[i].m_cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                            l.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        }
        public override void SetVariable(string varName, float val)
        {
            if (m_engine == null)
            {
                return;
            }
            m_engine.SetGlobalVariable(varName, val);
        }
        #endregion Cue Management

        /// <summary>
        /// Returns the first entry whose owner is the same reference, or null if the engine, the
        /// name or the owner is unknown.
        /// </summary>
        Cue GetCue(string cueName, object owner)
        {
            if (m_engine == null)
            {
                return null;
            }
            if (!m_cues.ContainsKey(cueName))
            {
                return null;
            }

            List<CueData> owners = m_cues[cueName];
            for (int i = 0; i < owners.Count; i++)
            {
                CueData c = owners[i];
                if (owner == c.m_owner)
                {
                    return c.m_cue;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for an out-of-range type or an empty slot. ThreadAbortException is
        /// rethrown; any other error from the sound bank, such as an unknown cue name, is logged
        /// and yields null.
        /// </summary>
        Cue FindCue(string cueName, SoundManager.SoundBankType soundBankType)
        {
            Cue c = null;
            int index = (int)soundBankType;
            if (index >= 0 && index < m_soundBanks.Count)
            {
                if (m_soundBanks[index] != null)
                {
                    try
                    {
                        c = m_soundBanks[index].GetCue(cueName);
                    }
                    catch (System.Threading.ThreadAbortException te)
                    {
                        throw te;
                    }
                    catch (Exception e)
                    {
                        Log.Instance.Log("[Sound] Exception on cue " + cueName + ": " + e.Message);
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Draws one overlay line per non-empty cue list, using the first entry's name and the
        /// entry count, stepping 10 units down from (10, 10). If no list is non-empty, a grey
        /// "Nothing Playing" line is drawn instead.
        /// </summary>
        protected void DebugDisplay()
        {
            bool bDspPlaying = false;
            int id = 10;
            foreach (KeyValuePair<string, List<CueData>> cueList in m_cues)
            {
                if (cueList.Value.Count != 0)
                {
                    Overlay.Instance.DrawText2D(Overlay.Channel.SOUND, World.Instance.Camera.ScreenToWorld(10, id),
                        "SoundMgr: Playing " + cueList.Value[0].m_cue.Name + " (" + cueList.Value.Count.ToString() + ")", Color.White, "ConsoleSmall");
                    id += 10;
                    bDspPlaying = true;
                }
            }
            if (!bDspPlaying)
            {
                Overlay.Instance.DrawText2D(Overlay.Channel.SOUND, World.Instance.Camera.ScreenToWorld(10, 10),
                    "SoundMgr: Nothing Playing", Color.Gray, "ConsoleSmall");
            }
        }
    }
}
