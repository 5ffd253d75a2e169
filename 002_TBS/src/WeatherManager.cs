/*
 * Holds one shared weather object for the level in play, plus the level's sound cues. StartGame
 * reads the weather type from the current page when that page is a TerritoryMap, builds the
 * matching Weather, adds it to the world's "Flames" layer and starts it. The round and turn hooks
 * forward to it, and EndGame ends it, removes it and stops every cue. StartMusic derives the cue
 * names from the level name, UpdateMusic brings the sound manager in line with the flags, and
 * DevCommentary holds both cues until Update sees the commentary stop.
 */
using System;
using System.Globalization;
using AngelXNA.Infrastructure;
using AngelXNA.Level;

namespace TBS
{
    /// <summary>
    /// Runs the weather of the level being played (TerritoryMap.Weather) through the game, round
    /// and turn hooks, and plays the level's music and ambience, named from the level file:
    /// "winter_4" plays "Winter4Music" and "Winter4Ambient".
    /// </summary>
    public class WeatherManager
    {
        /// <summary>
        /// Snow is served by Weather_Avalanche, and None yields no weather object.
        /// </summary>
        public enum WeatherType
        {
            None,
            Rain,
            Snow,
            Ash,
        }

        private static WeatherManager s_instance = new WeatherManager();
        public static WeatherManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Null when the level has no weather, and every hook checks it before forwarding.
        /// </summary>
        private Weather m_weather;
        private WeatherType m_type = WeatherType.None;
        private string m_musicCue;
        private string m_ambientCue;
        /// <summary>
        /// Non-null from DevCommentary until Update finds the cue no longer playing or StopMusic
        /// clears it.
        /// </summary>
        private string m_devCommentaryCue;
        /// <summary>
        /// Only StartGame resets it to true; StopMusic leaves it as it is.
        /// </summary>
        private bool m_bAmbientEnabled = true;

        public WeatherType CurrentWeatherType
        {
            get { return m_type; }
        }

        /// <summary>
        /// The weather running now if it is of the given type, else null.
        /// </summary>
        public Weather GetWeather(WeatherType type)
        {
            // On a rain level, GetWeather(Snow) gives null and GetWeather(Rain) gives the running
            // Weather_Rain.
            return (m_type == type) ? m_weather : null;
        }

        public static Weather CreateWeather(WeatherType type)
        {
            switch (type)
            {
                case WeatherType.Rain: return new Weather_Rain();
                case WeatherType.Snow: return new Weather_Avalanche();
                case WeatherType.Ash: return new Weather_Ash();
                default: return null;
            }
        }

        public void StartGame()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            // With no page, or a page that is not a TerritoryMap, the game runs without weather.
            m_type = (map != null) ? map.Weather : WeatherType.None;
            m_weather = CreateWeather(m_type);
            m_bAmbientEnabled = true;
            if (m_weather != null)
            {
                // "Flames" is the same name as WorldLayers.FLAMES, and the weather is in the world
                // before its StartGame runs.
                World.Instance.Add(m_weather, "Flames");
                m_weather.StartGame();
            }
        }

        public void StartRound() { if (m_weather != null) m_weather.StartRound(); }
        public void StartTurn() { if (m_weather != null) m_weather.StartTurn(); }
        public void EndTurn() { if (m_weather != null) m_weather.EndTurn(); }
        public void EndRound() { if (m_weather != null) m_weather.EndRound(); }

        public void Update(float dt)
        {
            // Once the commentary cue has stopped, clearing it first lets the UpdateMusic call
            // restart the music and ambience.
            if (m_devCommentaryCue != null && !World.Instance.SoundManager.IsPlaying(m_devCommentaryCue))
            {
                m_devCommentaryCue = null;
                UpdateMusic();
            }
        }

        public void EndGame()
        {
            if (m_weather != null)
            {
                // The weather's EndGame runs while the weather is still in the world.
                m_weather.EndGame();
                World.Instance.Remove(m_weather);
            }
            m_weather = null;
            m_type = WeatherType.None;
            // This clears every cue name, so UpdateMusic does nothing until StartMusic runs again.
            StopMusic();
        }

        /// <summary>
        /// Starts the music and ambience of the level now loaded.
        /// </summary>
        public void StartMusic()
        {
            // Stops the previous level's cues before the new names replace them.
            StopMusic();
            string levelName = ScreenPlayLevel.MapFileName;
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            // A script file name, when one is set, takes the place of the map file name.
            if (map != null && !string.IsNullOrEmpty(map.ScriptFileName))
                levelName = map.ScriptFileName;
            string baseName = GetCueBaseName(levelName);
            // A name with no letters leaves no cues set, so nothing new plays.
            if (baseName == null)
                return;
            m_musicCue = baseName + "Music";
            m_ambientCue = baseName + "Ambient";
            UpdateMusic();
        }

        /// <summary>
        /// Makes what plays match the state: level music, and ambience unless a script turned it
        /// off; both hold while developer commentary speaks.
        /// </summary>
        public void UpdateMusic()
        {
            SoundManager sm = World.Instance.SoundManager;
            bool bCommentary = m_devCommentaryCue != null;
            if (m_musicCue != null)
            {
                // A cue is started only when it is not already playing, so repeated calls do not
                // restart it.
                if (bCommentary)
                    sm.Stop(m_musicCue, this);
                else if (!sm.IsPlaying(m_musicCue))
                    sm.PlayMusic(m_musicCue, this);
            }
            if (m_ambientCue != null)
            {
                if (bCommentary || !m_bAmbientEnabled)
                    sm.Stop(m_ambientCue, this);
                else if (!sm.IsPlaying(m_ambientCue))
                    sm.PlayAmbient(m_ambientCue, this);
            }
        }

        public void AmbientEnable(bool bEnable)
        {
            m_bAmbientEnabled = bEnable;
            UpdateMusic();
        }

        /// <summary>
        /// Plays a developer commentary cue; the level's music and ambience hold until it ends.
        /// </summary>
        public void DevCommentary(string cue)
        {
            if (string.IsNullOrEmpty(cue))
                return;
            // Set before UpdateMusic so that call stops the music and ambience before the dialogue
            // starts.
            m_devCommentaryCue = cue;
            UpdateMusic();
            World.Instance.SoundManager.PlayDialogue(cue, this);
        }

        private void StopMusic()
        {
            SoundManager sm = World.Instance.SoundManager;
            if (sm != null)
            {
                if (m_musicCue != null) sm.Stop(m_musicCue, this);
                if (m_ambientCue != null) sm.Stop(m_ambientCue, this);
                if (m_devCommentaryCue != null) sm.Stop(m_devCommentaryCue, this);
            }
            m_musicCue = null;
            m_ambientCue = null;
            m_devCommentaryCue = null;
        }

        /// <summary>
        /// "Levels\\winter_4.xml" gives "Winter4"; a name with no letters gives null.
        /// </summary>
        public static string GetCueBaseName(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
                return null;
            // Backslashes become slashes so the folder part is stripped on every platform:
            // "Levels\\winter_4.xml" gives "winter_4".
            string name = System.IO.Path.GetFileNameWithoutExtension(levelName.Replace('\\', '/'));
            string letters = "";
            string digits = "";
            foreach (char c in name)
            {
                // Letters count only before the first digit, and other characters are skipped:
                // "winter_4" gives "winter" and "4", and "a1b2" gives "a" and "12".
                if (char.IsLetter(c) && digits.Length == 0)
                    letters += c;
                else if (char.IsDigit(c))
                    digits += c;
            }
            if (letters.Length == 0)
                return null;
            // Lowering the letters before ToTitleCase leaves a single capital: "winterLevel2"
            // gives "Winterlevel2".
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(letters.ToLowerInvariant()) + digits;
        }
    }
}
