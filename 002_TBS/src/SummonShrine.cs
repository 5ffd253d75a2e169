using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;
using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// The shrine where a team buys its soldiers: once haunted, its owner (and his allies) may
    /// order it to summon infantry, cavalry or archers for rice (Shrine.GetPurchaseArchetypes).
    /// Units standing in it are on SUMMONSHRINE terrain.
    /// </summary>
    [APTCategory("HauntBuildings")]
    [APTSizeConstrainProportion(false)]
    [APTExport]
    public class SummonShrine : Shrine
    {
        public override bool IsSelectable { get { return true; } }

        public SummonShrine()
        {
            LoadASEFile("Anims\\Buildings\\Summon_Shrine.ase", true);
            m_animSM.GoToState("idle");
            m_terType = Terrain.Types.SUMMONSHRINE;
            m_selectOffset = new Vector2() { X = 2.5f, Y = 3 };
        }

        public override void CreatePhysics()
        {
            base.CreatePhysics();
            // The haunt collision is made after the base physics and removed before it.
            CreateHauntCollision();
        }

        public override void DestroyPhysics()
        {
            DestroyHauntCollision();
            base.DestroyPhysics();
        }

        public override string GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_SUMMONSHRINE;
        }

        public override void Select()
        {
            base.Select();
            World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
        }
    }
}
