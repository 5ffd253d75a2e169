/*
 * Shows the settings screen for a network match, covering game type, army count, round time,
 * starting rice and map. Start builds the option widgets once and then seeds each one from the
 * current session properties and the connected-player count. StartAfterTransition adds the widgets
 * to the world and hooks the confirm buttons and keys, and Stop undoes both. Confirming runs
 * CreateGame, which copies the choices into ScreenPlayLevel statics and the session properties,
 * lets the host broadcast a game-mode packet, and moves on to army selection. Update replaces the
 * OK prompt with a sign-in message while sign-in is required. HandleNetData keeps player army and
 * team choices in sync while the screen is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AngelXNA;
using AngelXNA.Util;
using AngelXNA.Input;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

namespace TBS
{
	// *******************************************************************************
	public class ScreenNetChangeOptions : ScreenWaitForTransition
	{
		OptionSelectorGameType m_gameType;
		UIOptionSelectorBox m_maxArmies;
		OptionSelectorMapList m_mapList;
		OptionSelectorRoundTime m_timeLimit;
		OptionSelectorStartingRice m_rice;

		/// <summary>
		/// This starts at None, which matches the first SetMsgState call in Start. That call
		/// therefore returns early and never touches m_msgLabel while it is still null.
		/// </summary>
		MessageState m_msgState = MessageState.None;
		private UILabel m_okLabel;

		/// <summary>
		/// Says which sign-in message, if any, replaces the OK prompt. Update chooses it again
		/// every frame.
		/// </summary>
		enum MessageState
		{
			None,
			SignInToLive,
			SignInAsGold,
		}
		UILabel m_msgLabel = null;

		// *******************************************************************************
		public ScreenNetChangeOptions()
		{
		}

		// *******************************************************************************
		public override void Start()
		{
			SetMsgState( MessageState.None );

			// The widgets and their event handlers are created only on the first Start. Later
			// visits reuse them and only reset the letterbox position and the selections below.
			if ( m_options == null )
			{
				m_gameType = new OptionSelectorGameType( false );
				m_gameType.OnSelected += OnGameTypeSelect;
				m_mapList = new OptionSelectorMapList( false, true );
				m_rice = new OptionSelectorStartingRice();
				m_timeLimit = new OptionSelectorRoundTime( false );

				m_maxArmies = new UIOptionSelectorBox();

				m_maxArmies.FontName = "ShowcardGothicUIBigger";
				m_maxArmies.Text = Properties.AllResources.FE_MATCH_NUMARMIES;
				m_maxArmies.SoundCue_Select = "2D_MenuHighlight";
				m_maxArmies.ScreenPosition = new Vector2( 150f, 120f );
				m_maxArmies.AddOptionText( Properties.AllResources.FE_NUMARMIES_2 );
				m_maxArmies.AddOptionText( Properties.AllResources.FE_NUMARMIES_3 );
				m_maxArmies.AddOptionText( Properties.AllResources.FE_NUMARMIES_4 );
				m_maxArmies.HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
				m_maxArmies.HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
				m_maxArmies.OnSelected += ValidateNumArmies;
				m_maxArmies.SetArrowSprite( "UI\\selector_arrow_left", 15.0f );

				m_msgLabel = new UILabel();
				m_msgLabel.HorizontalAlignment = TextActor.Alignment.Center;
				m_msgLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
				m_msgLabel.ScreenPosition = new Vector2( World.Instance.Camera.WindowWidth / 2 - 100, (World.Instance.Camera.WindowHeight * .725f) );
				m_msgLabel.FontName = "ShowcardGothicUIBigger";
				m_msgLabel.LineSpacing = -5;

				// The OK label is a menu button bound to the Start button. Mouse clicks and
				// touches inside its bounds also confirm.
				m_okLabel = new TBSFEMenuButton( InputManager.GamePadButton.Start );
				m_okLabel.HorizontalAlignment = TextActor.Alignment.Right;
				m_okLabel.Text = Properties.AllResources.DLG_OK;
				m_okLabel.ScreenPosition = new Vector2( 1120, 515 );

				// Items are added in this order, so the list indices are 0 game type, 1 army
				// count, 2 time limit, 3 rice and 4 map. The Enable and Disable calls elsewhere
				// address items by these indices.
				m_options = new LetterBoxedListBox();
				m_options.ItemScreenOffset = 55;
				m_options.AddItem( m_gameType );
				m_options.AddItem( m_maxArmies );
				m_options.AddItem( m_timeLimit );
				m_options.AddItem( m_rice );
				m_options.AddItem( m_mapList );

				m_options.SoundCue_Select = "2D_MenuHighlight";
			}
			m_options.LetterBox( SettingsListBox.SCREENPOS.X, SettingsListBox.SCREENPOS.Y + 10f );

			base.Start();

			TBSScreenMenu.AddBkgd();
			TBSScreenMenu.Menu( TBSScreenMenu.MenuAnim.CreateGame );

			// The army selector index maps to a count as 0 to 2, 1 to 3 and 2 to 4, so index 1
			// gives 3 armies. The widget's current selection is only the fallback, used when the
			// session has no nonzero NUM_ARMIES.
			int numarmies = m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2;
			if ( World.Instance.NetGameManager.NetworkSession != null )
			{
				if ( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES] != null )
				{
					if ( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES] != 0 )
					{
						// A stored nonzero session value overrides the widget's earlier selection.
						// It is passed through MathUtil.Clamp with bounds 2 and 4.
						numarmies = World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES].Value;
						numarmies = MathUtil.Clamp( numarmies, 2, 4 );
					}
				}
			}
			// A second MathUtil.Clamp call uses the connected-player count as the lower bound and
			// 4 as the upper bound.
			numarmies = MathUtil.Clamp( numarmies, TBSPlayerList.Instance.GetNumPlayersConnected(), 4 );

			m_mapList.SetNumArmies( numarmies );

			// This is the inverse of the mapping above: 4 armies gives index 2, 3 gives index 1,
			// and any other count gives index 0.
			if ( numarmies == 4 )
			{
				m_maxArmies.SelectedOption = 2;
			}
			else if( numarmies == 3 )
			{
				m_maxArmies.SelectedOption = 1;
			}
			else
			{
				m_maxArmies.SelectedOption = 0;
			}

			// Game type index 1 is chosen only when the session's GAMETYPE equals 2 and the count
			// worked out above is four armies. In every other case, including having no session,
			// index 0 is chosen.
			if ( World.Instance.NetGameManager.NetworkSession != null && World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.GAMETYPE] != null && World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.GAMETYPE] >= 0 && World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.GAMETYPE] == 2 && numarmies == 4 )
			{
				m_gameType.SelectedOption = 1;
			}
			else
			{
				m_gameType.SelectedOption = 0;
			}

			if ( World.Instance.NetGameManager.NetworkSession != null )
			{
				if ( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.TIMELIMIT] != null )
				{
					// TIMELIMIT holds the value that CreateGame wrote through
					// RoundTimer.GetTimeLimitSeconds. GetTimeLimit turns it back into a RoundTime
					// so the matching selector index can be chosen.
					int? secs = World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.TIMELIMIT];

					ScreenPlayLevel.RoundTime limit = RoundTimer.GetTimeLimit( secs.Value );
					// OneTwentySeconds maps to index 6, and each shorter limit maps to one index
					// lower, down to TwentySeconds at 1. Any other limit, a missing property or a
					// missing session gives index 0.
					if ( limit == ScreenPlayLevel.RoundTime.OneTwentySeconds )
					{
						m_timeLimit.SelectedOption = 6;
					}
					else if ( limit == ScreenPlayLevel.RoundTime.NinetySeconds )
					{
						m_timeLimit.SelectedOption = 5;
					}
					else if ( limit == ScreenPlayLevel.RoundTime.SixtySeconds )
					{
						m_timeLimit.SelectedOption = 4;
					}
					else if ( limit == ScreenPlayLevel.RoundTime.FortyFiveSeconds )
					{
						m_timeLimit.SelectedOption = 3;
					}
					else if ( limit == ScreenPlayLevel.RoundTime.ThirtySeconds )
					{
						m_timeLimit.SelectedOption = 2;
					}
					else if ( limit == ScreenPlayLevel.RoundTime.TwentySeconds )
					{
						m_timeLimit.SelectedOption = 1;
					}
					else
					{
						m_timeLimit.SelectedOption = 0;
					}
				}
				else
				{
					m_timeLimit.SelectedOption = 0;
				}

			}
			else
			{
				m_timeLimit.SelectedOption = 0;
			}

			m_options.HasFocus = true;

			m_msgLabel.Visible = false;

			// With gamer services running in trial mode, the map selector is forced to option 1
			// and list entry 5 is disabled. Otherwise entry 5 is enabled and the map is restored
			// from the session.
			if ( World.Instance.GameManager.IsGamerServiceInitialized && AngelXNA.Util.Platform.Instance.IsTrialMode )
			{
				m_mapList.SelectedOption = 1;

				m_options.Disable( 5 );
			}
			else
			{
				m_options.Enable( 5 );


				if ( World.Instance.NetworkSession != null )
				{
					// A nonzero RANDOM_MAP selects map option 0. Otherwise the map is looked up
					// from the MAPTYPE_HASHCODE that CreateGame stored, together with the
					// session's army count.
					if ( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.RANDOM_MAP] != null &&
						World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.RANDOM_MAP] != 0 )
					{
						m_mapList.SelectedOption = 0;
					}
					else if ( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.MAPTYPE_HASHCODE] != null &&
						World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES] != null )
					{
						m_mapList.SelectMapNameFromHash( World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.MAPTYPE_HASHCODE].Value, World.Instance.NetGameManager.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES].Value );
					}
				}
			}
		}

		// *******************************************************************************
		protected override void StartAfterTransition()
		{
			base.StartAfterTransition();

			// Input handlers and UI actors are attached only here, after the transition. Stop
			// removes every delegate registered here, using the same button or key, handler and
			// owner.
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Start, OnStartGameButtonDown, this );
			InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnStartGameButtonDown, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Space, OnStartGameKeyDown, this );
			InputManager.Instance.AssignOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Enter, OnStartGameKeyDown, this );

			World.Instance.Add( m_options, "UI" );
			World.Instance.Add( m_msgLabel, "UI" );
			World.Instance.Add( m_okLabel, "UI" );
		}

		// *******************************************************************************
		public override void Stop()
		{
			// Stop undoes Start and StartAfterTransition: it removes the background, the three
			// actors and the four input delegates, then drops list focus before the base Stop
			// runs.
			TBSScreenMenu.RemoveBkgd();

			World.Instance.Remove( m_options );
			World.Instance.Remove( m_msgLabel );
			World.Instance.Remove( m_okLabel );

			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Start, OnStartGameButtonDown, this );
			InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnStartGameButtonDown, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Space, OnStartGameKeyDown, this );
			InputManager.Instance.RemoveOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Enter, OnStartGameKeyDown, this );
			
			m_options.HasFocus = false;

			base.Stop();
		}

		// *******************************************************************************
		public override void Update( GameTime aTime )
		{
			base.Update( aTime );
			// Checked every frame, with the Live sign-in requirement taking priority over Gold.
			// SetMsgState runs only when the state differs, so the label text is rebuilt only on a
			// change.
			MessageState newState = MessageState.None;
			if ( ScreenNetJoinGame.RequireSignInLive() )
			{
				newState = MessageState.SignInToLive;
			}
			else if ( ScreenNetJoinGame.RequireSignInGold() )
			{
				newState = MessageState.SignInAsGold;
			}

			if ( newState != m_msgState )
			{
				SetMsgState( newState );
			}

			// In each frame exactly one of the OK prompt and the message label is visible,
			// depending on whether a message state is active.
			m_okLabel.Visible = m_msgState == MessageState.None;
			m_msgLabel.Visible = !(m_msgState == MessageState.None);
		}

		// *******************************************************************************
		void OnStartGameButtonDown( object o, InputManager.GamePadButton b, int controllerIndex )
		{
			PlaySound_Select();
			CreateGame( controllerIndex );
		}

		// *******************************************************************************
		void OnStartGameKeyDown( object o, Microsoft.Xna.Framework.Input.Keys k )
		{
			PlaySound_Select();
			// A keyboard press carries no controller index, so the first controller reported by
			// Screen is used.
			CreateGame( (int)Screen.GetFirstController() );
		}

		// *******************************************************************************
		void SetMsgState( MessageState msgState )
		{
			// Repeating the current state does nothing, which keeps the label text from being
			// cleared and re-added every frame.
			if ( m_msgState == msgState )
			{
				return;
			}

			m_msgState = msgState;
			// Old text is always cleared first, so the None state leaves the label empty.
			m_msgLabel.Clear();

			switch ( m_msgState )
			{
				case MessageState.None:
					break;

				case MessageState.SignInToLive:
				{
					m_msgLabel.AddText( Properties.AllResources.DLG_XBL_CONNECTFAIL );
				}
				break;

				case MessageState.SignInAsGold:
				{
					m_msgLabel.AddText( Properties.AllResources.FE_NET_MSG_SIGNINGOLD );
				}
				break;
			}
		}

		// *******************************************************************************
		void SignIn()
		{
			try
			{
				// Any exception thrown while opening the sign-in UI is swallowed and the screen
				// carries on unchanged.
				AngelXNA.Util.Platform.Instance.ShowSignIn( 4, true );
			}
			catch
			{
			}
		}

		// *******************************************************************************
		void CreateGame( int controllerIndex )
		{
			try
			{
				// A null or empty map name makes the method return before any setting, session
				// property or screen change.
				string mapname = m_mapList.GetMapName();
				if ( mapname == null || mapname.Length <= 0 )
				{
					return;
				}

				// For a random map, the previous MapFileName and save flags are kept as they are.
				// MapFileName is still hashed into the session further down.
				if ( !m_mapList.IsRandomMap )
				{
					ScreenPlayLevel.MapFileName = mapname;
					ScreenPlayLevel.IsSaveGame = m_mapList.GetIsSaveGame();
					ScreenPlayLevel.IsAutoSave = m_mapList.GetIsAutoSave();
				}

				ScreenPlayLevel.IsAsyncGame = false;
				ScreenPlayLevel.Game = m_gameType.GetGameType();
				// This uses the same index-to-count mapping as Start, so index 2 stores 4 armies.
				ScreenPlayLevel.NumArmies = m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2;
				ScreenPlayLevel.TimeLimit = m_timeLimit.GetTimeLimit();
				ScreenPlayLevel.StartingRice = m_rice.GetStartingRice();

				// Session capacity follows the army count, so index 2 sets MaxGamers to 4. The
				// properties written here are what Start reads back on the next visit, and their
				// encodings pair up: seconds for the time limit, the file-name hash for the map,
				// and 1 or 0 for a random map.
				World.Instance.NetworkSession.MaxGamers = ScreenPlayLevel.NumArmies;
				World.Instance.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.GAMETYPE] = (int)ScreenPlayLevel.Game;
				World.Instance.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.NUM_ARMIES] = ScreenPlayLevel.NumArmies;
				World.Instance.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.TIMELIMIT] = RoundTimer.GetTimeLimitSeconds( ScreenPlayLevel.TimeLimit );
				World.Instance.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.MAPTYPE_HASHCODE] = ScreenPlayLevel.MapFileName.GetHashCode();
				World.Instance.NetworkSession.SessionProperties[(int)TBSNetGameManager.SessionProperties.RANDOM_MAP] = (m_mapList.IsRandomMap ? 1 : 0);

				// Send off a message describing the new map to everyone else in the session.
				if ( World.Instance.NetworkSession.IsHost )
				{
					World.Instance.NetGameManager.SendAll( NetPkt_GameMode.CreatePacket() );
				}

				// The army-select screen is flagged as being re-entered from the lobby before the
				// move to it.
				ScreenNetArmySelect.IsReturningToLobby = true;
				World.Instance.GameManager.MoveTo( "NetArmySelect" );
			}
			catch ( Exception )
			{
				// Any exception in the steps above, including the session writes, sends the player
				// back to the start menu instead of army selection.
				World.Instance.GameManager.MoveTo( "StartMenu" );
			}
		}

		/// <summary>
		/// Cancels an army-count change that would drop below the number of connected players, so
		/// with 3 players connected, index 0 (2 armies) is rejected. An accepted count is passed on
		/// to the map list.
		/// </summary>
		void ValidateNumArmies( object sender, UICancelEventArgs e )
		{
			int numarmies = m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2;
			if ( numarmies < TBSPlayerList.Instance.GetNumPlayersConnected() )
			{
				e.Cancel = true;
			}
			else
			{
				m_mapList.SetNumArmies( numarmies );
			}
		}

		// *******************************************************************************
		public void OnGameTypeSelect( object sender, UICancelEventArgs e )
		{
			// This only reacts when the sender is an OptionSelectorGameType. TeamDeathMatch forces
			// four armies (index 2) and locks the army entry at list index 1. Any other type
			// unlocks that entry without changing the count.
			OptionSelectorGameType sel = sender as OptionSelectorGameType;
			if ( sel == null )
			{
				return;
			}

			if ( sel.GetGameType() == ScreenPlayLevel.GameType.TeamDeathMatch )
			{
				m_maxArmies.SelectedOption = 2;
				m_options.Disable( 1 );
			}
			else
			{
				m_options.Enable( 1 );
			}
		}

		// *******************************************************************************
		public override bool MouseDownEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
		{
			// A left click inside the OK label's resolution-adjusted bounds confirms the same way
			// the Space key does. Every other click goes to the base screen.
			if ( button == InputManager.MouseButton.Left )
			{
				if( m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
				{
					OnStartGameKeyDown( this, Microsoft.Xna.Framework.Input.Keys.Space );
					return true;
				}
			}
			return base.MouseDownEvent( screenCoordinates, button );
		}

		public override bool TouchDownEvent( int id, Vector2 screenCoordinates )
		{
			// Touches are ignored while the OK label is hidden, which is while a sign-in message
			// shows. A touch on the label confirms like Space, and any other touch returns false
			// without reaching the base class.
			if ( m_okLabel.Visible == false )
			{
				return false;
			}
			if( m_okLabel.ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
			{
				OnStartGameKeyDown( this, Microsoft.Xna.Framework.Input.Keys.Space );
				return true;
			}
			return false;
		}

		// *******************************************************************************
		#region Network Methods
		// *******************************************************************************
		public override bool HandleNetData( NetworkGamer receiver, PacketReader reader, NetworkGamer sender )
		{
			// Returns false for a packet that cannot be read and for any unlisted type, so the
			// caller sees it as unhandled. Listed types return true, even when the sending player
			// is unknown.
			TBSNetPacket netPkt = TBSNetPacket.ReadNet( reader );
			if ( netPkt == null )
			{
				return false;
			}

			switch ( netPkt.PktType )
			{
				case TBSNetPacket.PacketType.JOINGAME_PLAYER_SELECT:
				{
					NetPkt_PlayerSelect plrConfirm = netPkt as NetPkt_PlayerSelect;
					// The player is found by gamer id and guest id. A packet from an unknown
					// player is ignored.
					TBSPlayer player = TBSPlayerList.Instance.GetPlayerByNetID( plrConfirm.m_gamerID, plrConfirm.m_guestID );

					if ( player != null )
					{
						if ( plrConfirm.m_state == NetPkt_PlayerSelect.State.Confirm ||
							plrConfirm.m_state == NetPkt_PlayerSelect.State.TeamSelect )
						{
							// Only a CONFIRMED holder of the requested army counts as a conflict.
							// A player who has merely selected that army does not.
							TBSPlayer otherPlayer = TBSPlayerList.Instance.GetPlayerByArmy( plrConfirm.m_army );
							if ( otherPlayer != null && otherPlayer.State != TBSPlayer.PlayerState.CONFIRMED )
							{
								otherPlayer = null;
							}

							// if the game host allowed an army that is already taken, tell this player to go back to select army...
							if ( receiver.IsHost && otherPlayer != null && otherPlayer != player )
							{
								// On the host, the requester drops back to JOINED but keeps the
								// army it asked for. Both players' states are then sent to the
								// whole session so every peer sees the same result.
								player.State = TBSPlayer.PlayerState.JOINED;
								player.Army = plrConfirm.m_army;

								// Send the confirmation back to this player
								NetPkt_PlayerSelect outPlr = NetPkt_PlayerSelect.CreatePacket( player, NetPkt_PlayerSelect.State.Confirm );
								World.Instance.NetGameManager.SendAll( outPlr );

								// inform the other player
								NetPkt_PlayerSelect outPlr2 = NetPkt_PlayerSelect.CreatePacket( otherPlayer );
								World.Instance.NetGameManager.SendAll( outPlr2 );
							}

							// otherwise it's ok to change the confirmed team and/or army in the lobby
							else
							{
								// A team value of 2 or more becomes -1. A Confirm packet always
								// sets CONFIRMED and the army, while a TeamSelect packet does so
								// only when the player is not already in TEAMSELECT.
								player.Team = plrConfirm.m_team >= 2 ? -1 : (int)plrConfirm.m_team;

								// if this is just a team change, we don't want to update the confirmed state.
								if ( plrConfirm.m_state != NetPkt_PlayerSelect.State.TeamSelect || player.State != TBSPlayer.PlayerState.TEAMSELECT )
								{
									player.State = TBSPlayer.PlayerState.CONFIRMED;
									player.Army = plrConfirm.m_army;
								}
							}
						}
						else
						{
							// Any other selection state sends the player back to JOINED with the
							// packet's army.
							player.State = TBSPlayer.PlayerState.JOINED;
							player.Army = plrConfirm.m_army;
						}
					}
					break;
				}

				case TBSNetPacket.PacketType.JOINGAME_INIT:
				case TBSNetPacket.PacketType.JOINGAME_ADD_LOCAL_PLAYER:
				case TBSNetPacket.PacketType.JOINGAME_REMOVE_LOCAL_PLAYER:
				case TBSNetPacket.PacketType.START_MAP:
				case TBSNetPacket.PacketType.GAME_MODE:
				{
					// These packet types apply themselves through Dispatch, and this screen only
					// routes them there.
					netPkt.Dispatch();
					break;
				}
				default:
				{
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
