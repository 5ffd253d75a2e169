/*
 * Plays game audio by cue name from banks of loaded sound effects and streamed songs, with
 * per-category volume, fades, pausing and stopping. LoadXACT reserves four bank slots and fills
 * three of them on a background task by reading cue list text files. A cue becomes playable only
 * after that task has filled its bank's slot. Each bank's dictionary is also the lock shared by
 * the loading task and the game-thread methods that read or walk it. Category volumes and pending
 * fades live in inherited collections, and Update advances the fades each frame and pushes the
 * resulting volumes onto every matching Sound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using System.IO;
using System.Threading.Tasks;

namespace AngelXNA.Infrastructure
{
    public class SoundManagerWin8 : SoundManager
    {
        /// <summary>
        /// Created in the constructor; Play refuses to play anything while this is null or reports
        /// itself invalid, and Update ticks it every frame.
        /// </summary>
        AudioEngine m_engine = null;
        /// <summary>
        /// Indexed by the integer value of SoundBankType; slots stay null until LoadSoundBankFiles
        /// builds that bank, and every consumer skips null slots.
        /// </summary>
        List<Win8SoundBank> m_soundBanks = new List<Win8SoundBank>();
        /// <summary>
        /// Holds one bank's cues keyed by cue name; the dictionary instance is also the monitor
        /// every reader and writer locks on.
        /// </summary>
        class Win8SoundBank
        {
            /// <summary>
            /// Values may be null: a streaming cue is registered before its song loads, so a failed
            /// load leaves a null entry that PlayCue, GetSound and the category loops all skip.
            /// </summary>
            public Dictionary<string, Sound> m_sounds;

            public Win8SoundBank()
            {
                m_sounds = new Dictionary<string, Sound>();
            }
            /// <summary>
            /// Null cue names, unknown cue names and null entries are ignored silently; the Play
            /// call runs while the dictionary lock is held.
            /// </summary>
            public void PlayCue(string cueName)
            {
                if (cueName != null)
                {
                    lock (m_sounds)
                    {
                        if (m_sounds.ContainsKey(cueName) && m_sounds[cueName] != null)
                        {
                            m_sounds[cueName].Play();
                        }
                    }
                }
            }
            /// <summary>
            /// Loads the effect before taking the lock, then stores it under cueName, so a repeated
            /// cue name replaces the earlier Sound. Any exception from loading or from building the
            /// Sound is swallowed, leaving the cue absent.
            /// </summary>
            public void AddCue(string cueName, string fileName, string catName, bool bLooping)
            {
                try
                {
                    SoundEffect se = World.Instance.LoadContent<SoundEffect>(fileName);
                    if (se != null)
                    {
                        lock (m_sounds)
                        {
                            if (!m_sounds.ContainsKey(cueName))
                            {
                                m_sounds.Add(cueName, null);
                            }
                            m_sounds[cueName] = new Sound(se, catName, bLooping);
                        }

                    }
                }
                catch
                {
                }
            }


            /// <summary>
            /// Reserves the key under one lock, loads the Song outside any lock, then stores it
            /// under a second lock, so the slow content load does not hold the lock that
            /// game-thread lookups wait on. If the load throws, the placeholder stays null and the
            /// error is swallowed.
            /// </summary>
            public void AddStreamingCue(string cueName, string fileName, string catName, bool bLooping)
            {
                try
                {
                    lock (m_sounds)
                    {
                        if (!m_sounds.ContainsKey(cueName))
                        {
                            m_sounds.Add(cueName, null);
                        }
                    }
                    Sound snd = new Sound(fileName, catName, bLooping);
                    lock (m_sounds)
                    {
                        m_sounds[cueName] = snd;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Wraps either a streamed Song or a SoundEffect played through up to two instances; a
        /// non-null m_song selects the song path in every member, and the instance fields then stay
        /// unused.
        /// </summary>
        class Sound
        {
            public string m_categoryName = null;
            //An efficient effect having many of these instances active simultaneously.
            //The API provides easy access to commonly-available functionality, such as pitch, pan, and volume controls.
            public SoundEffect m_se = null;
            public Song m_song = null;
            /// <summary>
            /// Created up front for effect cues, while m_sei2 is created by Play only when a second
            /// overlapping play is needed.
            /// </summary>
            public SoundEffectInstance m_sei1 = null;
            public SoundEffectInstance m_sei2 = null;
            public bool m_bLooping = false;
            /// <summary>
            /// Records which instance Play started last, so overlapping plays alternate between the
            /// two instances.
            /// </summary>
            public bool m_bUsedSEI1Last = false;

            public bool IsPlaying
            {
                get
                {
                    if (m_song != null)
                        return m_song.IsPlaying;
                    return (m_sei1 != null && m_sei1.State == SoundState.Playing) || (m_sei2 != null && m_sei2.State == SoundState.Playing);
                }
            }

            public float Volume
            {
                get
                {
                    if (m_song != null)
                        return m_song.Volume;
                    return m_sei1.Volume;
                }
                // For effects, both existing instances receive the value; an m_sei2 created later
                // copies the current volume in Play so the pair stays in step.
                set
                {
                    if (m_song != null)
                    {
                        m_song.Volume = value;
                        return;
                    }

                    if (m_sei1 != null)
                    {
                        m_sei1.Volume = value;
                    }

                    if (m_sei2 != null)
                    {
                        m_sei2.Volume = value;
                    }
                }
            }

            public Sound(SoundEffect se, string catName, bool bLooping)
            {
                m_se = se;
                m_sei1 = se.CreateInstance();
                m_categoryName = catName;
                m_bLooping = bLooping;
                // Looping is set on the instance itself and copied again onto m_sei2 when that
                // instance is created.
                m_sei1.IsLooped = bLooping;
            }

            public Sound(string fileName, string catName, bool bLooping)
            {
                // A load failure throws out of this constructor; AddStreamingCue catches it and
                // keeps the null placeholder.
                m_song = World.Instance.LoadContent<Song>(fileName);
                m_categoryName = catName;
                m_bLooping = bLooping;
                m_song.Loop = bLooping;
            }

            public void Play()
            {
                if (m_song != null)
                {
                    m_song.Play();
                    return;
                }

                // m_sei1 is chosen when it is idle or when m_sei2 was used last. Trace: the first
                // Play starts m_sei1 and sets the flag; a second Play while m_sei1 is still
                // sounding picks m_sei2, creating it with the same looping and volume, and clears
                // the flag; a third Play then returns to m_sei1 because the flag is false.
                bool bUseSei1 = (m_sei1 != null && m_sei1.State != SoundState.Playing) || !m_bUsedSEI1Last;
                if (bUseSei1)
                {
                    m_sei1.Play();
                    m_bUsedSEI1Last = true;
                }
                else
                {
                    if (m_sei2 == null)
                    {
                        m_sei2 = m_se.CreateInstance();
                        m_sei2.IsLooped = m_bLooping;
                        m_sei2.Volume = this.Volume;
                    }
                    if (m_sei2 != null)
                    {
                        m_sei2.Play();
                        m_bUsedSEI1Last = false;
                    }
                }
            }

            public void Pause()
            {
                if (m_song != null)
                {
                    m_song.Pause();
                    return;
                }

                // Only instances that are actually playing are paused, so Resume later acts only
                // on the ones this paused.
                if (m_sei1 != null && m_sei1.State == SoundState.Playing)
                {
                    m_sei1.Pause();
                }
                if (m_sei2 != null && m_sei2.State == SoundState.Playing)
                {
                    m_sei2.Pause();
                }
            }

            public void Resume()
            {
                if (m_song != null)
                {
                    m_song.Resume();
                    return;
                }

                if (m_sei1 != null && m_sei1.State == SoundState.Paused)
                {
                    m_sei1.Resume();
                }
                if (m_sei2 != null && m_sei2.State == SoundState.Paused)
                {
                    m_sei2.Resume();
                }
            }

            /// <summary>
            /// bImmediate is passed to SoundEffectInstance.Stop; the song path ignores it and stops
            /// the song at once.
            /// </summary>
            public void Stop(bool bImmediate)
            {
                if (m_song != null)
                {
                    m_song.Stop();
                    return;
                }

                if (m_sei1 != null)
                {
                    m_sei1.Stop(bImmediate);
                }
                if (m_sei2 != null)
                {
                    m_sei2.Stop(bImmediate);
                }
            }

            /// <summary>
            /// Uses string equality, which is ordinal and case-sensitive; a null catName matches
            /// only sounds whose category is null.
            /// </summary>
            public bool IsCategory(string catName)
            {
                return m_categoryName == catName;
            }
        }

        public SoundManagerWin8()
        {
            m_engine = new AudioEngine("");
        }
        /// <summary>
        /// Advances every pending fade by the frame time, applying the new volume to matching
        /// sounds and recording it as the category volume.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < m_fadeVols.Count; i++)
            {
                m_fadeVols[i].m_timer -= deltaTime;
                // When the timer crosses zero, only the part of this frame still inside the fade
                // is applied, so the fade lands on its end volume. Example: a fade from 0 to 1
                // over 1 s has rate 1; at volume 0.9 with 0.1 s left, a 0.3 s frame drives the
                // timer to -0.2, and 0.9 + (0.3 - 0.2) * 1 gives 1.0.
                if (m_fadeVols[i].m_timer < 0)
                {
                    //done
                    float vol = m_fadeVols[i].m_volume + (deltaTime + m_fadeVols[i].m_timer) * m_fadeVols[i].m_volRate;
                    vol = Util.MathUtil.Clamp(vol, 0, 1);
                    SetCategorySoundsVol(m_fadeVols[i].m_categoryName, vol);
                    m_catVolumes[m_fadeVols[i].m_categoryName] = vol;
                    // Removing at i and stepping i back keeps the loop from skipping the entry
                    // that shifts into slot i.
                    m_fadeVols.RemoveAt(i);
                    i--;
                }
                else
                {
                    m_fadeVols[i].m_volume += deltaTime * m_fadeVols[i].m_volRate;
                    // Clamping keeps every step inside 0 to 1 even when the start or end volume
                    // lies outside that range.
                    m_fadeVols[i].m_volume = Util.MathUtil.Clamp(m_fadeVols[i].m_volume, 0, 1);
                    SetCategorySoundsVol(m_fadeVols[i].m_categoryName, m_fadeVols[i].m_volume);
                    m_catVolumes[m_fadeVols[i].m_categoryName] = m_fadeVols[i].m_volume;
                }
            }

            if (m_engine != null)
            {
                m_engine.Update();
            }
        }
        /// <summary>
        /// Both arguments are ignored. Clearing drops any banks already loaded, and the four null
        /// slots keep indices 0 to 3 in range for Play while the banks load on a worker task; this
        /// call returns before loading finishes.
        /// </summary>
        public override void LoadXACT(string xactProjectName, string xactFileName)
        {
            m_soundBanks.Clear();
            m_soundBanks.Add(null);
            m_soundBanks.Add(null);
            m_soundBanks.Add(null);
            m_soundBanks.Add(null);

            Task.Factory.StartNew(LoadBanks, TaskCreationOptions.None);
        }

        /// <summary>
        /// The Music bank is loaded as streamed songs and the other two as in-memory effects; the
        /// remaining reserved slot is left null here.
        /// </summary>
        private void LoadBanks()
        {
            LoadSoundBankFiles((int)SoundBankType.Music, "Sounds\\Music Bank\\_Music Bank Cues.txt", true);
            LoadSoundBankFiles((int)SoundBankType.InGame, "Sounds\\Sound Bank\\_Sound Bank Cues.txt", false);
            LoadSoundBankFiles((int)SoundBankType.Dialogue, "Sounds\\Dialogue Bank\\_Dialogue Bank Cues.txt", false);
        }

        /// <summary>
        /// Each cue list line reads cue;category;loop. The cue name doubles as the asset name,
        /// resolved against the list file's own directory, and any third field other than "0" means
        /// looping. Example: "Jump;SFX;0" in the Sound Bank list loads asset Sounds\Sound Bank\Jump
        /// into category SFX without looping. Lines with fewer than three fields are skipped.
        /// </summary>
        private void LoadSoundBankFiles(int bankIndex, string sbCueListFile, bool bStreaming)
        {
            Win8SoundBank sb = m_soundBanks[bankIndex];
            if (sb == null)
            {
                // The bank is created before the file is read, so it exists, possibly empty, even
                // when the file cannot be opened; open and read errors are swallowed by the catch
                // below.
                sb = m_soundBanks[bankIndex] = new Win8SoundBank();
            }

            string path = System.IO.Path.GetDirectoryName(sbCueListFile);

            try
            {
                using (Stream stream = TitleContainer.OpenStream(System.IO.Path.Combine(World.Instance.ContentDirectory, sbCueListFile)))
                using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        string[] cueAssetCat = line.Split(';');
                        if (cueAssetCat.Length >= 3)
                        {
                            if (bStreaming)
                            {
                                sb.AddStreamingCue(cueAssetCat[0], System.IO.Path.Combine(path, cueAssetCat[0]), cueAssetCat[1], cueAssetCat[2] != "0");
                            }
                            else
                            {
                                sb.AddCue(cueAssetCat[0], System.IO.Path.Combine(path, cueAssetCat[0]), cueAssetCat[1], cueAssetCat[2] != "0");
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the Sound objects change here; callers decide whether m_catVolumes changes too,
        /// which is what separates Mute from SetVolume.
        /// </summary>
        private void SetCategorySoundsVol(string categoryName, float volumeAmount)
        {
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    lock (m_soundBanks[i].m_sounds)
                    {
                        foreach (Sound s in m_soundBanks[i].m_sounds.Values)
                        {
                            if (s != null && s.IsCategory(categoryName))
                            {
                                s.Volume = volumeAmount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A category starts at full volume 1.0 the first time any volume call names it.
        /// </summary>
        private void CheckCategory(string categoryName)
        {
            if (!m_catVolumes.ContainsKey(categoryName))
            {
                m_catVolumes.Add(categoryName, 1.0f);
            }
        }
        /// <summary>
        /// Mutes all the cues in the specified category
        /// </summary>
        public override void Mute(string categoryName)
        {
            CheckCategory(categoryName);
            // The stored category volume is left unchanged, so Unmute can restore it.
            SetCategorySoundsVol(categoryName, 0);
        }
        /// <summary>
        /// Unmutes all cues in the specified category
        /// </summary>
        public override void Unmute(string categoryName)
        {
            CheckCategory(categoryName);
            // Restores the stored volume, which SetVolumeMuted may have changed while the category
            // was muted.
            SetCategorySoundsVol(categoryName, m_catVolumes[categoryName]);
        }
        /// <summary>
        /// Sets volume of all cues in a specified category to the given amount
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="volumeAmount"></param>
        public override void SetVolume(string categoryName, float volumeAmount)
        {
            CheckCategory(categoryName);
            SetCategorySoundsVol(categoryName, volumeAmount);
            // Pending fades for this category are dropped below, so Update does not overwrite this
            // explicit volume on the next frame.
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
        /// Sets a volume of a muted category to the given amount
        /// The category will have "volumeAmount" volume when Unmute() is called
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="volumeAmount"></param>
        public override void SetVolumeMuted(string categoryName, float volumeAmount)
        {
            CheckCategory(categoryName);
            // Sounds are not touched, so a muted category stays silent until Unmute applies this
            // value.
            m_catVolumes[categoryName] = volumeAmount;
        }
        /// <summary>
        /// Gets the volume of the specified category unless it was muted.
        /// In that case SetVolumeMuted() is taken into account
        /// </summary>
        /// <param name="categoryName"></param>
        public override float GetVolume(string categoryName)
        {
            CheckCategory(categoryName);
            return m_catVolumes[categoryName];
        }
        /// <summary>
        /// Fades a volume from startVolume to endVolume over the duration seconds
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="startVolume"></param>
        /// <param name="endVolume"></param>
        /// <param name="duration"></param>
        public override void FadeVolume(string categoryName, float startVolume, float endVolume, float duration)
        {
            // Durations at or below 0.0001 s become an immediate SetVolume instead of a rate
            // computed from a near-zero divisor.
            if (duration <= 0.0001f)
            {
                SetVolume(categoryName, endVolume);
                return;
            }
            CheckCategory(categoryName);
            FadeVolumeData fvd = new FadeVolumeData();
            fvd.m_categoryName = categoryName;
            fvd.m_volume = startVolume;
            // The rate is volume change per second; fading from 1 to 0 over 2 s gives -0.5, so
            // each frame adds deltaTime times -0.5.
            fvd.m_volRate = (endVolume - startVolume) / duration;
            fvd.m_timer = duration;
            // Existing fades for the category are not removed, so several can run at once; within
            // a frame Update applies them in list order.
            m_fadeVols.Add(fvd);
        }

        /// <summary>
        /// Pauses all cues of the specified category.
        /// </summary>
        /// <param name="categoryName"></param>
        public override void PauseCategory(string categoryName)
        {
            // Walks every loaded bank under that bank's lock, so the category reaches cues in all
            // banks.
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    lock (m_soundBanks[i].m_sounds)
                    {
                        foreach (Sound s in m_soundBanks[i].m_sounds.Values)
                        {
                            if (s != null && s.IsCategory(categoryName))
                            {
                                s.Pause();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resume all cues of the specified category that were paused by the PauseCategory() method.
        /// </summary>
        /// <param name="categoryName"></param>
        public override void ResumeCategory(string categoryName)
        {
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    lock (m_soundBanks[i].m_sounds)
                    {
                        foreach (Sound s in m_soundBanks[i].m_sounds.Values)
                        {
                            if (s != null && s.IsCategory(categoryName))
                            {
                                s.Resume();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Is the sound cue currently playing?
        /// </summary>
        /// <param name="cueName"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override bool IsPlaying(string cueName, object owner)
        {
            // The owner is not used; the first bank that holds the cue answers.
            Sound s = GetSound(cueName);
            return s != null && s.IsPlaying;
        }
        public override bool IsPlaying(string cueName)
        {
            return IsPlaying(cueName, null);
        }
        /// <summary>
        /// Plays a sound cue.
        /// </summary>
        /// <param name="cueName"></param>
        /// <param name="owner"></param>
        /// <param name="sbType"></param>
        /// <returns></returns>
        public override bool Play(string cueName, object owner, SoundManager.SoundBankType sbType)
        {
            // Returns false without playing when the engine is missing or invalid, or when the
            // bank index is out of range or its slot is not yet loaded.
            if (m_engine == null || !m_engine.IsValid())
            {
                return false;
            }
            if (sbType == SoundBankType.Ambient)
            {
                // Ambient cues are looked up in the Music bank.
                sbType = SoundBankType.Music;
            }
            int index = (int)sbType;
            if (index < 0 || index >= m_soundBanks.Count)
            {
                return false;
            }

            //create and play the cue 
            var sb = m_soundBanks[index];
            if (sb != null)
            {
                sb.PlayCue(cueName);
                // True means only that the bank exists, not that the cue was found, since PlayCue
                // ignores unknown cue names.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Pauses a particular sound cue.
        /// </summary>
        /// <param name="cueName"></param>
        /// <param name="owner"></param>
        public override void Pause(string cueName, object owner)
        {
            Sound s = GetSound(cueName);
            if (s != null)
            {
                s.Pause();
            }
        }
        /// <summary>
        /// Resumes a particular sound cue that was paused by the Pause() method.
        /// </summary>
        /// <param name="cueName"></param>
        /// <param name="owner"></param>
        public override void Resume(string cueName, object owner)
        {
            Sound s = GetSound(cueName);
            if (s != null)
            {
                s.Resume();
            }
        }
        /// <summary>
        /// Stop all cues.
        /// </summary>
        public override void StopAll(AudioStopOptions stopOptions)
        {
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    lock (m_soundBanks[i].m_sounds)
                    {
                        foreach (Sound s in m_soundBanks[i].m_sounds.Values)
                        {
                            if (s != null)
                            {
                                // Only AudioStopOptions.Immediate asks for an immediate stop;
                                // every other option passes false.
                                s.Stop(stopOptions == AudioStopOptions.Immediate);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stops a particular sound cue.
        /// </summary>
        /// <param name="cueName"></param>
        /// <param name="owner"></param>
        public override void Stop(string cueName, object owner, AudioStopOptions stopOptions)
        {
            Sound s = GetSound(cueName);
            if (s != null)
            {
                s.Stop(stopOptions == AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Searches the banks in index order and returns the first non-null entry for the name, so
        /// a cue name present in several banks resolves to the lowest-indexed one; a null name
        /// returns null without searching.
        /// </summary>
        private Sound GetSound(string cueName)
        {
            if (cueName == null)
            {
                return null;
            }
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    Sound s = null;
                    lock (m_soundBanks[i].m_sounds)
                    {
                        if (m_soundBanks[i].m_sounds.TryGetValue(cueName, out s) && s != null)
                        {
                            return s;
                        }
                    }
                }
            }
            return null;
        }

        public override void Stop(object owner, AudioStopOptions stopOptions)
        {
        }
        public override void StopCategory(string categoryName, AudioStopOptions stopOptions)
        {
            for (int i = 0; i < m_soundBanks.Count; i++)
            {
                if (m_soundBanks[i] != null)
                {
                    lock (m_soundBanks[i].m_sounds)
                    {
                        foreach (Sound s in m_soundBanks[i].m_sounds.Values)
                        {
                            if (s != null && s.IsCategory(categoryName))
                            {
                                s.Stop(stopOptions == AudioStopOptions.Immediate);
                            }
                        }
                    }
                }
            }
        }
        public override void SetGlobalVariable(string name, float amount)
        {
        }
        public override void SetVariable(string varName, float val)
        {
        }
    }
}
