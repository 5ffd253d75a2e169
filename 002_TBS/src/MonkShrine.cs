/*
 * Runs a monk shrine that lets whoever haunts it summon a monk unit. OnHaunted arms a pending
 * summon for a local owner by setting m_bNeedsSummon and clearing m_bTriggeredSummon. Each Update
 * then waits until the player from ScreenPlayLevel.GetPlayer() owns the shrine and a safe spot
 * near the haunt position exists. For a human player it schedules a start-turn summon dialog. For
 * an AI it picks an archetype by counting its living monks and spawns the unit at once. Summon
 * choices come from per-placement archetype tables.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using TBS.Properties;

namespace TBS
{
  [APTCategoryAttribute("HauntBuildings")]
  [APTSizeConstrainProportionAttribute(false)]
  [APTExportAttribute()]
  public class MonkShrine : Shrine
  {
    /// <summary>
    /// Pending-summon flag, set by OnHaunted and cleared once the dialog callback runs or the AI
    /// has spawned its unit.
    /// </summary>
    public bool NeedsSummon
    {
      get { return m_bNeedsSummon; }
      set { m_bNeedsSummon = value; }
    }
    private bool m_bNeedsSummon;
    /// <summary>
    /// Set as soon as Update finds a safe spot and hands the summon off, so later frames don't
    /// schedule it again before the flag pair is cleared.
    /// </summary>
    private bool m_bTriggeredSummon;
    /// <summary>
    /// One row per map placement (0 to 3), each with four archetypes. GetSummonArchetypes uses it
    /// outside campaign mode or on "island" maps, and the AI branch of Update always uses it.
    /// </summary>
    static private UnitArchetype[][] s_summonArchetypes = 
      {
        new UnitArchetype[] {UnitArchetypes.P1FoxMonk, UnitArchetypes.P1SalamanderMonk, UnitArchetypes.P1CrowMonk, UnitArchetypes.P1TanukiMonk},
        new UnitArchetype[] {UnitArchetypes.P2FoxMonk, UnitArchetypes.P2SalamanderMonk, UnitArchetypes.P2CrowMonk, UnitArchetypes.P2TanukiMonk},
        new UnitArchetype[] {UnitArchetypes.P3FoxMonk, UnitArchetypes.P3SalamanderMonk, UnitArchetypes.P3CrowMonk, UnitArchetypes.P3TanukiMonk},
        new UnitArchetype[] {UnitArchetypes.P4FoxMonk, UnitArchetypes.P4SalamanderMonk, UnitArchetypes.P4CrowMonk, UnitArchetypes.P4TanukiMonk}
      };

    /// <summary>
    /// Campaign variant of the table, with only the first three archetypes per placement.
    /// </summary>
    static private UnitArchetype[][] s_summonArchetypesCampaign = 
      {
        new UnitArchetype[] {UnitArchetypes.P1FoxMonk, UnitArchetypes.P1SalamanderMonk, UnitArchetypes.P1CrowMonk},
        new UnitArchetype[] {UnitArchetypes.P2FoxMonk, UnitArchetypes.P2SalamanderMonk, UnitArchetypes.P2CrowMonk},
        new UnitArchetype[] {UnitArchetypes.P3FoxMonk, UnitArchetypes.P3SalamanderMonk, UnitArchetypes.P3CrowMonk},
        new UnitArchetype[] {UnitArchetypes.P4FoxMonk, UnitArchetypes.P4SalamanderMonk, UnitArchetypes.P4CrowMonk}
      };

    [BrowsableAttribute(false), XmlIgnore, ExcludeFromSerialization]
    public override bool IsSelectable
    {
      get
      {
        return true;
      }
    }

    [XmlIgnore, ExcludeFromSerialization(), BrowsableAttribute(false)]
    public override float SortOrder
    {
      get
      {
        // Sorts by the shrine's Y position plus 2, which shifts its draw order relative to other
        // actors at the same position.
        return Position.Y + 2.0f;
      }
    }

    /// <summary>
    /// Sets only the terrain type and loads no sprite or offsets, so a subclass can load its own
    /// animation. The bool's value is unused; it only selects this overload.
    /// </summary>
    protected MonkShrine(bool bDummy)
    {
      m_terType = Terrain.Types.MONKSHRINE;
    }

    public MonkShrine() :
      base()
    {
      LoadASEFile("Anims\\Buildings\\Monk_Shrine.ase", true);
      PlayAnim("Idle", true);
      m_terType = Terrain.Types.MONKSHRINE;
      m_selectOffset = new Vector2(4.25f, 5.0f);
      m_flameOffset = new Vector2(0, .5f);
    }

    public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
    {
      return null;
    }

    public override void Select()
    {
      base.Select();
      World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
    }

    public override UnitArchetype[] GetSummonArchetypes()
    {
      // TeamColor.Max marks an unowned shrine, and an empty Players slot also yields no choices.
      if (m_owningTeam == UnitArchetype.TeamColor.Max || UnitOwner.Players[(int)m_owningTeam] == null)
      {
        return null;
      }

      TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
      // Falls back to ScreenPlayLevel.MapFileName when the current page is not a TerritoryMap or
      // has no script file name.
      string file = (null == map || String.IsNullOrEmpty(map.ScriptFileName)) ? ScreenPlayLevel.MapFileName : map.ScriptFileName;
      // The full table applies whenever campaign mode is off, or when the chosen file name
      // contains "island" even in campaign mode.
      if (!ScreenPlayLevel.InCampaignMode || (null != file && file.Contains("island")))
      {
        return s_summonArchetypes[UnitOwner.Players[(int)m_owningTeam].MapPlacement];
      }
      else
      {
        return s_summonArchetypesCampaign[UnitOwner.Players[(int)m_owningTeam].MapPlacement];
      }
    }

    public override void CreatePhysics()
    {
      // Haunt collision is added after the base physics here and removed before it in
      // DestroyPhysics, so teardown mirrors setup.
      base.CreatePhysics();
      CreateHauntCollision();
    }

    public override void DestroyPhysics()
    {
      DestroyHauntCollision();
      base.DestroyPhysics();
    }

    public override string GetInfoString()
    {
      return AllResources.DLG_GAMEINFO_MONKSHRINE;
    }

    public override void OnHaunted()
    {
      // A remote owner's haunt does not arm a summon here, but the glow tint below is still
      // applied for any owner.
      base.OnHaunted();
      // Spawn a new unit!
      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        UnitOwner uo = UnitOwner.Players[(int)m_owningTeam];
        if (uo != null && !uo.IsRemote)
        {
          m_bNeedsSummon = true;
          m_bTriggeredSummon = false;
        }
        TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\WINTER STUFF\Winter_Shrine_glow");
      }
    }

    public override void StartGame()
    {
      base.StartGame();

      if (m_owningTeam != UnitArchetype.TeamColor.Max)
      {
        TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\WINTER STUFF\Winter_Shrine_glow");
      }
    }

    public override void Update(GameTime aTime)
    {
      base.Update(aTime);

      // Polled every frame. If no safe position is found, m_bTriggeredSummon stays false and the
      // check simply repeats next frame.
      if (m_bNeedsSummon && !m_bTriggeredSummon)
      {
        UnitOwner uo = ScreenPlayLevel.GetPlayer();
        if (uo != null && uo.TeamColor == m_owningTeam &&
            World.Instance.GameManager != null)
        {
          // Waits until no dialog is open, except in net games, where it proceeds regardless.
          if (World.Instance.GameManager.GetCurrentDialog() == null ||
              World.Instance.IsNetGame)
          {
            Vector2 pos = GetHauntPosition();
            TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;

            if (territoryMap != null &&
                territoryMap.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD))
            {
              // Marked before scheduling so a human's delayed dialog isn't scheduled twice while
              // m_bNeedsSummon is still true.
              m_bTriggeredSummon = true;

              if (uo is UnitOwner_Player && !uo.IsRemote)
              {
                // The dialog opens via a start-turn callback after a 0.3 delay in the MonkShrine
                // category; StartTurnSummonDialog clears m_bNeedsSummon.
                DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.MonkShrine,
                                               this, StartTurnSummonDialog, .3f);
              }
              else if (uo is UnitOwner_AI && !uo.IsRemote)
              {
                // The AI path finishes within this frame, so the pending flag is cleared right
                // away.
                m_bNeedsSummon = false;

                // We want to do this rather than spawn a dialog so that the ai can do it itself.
                int foxCount = 0;
                int salamanderCount = 0;
                int crowCount = 0;

                // Only fox, salamander and crow monks are counted; null entries and other
                // archetypes are skipped.
                for (int iUnit = 0; iUnit < uo.AliveUnits.Count; ++iUnit)
                {
                  if (uo.AliveUnits[iUnit] != null)
                  {
                    if (uo.AliveUnits[iUnit].GetArchetype() is UnitArchetype_FoxMonk)
                    {
                      ++foxCount;
                    }
                    else if (uo.AliveUnits[iUnit].GetArchetype() is UnitArchetype_SalamanderMonk)
                    {
                      ++salamanderCount;
                    }
                    else if (uo.AliveUnits[iUnit].GetArchetype() is UnitArchetype_CrowMonk)
                    {
                      ++crowCount;
                    }
                  }
                }

                UnitArchetype arch;

                // Keeps foxes two ahead of salamanders and salamanders two ahead of crows, and
                // adds a crow only once both leads hold. Example: fox 4, salamander 2, crow 0
                // fails the first two tests (4 < 4, 2 < 2) and picks crow. Then fox 4, salamander
                // 2, crow 1 picks salamander (2 < 3).
                if (foxCount < salamanderCount + 2)
                {
                  arch = s_summonArchetypes[uo.MapPlacement][0];
                }
                else if (salamanderCount < crowCount + 2)
                {
                  arch = s_summonArchetypes[uo.MapPlacement][1];
                }
                else if (crowCount < 1)
                {
                  arch = s_summonArchetypes[uo.MapPlacement][2];
                }
                else
                {
                  // Once every ratio is satisfied, the AI keeps adding foxes.
                  arch = s_summonArchetypes[uo.MapPlacement][0];
                }

                Unit monk = uo.SpawnUnit(arch, pos, this);
                monk.Shrine = this;  // When it dies, we want to notify the AI monk shrines
              }
            }
          }
        }
      }
    }


    private void StartTurnSummonDialog(Actor source)
    {
      // The position is recomputed because the callback runs later than Update's check, and the
      // spot found then may no longer be free.
      Vector2 pos = GetHauntPosition();
      TerritoryMap territoryMap = Map.Instance.CurrentPage as TerritoryMap;

      // Cleared before the safe-spot test, so if no spot is free now, this haunt's summon is
      // dropped.
      m_bNeedsSummon = false;

      if (territoryMap != null &&
          territoryMap.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD))
      {
        // If a summon dialog is already open, this request is queued behind it instead of opening
        // a second one.
        if (World.Instance.GameManager.HasDialog(typeof(DialogShrineSummon)))
        {
          DialogShrineSummon.Queue(ScreenPlayLevel.GetPlayer(),
                                   this,
                                   pos,
                                   false);
        }
        else
        {
          World.Instance.GameManager.AddDialog(
            DialogShrineSummon.Create(ScreenPlayLevel.GetPlayer(),
                                      this,
                                      pos,
                                      false));
        }
      }
    }
  }
}
