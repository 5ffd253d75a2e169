using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;

using ManagedSteam;
using ManagedSteam.Exceptions;
using ManagedSteam.CallbackStructures;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework.Net;
using AngelXNA.Infrastructure.Console;

namespace AngelXNA.Util {
	/// <summary>
	/// Static wrapper that starts Steamworks, writes Steam errors to the crash log, and turns lobby
	/// invites and command-line joins into NetworkSession joins. The single instance exists to own
	/// the instance callbacks.
	/// </summary>
	public class SteamUtil {

		private static string	m_status;
		private static string	m_errorException;

		private static Steam s_steam;
		private static SteamUtil s_util;
		/// <summary>
		/// Does nothing if Steam was never started, so it can be called after a failed Initialize.
		/// </summary>
		public static void Shutdown() {
			if( Steam.Instance != null ) {
				Steam.Instance.Shutdown();
				s_steam = null;
				s_util = null;
			}
		}

		/// <summary>
		/// Initialize/load the native Steamworks API.
		/// </summary>
		/// <remarks>
		//  Must be called before any other Steamworks related functionality can be used.
		/// </remarks>
		public static void Initialize( String[] args ) {
			// A second call is a no-op once Steam is running.
			if( Steam.Instance == null ) {
				bool errors = false;
				try {
					s_steam = Steam.Initialize();
					s_util = new SteamUtil();

					// check if we need to join a session
					//	+connect_lobby [lobby_id]
					if( args != null ) {
						for( int i = 0; i < args.Length; ++i ) {
							ulong lobbyIDValue = 0;
							// The length check guarantees args[i + 1] exists before it is parsed.
							// Example: "+CONNECT_LOBBY 12345" matches because case is ignored. A
							// value that is not a ulong is skipped and scanning continues.
							if( args.Length > (i + 1) && String.Compare( args[i], "+connect_lobby", StringComparison.InvariantCultureIgnoreCase ) == 0 && ulong.TryParse( args[i + 1], out lobbyIDValue ) ) {
								ManagedSteam.SteamTypes.SteamID lobbyId = new ManagedSteam.SteamTypes.SteamID( lobbyIDValue );
								if( lobbyId != ManagedSteam.SteamTypes.SteamID.Invalid ) {
									// add to our available session list
									AvailableNetworkSession newSession = new AvailableNetworkSession( lobbyId );
									lock( s_availableSessions ) {
										s_availableSessions.Add( newSession );
									}

									// attempt to join this session
									NetworkSession.JoinLobbyId = lobbyId;

									// only join the first connect_lobby found
									break;
								}
							}
						}
					}
				}
				catch( AlreadyLoadedException ex ) {
					// this exception will be thrown when our Steam.Initialize() method is called twice
					m_status = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
					m_errorException = AngelGame.GetExceptionMessageStack( ex );

					errors = true;
				}
				catch( SteamInitializeFailedException ex ) {
					// this exception will be thrown if the steam client is not running
					m_status = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
					m_errorException = AngelGame.GetExceptionMessageStack( ex );

					errors = true;
				}
				catch( SteamInterfaceInitializeFailedException ex ) {
					// this exception will be thrown if one of the versions of the specified interfaces are wrong
					m_status = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
					m_errorException = AngelGame.GetExceptionMessageStack( ex );

					errors = true;
				}
				catch( DllNotFoundException ex ) {
					// this exception will be thrown if the needed Steamworks native dll file could not be loaded
					m_status = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
					m_errorException = AngelGame.GetExceptionMessageStack( ex );

					errors = true;
				}
				catch( Exception ex ) {
					// another error might occur
					m_status = "Unhandled exception while initializing Steam interface.";
					m_errorException = AngelGame.GetExceptionMessageStack( ex );
					
					errors = true;
				}

				// Callbacks are attached only after a successful start. On failure the game
				// carries on without Steam, and the reason goes to the crash log.
				if( errors ) {
					LogSteamError( null );
				}
				else {
					m_status = "Steamworks initialized and ready to use.";
					// setup callbacks
					Steam.Instance.Friends.GameRichPresenceJoinRequested += new CallbackEvent<GameRichPresenceJoinRequested>( Friends_GameRichPresenceJoinRequested );
					Steam.Instance.Friends.GameLobbyJoinRequested += new CallbackEvent<GameLobbyJoinRequested>( Friends_GameLobbyJoinRequested );

					Steam.Instance.Matchmaking.LobbyInvite += new CallbackEvent<ManagedSteam.CallbackStructures.LobbyInvite>( Matchmaking_LobbyInvite );

					Steam.Instance.ExceptionThrown += new Steam.ExceptionDelegate( s_util.ExceptionThrown );

					Steam.Instance.Update( );

                    Steam.Instance.Friends.GameOverlayActivated += new CallbackEvent<GameOverlayActivated>( s_util.OverlayToggle );
				}
			}
		}



		public static void LogSteamError(string additionalInfo)
		{
			// output to console just in case it crashes hard this time (that will cause an OutputDebugString crash)
			if (m_status != null)
			{
				Log.Instance.Log(m_status);
			}
			if (m_errorException != null)
			{
				Log.Instance.Log(m_errorException);
			}

			// The crash log lives in the working directory, which need not be the executable's
			// folder.
			String errorPath = Path.Combine(Environment.CurrentDirectory, "GameCrash.txt");


			String osVersion = Environment.OSVersion.ToString();
			DateTime now = DateTime.Now;

			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Date:              " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
			builder.AppendLine("OS:                " + osVersion);
			builder.AppendLine("BuildInfo:         " + AngelGame.VersionStr);
			builder.AppendLine("");
			if (additionalInfo != null)
			{
				builder.AppendLine(additionalInfo);
			}
			builder.Append("Steam error:  ");
			builder.AppendLine(m_status);
			builder.Append("details:      ");
			builder.AppendLine(m_errorException);

			List<String> lastLines = new List<string>();

			// The shared lock keeps this read-and-rewrite of the crash file from interleaving with
			// other writers of the same file.
			lock( AngelGame.s_errorWriteLock ) {
				// Each call trims the file: at most the last 500 lines read are kept and the new
				// entry is appended after them, so the log stays bounded. Example: a 620-line file
				// keeps its last 500.
				if( File.Exists( errorPath ) ) {
					// get last 500 lines from the file
					using( StreamReader reader = new StreamReader( errorPath ) ) {
						string line = null;
						do {
							line = reader.ReadLine();
							lastLines.Add( line );
						} while( line != null );
					}
				}

				int startPos = 0;
				if( lastLines.Count > 500 ) {
					startPos = (int)(lastLines.Count - 500);
				}

				// false overwrites the file; its old tail was already read into memory above.
				using( StreamWriter writer = new StreamWriter( errorPath, false ) ) {
					// write last 500 lines of file
					for( int i = startPos; i < lastLines.Count; ++i ) {
						writer.WriteLine( lastLines[i] );
					}

					// write new error
					writer.Write( builder );
				}
			}
		}

		/// <summary>
		/// Event that occurs when UserStats is received
		/// </summary>
		/// <remarks>
		/// Registered using the <c>UserStatsReceived</c> event
		/// </remarks>
		/// <param name="value">The callback structure containing the result and a value indicating if the values are for the current user</param>
		private void UserStatsReceived(ManagedSteam.CallbackStructures.UserStatsReceived value)
		{
		}

		/// <summary>
		/// Event that occurs when UserStats is stored
		/// </summary>
		/// <remarks>
		/// Registered using the <c>UserStatsStored</c> event
		/// </remarks>
		/// <param name="value">The callback structure containing the result and a value indicating if the stored values are for the current user</param>
		private void UserStatsStored(ManagedSteam.CallbackStructures.UserStatsStored value)
		{
		}

        /// <summary>
		/// Event for displaying the overlay
		/// </summary>
		[ConsoleMethod]
		public static void Overlay()
		{

		}

        /// <summary>
        /// Steam overlay callback. It pauses the current screen while the overlay is shown and
        /// unpauses it when the overlay closes.
        /// </summary>
        private void OverlayToggle( GameOverlayActivated value )
        {
            if( value.Active ) {
                World.Instance.GameManager.GetCurrentScreen().Pause();
            }
            else {
                World.Instance.GameManager.GetCurrentScreen().Unpause();
            }
        }

		/// <summary>
		/// Event that occurs when a general exception is thrown
		/// </summary>
		/// <remarks>
		/// Registered for the <c>ExceptionThrown</c> instance event
		/// </remarks>
		/// <param name="e">The exception that was thrown</param>
		private void ExceptionThrown(Exception e)
		{
			m_status = "Steam: unhandled exception.";
			m_errorException = AngelGame.GetExceptionMessageStack( e );
			m_errorException += AngelGame.GetExceptionCallStack( e );
			
			LogSteamError(null);
		}


		/// <summary>
		/// Lobbies known from invites or the command line. Guarded by its own lock because
		/// DoJoinGame reads it from a thread-pool thread.
		/// </summary>
		private static List<AvailableNetworkSession> s_availableSessions = new List<AvailableNetworkSession>();

		/// <summary>
		/// Written by DoJoinGame on a worker thread and taken by DequeuePendingNetworkSession.
		/// </summary>
		private static NetworkSession s_pendingNetworkSession;


		/// <summary>
		/// An invite only records the lobby as available and does not start a join. Invites for the
		/// lobby we are already in are ignored.
		/// </summary>
		static void Matchmaking_LobbyInvite( ManagedSteam.CallbackStructures.LobbyInvite value ) {
			if( value.SteamIDLobby != ManagedSteam.SteamTypes.SteamID.Invalid ) {
				// check if we are already in a session for this
                if( World.Instance.NetworkSession == null || World.Instance.NetworkSession.GetLobbyId() != value.SteamIDLobby ) {
					// add to our available session list
					AvailableNetworkSession newSession = new AvailableNetworkSession( value.SteamIDLobby );
					lock( s_availableSessions ) {
						s_availableSessions.Add( newSession );
					}
				}
			}
		}

		/// <summary>
		/// Joins only when the friend is really in that lobby, is playing this same app, and we are
		/// not already in it.
		/// </summary>
		static void Friends_GameLobbyJoinRequested( ManagedSteam.CallbackStructures.GameLobbyJoinRequested value ) {
			ManagedSteam.SteamTypes.FriendGameInfo info;
			if( value.FriendID != ManagedSteam.SteamTypes.SteamID.Invalid &&
				Steam.Instance.Friends.GetFriendGamePlayed( value.FriendID, out info ) ) {
				if( info.SteamIDLobby == value.LobbyID ) {
					// check if we are already in the server
					if( Steam.Instance.AppID == info.GameID.AppID() && (World.Instance.NetworkSession == null || World.Instance.NetworkSession.GetLobbyId() != value.LobbyID) ) {
						// join the game
						TriggerInviteAccepted( value.FriendID, value.LobbyID );
					}
				}
			}
		}

        static void Friends_GameRichPresenceJoinRequested( ManagedSteam.CallbackStructures.GameRichPresenceJoinRequested value ) {
            TriggerInviteAccepted( value.SteamIDFriend, ManagedSteam.SteamTypes.SteamID.Invalid );
        }

		static void TriggerInviteAccepted( ManagedSteam.SteamTypes.SteamID friend, ManagedSteam.SteamTypes.SteamID lobby ) {
			NetworkSession.JoinLobbyId = lobby;
		}

		/// <summary>
		/// True while a join request is waiting for the next Update.
		/// </summary>
		public static bool HasInvite() {
			return NetworkSession.JoinLobbyId != ManagedSteam.SteamTypes.SteamID.Invalid;
		}

		/// <summary>
		/// Call once per frame. A pending join is handed to a worker thread and JoinLobbyId is
		/// cleared at once, so each request is queued only once.
		/// </summary>
		public static void Update() {
			if( NetworkSession.JoinLobbyId != ManagedSteam.SteamTypes.SteamID.Invalid ) {
				System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback(DoJoinGame ), NetworkSession.JoinLobbyId );
				NetworkSession.JoinLobbyId = ManagedSteam.SteamTypes.SteamID.Invalid;

				Thread.Sleep( 30 );
			}

			// Remove invalid sessions
			lock( s_availableSessions ) {
				// The index advances only when nothing is removed, because RemoveAt shifts the
				// next entry into slot i. Lobbies with no gamers are dropped and disposed.
				for( int i = 0; i < s_availableSessions.Count; ) {
					if( s_availableSessions[i].CurrentGamerCount == 0 ) {
						// clear this lobby
						AvailableNetworkSession session = s_availableSessions[i];
						s_availableSessions.RemoveAt( i );
						session.Dispose();
					}
					else {
						++i;
					}
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. availableSession stays null when the lobby was never
		/// listed, and that null is passed on to JoinInvited.
		/// </summary>
		static void DoJoinGame( object o ) {
			ManagedSteam.SteamTypes.SteamID lobbyId = (ManagedSteam.SteamTypes.SteamID)o;

			AvailableNetworkSession availableSession = null;
			lock( s_availableSessions ) {
				for( int i = 0; i < s_availableSessions.Count; ++i ) {
					if( s_availableSessions[i].LobbyId == lobbyId ) {
						availableSession = s_availableSessions[i];
						break;
					}
				}
			}

			s_pendingNetworkSession = NetworkSession.JoinInvited( 3, lobbyId, availableSession );
			// Reset the inviteAcceptHandling
			NetworkSession.TriggerInviteAccepted( ManagedSteam.SteamTypes.SteamID.Invalid, lobbyId );
		}

		/// <summary>
		/// Returns null when no join has finished. A finished session is handed out once and then
		/// cleared.
		/// </summary>
		public static NetworkSession DequeuePendingNetworkSession() {
			NetworkSession queuedSession = s_pendingNetworkSession;
			if( queuedSession != null ) {
				// download the session's information from the server
				queuedSession.DownloadSessionProperties();
			}

			s_pendingNetworkSession = null;
			return queuedSession;
		}
	}


}
