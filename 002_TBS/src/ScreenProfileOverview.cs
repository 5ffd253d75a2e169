/*
 * Builds the profile menu: six fixed items plus two labels at the top right that show the player's
 * name, prestige and rank, and the number of equipped emblems. Start registers the back inputs,
 * adds the labels to the world and subscribes to the rank-reset confirmation; Stop undoes each of
 * these. Selecting an item opens a dialog. The emblem dialog reports back through
 * ReceiveEmblemSelection or UnequipEmblemSelection, which write the slot chosen when the dialog
 * was opened. Every change of profile goes through SaveProfile, which stores the profile locally
 * and on the Parse server and then redraws the labels.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;

using TBS.Properties;
using TBS.UI.Util;
using TBS.UI.InGameDialogs;

namespace TBS
{
    /// <summary>
    /// The player's profile: name with prestige and rank, the equipped emblems and the way to
    /// the emblem forge, leaderboards, achievements and the rank reset. Item indices in OnSelect
    /// follow the order of AddMenuItem in the constructor.
    /// </summary>
    public class ScreenProfileOverview : TBSScreenMenu, IMessageListener
    {
        /// <summary>
        /// The values are positions in m_menuItems, so they must match the order of the AddMenuItem
        /// calls.
        /// </summary>
        private const int ITEM_EMBLEMS = 0;
        private const int ITEM_CRAFT = 1;
        private const int ITEM_LEADERBOARDS = 2;
        private const int ITEM_ACHIEVEMENTS = 3;
        private const int ITEM_RESETRANK = 4;
        private const int ITEM_BACK = 5;

        private UILabel m_nameLabel;
        private UILabel m_emblemsLabel;

        /// <summary>
        /// The equip slot the emblem dialog was opened for.
        /// </summary>
        private int m_selectingSlot;

        public ScreenProfileOverview()
        {
            // Starts from the front-end layout defaults. High-resolution and phone-resolution
            // screens each adjust these values, and both adjustments can apply together.
            int startX = TBSGameManager.FEMenuStartX;
            int startY = TBSGameManager.FEMenuStartY;
            int diff = TBSGameManager.FELineSpace;
            string fontName = "ShowcardGothicTitle";

            if (skullsoftheshogun.droid.MainActivity.HighRes)
            {
                startY += 180;
                // Line spacing scales with the screen. For example, a ScreenScale of 1.5 gives 75
                // pixels, so the six items sit from startY to startY + 375.
                diff = (int)(50.0f * skullsoftheshogun.droid.MainActivity.ScreenScale);
            }
            if (skullsoftheshogun.droid.MainActivity.PhoneRes)
            {
                fontName = "ShowcardGothic";
                startY += 70;
                startX += 60;
                diff -= 2;
            }

            // Each item is placed one line spacing below the previous one.
            AddMenuItem(startX, startY, AllResources.DLG_EMBLEMS, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(startX, startY + diff, AllResources.DLG_CRAFT_EMBLEMS, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(startX, startY + diff * 2, AllResources.DLG_PAUSE_LEADERBOARDS, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(startX, startY + diff * 3, AllResources.DLG_PAUSE_ACHIEVEMENTS, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(startX, startY + diff * 4, AllResources.DLG_RESET_RANK, fontName, null, TBSGameManager.FELabelAlign);
            AddMenuItem(startX, startY + diff * 5, AllResources.FE_BACK, fontName, null, TBSGameManager.FELabelAlign);

            m_nameLabel = new UILabel();
            m_nameLabel.FontName = "ShowcardGothicUIBigger";
            m_nameLabel.ClientDock = UIWidget.ClientDockType.TopRight;
            m_nameLabel.HorizontalAlignment = TextActor.Alignment.Right;
            // Docked to the top right. The negative x offset pulls the label 60 pixels in from the
            // right edge, and the emblems label sits 60 pixels below it.
            m_nameLabel.ClientPosition = new Vector2(-60, 80);
            m_nameLabel.Color = TBSGameManager.DlgText_Selected;

            m_emblemsLabel = new UILabel();
            m_emblemsLabel.FontName = "ShowcardGothicUIBig";
            m_emblemsLabel.ClientDock = UIWidget.ClientDockType.TopRight;
            m_emblemsLabel.HorizontalAlignment = TextActor.Alignment.Right;
            m_emblemsLabel.ClientPosition = new Vector2(-60, 140);
            m_emblemsLabel.Color = TBSGameManager.DlgText_Normal;
        }

        /// <summary>
        /// Name of the local profile: the async server user when signed in, else the gamer.
        /// </summary>
        public static string GetPlayerName()
        {
            // Prefers the Parse user name when signed in with a non-empty name. Otherwise it uses
            // the first signed-in gamer's tag, or an empty string when there is none or no game
            // manager.
            if (AngelXNA.Net.NetAsyncGameManager.IsParseSignedIn() && !string.IsNullOrEmpty(AngelXNA.Net.NetAsyncGameManager.ParseUserName))
                return AngelXNA.Net.NetAsyncGameManager.ParseUserName;
            SignedInGamer gamer = World.Instance.GameManager != null ? World.Instance.GameManager.GetFirstSignedInGamer() : null;
            return gamer != null ? gamer.Gamertag : string.Empty;
        }

        public static uint GetLevel()
        {
            // The rank level is derived from the stored campaign experience.
            return ExperienceUtility.GetLevelFromExperience((uint)TBSOptionsCampaign.Instance.m_experience);
        }

        public override void Start()
        {
            // The menu animation is chosen before base.Start runs.
            Menu(MenuAnim.Root);

            base.Start();

            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            // Each delegate registered here with this screen as owner is removed in Stop with the
            // same arguments.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);

            World.Instance.Add(m_nameLabel, "UI");
            World.Instance.Add(m_emblemsLabel, "UI");
            Switchboard.Instance.Subscribe(DialogResetRank.CONFIRM_RESET_RANK_MESSAGE, this);
            // Fills the labels on entry, because the constructor leaves them empty.
            RefreshProfile();
        }

        public override void Stop()
        {
            // Unregisters, removes and unsubscribes everything Start set up, before base.Stop.
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnBackButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnBackKeyDown, this);

            World.Instance.Remove(m_nameLabel);
            World.Instance.Remove(m_emblemsLabel);
            Switchboard.Instance.Unsubscribe(DialogResetRank.CONFIRM_RESET_RANK_MESSAGE, this);

            base.Stop();
        }

        /// <summary>
        /// A dialog on top may have changed the profile (emblems forged or fused): it is saved.
        /// </summary>
        public override void Unpause()
        {
            base.Unpause();
            TBSOptionsCampaign.Save();
            // Re-reads the profile so that emblems forged or fused in the dialog show up in the
            // counts.
            RefreshProfile();
        }

        /// <summary>
        /// The rank reset was confirmed: the experience starts over at the next prestige.
        /// </summary>
        public void ReceiveMessage(Message message)
        {
            if (message.Name == DialogResetRank.CONFIRM_RESET_RANK_MESSAGE)
            {
                // Saving also refreshes the labels, so the new prestige and the reset rank show at
                // once.
                ExperienceUtility.IncrementPrestige(TBSOptionsCampaign.Instance);
                SaveProfile();
            }
        }

        private void RefreshProfile()
        {
            TBSOptionsCampaign profile = TBSOptionsCampaign.Instance;
            uint level = GetLevel();

            m_nameLabel.Clear();
            ExperienceUtility.SetNameLabelPrestigeAndRank(m_nameLabel, (uint)profile.m_prestigeCount, GetPlayerName(), level);

            int numEquippable = EmblemUtility.GetNumEquippableEmblems(level, (uint)profile.m_prestigeCount);
            int numEquipped = 0;
            EmblemUtility.EmblemEquipped[] equipped = profile.EquippedEmblems.Emblems;
            // Only slots up to the equippable count are counted, and a slot counts only when it
            // holds a valid emblem. For example, 2 equippable slots holding [valid, empty, valid]
            // show 1 / 2.
            for (int i = 0; i < equipped.Length && i < numEquippable; ++i)
            {
                if (equipped[i] != null && equipped[i].IsValidEmblemEquip(profile.Emblems))
                    ++numEquipped;
            }
            m_emblemsLabel.Clear();
            m_emblemsLabel.AddText(AllResources.DLG_EMBLEMS + ": " + numEquipped + " / " + numEquippable);

            // The rank can only be reset from the minimum reset level on.
            if (ITEM_RESETRANK < m_menuItems.Count)
                m_menuItems[ITEM_RESETRANK].m_label.Enabled = ExperienceUtility.CanResetRank(level, (uint)profile.m_prestigeCount);
        }

        /// <summary>
        /// The emblem chosen in the emblem dialog goes into the slot it was opened for.
        /// </summary>
        public void ReceiveEmblemSelection(uint emblemIndex, EmblemUtility.RankType rank, bool unset)
        {
            EmblemUtility.EmblemEquipped[] equipped = TBSOptionsCampaign.Instance.EquippedEmblems.Emblems;
            // A slot outside the equip array ignores the selection.
            if (m_selectingSlot < 0 || m_selectingSlot >= equipped.Length)
                return;

            if (unset)
            {
                UnequipEmblemSelection();
                return;
            }

            // An emblem is equipped in one slot only.
            for (int i = 0; i < equipped.Length; ++i)
            {
                // Empties any other slot holding the same emblem. For example, slots [3, 5] with
                // emblem 5 chosen for slot 0 become [5, empty].
                if (i != m_selectingSlot && equipped[i] != null && equipped[i].EmblemIndex == (int)emblemIndex)
                    equipped[i] = new EmblemUtility.EmblemEquipped();
            }
            equipped[m_selectingSlot] = new EmblemUtility.EmblemEquipped((int)emblemIndex, rank);
            SaveProfile();
        }

        public void UnequipEmblemSelection()
        {
            EmblemUtility.EmblemEquipped[] equipped = TBSOptionsCampaign.Instance.EquippedEmblems.Emblems;
            if (m_selectingSlot < 0 || m_selectingSlot >= equipped.Length)
                return;
            equipped[m_selectingSlot] = new EmblemUtility.EmblemEquipped();
            SaveProfile();
        }

        private void SaveProfile()
        {
            // Stores the profile locally, uploads it, and copies it into the first local player's
            // data before redrawing the labels.
            TBSOptionsCampaign.Save();
            TBSOptionsCampaign.Instance.SaveUserProfileToParse();
            TBSPlayer player = TBSPlayerList.Instance.GetFirstLocalPlayer();
            if (player != null)
                player.FillProfileDataFromLocal();
            RefreshProfile();
        }

        /// <summary>
        /// The first slot that is free (or the first one when all are used) is the one chosen for.
        /// </summary>
        private int GetSlotToEquip()
        {
            TBSOptionsCampaign profile = TBSOptionsCampaign.Instance;
            int numEquippable = EmblemUtility.GetNumEquippableEmblems(GetLevel(), (uint)profile.m_prestigeCount);
            EmblemUtility.EmblemEquipped[] equipped = profile.EquippedEmblems.Emblems;
            for (int i = 0; i < equipped.Length && i < numEquippable; ++i)
            {
                // A null slot or one whose emblem is no longer valid counts as free.
                if (equipped[i] == null || !equipped[i].IsValidEmblemEquip(profile.Emblems))
                    return i;
            }
            // Reached when every equippable slot holds a valid emblem, or when no slot is
            // equippable.
            return 0;
        }

        public override void Back()
        {
            // The move to the start menu is requested before the base back handling runs.
            World.Instance.GameManager.MoveTo("StartMenu");
            base.Back();
        }

        public void OnBackButtonDown(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // Only the first controller can leave this screen, and only while the screen is
            // enabled.
            if (!Enabled || controllerIndex != (int)Screen.GetFirstController())
                return;
            Back();
        }

        public void OnBackKeyDown(Object o, Keys k)
        {
            if (!Enabled)
                return;
            Back();
        }

        public override void OnSelect(int index)
        {
            PlayerIndex pi = Screen.GetFirstController();
            switch (index)
            {
                case ITEM_EMBLEMS:
                    // The slot is chosen before the dialog opens, so the dialog's answer goes into
                    // that slot.
                    m_selectingSlot = GetSlotToEquip();
                    World.Instance.GameManager.AddDialog(DialogEmblemSelect.Create(World.Instance.GameManager.GetFirstSignedInGamer(), m_selectingSlot));
                    break;
                case ITEM_CRAFT:
                    World.Instance.GameManager.AddDialog(new DialogEmblemCraftingPick());
                    break;
                case ITEM_LEADERBOARDS:
                    World.Instance.GameManager.AddDialog(DialogChooseLeaderboard.Create(pi));
                    break;
                case ITEM_ACHIEVEMENTS:
                    World.Instance.GameManager.AddDialog(DialogAchievements.Create(World.Instance.GameManager.GetFirstSignedInGamer()));
                    break;
                case ITEM_RESETRANK:
                    World.Instance.GameManager.AddDialog(DialogResetRank.Create());
                    break;
                case ITEM_BACK:
                    Back();
                    break;
            }
        }
    }
}
