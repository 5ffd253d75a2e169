/*
 * Stores a description and date for each versus save slot, with one block of slots per army count
 * from 2 to 4, in two parallel flat arrays saved through TBSOptionsStorage. The getters and the
 * setter map an army count and slot to an array index through GetIndex, which returns -1 when
 * either is out of range. In that case the getters return null or DateTime.MinValue and the setter
 * does nothing. Load swaps in the stored instance only when one could be read.
 */
using System;

namespace TBS
{
    /// <summary>
    /// Descriptions and dates of the versus save slots, per number of armies (2 to 4).
    /// </summary>
    public class TBSOptionsMultiplayer
    {
        public const string FILE_NAME = "options_multiplayer.xml";
        public const int MIN_ARMIES = 2;
        public const int MAX_ARMIES = 4;

        private static TBSOptionsMultiplayer s_instance;

        public static TBSOptionsMultiplayer Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new TBSOptionsMultiplayer();
                return s_instance;
            }
            set { s_instance = value; }
        }

        /// <summary>
        /// Indexed by (numArmies - 2) * slots + slot.
        /// </summary>
        public string[] SaveDescriptions = new string[(MAX_ARMIES - MIN_ARMIES + 1) * TBSGameManager.NUM_SAVE_SLOTS];
        /// <summary>
        /// Both arrays have the same length, three army counts times NUM_SAVE_SLOTS, and are always
        /// written together at the same index.
        /// </summary>
        public DateTime[] SaveDates = new DateTime[(MAX_ARMIES - MIN_ARMIES + 1) * TBSGameManager.NUM_SAVE_SLOTS];

        private static int GetIndex(int numArmies, int slot)
        {
            if (numArmies < MIN_ARMIES || numArmies > MAX_ARMIES || slot < 0 || slot >= TBSGameManager.NUM_SAVE_SLOTS)
                return -1;
            // For example, if NUM_SAVE_SLOTS were 3, then 4 armies and slot 1 would give (4 - 2) *
            // 3 + 1 = 7.
            return (numArmies - MIN_ARMIES) * TBSGameManager.NUM_SAVE_SLOTS + slot;
        }

        public string GetSaveDescription(int numArmies, int slot)
        {
            int i = GetIndex(numArmies, slot);
            return i < 0 ? null : SaveDescriptions[i];
        }

        public DateTime GetSaveDate(int numArmies, int slot)
        {
            int i = GetIndex(numArmies, slot);
            return i < 0 ? DateTime.MinValue : SaveDates[i];
        }

        public void SetSaveDescription(int numArmies, int slot, string description, DateTime date)
        {
            int i = GetIndex(numArmies, slot);
            if (i < 0)
                return;
            SaveDescriptions[i] = description;
            SaveDates[i] = date;
        }

        public static void Save()
        {
            TBSOptionsStorage.Save(FILE_NAME, Instance);
        }

        public static void Load()
        {
            TBSOptionsMultiplayer loaded = TBSOptionsStorage.Load<TBSOptionsMultiplayer>(FILE_NAME);
            if (loaded != null)
                s_instance = loaded;
        }
    }
}
