/*
 * Runs a salamander shrine that, when owned, yields one summon archetype chosen by its owner's map
 * placement 0 to 3, or null otherwise. Its haunt position mirrors with the sign of its width. Its
 * raijin glow parts are tinted with the owner's team colour both on haunting and at game start.
 */
using System.Xml.Serialization;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Polenter.Serialization;
using TBS.Properties;

namespace TBS
{
  [APTExportAttribute()]
  [APTSizeConstrainProportionAttribute(false)]
  [APTCategoryAttribute("HauntBuildings")]
  public class SalamanderShrine : Shrine
  {
    /// <summary>
    /// Always selectable.
    /// </summary>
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
        // Needs to be in front of both the simple building graphic, and the other layer graphic
        return Position.Y + .500f;
      }
    }

    public SalamanderShrine() :
      base()
    {
      LoadASEFile("Anims\\Buildings\\Salamander_Shrine.ase", true);
      // Starts the animation state machine in "idle" rather than playing an animation directly.
      m_animSM.GoToState("idle");
      m_terType = Terrain.Types.SALAMANDERSHRINE;
      AIResourceValue = 110;
      m_selectOffset = new Vector2(1.75f, 3.5f);
      m_flameOffset = new Vector2(-0.75f, -0.5f);
    }

    public override UnitArchetype GetSummonArchetype()
    {
      // Returns null when unowned, when the owner slot is empty, or when the placement is outside
      // 0 to 3.
      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        UnitOwner owner = UnitOwner.Players[(int)m_owningTeam];
        if (owner != null)
        {
          if (owner.MapPlacement == 0)
          {
            return UnitArchetypes.P1SalamanderMonk;
          }
          if (owner.MapPlacement == 1)
          {
            return UnitArchetypes.P2SalamanderMonk;
          }
          if (owner.MapPlacement == 2)
          {
            return UnitArchetypes.P3SalamanderMonk;
          }
          if (owner.MapPlacement == 3)
          {
            return UnitArchetypes.P4SalamanderMonk;
          }
        }
      }

      return null;

    }

    public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
    {
      return null;
    }

    public override void CreatePhysics()
    {
      base.CreatePhysics();
      // Haunt collision is added after the base physics and removed before it, mirroring setup.
      CreateHauntCollision();
    }

    public override void DestroyPhysics()
    {
      DestroyHauntCollision();
      base.DestroyPhysics();
    }

    public override string GetInfoString()
    {
      return AllResources.DLG_GAMEINFO_SALAMANDERSHRINE;
    }

    public override void Select()
    {
      base.Select();
      // Reuses the monk shrine's selection sound.
      World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
    }

    public override Vector2 GetHauntPosition()
    {
      // A negative width means the sprite is mirrored, so the haunt spot flips sides. Example:
      // width 4 gives Position + (-1, -0.75), width -4 gives Position + (1, -0.75).
      if (Size.X > 0)
      {
        return Position + new Vector2(-1.0f, -.75f);
      }
      else
      {
        return Position + new Vector2(1.0f, -.75f);
      }
    }

    public override void OnHaunted()
    {
      base.OnHaunted();
      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        // Tint my glow
        TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\Salamander Shrine\raijin_glow");
      }
    }

    public override void StartGame()
    {
      base.StartGame();

      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\Salamander Shrine\raijin_glow");
      }
    }
  }
}
