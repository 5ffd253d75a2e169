/*
 * Reuses the emblem select grid as a picker for an emblem to fuse, through one shared instance.
 * Create reuses that instance and points it at the given gamer, falling back to PlayerIndex.One
 * when the gamer is null; Start retitles the dialog and refreshes the fuse bar. The fuse bar is a
 * sprite whose animation time stands for the stored fuse progress, and it is added and removed
 * together with the grid's other elements. Picking an unlocked emblem opens DialogEmblemFuseSelect
 * for that emblem type and disables this dialog.
 */
namespace TBS
{
    using AngelXNA.Actors;
    using AngelXNA.Infrastructure;
    using AngelXNA.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using TBS.Properties;
    using TBS.UI.InGameDialogs;
    using TBS.UI.Util;

    /// <summary>
    /// Fuse grid: one icon per emblem type with the player's count of it, and the fuse bar that
    /// fills as emblems are fused. Picking an emblem opens the fuse picker for it.
    /// </summary>
    internal class DialogEmblemFuse : DialogEmblemSelect
    {
        /// <summary>
        /// Position and size in base-resolution units; the constructor scales both by X through
        /// BaseResolutionAdjust.
        /// </summary>
        private const float FUSE_BAR_SIZE = 30f;
        private const float FUSE_BAR_POS_X = 540f;
        private const float FUSE_BAR_POS_Y = 510f;
        private const string FUSE_BAR_PATH = "Anims\\UI\\skulldrop.ase";

        private static DialogEmblemFuse s_instance;

        private UISpriteWidget m_fuseBar;

        public static DialogEmblemFuse Create(SignedInGamer gamer)
        {
            if (s_instance == null)
            {
                s_instance = new DialogEmblemFuse();
            }
            // Set on every Create because the instance is reused, so the dialog always shows the
            // latest caller's gamer.
            s_instance.m_gamer = gamer;
            s_instance.PlayerIndex = (gamer != null) ? gamer.PlayerIndex : PlayerIndex.One;
            return s_instance;
        }

        private DialogEmblemFuse()
        {
            m_fuseBar = new UISpriteWidget();
            m_fuseBar.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_fuseBar.ScreenPosition = new Vector2(FUSE_BAR_POS_X, FUSE_BAR_POS_Y);
            m_fuseBar.LoadASEFile(FUSE_BAR_PATH, true);
            m_fuseBar.ScreenSize = new Vector2(FUSE_BAR_SIZE, FUSE_BAR_SIZE);
        }

        public override void CreateEmblems()
        {
            // As in the forge, the last emblem index (the special emblem) cannot be fused.
            for (uint index = 0; index < (EmblemUtility.EMBLEM_COUNT - 1); index++)
            {
                // Counts are read once here; RefreshEmblemIcon updates them later. With an
                // EMBLEM_COUNT of N the grid holds indices 0 to N-2.
                EmblemIcon item = new EmblemIcon(index, TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[index]);
                item.SetScreenSize(new Vector2(92f, 92f));
                base.m_emblems.Add(item);
            }
        }

        public override void RefreshEmblemIcon(int emblemIndex)
        {
            // emblemIndex is the position in the grid, and GetEmblemNum maps it to the emblem type
            // whose count is read.
            base.m_emblems[emblemIndex].RefreshEmblemIcon(TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[base.m_emblems[emblemIndex].GetEmblemNum()]);
        }

        protected override void AddElements()
        {
            base.AddElements();
            World.Instance.Add(m_fuseBar, "UI");
        }

        protected override void RemoveElements()
        {
            base.RemoveElements();
            World.Instance.Remove(m_fuseBar);
        }

        /// <summary>
        /// Shows the stored fuse progress on the bar.
        /// </summary>
        public void RefreshFuseBar()
        {
            if (m_fuseBar.SpriteObject == null)
                return;
            SpriteAnim anim = m_fuseBar.SpriteObject.GetCurrentAnim();
            if (anim == null)
                return;
            // The stored progress scales the animation's duration, so 0.25 of a 4-second animation
            // sets the time to 1 second and the bar shows a quarter full.
            anim.SetTime(TBSOptionsCampaign.Instance.m_fusePercent * anim.GetDuration());
            m_fuseBar.Enabled = false;
        }

        protected override void SelectEmblem(int emblemIndex)
        {
            // Nothing happens while the dialog is disabled, which includes the time after a pick,
            // or when the emblem is locked.
            if (this.Enabled && !base.m_emblems[emblemIndex].GetLocked())
            {
                World.Instance.GameManager.AddDialog(new DialogEmblemFuseSelect((int)base.m_emblems[emblemIndex].GetEmblemNum()));
                this.Enabled = false;
            }
        }

        public override void Start()
        {
            base.Start();
            this.m_title.Clear();
            this.m_title.AddText(AllResources.DLG_FUSE_EMBLEMS);
            this.m_helpText.Clear();
            this.m_helpText.AddText(AllResources.DLG_FUSE_SELECT_HELP);
            // Does nothing if the sprite or its current animation is not loaded yet.
            RefreshFuseBar();
        }
    }
}
