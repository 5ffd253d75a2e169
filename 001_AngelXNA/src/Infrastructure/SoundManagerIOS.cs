/*
 * Plays game audio through XNA: short cues as SoundEffect instances and music as Song objects
 * through the shared MediaPlayer. LoadXACT builds four cue banks indexed by SoundBankType, fills
 * the first with menu sounds and loads the music list, and LoadFullXACT later adds the in-game and
 * dialogue lists, picking smaller lists when free memory is low. Play, Pause, Stop and the volume
 * methods find sounds by cue name or by category across the banks. Category volumes live in
 * m_catVolumes and timed fades in m_fadeVols, and fades move only when Update advances them. A
 * MediaPlayer state-change handler tracks whether other music holds the player and restarts the
 * last game music cue once the player is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using AXInf = AngelXNA.Infrastructure;
using AXUtil = AngelXNA.Util;

namespace AngelXNA.Infrastructure
    {
    public class SoundManagerIOS : SoundManager
        {
        #region Properties

        /// <summary>
        /// Read by WinPhoneSound.Play on every call; when false, each play restarts the first
        /// instance instead of letting a second copy overlap.
        /// </summary>
        public static bool AllowMultipleEffectInstances = true;
        /// <summary>
        /// Static, so it spans manager instances; LoadXACT clears it and LoadFullXACT sets it,
        /// which makes repeat LoadFullXACT calls return at once until the next LoadXACT.
        /// </summary>
        private static bool s_fullyLoaded = false;

        /// <summary>
        /// Null while other music holds the MediaPlayer; otherwise the last cue passed to Play for
        /// the music bank, which StopAll or stopping a song cue clears.
        /// </summary>
        public string GameMusicCue { get { return m_bPlayerMusic ? null : m_lastGameMusicCue; } }
        #endregion

        #region Internal WinPhone Sound Bank & Sound Classes
        /// <summary>
        /// Maps cue names to sounds for one bank; a null value marks a cue whose song failed to
        /// load, and PlayCue, GetSound and the category loops all skip such entries.
        /// </summary>
        class WinPhoneSoundBank
            {
            public Dictionary<string, WinPhoneSound> m_sounds;

            public WinPhoneSoundBank()
                {
                m_sounds = new Dictionary<string, WinPhoneSound>();
                }

            /// <summary>
            /// Looks only in this bank; an unknown cue or a null entry is ignored without error.
            /// </summary>
            public void PlayCue(string cueName)
                {
                WinPhoneSound wps = null;
                if (m_sounds.TryGetValue(cueName, out wps) && wps != null)
                    wps.Play();
                }

            /// <summary>
            /// The first registration of a cue name wins, and any load exception is swallowed, so a
            /// missing file just leaves the cue absent.
            /// </summary>
            public void AddCue(string cueName, string fileName, string catName, bool bLooping)
                {
                try
                    {
                    if (m_sounds.ContainsKey(cueName))
                        return;

                    SoundEffect sfx = World.Instance.LoadContent<SoundEffect>(fileName);
                    if (sfx != null)
                        {
                        m_sounds.Add(cueName, null);
                        m_sounds[cueName] = new WinPhoneSound(sfx, catName, bLooping);
                        }
                    }
                catch (Exception)
                    {
                    }
                }

            /// <summary>
            /// Unlike AddCue, this replaces an existing entry. For a new name the key is added as
            /// null before the Song loads, so if loading throws the entry stays null; for an
            /// existing name the old value stays.
            /// </summary>
            public void AddStreamingCue(string cueName, string fileName, string catName, bool bLooping)
                {
                try
                    {
                    if (!m_sounds.ContainsKey(cueName))
                        m_sounds.Add(cueName, null);

                    m_sounds[cueName] = new WinPhoneSound(fileName, catName, bLooping);
                    }
                catch (Exception)
                    {
                    }
                }
            }

        /// <summary>
        /// Wraps either a SoundEffect, played through up to two SoundEffectInstances that Play
        /// creates on first use, or a Song played through the single shared MediaPlayer; a non-null
        /// m_song selects the song path in every member.
        /// </summary>
        class WinPhoneSound
            {
            public string m_categoryName;

            public SoundEffect m_se;
            public Song m_song;

            public SoundEffectInstance m_sei1;
            public SoundEffectInstance m_sei2;

            public bool m_bLooping;
            /// <summary>
            /// Set when a song could not start; IsPlaying then reports true, and Stop clears it
            /// without touching MediaPlayer.
            /// </summary>
            public bool m_bFailed;

            /// <summary>
            /// Records which instance Play started most recently, so the next overlapping play
            /// alternates to the other.
            /// </summary>
            public bool m_bUsedSEI1Last;

            // Last volume given to this effect, or below zero when none has been given yet.
            private float m_seVolume = -1;

            /// <summary>
            /// For songs this reads the global MediaPlayer state, so any song cue reports playing
            /// while the player is not stopped, whichever song it holds.
            /// </summary>
            public bool IsPlaying
                { get { return m_song != null ? MediaPlayer.State != MediaState.Stopped || m_bFailed : (m_sei1 != null && m_sei1.State == SoundState.Playing) || (m_sei2 != null && m_sei2.State == SoundState.Playing); } }

            public float Volume
                { 
                // For effects this reports the first instance's volume, or 0 before Play has
                // created it.
                get { return m_song != null ? MediaPlayer.Volume : (m_sei1 != null ? m_sei1.Volume : 0); }
                set
                    {
                    // A song sets the shared MediaPlayer volume; an effect also records the value
                    // so instances created later start at it.
                    if (m_song != null)
                        MediaPlayer.Volume = value;
                    else
                        {
                        m_seVolume = value;
                        if (m_sei1 != null) m_sei1.Volume = value;
                        if (m_sei2 != null) m_sei2.Volume = value;
                        }
                    }
                }

            public WinPhoneSound(SoundEffect se, string catName, bool bLooping)
                {
                m_se = se;
                m_categoryName = catName;
                m_bLooping = bLooping;
                }

            public WinPhoneSound(string fileName, string catName, bool bLooping)
                {
                // The Song loads here, so a failure throws out through AddStreamingCue, which
                // swallows it.
                m_song = World.Instance.LoadContent<Song>(fileName);
                m_categoryName = catName;
                m_bLooping = bLooping;
                }

            public void Play()
                {
                if (m_song != null)
                    {
                    // Clears the game-paused flag, so the state-change handler may resume this
                    // song if something else pauses it.
                    s_bGamePausedSong = false;
                    if (MediaPlayer.GameHasControl)
                        {
                        // Stops the current song before switching; errors from Stop are ignored.
                        if (MediaPlayer.State != MediaState.Stopped)
                            {
                            try
                                {
                                MediaPlayer.Stop();
                                }
                            catch (Exception)
                                { }
                            }

                        try
                            {
                            MediaPlayer.Play(m_song);
                            // The level is the stored Music category volume, which SetVolume keeps
                            // already scaled by 0.1.
                            MediaPlayer.Volume = World.Instance.SoundManager.GetVolume("Music");
                            MediaPlayer.IsRepeating = m_bLooping;
                            }
                        catch (Exception)
                            {
                            m_bFailed = true;
                            }
                        }
                    else
                        {
                        m_bFailed = true;
                        // Another song is playing; do not play ours
                        return;
                        }
                    }
                else
                    {
                    if (m_sei1 == null)
                        {
                        m_sei1 = m_se.CreateInstance();
                        m_sei1.IsLooped = m_bLooping;
                        // Takes the last volume set for this effect, or the category volume if
                        // none has been set yet.
                        m_sei1.Volume = m_seVolume >= 0 ? m_seVolume : World.Instance.SoundManager.GetVolume(m_categoryName);
                        }

                    bool bUseSEI1 = true;
                    if (AllowMultipleEffectInstances)
                        bUseSEI1 = m_sei1 != null && m_sei1.State != SoundState.Playing || !m_bUsedSEI1Last;

                    if (bUseSEI1)
                        {
                        // Stopping first rewinds an instance that is still sounding, so Play
                        // starts it from the beginning.
                        m_sei1.Stop(true);
                        m_sei1.Play();
                        m_bUsedSEI1Last = true;
                        }
                    else
                        {
                        if (m_sei2 == null)
                            {
                            m_sei2 = m_se.CreateInstance();
                            m_sei2.IsLooped = m_bLooping;
                            // Volume reads the first instance, which already exists at this point,
                            // so the second copies its level.
                            m_sei2.Volume = Volume;
                            }
 
                        if (m_sei2 != null)
                            {
                            m_sei2.Stop(true);
                            m_sei2.Play();
                            m_bUsedSEI1Last = false;
                            }
                        }
                        
                    }
                }

            public void Pause()
                {
                if (m_song != null)
                    {
                    try
                        {
                        if (MediaPlayer.GameHasControl)
                            {
                            // Set before pausing, so MediaPlayerStateChange sees a pause the game
                            // made and does not resume it.
                            s_bGamePausedSong = true;
                            MediaPlayer.Pause();
                            }
                        }
                    catch (Exception)
                        {
                        }
                    }
                else
                    {
                    // Only playing instances are paused, and Resume acts only on paused ones, so a
                    // stopped instance stays stopped.
                    if (m_sei1 != null && m_sei1.State == SoundState.Playing) m_sei1.Pause();
                    if (m_sei2 != null && m_sei2.State == SoundState.Playing) m_sei2.Pause();
                    }
                }

            public void Resume()
                {
                if (m_song != null)
                    {
                    s_bGamePausedSong = false;
                    try
                        {
                        if (MediaPlayer.GameHasControl)
                            MediaPlayer.Resume();
                        }
                    catch (Exception)
                        {
                        }
                    }
                else
                    {
                    if (m_sei1 != null && m_sei1.State == SoundState.Paused) m_sei1.Resume();
                    if (m_sei2 != null && m_sei2.State == SoundState.Paused) m_sei2.Resume();
                    }
                }

            public void Stop(bool bImmediate)
                {
                if (m_song != null)
                    {
                    s_bGamePausedSong = false;
                    // When the song failed to start, MediaPlayer is left untouched; either way the
                    // failure flag is cleared.
                    if (!m_bFailed && MediaPlayer.GameHasControl)
                        {
                        try
                            {
                            MediaPlayer.Stop();
                            }
                        catch (Exception)
                            {
                            }
                        }
                    m_bFailed = false;
                    }
                else
                    {
                    if (m_sei1 != null) m_sei1.Stop(bImmediate);
                    if (m_sei2 != null) m_sei2.Stop(bImmediate);
                    }
                }

            public bool IsCategory(string catName)
                {
                // Exact, case-sensitive match against the category given at load time.
                return m_categoryName == catName;
                }
            }
        #endregion

        /// <summary>
        /// One bank per SoundBankType value, indexed by the enum's integer; until LoadXACT fills
        /// it, Play finds no bank and returns false.
        /// </summary>
        List<WinPhoneSoundBank> m_soundBanks = new List<WinPhoneSoundBank>();
        /// <summary>
        /// Static so WinPhoneSound, which holds no reference to the manager, can set it; true only
        /// while the game itself has paused a song.
        /// </summary>
        static bool s_bGamePausedSong; // Yuck, static, but I can't think of a good way around it.

        /// <summary>
        /// True while MediaPlayer.GameHasControl is false, meaning other music holds the player;
        /// music cues are refused then.
        /// </summary>
        bool m_bPlayerMusic;
        /// <summary>
        /// Kept by Play even when music is refused, so the state-change handler can start it once
        /// the player is free.
        /// </summary>
        string m_lastGameMusicCue;
        object m_lastGameMusicOwner;
        
        public SoundManagerIOS()
            {
            // Records who holds the player at creation; the handler and Play keep the flag current
            // afterwards.
            m_bPlayerMusic = !MediaPlayer.GameHasControl;
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayerStateChange);
            }

        /// <summary>
        /// Runs on every MediaPlayer state change. When other music has stopped and control has
        /// returned, the remembered game music plays again through Play. Otherwise the flag is
        /// refreshed, and a game-controlled song that was paused by something other than the game,
        /// with playback already past zero, is resumed.
        /// </summary>
        void MediaPlayerStateChange(object sender, EventArgs e)
            {
            if (m_bPlayerMusic)
                {
                if (MediaPlayer.State == MediaState.Stopped && MediaPlayer.GameHasControl)
                    {
                    m_bPlayerMusic = false;
                    if (!string.IsNullOrEmpty(m_lastGameMusicCue))
                        {
                        // Play checks GameHasControl again, which was just seen as true, so the
                        // cue starts.
                        Play(m_lastGameMusicCue, m_lastGameMusicOwner, SoundBankType.Music);
                        }
                    }
                }
            else
                {
                // Make sure that we don't resume a song that was automatically playing at game start (or wherever)
                m_bPlayerMusic = !MediaPlayer.GameHasControl;
                if (!m_bPlayerMusic && MediaPlayer.State == MediaState.Paused && !s_bGamePausedSong && MediaPlayer.PlayPosition > TimeSpan.Zero)
                    {
                    MediaPlayer.Resume();
                    }
                }
            }
        /// <summary>
        /// Each fade entry moves its category by m_volRate per second, clamped to 0..1, and writes
        /// the level both to the sounds and to m_catVolumes.
        /// </summary>
        public override void Update(GameTime gameTime)
            {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < m_fadeVols.Count; i++)
                {
                m_fadeVols[i].m_timer -= dt;
                // Example: a fade from 0 to 1 over 1 s has rate 1. After frames of 0.4 s the
                // volume is 0.4, then 0.8 with 0.2 s left; the next 0.4 s frame drives the timer
                // to -0.2, giving 0.8 + (0.4 - 0.2) * 1 = 1.0, the exact end value.
                if (m_fadeVols[i].m_timer < 0)
                    {
                    // Backup in time until we hit the instant of zero.
                    float v = m_fadeVols[i].m_volume + (dt + m_fadeVols[i].m_timer) * m_fadeVols[i].m_volRate;
                    v = AXUtil.MathUtil.Clamp(v, 0, 1);

                    SetCategorySoundsVol(m_fadeVols[i].m_categoryName, v);
                    m_catVolumes[m_fadeVols[i].m_categoryName] = v;
                    m_fadeVols.RemoveAt(i);
                    // Steps back after RemoveAt so the entry shifted into this index is not
                    // skipped.
                    --i;
                    }
                else
                    {
                    m_fadeVols[i].m_volume += dt * m_fadeVols[i].m_volRate;
                    m_fadeVols[i].m_volume = AXUtil.MathUtil.Clamp(m_fadeVols[i].m_volume, 0, 1);
                    SetCategorySoundsVol(m_fadeVols[i].m_categoryName, m_fadeVols[i].m_volume);
                    m_catVolumes[m_fadeVols[i].m_categoryName] = m_fadeVols[i].m_volume;
                    }
                }
            }
        /// <summary>
        /// Both arguments are ignored; sounds come from fixed cue lists under the content
        /// directory.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public override void LoadXACT(string xactProjectName, string xactFileName)
            {
            // Clearing drops every loaded sound; the four new banks match the indexes that Play
            // and LoadSoundBankFiles take from SoundBankType.
            m_soundBanks.Clear();

            m_soundBanks.Add(new WinPhoneSoundBank());
            m_soundBanks.Add(new WinPhoneSoundBank());
            m_soundBanks.Add(new WinPhoneSoundBank());
            m_soundBanks.Add(new WinPhoneSoundBank());

            LoadMinimalSoundFX();

            LoadSoundBankFiles(@"Sounds\Mobile\Music Bank\_Music Bank Cues.txt", true, SoundBankType.Music);

            // Forces the next LoadFullXACT to load the in-game and dialogue lists into the new
            // banks.
            s_fullyLoaded = false;
            }

        // Load all default sounds off of the disc.
        public override void LoadFullXACT()
            {
            // If we've already loaded it fully, just return.
            if (s_fullyLoaded)
                return;

            // Determine the amount of free memory that we have.
            long freeBytes = Java.Lang.Runtime.GetRuntime().FreeMemory();
            // Integer division rounds down, so 2.9 MB of free memory counts as 2 and selects the
            // smaller lists.
            long freeMB = freeBytes / (1024 * 1024);
            bool bIsShitPhone = freeMB < 3; // The iPod touch 4 and a few of the older Android phones will only have 2-3 MB of memory while running the game, hence the tiered loading for sound overall.
            if (bIsShitPhone)
                LoadSoundBankFiles(@"Sounds\Mobile\Sound Bank\_Sound Bank Cues_ipod4.txt", false, SoundBankType.InGame);
            else
                LoadSoundBankFiles(@"Sounds\Mobile\Sound Bank\_Sound Bank Cues.txt", false, SoundBankType.InGame);
            // Collects between the large loads so garbage left by one list is reclaimed before the
            // next is read.
            GC.Collect();
            if (bIsShitPhone)
                {
                if (freeMB > 2)
                    LoadSoundBankFiles(@"Sounds\Mobile\Dialogue Bank\_Dialogue Bank Cues_ipod4.txt", false, SoundBankType.Dialogue);
                }
            else
                LoadSoundBankFiles(@"Sounds\Mobile\Dialogue Bank\_Dialogue Bank Cues.txt", false, SoundBankType.Dialogue);
            GC.Collect();

            s_fullyLoaded = true;
            }

        private void LoadMinimalSoundFX()
            {
            // These go into the bank at index 0, and each file path is the directory joined with
            // the cue name.
            WinPhoneSoundBank sb = m_soundBanks[0];
            string soundDirectory = @"Sounds\Mobile\Sound Bank";

            // Just load a few of the most frequently used sounds necessary to display the menu
            string[] soundCueNamesMenu =
                {
                "2D_MenuSelect",
                "2D_MenuHighlight",
                "UI_Dialog_Enter",
                "UI_Dialog_Exit"                
                };

            string[] soundCueNamesDefault =
                {
                "2D_MenuCancel",
                "Poof",
                "UI_Skull1",
                "UI_Skull2",
                "UI_Skull3",
                "UI_Skull4",
                "UI_Skull5",
                "UI_FusionBarShort",
                "UI_FusionBarLong",
                "UI_CraftPotionToIdle",
                "UI_EmblemCraftToIdle",
                "UI_CraftPotionMix",
                "UI_RankingAppear",
                "UI_RankingGetEmblem",
                "UI_RankingSetEmblem",
                "UI_RankingSpinner",
                "UI_reset_freakout",
                "UI_reset_hype",
                "menu_whoosh_drum",
                "menu_whoosh_fast",
                "menu_whoosh_fast_low",
                "menu_whoosh_long",
                "menu_whoosh_to_drum"                
                };


            // AddCue swallows its own errors, so one missing file does not stop the rest.
            try
                {
                // Load each one individually and appropriately categorize it

                for (int i = 0; i < soundCueNamesMenu.Length; i++)
                    {
                    // Menu sounds get the Menu category and the rest Default, all non-looping, so
                    // volume, pause and stop calls can reach them by those names.
                    sb.AddCue(soundCueNamesMenu[i], Path.Combine(soundDirectory, soundCueNamesMenu[i]), "Menu", false);
                    }

                for (int i = 0; i < soundCueNamesDefault.Length; i++)
                    {
                    sb.AddCue(soundCueNamesDefault[i], Path.Combine(soundDirectory, soundCueNamesDefault[i]), "Default", false);
                    }
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Reads a cue list with one entry per line as name;category;loop, where any loop field
        /// other than 0 means looping. For example, the line Door;Default;1 in a list under
        /// Sounds\Mobile\Sound Bank registers cue Door from Sounds\Mobile\Sound Bank\Door in
        /// category Default, looping.
        /// </summary>
        private void LoadSoundBankFiles(string sbCueListFile, bool bStreaming, SoundBankType type)
            {
            WinPhoneSoundBank sb = m_soundBanks[(int)type];
            string soundDirectory = sbCueListFile;
            // Keeps the folder part: Sounds\Mobile\Music Bank\_Music Bank Cues.txt gives
            // Sounds\Mobile\Music Bank, and a path with no backslash is used whole.
            int iLast = sbCueListFile.LastIndexOf(@"\"); // Strip off the file name
            if (iLast >= 0)
                {
                soundDirectory = sbCueListFile.Substring(0, iLast);
                }


            try // to load all sounds
                {
                string pathName = Path.Combine(World.Instance.ContentDirectory, sbCueListFile);
                using (Stream fileStream = AXUtil.FileUtil.OpenStream(pathName))
                    {
                    using (StreamReader sr = new StreamReader(fileStream))
                        {
                        while (!sr.EndOfStream)
                            {
                            string line = sr.ReadLine();
                            string[] tokens = line.Split(';');
                            // Lines with fewer than three fields, blank ones included, are
                            // skipped; fields past the third are ignored.
                            if (tokens.Length >= 3)
                                {
                                if (bStreaming)
                                    sb.AddStreamingCue(tokens[0], Path.Combine(soundDirectory, tokens[0]), tokens[1], tokens[2] != "0");
                                else
                                    sb.AddCue(tokens[0], Path.Combine(soundDirectory, tokens[0]), tokens[1], tokens[2] != "0");
                                }
                            }
                        }
                    }
                }
            catch (Exception)
                {
                // An exception ends reading at that point; cues added before it stay loaded.
                System.Diagnostics.Debug.WriteLine("Failed to load sounds!");
                }
            }

        /// <summary>
        /// Reaches every sound of the category in every bank, songs included, whose setter changes
        /// the shared MediaPlayer volume; m_catVolumes is left for the callers to update.
        /// </summary>
        private void SetCategorySoundsVol(string categoryName, float volumeAmount)
            {
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    foreach (WinPhoneSound wps in m_soundBanks[i].m_sounds.Values)
                        {
                        if (wps != null && wps.IsCategory(categoryName))
                            {
                            wps.Volume = volumeAmount;
                            }
                        }
                    }
                }
            }
        /// <summary>
        /// Unknown categories start at full volume 1.0, so GetVolume and Unmute always find a key.
        /// </summary>
        private void CheckCategory(string categoryName)
            {
            if (!m_catVolumes.ContainsKey(categoryName))
                m_catVolumes.Add(categoryName, 1.0f);
            }
                                    
        /// <summary>
        /// Silences the sounds but keeps the stored category volume, which Unmute applies again.
        /// </summary>
        public override void Mute(string categoryName)
            {
            CheckCategory(categoryName);
            SetCategorySoundsVol(categoryName, 0);
            }
        public override void Unmute(string categoryName)
            {
            CheckCategory(categoryName);
            SetCategorySoundsVol(categoryName, m_catVolumes[categoryName]);
            }
        public override void SetVolume(string categoryName, float volumeAmount)
            {
            // Example: SetVolume("Music", 0.8) applies and stores 0.08, and GetVolume then returns
            // 0.08. FadeVolume with a near-zero duration goes through here and is scaled, while
            // timed fades and SetVolumeMuted store their values as given.
            if (categoryName == "Music" || categoryName == "Ambient") volumeAmount *= .1f; // .1 Scalar because iPhone music > sound 

            CheckCategory(categoryName);
            SetCategorySoundsVol(categoryName, volumeAmount);
            m_catVolumes[categoryName] = volumeAmount;
            // If animating, cancel that out:
            for (int i = 0; i < m_fadeVols.Count; i++)
                {
                if (m_fadeVols[i].m_categoryName == categoryName)
                    {
                    m_fadeVols.RemoveAt(i);
                    --i;
                    }
                }
            }
        /// <summary>
        /// Stores the volume without touching the sounds, so a muted category stays silent until
        /// Unmute applies it; no Music or Ambient scaling happens here.
        /// </summary>
        public override void SetVolumeMuted(string categoryName, float volumeAmount)
            {
            CheckCategory(categoryName);
            m_catVolumes[categoryName] = volumeAmount;
            }
        public override float GetVolume(string categoryName)
            {
            CheckCategory(categoryName);
            return m_catVolumes[categoryName];
            }
        /// <summary>
        /// Durations of 0.0001 s or less jump straight to endVolume through SetVolume. Otherwise
        /// the rate is (end - start) / duration, e.g. 1 to 0 over 2 s gives -0.5 per second;
        /// earlier fades for the same category are kept, so two entries can run at once.
        /// </summary>
        public override void FadeVolume(string categoryName, float startVolume, float endVolume, float duration)
            {
            if (duration <= .0001f)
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

        /// <summary>
        /// Songs in the category pause the shared MediaPlayer and mark the pause as the game's own.
        /// </summary>
        public override void PauseCategory(string categoryName)
            {
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    foreach (WinPhoneSound wps in m_soundBanks[i].m_sounds.Values)
                        {
                        if (wps != null && wps.IsCategory(categoryName))
                            {
                            wps.Pause();
                            }
                        }
                    }
                }
            }
        public override void ResumeCategory(string categoryName)
            {
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    foreach (WinPhoneSound wps in m_soundBanks[i].m_sounds.Values)
                        {
                        if (wps != null && wps.IsCategory(categoryName))
                            {
                            wps.Resume();
                            }
                        }
                    }
                }
            }
        /// <summary>
        /// owner is ignored; the cue is found by name in the first bank that holds it.
        /// </summary>
        public override bool IsPlaying(string cueName, object owner)
            {
            WinPhoneSound wps = GetSound(cueName);
            return wps != null && wps.IsPlaying;
            }
        public override bool IsPlaying(string cueName)
            {
            return IsPlaying(cueName, null);
            }
        /// <summary>
        /// Returns false for a bank index outside the loaded banks or for music refused because
        /// other music holds the player; otherwise true, even when the bank has no such cue.
        /// </summary>
        public override bool Play(string cueName, object owner, SoundManager.SoundBankType sbType)
            {
            int iBank = (int)sbType;
            if (iBank < 0 || iBank >= m_soundBanks.Count)
                return false;

            if (sbType == SoundBankType.Music)
                {
                // Stored before the control check, so refused music can still start later from
                // MediaPlayerStateChange.
                m_lastGameMusicCue = cueName;
                m_lastGameMusicOwner = owner;

                // Only play music if told to play music and we * know * the game has control...
                m_bPlayerMusic = !MediaPlayer.GameHasControl;
                if (m_bPlayerMusic)
                    return false;
                }

            WinPhoneSoundBank wpsb = m_soundBanks[iBank];
            wpsb.PlayCue(cueName);            
            return true;
            }
        public override void Pause(string cueName, object owner)
            {
            WinPhoneSound wps = GetSound(cueName);
            if (wps != null)
                {
                wps.Pause();
                }
            }
        public override void Resume(string cueName, object owner)
            {
            WinPhoneSound wps = GetSound(cueName);
            if (wps != null)
                {
                wps.Resume();
                }
            }
        /// <summary>
        /// Stops every sound in every bank and forgets the game music cue, so the state-change
        /// handler will not restart it.
        /// </summary>
        public override void StopAll(AudioStopOptions stopOptions)
            {
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    foreach (WinPhoneSound wps in m_soundBanks[i].m_sounds.Values)
                        {
                        if (wps != null)
                            {
                            wps.Stop(stopOptions == AudioStopOptions.Immediate);
                            }
                        }
                    }
                }

            m_lastGameMusicCue = null;
            m_lastGameMusicOwner = null;
            }
        public override void Stop(string cueName, object owner, AudioStopOptions stopOptions)
            {
            WinPhoneSound wps = GetSound(cueName);
            if (wps != null)
                {
                wps.Stop(stopOptions == AudioStopOptions.Immediate);
                // Only song cues clear the remembered music; stopping an effect leaves it.
                if (wps.m_song != null)
                    {
                    m_lastGameMusicCue = null;
                    m_lastGameMusicOwner = null;
                    }
                }

            
            }
        /// <summary>
        /// Searches banks in index order and returns the first non-null match, so a name present in
        /// two banks resolves to the lower index here, while Play uses the bank it is given.
        /// </summary>
        WinPhoneSound GetSound(string cueName)
            {
            WinPhoneSound sound = null;
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    sound = null;
                    if (m_soundBanks[i].m_sounds.TryGetValue(cueName, out sound) && sound != null)
                        return sound;
                    }
                }
            return null;
            }

        public override void Stop(object owner, AudioStopOptions stopOptions)
        {
        }
        public override void StopCategory(string categoryName, AudioStopOptions stopOptions)
            {
            // Music is stopped at the MediaPlayer itself, whatever song it holds, without clearing
            // the per-song failure flags or the remembered music cue.
            if (categoryName == "Music")
                {
                if (MediaPlayer.GameHasControl)
                    {
                    try
                        {
                        MediaPlayer.Stop();
                        }
                    catch (Exception)
                        {
                        }
                    }
                return;
                }
            // Force SFX cue to end.
            for (int i = 0; i < m_soundBanks.Count; i++)
                {
                if (m_soundBanks[i] != null)
                    {
                    foreach (WinPhoneSound wps in m_soundBanks[i].m_sounds.Values)
                        {
                        if (wps != null && wps.IsCategory(categoryName))
                            {
                            wps.Stop(stopOptions == AudioStopOptions.Immediate);
                            }
                        }
                    }
                }
            }
        public override void SetGlobalVariable(string name, float amount)
            {
            // NOP for WinPhone7
            }
        public override void SetVariable(string varName, float val)
            {
            // NOP for WinPhone7
            } 
        }
    }
