using AngelXNA.Infrastructure;
using AngelXNA.Level;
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

        /// <summary>
        /// The owner buys a soldier: the summon menu opens in purchase mode, and the soldier
        /// appears at a free spot by the shrine's spawn point.
        /// </summary>
        public override void Purchase()
        {
            Vector2 pos = GetSpawnPosition();
            TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;
            if (territoryMap != null)
            {
                territoryMap.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD);
            }
            World.Instance.GameManager.AddDialog(DialogShrineSummon.Create(ScreenPlayLevel.GetPlayer(), this, pos, true));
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
