/*
 * Builds one emblem slot on screen from four stacked UILabels: a rank coin backdrop, the emblem
 * image, a rarity badge and a lock overlay. All four share one screen position and size. The
 * constructors run the Setup steps in a fixed order. Start then adds the labels to a World layer
 * and Stop removes them. Position, size and move calls are passed to every label, while the lock,
 * unset and visible flags decide tinting and which labels show. Rarity comes from
 * EmblemUtility.Rarities, and the description is looked up in AllResources, both keyed by the
 * emblem number.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TBS.Properties;
using TBS.UI.Util;

using System.Reflection;

namespace TBS
{
    public class EmblemIcon
    {
        public enum RarityType
        {
            Common = 0,
            Uncommon = 1,
            Rare = 2,
            VeryRare = 3,
            Special = 4
        };

        /// <summary>
        /// Index of the last emblem. When locked, it is drawn fully black, and GetEmblemText shows
        /// it as ??? until the campaign's rank-0 count for it is above zero.
        /// </summary>
        public static readonly int SPECIAL_ICON_NUM = EmblemUtility.EMBLEM_COUNT-1;

        private const string BASIC_PATH = "UI\\Emblems\\";
        private const string EMBLEM_ICON_PATH = BASIC_PATH + "emblem";
        private const string LOCK_ICON_PATH = BASIC_PATH + "emblemLocked";
        private const string RARITY_PATH = BASIC_PATH + "rarity";
        private const string RANK_PATH = BASIC_PATH + "coin";
        private const string DESCRIPTION_PREPEND = "DLG_EMBLEMS_TEXT";

        private const int LOCK_ICON_POS_X_OFFSET = 20;
        private const int LOCK_ICON_POS_Y_OFFSET = 20;

        /// <summary>
        /// Also used as the grey channel value (64 of 255) for the locked tint in SetLocked.
        /// </summary>
        private const int LOCK_ICON_SIZE = 64;

        /// <summary>
        /// Image shown in place of the emblem while the slot is unset.
        /// </summary>
        private const string EMBLEM_UNSET_PATH = "UI\\Experience\\EmblemBack";

        public UILabel m_emblemIcon;
        private UILabel m_rarityIcon;
        private UILabel m_lockIcon;
        private UILabel m_rankBackdrop;

        private string m_rarityText;
        private string m_description;
        /// <summary>
        /// When true, the slot shows EMBLEM_UNSET_PATH instead of an emblem, and
        /// UpdateChildVisibility hides the rank, rarity and lock labels.
        /// </summary>
        private bool m_unset;

        private bool m_visible = true;
        private bool m_locked = true;
        private bool m_selected;

        private uint m_emblemNum;

        private EmblemUtility.RankType m_rank;
        private RarityType m_rarity;

        /// <summary>
        /// Last size passed to SetScreenSize, kept so images added later (rank change, emblem
        /// number change, unset swap) get the same size. It stays zero until SetScreenSize is
        /// called with another value.
        /// </summary>
        private Vector2 m_screenSize = Vector2.Zero;

        /// <summary>
        /// The order matters. SetupEmblem stores m_emblemNum, which SetupRarity reads. SetupRarity
        /// sets m_rarity, which SetupText reads. SetupLocked tints labels made by SetupEmblem and
        /// SetupRank, so it must run after both.
        /// </summary>
        public EmblemIcon(uint emblemNum, EmblemUtility.RankType rank, bool locked = true, bool unset = false)
        {
            m_unset = unset;
            SetupEmblem(emblemNum);
            SetupRank(rank);
            SetupRarity();
            SetupLocked(locked);
            SetupText();
        }

        /// <summary>
        /// Leaves m_unset false and takes rank and lock state from the owned item: the slot is
        /// locked when HasEmblem is false.
        /// </summary>
        public EmblemIcon(uint index, EmblemUtility.EmblemItem emblem)
        {
            SetupEmblem(index);
            SetupRank(emblem.GetHighestRank());
            SetupRarity();
            SetupLocked(!emblem.HasEmblem());
            SetupText();
            SetScreenSize(m_screenSize);
        }

        public void RefreshEmblemIcon(EmblemUtility.EmblemItem emblem)
        {
            SetRank(emblem.GetHighestRank());
            // An unset slot is never shown as locked, whatever the item holds.
            if(m_unset)
            {
                SetLocked(false);
            }
            else
            {
                SetLocked(!emblem.HasEmblem());   
            }
            SetupText();
        }

        /// <summary>
        /// Works on a new item built from emblem and takes one count off per equipped slot holding
        /// this emblem at that rank, never going below zero. Example: RankCount[2] is 2 and three
        /// equipped slots hold this emblem at rank 2, so it drops to 1, then 0, and the third slot
        /// is skipped. The reduced counts are what the other overload then passes to GetHighestRank
        /// and HasEmblem.
        /// </summary>
        public void RefreshEmblemIcon(EmblemUtility.EmblemItem emblem, EmblemUtility.EmblemEquipped[] equippedEmblems)
        {
            EmblemUtility.EmblemItem temp = new EmblemUtility.EmblemItem(emblem);
            for(int i=0; i <equippedEmblems.Length; i++)
            {
                if(m_emblemNum == equippedEmblems[i].EmblemIndex && temp.RankCount[(int)equippedEmblems[i].EmblemRank] > 0)
                {
                    temp.RankCount[(int)equippedEmblems[i].EmblemRank]--;
                }
            }
            RefreshEmblemIcon(temp);
        }

		private void SetupEmblem(uint emblemNum)
        {
            m_emblemNum = emblemNum;
            m_emblemIcon = new UILabel();
			
            if(m_unset)
            {
                m_emblemIcon.AddImage(EMBLEM_UNSET_PATH);
            }
            else
            {
                // The number is padded to two digits, so emblem 7 loads "UI\\Emblems\\emblem07".
                m_emblemIcon.AddImage(EMBLEM_ICON_PATH + m_emblemNum.ToString("D2"));
            }
            m_emblemIcon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_emblemIcon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_emblemIcon.HorizontalAlignment = TextActor.Alignment.Center;
            m_emblemIcon.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
        }

        private void SetupRank(EmblemUtility.RankType rank)
        {
            m_rank = rank;

            m_rankBackdrop = new UILabel();
            // The rank is formatted as one digit, so rank 3 loads "UI\\Emblems\\coin3".
            m_rankBackdrop.AddImage(RANK_PATH + ((int)m_rank).ToString("D1"));
            m_rankBackdrop.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_rankBackdrop.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_rankBackdrop.HorizontalAlignment = TextActor.Alignment.Center;
            m_rankBackdrop.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
        }

        public bool InMoveTo()
        {
            // True while the emblem image is still running a MoveTo; the other labels are moved
            // with the same arguments.
            return (m_emblemIcon != null) && m_emblemIcon.InScreenPosMoveTo();
        }

        /// <summary>
        /// Reuses the existing rarity label when there is one, so a label that Start has already
        /// added to the World stays the one that is shown.
        /// </summary>
        public void SetupRarity()
        {
            m_rarity = EmblemUtility.Rarities[m_emblemNum];

            if (m_rarityIcon != null)
            {
                m_rarityIcon.Clear();
            }
            else
            {
                m_rarityIcon = new UILabel();
            }
            // Common and Special emblems get no rarity image.
            if(m_rarity > RarityType.Common && m_rarity < RarityType.Special)
            {
                // For example, Rare (2) loads "UI\\Emblems\\rarity2".
                m_rarityIcon.AddImage(RARITY_PATH + ((int)m_rarity).ToString("D1"));
            }
            m_rarityIcon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_rarityIcon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_rarityIcon.HorizontalAlignment = TextActor.Alignment.Center;
            m_rarityIcon.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            m_rarityIcon.Visible = m_visible;
            // During construction this runs before SetupLocked, so m_lockIcon is still null here,
            // which is why SetScreenSize checks it.
            SetScreenSize(m_screenSize);
        }

        private void SetupLocked(bool locked)
        {
            m_lockIcon = new UILabel();
            m_lockIcon.AddImage(LOCK_ICON_PATH);
            m_lockIcon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_lockIcon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_lockIcon.HorizontalAlignment = TextActor.Alignment.Center;
            m_lockIcon.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            SetLocked(locked);
            // The overlay is hidden even if SetLocked just showed it. Start calls SetLocked again,
            // so the overlay appears only once the labels are in the World.
            m_lockIcon.Visible = false;
        }

        public void SetLocked(bool locked)
        {
            m_locked = locked;

            if (m_locked)
            {
                m_emblemIcon.SetImagesPartsColor(new Color(LOCK_ICON_SIZE, LOCK_ICON_SIZE, LOCK_ICON_SIZE, 255));
                m_rankBackdrop.SetImagesPartsColor(new Color(LOCK_ICON_SIZE, LOCK_ICON_SIZE, LOCK_ICON_SIZE, 255));
                // The special emblem overrides the grey tint with solid black.
                if (m_emblemNum == SPECIAL_ICON_NUM)
                {
                    m_emblemIcon.SetImagesPartsColor(Color.Black);
                }
                m_lockIcon.Visible = m_visible;
            }
            else
            {
                m_emblemIcon.SetImagesPartsColor(Color.White);
                m_rankBackdrop.SetImagesPartsColor(Color.White);
                m_lockIcon.Visible = false;
            }
        }

        public bool GetLocked()
        {
            return m_locked;
        }

        private void SetupText()
        {
            string color = GetRarityTextColor();
            // Rarity text is wrapped in a colour tag pair, e.g. "<rarity_blue>" + rare text +
            // "</rarity_blue>".
            m_rarityText = "<" + color + ">";

            switch (m_rarity)
            {
                case RarityType.Common:
                    m_rarityText += AllResources.DLG_RARITY_COMMON;
                    break;
                case RarityType.Uncommon:
                    m_rarityText += AllResources.DLG_RARITY_UNCOMMON;
                    break;
                case RarityType.Rare:
                    m_rarityText += AllResources.DLG_RARITY_RARE;
                    break;
                case RarityType.VeryRare:
                    m_rarityText += AllResources.DLG_RARITY_VERYRARE;
                    break;
                case RarityType.Special:
                    m_rarityText += AllResources.DLG_RARITY_SPECIAL;
                    break;
                default:
                    m_rarityText += AllResources.DLG_RARITY_COMMON;
                    break;
            }

            m_rarityText += "</" + color + ">";

            // Builds the resource property name from the padded number, e.g. DLG_EMBLEMS_TEXT05
            // for emblem 5, and reads it from AllResources as a non-public static property. If no
            // such property exists, the description is empty.
            PropertyInfo textInfo = typeof(AllResources).GetProperty(DESCRIPTION_PREPEND + m_emblemNum.ToString("D2"), BindingFlags.Static | BindingFlags.NonPublic);
            if (textInfo != null)
            {
                m_description = textInfo.GetValue(null, null) as string;
            }
            else
            {
                m_description = "";
            }
        }

        private string GetRarityTextColor()
        {
            switch (m_rarity)
            {
                case RarityType.Common:
                    return "grey";
                case RarityType.Uncommon:
                    return "rarity_green";
                case RarityType.Rare:
                    return "rarity_blue";
                case RarityType.VeryRare:
                    return "rarity_purple";
                // Special and any value outside the enum both get red.
                default:
                    return "red";
            }
        }

        /// <summary>
        /// Swaps only the emblem image. The stored size is reapplied to the new image, and
        /// visibility is recomputed so rank, rarity and lock hide or reappear with the unset state.
        /// </summary>
        public void SetUnset(bool unset)
        {
            m_unset = unset;
            m_emblemIcon.Clear();
            if(m_unset)
            {
                m_emblemIcon.AddImage(EMBLEM_UNSET_PATH);
            }
            else
            {
                m_emblemIcon.AddImage(EMBLEM_ICON_PATH + m_emblemNum.ToString("D2"));
            }
            SetScreenSize(m_screenSize);
            UpdateChildVisibility();
        }

        public bool GetUnset()
        {
            return m_unset;
        }

        /// <summary>
        /// Always loads the numbered image at the stored size, then recomputes rarity and text for
        /// the new number. Rank, lock state and the unset flag are left as they are.
        /// </summary>
        public void SetEmblemNum(uint emblemNum)
        {
            m_emblemNum = emblemNum;
            m_emblemIcon.Clear();
            m_emblemIcon.AddImage(EMBLEM_ICON_PATH + m_emblemNum.ToString("D2"), m_screenSize);
            SetupRarity();
            SetupText();
        }

        public void MoveTo(Vector2 destination, float duration, bool smooth)
        {
            m_emblemIcon.MoveScreenPosTo(destination, duration, smooth);
            m_rankBackdrop.MoveScreenPosTo(destination, duration, smooth);
            if (m_rarityIcon != null)
            {
                m_rarityIcon.MoveScreenPosTo(destination, duration, smooth);
            }
            m_lockIcon.MoveScreenPosTo(destination, duration, smooth);
        }

        public void MoveToRelative(Vector2 positionChange, float duration, bool smooth)
        {
            // The target is computed from the emblem image's current position, which stands for
            // all four labels.
            MoveTo(GetScreenPosition() + positionChange, duration, true);
        }

        public uint GetEmblemNum()
        {
            return m_emblemNum;
        }

        public void SetRank(EmblemUtility.RankType newRank)
        {
            m_rank = newRank;
            m_rankBackdrop.Clear();
            m_rankBackdrop.AddImage(RANK_PATH + ((int)m_rank).ToString("D1"), m_screenSize);
        }

        public EmblemUtility.RankType GetRank()
        {
            return m_rank;
        }

        public RarityType GetRarity()
        {
            return m_rarity;
        }

        public void SetScreenPosition(Vector2 newPosition)
        {
            m_rankBackdrop.ScreenPosition = newPosition;
            m_emblemIcon.ScreenPosition = newPosition;
            if (m_rarityIcon != null)
            {
                m_rarityIcon.ScreenPosition = newPosition;
            }
            if (m_lockIcon != null)
            {
                m_lockIcon.ScreenPosition = newPosition;
            }
        }

        public void SetScreenPositionRelative(Vector2 positionChange)
        {
            SetScreenPosition(GetScreenPosition() + positionChange);
        }

        /// <summary>
        /// The emblem image's position is returned because every setter moves all labels together.
        /// </summary>
        public Vector2 GetScreenPosition()
        {
            return m_emblemIcon.ScreenPosition;
        }

        public void SetScreenSize(Vector2 newSize)
        {
            m_screenSize = newSize;
            m_rankBackdrop.SetImagesScreenSize(m_screenSize);
            m_emblemIcon.SetImagesScreenSize(m_screenSize);
            if (m_rarityIcon != null)
            {
                m_rarityIcon.SetImagesScreenSize(m_screenSize);
            }
            if (m_lockIcon != null)
            {
                m_lockIcon.SetImagesScreenSize(m_screenSize);
            }
        }

        public void SetSelected(bool state)
        {
            m_selected = state;
            UpdateChildVisibility();
        }

        public void SetVisible(bool state)
        {
            m_visible = state;
            UpdateChildVisibility();
        }

        public bool GetVisible()
        {
            return m_visible;
        }

        /// <summary>
        /// The emblem image follows only m_visible. Rank and rarity are also hidden when unset, and
        /// the lock overlay shows only when visible, locked and not unset.
        /// </summary>
        private void UpdateChildVisibility()
        {
            m_rankBackdrop.Visible = m_visible && !m_unset;
            m_emblemIcon.Visible = m_visible;
            if (m_rarityIcon != null)
            {
                m_rarityIcon.Visible = m_visible && !m_unset;
            }
            if (m_lockIcon != null)
            {
                m_lockIcon.Visible = m_visible && m_locked && !m_unset;
            }
        }

        /// <summary>
        /// The lock state is reapplied after adding because SetupLocked left the overlay hidden.
        /// </summary>
        public void Start(string layerName = "UI")
        {
            World.Instance.Add(m_rankBackdrop, layerName);
            World.Instance.Add(m_emblemIcon, layerName);
            if (m_rarityIcon != null)
            {
                World.Instance.Add(m_rarityIcon, layerName);
            }
            if (m_lockIcon != null)
            {
                World.Instance.Add(m_lockIcon, layerName);
                if(m_unset)
                {
                    // Forcing unlocked also sets m_locked to false, so an unset slot stays
                    // untinted after Start.
                    SetLocked(false);
                }
                else
                {
                    SetLocked(m_locked);
                }
            }
        }

        public void Stop()
        {
            World.Instance.Remove(m_rankBackdrop);
            World.Instance.Remove(m_emblemIcon);
            if (m_rarityIcon != null)
            {
                World.Instance.Remove(m_rarityIcon);
            }
            World.Instance.Remove(m_lockIcon);
        }

        public string GetEmblemText(bool splitLines=false)
        {
            // The special emblem check runs before the unset check, so an unset special slot with
            // no rank-0 copy still shows ??? rather than the unequip label.
            if (m_emblemNum == SPECIAL_ICON_NUM && TBSOptionsCampaign.Instance.Emblems.EmblemCounts[m_emblemNum].RankCount[0] <= 0)
            {
                return "???" + (splitLines ? "\n" : " ") + "[" + m_rarityText + "]";
            }
            if(m_unset)
            {
                return AllResources.DLG_EMBLEMS_UNEQUIP;
            }
            // With splitLines the rarity tag goes on its own line; otherwise a space separates it
            // from the description.
            return m_description + (splitLines ? "\n" : " ") + "[" + m_rarityText + "]";
        }
    }
}
