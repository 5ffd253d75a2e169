/*
 * Keeps a player's emblem inventory as copy counts per emblem and per rank, tracks which emblems
 * sit in the equip slots, and rolls random emblems by rarity. EmblemData holds one EmblemItem per
 * emblem index, and each EmblemItem holds one count per RankType. EmblemEquipped points into that
 * inventory by index and rank and checks itself against it. A random roll first picks a rarity
 * tier from a float and then a position inside that tier's slice of EMBLEM_ORDER_TO_ITEM_MAP. That
 * map is built lazily from Rarities, with indices grouped common, uncommon, rare, very rare, then
 * special.
 */
#region Using

using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Util;
using System.Xml.Serialization;

#endregion

namespace TBS.UI.Util
{
    public class EmblemUtility
    {
        /// <summary>
        /// A fixed row of equip slots whose length comes from MAX_EQUIPPABLE_EMBLEMS when the
        /// instance is created.
        /// </summary>
        public class EmblemsEquipped
        {
            /// <summary>
            /// The property and the public field expose the same array, so a write through either
            /// one is seen through the other.
            /// </summary>
            public EmblemEquipped[] Emblems { get { return m_emblemsEquipped; } set { m_emblemsEquipped = value; } }
            public EmblemEquipped[] m_emblemsEquipped = new EmblemEquipped[MAX_EQUIPPABLE_EMBLEMS];
            public EmblemsEquipped()
            {
                for (int emblemIndex = 0; emblemIndex < m_emblemsEquipped.Length; emblemIndex++)
                {
                    // Every slot is filled with an empty selection, so callers can read
                    // Emblems[i].EmblemIndex without a null check.
                    this.Emblems[emblemIndex] = new EmblemEquipped();
                }
            }
        }

        /// <summary>
        /// One slot's selection: an index into EmblemData.EmblemCounts plus the rank of the copy
        /// being used.
        /// </summary>
        public class EmblemEquipped
        {
            public int EmblemIndex { get { return m_emblemIndex; } set { m_emblemIndex = value; } } public int m_emblemIndex;
            public RankType EmblemRank { get { return m_emblemRank; } set { m_emblemRank = value; } } public RankType m_emblemRank;

            /// <summary>
            /// An empty slot is EMPTY_EQUIP (-1) at Normal rank, and IsValidEmblemEquip rejects it
            /// because the index is negative.
            /// </summary>
            public EmblemEquipped() : this(EMPTY_EQUIP, RankType.Normal)
            {
            }

            public EmblemEquipped(int newIndex) : this(newIndex, RankType.Normal)
            {
            }

            public EmblemEquipped(int newIndex, RankType newRank)
            {
                m_emblemIndex = newIndex;
                m_emblemRank = newRank;
            }

            /// <summary>
            /// True only when the inventory holds at least one copy of this emblem at this rank.
            /// The null and range checks run before any indexing, so an empty slot or an
            /// out-of-range index returns false instead of throwing. For example, index 5 at Silver
            /// tests EmblemCounts[5].RankCount[2] &gt; 0.
            /// </summary>
            public bool IsValidEmblemEquip(EmblemData emblemInventory)
            {
                if (emblemInventory != null && emblemInventory.EmblemCounts != null &&
                    m_emblemIndex >= 0 && m_emblemIndex < emblemInventory.EmblemCounts.Length &&
                    emblemInventory.EmblemCounts[m_emblemIndex].RankCount[(int)m_emblemRank] > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The entry at index r-1 is the number of copies of the rank below needed to forge rank r.
        /// Normal has no entry because it cannot be forged.
        /// </summary>
        public static readonly int[] RANK_FORGE_REQUIREMENTS = { 2, 2, 2 };
        /// <summary>
        /// Base value that GetFuseBonus returns for Normal; each higher rank multiplies it by that
        /// rank's forge requirement.
        /// </summary>
        public static readonly float NORMAL_FUSE_BONUS = 1f / 3f;

        /// <summary>
        /// The numeric values 0 to 3 are used directly as indices into EmblemItem.RankCount and,
        /// minus one, into RANK_FORGE_REQUIREMENTS, so the order of these members matters.
        /// </summary>
        public enum RankType
        {
            Normal = 0,
            Bronze,
            Silver,
            Gold
        }

        /// <summary>
        /// Entry i is the minimum level that unlocks slot i+1 for a player with no prestige;
        /// GetNumEquippableEmblems reads it.
        /// </summary>
        public static readonly int[] EMBLEM_EQUIP_LEVEL_REQUIREMENTS = { 0, 3, 6 };

        // No magic numbers! :) A little duct tape where convenient though :(

        public static int EMBLEM_COUNT = 67;

        /// <summary>
        /// Sets the length of every new EmblemsEquipped array.
        /// </summary>
        public static int MAX_EQUIPPABLE_EMBLEMS = 3;

        /// <summary>
        /// Copy counts for one emblem, with one entry per rank.
        /// </summary>
        public class EmblemItem
        {
            public int[] RankCount { get { return m_rankCount; } set { m_rankCount = value; } }
            /// <summary>
            /// The length comes from the number of RankType names (four), so adding a rank
            /// lengthens every item.
            /// </summary>
            public int[] m_rankCount = new int[Enum.GetNames(typeof(RankType)).Length];
            public EmblemItem() 
            {
                
            }

            /// <summary>
            /// Copies the values element by element over the source's length, so later changes to
            /// either item do not affect the other.
            /// </summary>
            public EmblemItem(EmblemItem emblemToCopy)
            {
                for (int i = 0; i < emblemToCopy.RankCount.Length; i++)
                {
                    RankCount[i] = emblemToCopy.RankCount[i];
                }
            }
            /// <summary>
            /// Per-rank sum into a new item, leaving both operands unchanged; {1,0,2,0} + {0,1,1,0}
            /// gives {1,1,3,0}.
            /// </summary>
            public static EmblemItem operator +(EmblemItem left, EmblemItem right)
            {
                EmblemItem returnedEmblem = new EmblemItem();
                for (int i = 0; i < left.m_rankCount.Length; ++i)
                {
                    returnedEmblem.RankCount[i] = left.RankCount[i] + right.RankCount[i];
                }
                return returnedEmblem;
            }

            /// <summary>
            /// Scans upward and overwrites on every positive count, so the last held rank wins:
            /// {3,0,1,0} gives Silver. All zeros also give Normal, so use HasEmblem to tell an
            /// empty item apart.
            /// </summary>
            public RankType GetHighestRank()
            {
                RankType highest = RankType.Normal;
                for (int i = 0; i < RankCount.Length; ++i)
                {
                    if (RankCount[i] > 0)
                    {
                        highest = (RankType)i;
                    }
                }
                return highest;
            }

            public bool HasEmblem()
            {
                return GetEmblemCount() > 0;
            }

            /// <summary>
            /// Total copies across all ranks.
            /// </summary>
            public int GetEmblemCount()
            {
                int count = 0;
                for(int i = 0; i < RankCount.Length; ++i)
                {
                    count += RankCount[i];
                }
                return count;
            }

            /// <summary>
            /// Counts how many ranks have any copies: {2,0,0,0} gives false and {1,1,0,0} gives
            /// true.
            /// </summary>
            public static bool HasMoreThanOneRank(EmblemItem item)
            {
                int rankCount = 0;
                for (int i = 0; i < item.RankCount.Length; ++i)
                {
                    rankCount += (item.RankCount[i] > 0 ? 1 : 0);
                }

                return rankCount > 1;
            }
        }

        /// <summary>
        /// The whole inventory, with one EmblemItem per emblem index and EMBLEM_COUNT entries when
        /// constructed.
        /// </summary>
        public class EmblemData
        {
            public EmblemItem[] EmblemCounts { get { return m_emblemCounts; } set { m_emblemCounts = value; } }
            public EmblemItem[] m_emblemCounts = new EmblemItem[EMBLEM_COUNT];

            public EmblemData()
            {
                for (int i = 0; i < m_emblemCounts.Length; ++i)
                {
                    // Every index gets an item, so a lookup never finds null.
                    EmblemCounts[i] = new EmblemItem();
                }
            }

            /// <summary>
            /// Adds one Normal copy for each listed index and skips indices out of range.
            /// Duplicates in the list each add a copy. The same object passed in is changed and
            /// returned. The special emblem instead gets exactly one copy at each of the four
            /// ranks, so receiving it again does not stack.
            /// </summary>
            public static EmblemData AddRankOneEmblems(EmblemData emblems, List<int> emblemsToAdd)
            {
                for (int i = 0; i < emblemsToAdd.Count; ++i)
                {
                    if (emblemsToAdd[i] >= 0 && emblemsToAdd[i] < emblems.EmblemCounts.Length)
                    {
                        if (emblemsToAdd[i] == EmblemIcon.SPECIAL_ICON_NUM)
                        {
                            //Need to give them the silly emblem
                            for (int j = 0; j < 4; j++)
                            {
                                emblems.EmblemCounts[EmblemIcon.SPECIAL_ICON_NUM].m_rankCount[j] = 1;
                            }
                        }
                        else
                        {
                            ++emblems.EmblemCounts[emblemsToAdd[i]].m_rankCount[0];
                        }
                    }
                }

                return emblems;
            }

            /// <summary>
            /// Keeps, per emblem and per rank, the larger of the two counts rather than their sum;
            /// {2,0} merged with {1,3} becomes {2,3}. Only this object changes, and toMerge is
            /// indexed with this object's lengths.
            /// </summary>
            public void Merge(EmblemData toMerge)
            {
                for (int i = 0; i < EmblemCounts.Length; ++i)
                {
                    for (int j = 0; j < EmblemCounts[i].RankCount.Length; ++j)
                    {
                        if (toMerge.EmblemCounts[i].RankCount[j] > EmblemCounts[i].RankCount[j])
                        {
                            EmblemCounts[i].RankCount[j] = toMerge.EmblemCounts[i].RankCount[j];
                        }
                    }
                }
            }

            /// <summary>
            /// If any copy of the special emblem is held at any rank, this resets all four of its
            /// ranks to exactly 1, the same state AddRankOneEmblems produces.
            /// </summary>
            public static void VerifySpecialEmblemRankCounts(EmblemData emblemData)
            {
                if (emblemData.EmblemCounts[EmblemIcon.SPECIAL_ICON_NUM].HasEmblem())
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        emblemData.EmblemCounts[EmblemIcon.SPECIAL_ICON_NUM].RankCount[i] = 1;
                    }
                }

            }
        }

        /// <summary>
        /// Rarity of each emblem index, read for indices 0 to EMBLEM_COUNT-1 by GenerateEmblemMap.
        /// The roll ranges below assume each tier holds as many entries as the matching *_COUNT
        /// constant.
        /// </summary>
        public static EmblemIcon.RarityType[] Rarities =
        {
             EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.VeryRare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.VeryRare
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Uncommon
            ,EmblemIcon.RarityType.VeryRare
            ,EmblemIcon.RarityType.VeryRare
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.Common
            ,EmblemIcon.RarityType.Rare
            ,EmblemIcon.RarityType.VeryRare
            ,EmblemIcon.RarityType.Special
        };

        /// <summary>
        /// Rolls below this value choose a common emblem.
        /// </summary>
        private const float COMMON_PERCENT_STANDARD = 0.61f;
        private const float UNCOMMON_PERCENT_STANDARD = 0.34f;
        private const float RARE_PERCENT_STANDARD = 0.04f;
        /// <summary>
        /// Only rolls at or above 1 minus this value (0.99) choose a very rare emblem.
        /// </summary>
        private const float VERY_RARE_PERCENT_STANDARD = 0.01f;
        /// <summary>
        /// Rolls from COMMON_PERCENT_STANDARD up to this value choose uncommon, and rolls from here
        /// up to 0.99 choose rare. GenerateRareIconNumber starts its roll at this value so it can
        /// only reach rare or very rare.
        /// </summary>
        private const float RARE_ROLL_MIN_ROLL = 0.95000005f;  //Used by GenerateRareIconNumber - testing shows max possible roll is 0.95000005 so we can just seed the random roll like this.

        /// <summary>
        /// Tier sizes within EMBLEM_ORDER_TO_ITEM_MAP; the tier slices start at positions 0, 30, 49
        /// and 61.
        /// </summary>
        private const int COMMON_COUNT = 30;
        private const int UNCOMMON_COUNT = 19;
        private const int RARE_COUNT = 12;
        private const int VERY_RARE_COUNT = 5;

        private static List<int> m_emblemMap;
        /// <summary>
        /// Built from Rarities on the first read; later reads return the same list.
        /// </summary>
        public static List<int> EMBLEM_ORDER_TO_ITEM_MAP
        {
            get
            {
                if (m_emblemMap == null)
                {
                    GenerateEmblemMap();
                }
                return m_emblemMap;
            }
        }

        /// <summary>
        /// Marks an unused slot; because it is negative it fails the range check in
        /// IsValidEmblemEquip.
        /// </summary>
        public const int EMPTY_EQUIP = -1;

        /// <summary>
        /// Copies of the rank below needed to forge the given rank; Silver (2) reads
        /// RANK_FORGE_REQUIREMENTS[1] = 2, and Normal returns 0.
        /// </summary>
        public static int GetForgeRequirement(RankType rankToBeForged)
        {
            if (rankToBeForged > RankType.Normal)
            {
                return RANK_FORGE_REQUIREMENTS[(int)rankToBeForged - 1];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// NORMAL_FUSE_BONUS times the product of the forge requirements up to the given rank.
        /// Normal gives 1/3, Bronze gives 2/3, and Gold gives 1/3 × 2 × 2 × 2 = 8/3.
        /// </summary>
        public static float GetFuseBonus(RankType rankToBeFused)
        {
            float retBonus = NORMAL_FUSE_BONUS;
            for(int i = 0; i < (int)rankToBeFused; i++)
            {
                retBonus *= RANK_FORGE_REQUIREMENTS[i];
            }
            return retBonus;
        }

        //This method is used by the client. If the host calls this method, it should pass in its expected result.
        public static int GenerateRegularIconNumber(float randRoll = -1)
        {
            // A negative roll, including the default -1, makes the method draw its own roll; a
            // caller can pass a fixed roll to get the tier it expects.
            int returnedRoll = 0;
            if (randRoll < 0f)
            {
                randRoll = AngelXNA.Util.MathUtil.RandomFloat(1.0f);
            }


            //This isn't the equation we use, but I did a graph of the current equations and trimmed it to four tiers. We want the chances of Very
            //rare to start slightly above 1%, rare to start at about 4.5%, and Uncommon to drop to 32% at the highest levels.
            if (randRoll < COMMON_PERCENT_STANDARD)
            {
                // For example, a roll of 0.3 picks a position in the common slice starting at 0.
                returnedRoll = AngelXNA.Util.MathUtil.RandomInt(0, COMMON_COUNT);
            }
            else if (randRoll < RARE_ROLL_MIN_ROLL)
            {
                // For example, a roll of 0.8 picks from the uncommon slice starting at position
                // 30.
                returnedRoll = AngelXNA.Util.MathUtil.RandomInt(COMMON_COUNT, COMMON_COUNT + UNCOMMON_COUNT);
            }
            else if (randRoll < 1f - VERY_RARE_PERCENT_STANDARD)
            {
                // For example, a roll of 0.97 picks from the rare slice starting at position 49.
                returnedRoll = AngelXNA.Util.MathUtil.RandomInt(COMMON_COUNT + UNCOMMON_COUNT, COMMON_COUNT + UNCOMMON_COUNT + RARE_COUNT);
            }
            else
            {
                // Rolls of 0.99 and above pick from the very rare slice starting at position 61.
                returnedRoll = AngelXNA.Util.MathUtil.RandomInt(COMMON_COUNT + UNCOMMON_COUNT + RARE_COUNT, COMMON_COUNT + UNCOMMON_COUNT + RARE_COUNT + VERY_RARE_COUNT);
            }

            // Converts the map position into the actual emblem index.
            return EMBLEM_ORDER_TO_ITEM_MAP[returnedRoll];
        }

        public static int GenerateRareIconNumber()
        {
            // Forces the roll into the range from RARE_ROLL_MIN_ROLL to 1; very rare covers the
            // top 0.01 of that 0.05-wide span.
            return GenerateRegularIconNumber(AngelXNA.Util.MathUtil.RandomFloatInRange(RARE_ROLL_MIN_ROLL, 1f));
        }

        /// <summary>
        /// Any prestige unlocks every slot. Otherwise the loop walks the requirements from highest
        /// to lowest and returns the first one met plus one: level 4 gives 2, because 3 ≤ 4 &lt; 6.
        /// Level 0 gives 1, since the first requirement is 0.
        /// </summary>
        public static int GetNumEquippableEmblems(uint curLevel, uint prestigeCount)
        {
            //Experience emblems will be available all the time
            if (prestigeCount > 0)
            {
                return EMBLEM_EQUIP_LEVEL_REQUIREMENTS.Length;
            }
            else
            {
                for (int i = EMBLEM_EQUIP_LEVEL_REQUIREMENTS.Length - 1; i >= 0; --i)
                {
                    if (curLevel >= EMBLEM_EQUIP_LEVEL_REQUIREMENTS[i])
                    {
                        return i + 1;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Partitions emblem indices by rarity while keeping ascending order inside each tier.
        /// Rarities starts Common, Rare, Uncommon, …, Common (index 10), so the map begins 0, 10,
        /// 12. A rarity not named in the switch is left out of the map.
        /// </summary>
        private static void GenerateEmblemMap()
        {
            m_emblemMap = new List<int>();
            List<int> commons = new List<int>();
            List<int> uncommons = new List<int>();
            List<int> rares = new List<int>();
            List<int> veryRares = new List<int>();
            List<int> specials = new List<int>();
            for (int i = 0; i < EMBLEM_COUNT; ++i)
            {
                EmblemIcon.RarityType rarity = Rarities[i];
                switch (rarity)
                {
                    case EmblemIcon.RarityType.Common:
                        commons.Add(i);
                        break;
                    case EmblemIcon.RarityType.Uncommon:
                        uncommons.Add(i);
                        break;
                    case EmblemIcon.RarityType.Rare:
                        rares.Add(i);
                        break;
                    case EmblemIcon.RarityType.VeryRare:
                        veryRares.Add(i);
                        break;
                    case EmblemIcon.RarityType.Special:
                        specials.Add(i);
                        break;
                }
            }

            m_emblemMap.AddRange(commons);
            m_emblemMap.AddRange(uncommons);
            m_emblemMap.AddRange(rares);
            m_emblemMap.AddRange(veryRares);
            m_emblemMap.AddRange(specials);
        }

        //This method exists to remind me how evenly the distribution behaves
        //To use this console command, rebuild the game and spew "emblems.testRegularEmblems" 
        [ConsoleMethod()]
        public static void TestRegularEmblems()
        {
            // The first generated roll also builds EMBLEM_ORDER_TO_ITEM_MAP if no earlier read
            // has.
            List<int> emblems = new List<int>(10000);
            for (int i = 0; i < 10000; ++i)
            {
                emblems.Add(EmblemUtility.GenerateRegularIconNumber());
            }
        }

        [ConsoleMethod()]
        public static void TestRareEmblems()
        {
            List<int> emblems = new List<int>(10000);
            for (int i = 0; i < 10000; ++i)
            {
                emblems.Add(EmblemUtility.GenerateRareIconNumber());
            }
        }

        //To use this console command, rebuild the game and spew "emblems.ResetCounts" 
        [ConsoleMethod()]
        public static void ResetCounts()
        {
            // Zeroes every rank count of every emblem in the campaign inventory in place, keeping
            // the existing EmblemItem objects; equipped slots are not touched.
            for (int i = 0; i < TBSOptionsCampaign.Instance.Emblems.EmblemCounts.Length; ++i)
            {
                for (int j = 0; j < TBSOptionsCampaign.Instance.Emblems.EmblemCounts[i].RankCount.Length; ++j)
                {
                    TBSOptionsCampaign.Instance.Emblems.EmblemCounts[i].RankCount[j] = 0;
                }
            }
        }
    }
}
