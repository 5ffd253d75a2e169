/*
 * Lists every emblem but the last as 92x92 icons that show the campaign's emblem counts. Picking
 * an unlocked one opens a forge-select dialog for that emblem number. A single shared instance is
 * kept and handed out by Create, which rebinds the gamer and player index on each call. Start
 * replaces the inherited title and help text with forge-specific strings.
 */
namespace TBS
{
    using AngelXNA;
    using AngelXNA.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input.Touch;
    using System.Runtime.CompilerServices;
    using TBS.Properties;
    using TBS.ScriptCommands;
    using TBS.UI.Util;

    internal class DialogEmblemForge : DialogEmblemSelect
    {
        private static DialogEmblemForge s_instance;

        public static DialogEmblemForge Create(SignedInGamer gamer)
        {
            if (s_instance == null)
            {
                s_instance = new DialogEmblemForge();
            }
            s_instance.m_gamer = gamer;
            // A null gamer, as the crafting pick menu passes, falls back to player one.
            s_instance.PlayerIndex = (gamer != null) ? gamer.PlayerIndex : PlayerIndex.One;
            return s_instance;
        }

        public override void CreateEmblems()
        {
            // The loop stops at EMBLEM_COUNT - 1, so list position equals emblem number for
            // indices 0 up to EMBLEM_COUNT - 2.
            for (uint index = 0; index < (EmblemUtility.EMBLEM_COUNT - 1); index++)
            {
                EmblemIcon item = new EmblemIcon(index, TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[index]);
                item.SetScreenSize(new Vector2(92f, 92f));
                base.m_emblems.Add(item);
            }
        }

        protected override void AddElements()
        {
            base.AddElements();
        }

        public override void RefreshEmblemIcon(int emblemIndex)
        {
            // Looks the count up by the icon's own emblem number rather than by its list position.
            base.m_emblems[emblemIndex].RefreshEmblemIcon(TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[base.m_emblems[emblemIndex].GetEmblemNum()]);
        }

        protected override void RemoveElements()
        {
            base.RemoveElements();
        }

        protected override void SelectEmblem(int emblemIndex)
        {
            // This dialog disables itself after opening the child, so further selections are
            // ignored until it is enabled again.
            if (this.Enabled && !base.m_emblems[emblemIndex].GetLocked())
            {
                AngelXNA.Infrastructure.World.Instance.GameManager.AddDialog(new DialogEmblemForgeSelect((int)base.m_emblems[emblemIndex].GetEmblemNum()));
                this.Enabled = false;
            }
        }

        public override void Start()
        {
            base.Start();
            this.m_title.Clear();
            this.m_title.AddText(AllResources.DLG_FORGE_EMBLEMS);
            this.m_helpText.Clear();
            this.m_helpText.AddText(AllResources.DLG_FORGE_HELP);
        }
    }
}
