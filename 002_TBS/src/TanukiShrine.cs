/*
 * Defines a shrine building, exported to the placement tool under HauntBuildings, that can be
 * haunted and owned by a team. Its summon unit is the tanuki monk archetype picked by the owner's
 * map placement, and it offers nothing to purchase. On haunting and at game start it tints its
 * glow parts with the owner's effect tint.
 */
using Microsoft.Xna.Framework;

namespace TBS
{
	[AngelXNA.PlacementTool.APTExport, AngelXNA.PlacementTool.APTCategory("HauntBuildings")]
    [AngelXNA.PlacementTool.APTSizeConstrainProportion(false)]
	public class TanukiShrine : Shrine
    {
        public override bool IsSelectable
        {
            get
            {
                return true;
            }
        }

        public override float SortOrder
        {
            get
            {
                // Sorts as if placed half a unit further along Y than its position.
                return Position.Y + 0.5f;
            }
        }
		
		public TanukiShrine()
		{
			LoadASEFile("Anims\\Buildings\\Tanuki_Shrine.ase", true);
			m_animSM.GoToState("idle");
			m_terType = Terrain.Types.TANUKISHRINE;
            AIResourceValue = 60;

			m_selectOffset = new Vector2()
			{
				X = 1.75f,
				Y = 3.5f
			};
			m_flameOffset = new Vector2()
			{
				X = -0.75f,
				Y = -0.5f
			};
		}

        /// <summary>
        /// Maps the owning player's MapPlacement 0 to 3 to the P1 to P4 tanuki monk archetype. It
        /// returns null when the shrine is unowned (TeamColor.Max), the player slot is null, or the
        /// placement is outside 0 to 3.
        /// </summary>
        public override UnitArchetype GetSummonArchetype()
        {
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
            {
                UnitOwner player = UnitOwner.Players[(int)m_owningTeam];
                if (player != null)
                {
                    if (player.MapPlacement == 0)
                    {
                        return UnitArchetypes.P1TanukiMonk;
                    }
                    else if (player.MapPlacement == 1)
                    {
                        return UnitArchetypes.P2TanukiMonk;
                    }
                    else if (player.MapPlacement == 2)
                    {
                        return UnitArchetypes.P3TanukiMonk;
                    }
                    else if (player.MapPlacement == 3)
                    {
                        return UnitArchetypes.P4TanukiMonk;
                    }
                }
            }
            return null;
        }

        public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
        {
            // Null here means the shrine has no purchasable units.
            return null;
        }

		public override void CreatePhysics()
		{
			base.CreatePhysics();

            // Haunt collision is built after the base physics and torn down before it in
            // DestroyPhysics, keeping the two in mirrored order.
            CreateHauntCollision();
		}

		public override void DestroyPhysics()
		{
            DestroyHauntCollision();

			base.DestroyPhysics();
		}

		public override string GetInfoString()
		{
			return Properties.AllResources.DLG_GAMEINFO_TANUKISHRINE;
		}

        public override void Select()
        {
            base.Select();
            AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
        }

        public override Vector2 GetHauntPosition()
        {
            // The X offset flips with the sign of Size.X: (-1, -0.75) when positive, (1, -0.75)
            // otherwise.
            if (Size.X > 0)
            {
                return Position + new Vector2(-1, -0.75f);
            }
            else
            {
                return Position + new Vector2(1, -0.75f);
            }
		}

        public override void OnHaunted()
        {
            base.OnHaunted();
            // Unowned shrines keep an untinted glow; only an owner's index into s_effectsTints is
            // used.
            if (m_owningTeam == UnitArchetype.TeamColor.Max)
            {
                return;
            }
            TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], "Buildings\\Tanuki Shrine\\Tanuki_ShrineGLOW");
        }

        public override void StartGame()
        {
            // Applies the same owner tint at game start, so a shrine that is already owned shows
            // its colour before any haunting happens.
            base.StartGame();
            if (m_owningTeam == UnitArchetype.TeamColor.Max)
            {
                return;
            }
            TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], "Buildings\\Tanuki Shrine\\Tanuki_ShrineGLOW");
        }
	}
}
