/*
 * Defines the round modes of the play-level screen and the mode switch that tears down the old
 * mode's labels and emblems, sets up the new mode's, toggles tutorial tips and restores unit
 * selection and animation state. It also adds extra players: a single Oni owner, created when
 * first needed, and AI owners that are wired as teammate or opponent to each existing player, with
 * both sides of every link updated. Preload methods load animation files, textures and dialogs
 * ahead of use. Console commands change emblem counts and debug-army flags, spawn units, or turn a
 * player's units into demons.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TBS.ScriptCommands;

namespace TBS
{
  public partial class ScreenPlayLevel : AngelXNA.UI.Screen,
    AngelXNA.Messaging.IMessageListener, AngelXNA.Input.IGestureListener
  {
    public enum GameType
    {
      Any,
      DeathMatch,
      TeamDeathMatch,
      PartyMode,
    }

    enum MapSeason
    {
      NotFound,
      Beach,
      Spring,
      Summer,
      Fall,
      Winter,
    }

    /// <summary>
    /// ChangeMode does label setup and teardown only for the two display modes, game over and
    /// waiting for net players; play and script-only mainly switch tutorial tips on.
    /// </summary>
    public enum Mode
    {
      INVALID,
      WAITING_FOR_NET_PLAYERS,
      ROUND_SCRIPT_ONLY,
      ROUND_DISPLAY_NUM,
      ROUND_DISPLAY_PLAYER,
      ROUND_ENTER,
      ROUND_PLAY,
      ROUND_EXIT,
      ROUND_GAMEOVER,
      ROUND_SAVED,
    };

    public enum Stage
    {
      Beach,
      Spring,
      Summer,
      Fall,
      Winter,
      Island,
    }

    public static readonly Vector2 CAM_FOLLOW_OFFSET = new Vector2(0f, 3.5f);
    public static readonly float CAM_SPEED = 50f;
    public static readonly float CAM_ACCEL = 200f;
    public static readonly float CAM_DECEL = 300f;

    protected static readonly int NUM_PHASES = 4;
    protected static float MAPSCROLL_MULT = 0.75f;
    /// <summary>
    /// A touch drag counts as a unit move only past the same length the gesture manager uses to
    /// detect a drag.
    /// </summary>
    protected static readonly float TOUCHUNITMOVE_ANALOGDISTMIN = AngelXNA.Input.GestureManager.DragLength;

    private void ChangeMode( Mode newMode )
    {
      // Asking for the current mode returns before the mode timer is reset or any label is added
      // again.
      if( newMode == m_roundMode )
      {
        return;
      }      

      // Show / hide round panel overlays
      if( m_roundMode == Mode.ROUND_DISPLAY_NUM || m_roundMode == Mode.ROUND_DISPLAY_PLAYER )
      {
        // The round overlay stays up between the two display modes and into game over; moving to
        // any other mode removes it.
        if( newMode != Mode.ROUND_DISPLAY_NUM && newMode != Mode.ROUND_DISPLAY_PLAYER && newMode != Mode.ROUND_GAMEOVER )
        {
          s_roundOverlay.Remove();
        }
      }

      // Teardown depends on the old mode, and a label is taken out of the world only while its
      // Visible flag is set. Each removal clears that flag, and leaving the player display also
      // hides and stops every equipped emblem and zeroes the displayed-emblem counter.
      if( m_roundMode == Mode.ROUND_DISPLAY_PLAYER || m_roundMode == Mode.ROUND_GAMEOVER )
      {
        if( m_roundPlayerLabel.Visible )
        {
          World.Instance.Remove( m_roundPlayerLabel );
          World.Instance.Remove( m_roundTeamLabel );
          m_roundPlayerLabel.Visible = false;
          m_roundTeamLabel.Visible = false;

          for( int i = 0; i < m_equippedEmblems.Count; i++ )
          {
            m_equippedEmblems[ i ].SetVisible( false );
            m_equippedEmblems[ i ].Stop();
          }
          m_emblemsDisplayedCounter = 0;
        }
      }
      else if( m_roundMode == Mode.WAITING_FOR_NET_PLAYERS )
      {
        if( m_waitNetLabel.Visible )
        {
          World.Instance.Remove( m_waitNetLabel );
          m_waitNetLabel.Visible = false;
        }
      }
      else if( m_roundMode == Mode.ROUND_DISPLAY_NUM )
      {
        if( m_roundNumLabel.Visible )
        {
          World.Instance.Remove( m_roundNumLabel );
          m_roundNumLabel.Visible = false;
        }
      }

      // Player and team labels are added to the "PlayerScroll" layer hidden, centred and docked
      // top-left, raised by ten units times the screen scale, so a scale of 2 gives a y of -20.
      if( newMode == Mode.ROUND_DISPLAY_PLAYER )
      {
        World.Instance.Add( m_roundPlayerLabel, "PlayerScroll" );
        World.Instance.Add( m_roundTeamLabel, "PlayerScroll" );
        m_roundPlayerLabel.Visible = false;
        m_roundTeamLabel.Visible = false;

        m_roundPlayerLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Center;
        m_roundPlayerLabel.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
        m_roundPlayerLabel.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.TopLeft;
        m_roundPlayerLabel.ClientPosition = new Vector2( 0, -10f*skullsoftheshogun.droid.MainActivity.ScreenScale );

        for( int i = 0; i < m_equippedEmblems.Count; i++ )
        {
          m_equippedEmblems[ i ].Start( "PlayerScroll" );
        }
      }
      else if( newMode == Mode.ROUND_GAMEOVER )
      {        
        m_roundPlayerLabel.Visible = false;

        m_roundPlayerLabel.HorizontalAlignment = AngelXNA.Actors.TextActor.Alignment.Left;
        m_roundPlayerLabel.VerticalAlignment = AngelXNA.UI.UILabel.VerticalAlignmentType.Center;
        m_roundPlayerLabel.ClientDock = AngelXNA.UI.UIWidget.ClientDockType.BottomLeft;
        m_roundPlayerLabel.ClientPosition = new Vector2( 100, 85 );

        for( int i = 0; i < m_equippedEmblems.Count; i++ )
        {
          m_equippedEmblems[ i ].SetVisible( false );
        }
        m_emblemsDisplayedCounter = 0;
      }
      else if( newMode == Mode.ROUND_DISPLAY_NUM )
      {
        // The round number label starts hidden, while the waiting-for-players label is shown as
        // soon as it is added.
        World.Instance.Add( m_roundNumLabel, "PlayerScroll" );
        m_roundNumLabel.Visible = false;
      }
      else if( newMode == Mode.WAITING_FOR_NET_PLAYERS )
      {
        World.Instance.Add( m_waitNetLabel, "PlayerScroll" );
        m_waitNetLabel.Visible = true;
      }

      if( newMode == Mode.ROUND_PLAY || newMode == Mode.ROUND_SCRIPT_ONLY )
      {
        TutorialTipManager.Instance.Visible = true;
      }
      else
      {
        TutorialTipManager.Instance.Visible = false;
      }

      // This is true when entering or leaving script-only mode, and it must be computed before
      // m_roundMode is overwritten because it reads the old mode.
      bool scriptingTransition = ( newMode == Mode.ROUND_SCRIPT_ONLY || m_roundMode == Mode.ROUND_SCRIPT_ONLY );

      // Every real mode change restarts the mode timer and cancels screen movement and any
      // drag-to-move of a unit.
      m_roundModeTimer = 0f;
      m_roundMode = newMode;
      ScreenMoveEnabled = false;
      IsInDragUnitMove = false;

      Unit selected = GetSelectedUnit();

      // Entering script-only mode deselects the unit and restores all unit brightness; leaving it
      // selects the unit again; any other change only refreshes its move-radius preview.
      if( selected != null )
      {
        if( newMode == Mode.ROUND_SCRIPT_ONLY )
        {
          selected.Deselect();
          Unit.RestoreAllBrightness();
        }
        else if( scriptingTransition )
        {
          selected.Select();
        }
        else
        {
          selected.UpdateMoveRadiusPreview();
        }
      }

      // On a scripting transition each living unit goes back to its default animation state and
      // colour mode. ApplyColorModeChanges is then called once, on the first unit in the list, and
      // the count check skips it on a map with no units.
      if( scriptingTransition )
      {
        for( int i = 0; i < m_map.AllUnits.Count; ++i )
        {
          if( !m_map.AllUnits[ i ].IsDead() )
          {
            m_map.AllUnits[ i ].AnimSM.GoToDefaultState();
            m_map.AllUnits[ i ].ResetColorMode();
          }
        }
        if( m_map.AllUnits.Count > 0 )
        {
          m_map.AllUnits[ 0 ].ApplyColorModeChanges( true );
        }
      }

      // In campaign mode, start tips are enabled only during play or script-only mode and disabled
      // in every other mode.
      if( InCampaignMode )
      {
        if( m_roundMode == Mode.ROUND_PLAY || m_roundMode == Mode.ROUND_SCRIPT_ONLY )
        {
          TutorialTipManager.Instance.StartTipsDisabled = false;
        }
        else
        {
          TutorialTipManager.Instance.StartTipsDisabled = true;
        }
      }
    }

    /// <summary>
    /// Orders by ascending highlight X. It returns -1 only when a lies strictly left of b, so equal
    /// positions compare as 1, and a null a compares as 0. The static Instance is shared by all
    /// callers.
    /// </summary>
    private class SelectableComparerNegX : IComparer<ISelectable>
    {
      public static SelectableComparerNegX Instance = new SelectableComparerNegX();

      public int Compare( ISelectable a, ISelectable b )
      {
        if( a == null ) { return 0; }
        return ( a.SelectHighlightPosition.X < b.SelectHighlightPosition.X ? -1 : 1 );
      }
    }

    /// <summary>
    /// Orders by descending highlight X: -1 only when a lies strictly right of b, 1 otherwise, 0
    /// for a null a.
    /// </summary>
    private class SelectableComparerPosX : IComparer<ISelectable>
    {
      public static SelectableComparerPosX Instance = new SelectableComparerPosX();

      public int Compare( ISelectable a, ISelectable b )
      {
        if( a == null ) { return 0; }
        return ( a.SelectHighlightPosition.X > b.SelectHighlightPosition.X ? -1 : 1 );
      }
    }

    /// <summary>
    /// Orders by ascending highlight Y, with the same tie and null handling as the X comparers.
    /// </summary>
    private class SelectableComparerNegY : IComparer<ISelectable>
    {
      public static SelectableComparerNegY Instance = new SelectableComparerNegY();

      public int Compare( ISelectable a, ISelectable b )
      {
        if( a == null ) { return 0; }
        return ( a.SelectHighlightPosition.Y < b.SelectHighlightPosition.Y ? -1 : 1 );
      }
    }

    /// <summary>
    /// Orders by descending highlight Y, with the same tie and null handling as the other
    /// comparers.
    /// </summary>
    private class SelectableComparerPosY : IComparer<ISelectable>
    {
      public static SelectableComparerPosY Instance = new SelectableComparerPosY();

      public int Compare( ISelectable a, ISelectable b )
      {
        if( a == null ) { return 0; }
        return ( a.SelectHighlightPosition.Y > b.SelectHighlightPosition.Y ? -1 : 1 );
      }
    }
    
    public enum CycleDirection
    {
      Right,
      Up,
      Left,
      Down,
    }

    public enum RoundTime
    {
      None,
      Any,
      SixtySeconds,
      FortyFiveSeconds,
      ThirtySeconds,
      TwentySeconds,
      NinetySeconds,
      OneTwentySeconds,
      Limited
    }
    public static readonly int UNIT_PHASES_PER_PLAYER = 1;

    public static int MaxOrders = 5; //5 orders total;

    static protected String s_APTFileName = "";

    /// <summary>
    /// Returns the first owner in m_players that is a UnitOwner_Oni, or null if there is none.
    /// </summary>
    public UnitOwner_Oni GetOniPlayer()
    {
      for( int i = 0; i < m_players.Count; i++ )
      {
        if( m_players[ i ] is UnitOwner_Oni )
        {
          return m_players[ i ] as UnitOwner_Oni;
        }
      }
      return null;
    }

    /// <summary>
    /// Reuses an existing Oni owner and clears its Defeated flag, so an Oni side beaten earlier
    /// rejoins. Otherwise it creates one, makes it a mutual opponent of every current player and
    /// adds it to the list only after that loop, so it is never its own opponent. The influence map
    /// is enabled only outside loading.
    /// </summary>
    public UnitOwner_Oni GetOrCreateOniPlayer( bool duringLoad )
    {
      UnitOwner_Oni player = null;
      for( int i = 0; i < m_players.Count; i++ )
      {
        if( m_players[ i ] is UnitOwner_Oni )
        {
          player = m_players[ i ] as UnitOwner_Oni;
          break;
        }
      }
      if( player == null )
      {
        player = new UnitOwner_Oni( UnitArchetype.TeamColor.Oni );
        for( int i = 0; i < m_players.Count; i++ )
        {
          player.AddOpponent( m_players[ i ] );
          m_players[ i ].AddOpponent( player );
        }
        m_players.Add( player );

        if( !duringLoad )
        {
          InfluenceMapManager.Instance.Enable();
        }
      }
      else
      {
        player.Defeated = false;
      }
      return player;
    }

    /// <summary>
    /// Creates the Oni owner if needed and spawns an Oni unit at pos only when that owner is local;
    /// for a remote owner it returns null.
    /// </summary>
    public Unit SummonOni( Vector2 pos )
    {
      UnitOwner_Oni owner = GetOrCreateOniPlayer( false );
      if( owner != null && !owner.IsRemote )
      {
        return owner.SpawnUnit( UnitArchetypes.Oni, pos, null );
      }
      return null;
    }

    /// <summary>
    /// Each existing player listed in teammates becomes a mutual teammate and every other player a
    /// mutual opponent; a null list makes everyone an opponent. With players A and B and teammates
    /// [A], A is a teammate and B an opponent. The new AI joins the list after the loop, so it is
    /// never paired with itself.
    /// </summary>
    public UnitOwner_AI SpawnAIPlayer( int mapPos, UnitArchetype.TeamColor teamColor,
      List<UnitOwner> teammates, bool duringLoad )
    {
      UnitOwner_AI newPlayerAI = new UnitOwner_AI( mapPos, teamColor );

      for( int i = 0; i < m_players.Count; i++ )
      {
        if( teammates == null || !teammates.Contains( m_players[ i ] ) )
        {
          newPlayerAI.AddOpponent( m_players[ i ] );
          m_players[ i ].AddOpponent( newPlayerAI );
        }
        else
        {
          newPlayerAI.AddTeammate( m_players[ i ] );
          m_players[ i ].AddTeammate( newPlayerAI );
        }
      }
      m_players.Add( newPlayerAI );

      // During a load the new AI neither joins the game nor enables the influence map.
      if( !duringLoad )
      {
        newPlayerAI.JoinGame();
        InfluenceMapManager.Instance.Enable();
      }

      return newPlayerAI;
    }

    #region Console Commands
    [ConsoleMethod]
    public static void JakeDoesLookLikeSteveBallmer()
    {
      // Sets rank counts 0 to 3 of the special emblem entry to 1 each, and then saves the campaign
      // options.
      TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ EmblemIcon.SPECIAL_ICON_NUM ].RankCount[ 0 ] = 1;
      TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ EmblemIcon.SPECIAL_ICON_NUM ].RankCount[ 1 ] = 1;
      TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ EmblemIcon.SPECIAL_ICON_NUM ].RankCount[ 2 ] = 1;
      TBSOptionsCampaign.Instance.Emblems.m_emblemCounts[ EmblemIcon.SPECIAL_ICON_NUM ].RankCount[ 3 ] = 1;
      TBSOptionsCampaign.Save();
    }

    /// <summary>
    /// The three debug-army commands leave at most one of the two flags set: AI only, players only,
    /// or neither.
    /// </summary>
    [ConsoleMethod]
    public static void DebugArmiesAI()
    {
      s_bDebugArmiesAI = true;
      s_bDebugArmiesPlayers = false;
    }

    [ConsoleMethod]
    public static void DebugArmiesPlayers()
    {
      s_bDebugArmiesAI = false;
      s_bDebugArmiesPlayers = true;
    }

    [ConsoleMethod]
    public static void DebugArmiesOff()
    {
      s_bDebugArmiesAI = false;
      s_bDebugArmiesPlayers = false;
    }

    [ConsoleMethod]
    public static void Spawn( string name )
    {
      // Broadcasts a spawn message for the named unit, owned by the player of army 1.
      Message_Spawn msg = new Message_Spawn( name, null, TBSPlayerList.Instance.GetPlayerByArmy( 1 ).UnitOwner );
      Switchboard.Instance.Broadcast( msg );
    }

    [ConsoleMethod]
    public static void SpawnUnit( string archetypeName )
    {
      UnitArchetype archetype = null;

      // The first matching substring wins, checked in the order Infantry, Archer, Cavalry,
      // Rifleman, so "ArcherCavalry" gives an archer.
      if( archetypeName.Contains( "Infantry" ) ) { archetype = UnitArchetypes.P1Infantry; }
      else if( archetypeName.Contains( "Archer" ) ) { archetype = UnitArchetypes.P1Archer; }
      else if( archetypeName.Contains( "Cavalry" ) ) { archetype = UnitArchetypes.P1Cavalry; }
      else if( archetypeName.Contains( "Rifleman" ) ) { archetype = UnitArchetypes.P1Rifleman; }

      // The unit is spawned for the player at map position 0, on its general's position.
      UnitOwner owner = Util.GetPlayerByMapPos( 0 );
      owner.SpawnUnit( archetype, owner.General.Position, null );
    }

    /// <summary>
    /// Loads the listed animation files through a single throwaway SpriteActor, then loads four
    /// bone textures through the world's content loader, and last calls DeathFX.Init.
    /// </summary>
    private void PreloadASEFiles()
    {
      SpriteActor dummyActor = new SpriteActor();
      dummyActor.LoadASEFile( "Anims/haunting.ase" );
      dummyActor.LoadASEFile( "Anims/Buildings/haunted_flame.ase" );
      dummyActor.LoadASEFile( "Anims/EFX/new_poof.ase" );
      dummyActor.LoadASEFile( "Anims/Firefly_1.ase" );
      dummyActor.LoadASEFile( "Anims/Units/Skull.ase" );
      dummyActor.LoadASEFile( "Anims/Units/Fox.ase" );
      dummyActor.LoadASEFile( "Anims/Units/Crow.ase" );
      dummyActor.LoadASEFile( "Anims/Units/Salamander.ase" );
      dummyActor.LoadASEFile( "Anims/Units/ONI.ase" );
      dummyActor.LoadASEFile( "Anims/Units/Heal.ase" );

      dummyActor.LoadASEFile( @"Anims\EFX\DEATH_smoke.ase" );
      dummyActor.LoadASEFile( @"Anims\EFX\shields.ase" );
      dummyActor.LoadASEFile( @"Anims\Units\Attack_Shard.ase" );
      dummyActor.LoadASEFile( @"Anims\Units\arrow.ase" );
      dummyActor.LoadASEFile( @"Anims\EFX\lightning.ase" );
      dummyActor.LoadASEFile( @"Anims\EFX\rice_paddy_BURN.ase" );
      dummyActor.LoadASEFile( @"Anims\Units\flag.ase" );
      dummyActor.LoadASEFile( @"Anims\Units\Oni.ase" );

      World.Instance.LoadContent<Texture2D>( @"Units\bone_rib" );
      World.Instance.LoadContent<Texture2D>( @"Units\bone_shoulder" );
      World.Instance.LoadContent<Texture2D>( @"Units\bone_thigh" );
      World.Instance.LoadContent<Texture2D>( @"Units\bone_vertebrae" );

      DeathFX.Init();
      
    }

    /// <summary>
    /// Creates each dialog once, passing null, PlayerIndex.One or Vector2.Zero where an argument is
    /// required, and then initialises damage numbers.
    /// </summary>
    private void PreloadUIDialogs()
    {
      DialogAwakenShogun.Create( null );
      DialogControls.Create( PlayerIndex.One );
      DialogEndTurn.Create( null );
      DialogPlayerInfo.Create( null );
      DialogGameStats.Create( null, null, false );
      DialogHelpAndOptions.Create( PlayerIndex.One );
      DialogPauseMenu.Create( null, false );
      DialogRestartMapConfirm.Create( null );
      DialogSaveLoadRestart.Create( PlayerIndex.One );
      DialogSaveOverWrite.Create( PlayerIndex.One );
      DialogSettings.Create( PlayerIndex.One );
      DialogShrineInfo.Create( null, null );
      DialogShrineSummon.Create( null, null, Vector2.Zero, true );
      DialogSpellSelect.Create( null );
      DialogQuitGameConfirm.Create( null );

      DialogLeaderboards.Create( PlayerIndex.One, DialogLeaderboards.LeaderboardType.COMPLETION );
      
      DialogSPGameOver.Create( null, false );
      DialogTransition.Create( null );

      DamageNumber.Init();

    }

    /// <summary>
    /// Gives each living unit of the player at mapPos that is not yet a demon three skulls at its
    /// position. The first skull is created with null and the other two with the unit as the first
    /// argument of Skull.Create.
    /// </summary>
    [ConsoleMethod]
    public static void Demons( int mapPos )
    {
      UnitOwner owner = Util.GetPlayerByMapPos( mapPos );
      for( int i = 0; i < owner.AliveUnits.Count; ++i )
      {
        Unit unit = owner.AliveUnits[ i ];

        if( !owner.AliveUnits[ i ].IsDemon() )
        {
          Skull skull = Skull.Create( null, -1 );
          skull.Position = unit.Position;
          unit.AddSkull( skull, false );

          skull = Skull.Create( unit, -1 );
          skull.Position = unit.Position;
          unit.AddSkull( skull, false );

          skull = Skull.Create( unit, -1 );
          skull.Position = unit.Position;
          unit.AddSkull( skull, false );
        }
      }
    }
    
    /// <summary>
    /// Calls PowerUpDemon directly on each living unit of the player at mapPos that is not yet a
    /// demon, and adds no skulls.
    /// </summary>
    [ConsoleMethod]
    public static void DemonsNoSkulls( int mapPos )
    {
      UnitOwner owner = Util.GetPlayerByMapPos( mapPos );
      for( int i = 0; i < owner.AliveUnits.Count; ++i )
      {
        Unit unit = owner.AliveUnits[ i ];
        if( !owner.AliveUnits[ i ].IsDemon() )
        {
          owner.AliveUnits[ i ].PowerUpDemon();
        }
      }
    }

    #endregion
  }
}
