/*
 * Runs the local match setup screen: a focused list of game type, army count, round time, starting
 * rice and map, plus Create and Cancel buttons. StartAfterTransition builds the widgets once,
 * places them for the current resolution, binds input, adds them to the UI layer and syncs
 * dependent options. StopHavingTransitioned undoes the additions and bindings. CreateGame marks
 * joined players, writes the choices into ScreenPlayLevel's static settings and moves to
 * "LocalArmySelect".
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;

namespace TBS
{
    public class ScreenLocalCreateGame : ScreenWaitForTransition
    {
        /// <summary>
        /// Option widgets are created in the first StartAfterTransition and kept for later visits.
        /// </summary>
        private OptionSelectorGameType    m_gameType;
        private UIOptionSelectorBox       m_maxArmies;
        private OptionSelectorRoundTime   m_timeLimit;
        private OptionSelectorStartingRice m_rice;
        private OptionSelectorMapList     m_mapList;
        private TBSFEMenuButton           m_createLabel;
        private TBSFEMenuButton           m_cancelLabel;

        /// <summary>
        /// Holds the last save-game state seen by OnMapSelect, which relabels the Create button
        /// only when that state changes.
        /// </summary>
        private bool                      m_bOnSaveGame;

        private enum MessageState
        {
            None,
            SignInToLive,
        };

        public ScreenLocalCreateGame()
        {
        }
        protected override void StartAfterTransition()
        {
            // Music is started only when not already playing, so music carried over from earlier
            // menus is not restarted.
            if (!World.Instance.SoundManager.IsPlaying("TitleMusic"))
            {
                World.Instance.SoundManager.PlayMusic("TitleMusic");
            }

            // m_options doubles as the built-once flag. Later starts reuse these widgets, keeping
            // their previous selections.
            if( m_options == null )
            {
                m_gameType = new OptionSelectorGameType( false );
                m_gameType.OnSelected += OnGameTypeSelect;
                m_mapList = new OptionSelectorMapList( false, true );
                m_mapList.OnSelected += OnMapSelect;
                m_rice = new OptionSelectorStartingRice();
                m_timeLimit = new OptionSelectorRoundTime( false );
                m_maxArmies = new UIOptionSelectorBox();
                m_maxArmies.FontName = "ShowcardGothicUIBigger";

                if (skullsoftheshogun.droid.MainActivity.PhoneRes == true)
                {
                    m_maxArmies.FontName = "ShowcardGothicUIBig";
                }

                m_maxArmies.SetArrowSprite( "UI\\selector_arrow_left", 12 );
                m_maxArmies.Text = TBS.Properties.AllResources.FE_MATCH_NUMARMIES;
                m_maxArmies.SoundCue_Select = "2D_MenuHighlight";
                m_maxArmies.ScreenPosition = SettingsListBox.SCREENPOS;
                // Option index 0, 1 and 2 stands for 2, 3 and 4 armies. Every reader in this class
                // converts with SelectedOption + 2.
                m_maxArmies.AddOptionText( TBS.Properties.AllResources.FE_NUMARMIES_2 );
                m_maxArmies.AddOptionText( TBS.Properties.AllResources.FE_NUMARMIES_3 );
                m_maxArmies.AddOptionText( TBS.Properties.AllResources.FE_NUMARMIES_4 );
                m_maxArmies.HighlightText_BounceCurveX = TBS.TBSGameManager.UITextBounceCurveX;
                m_maxArmies.HighlightText_BounceCurveY = TBS.TBSGameManager.UITextBounceCurveY;
                m_maxArmies.OnSelected += ValidateNumArmies;

                m_createLabel = new TBSFEMenuButton( InputManager.GamePadButton.A );
                m_createLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_createLabel.ClientDock = UIWidget.ClientDockType.BottomRight;
                m_cancelLabel = new TBSFEMenuButton( InputManager.GamePadButton.B );
                m_cancelLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
                m_cancelLabel.ClientDock = UIWidget.ClientDockType.BottomRight;
                                
                m_options = new LetterBoxedListBox();

                // Row spacing defaults to 55. High resolution multiplies it by ScreenScale
                // truncated to int, so 1.5 leaves 55 and 2.0 gives 110. Phone resolution then
                // overrides it with 45, and wins if both flags are set.
                m_options.ItemScreenOffset = 55;

                float ScreenScale;

                if (skullsoftheshogun.droid.MainActivity.HighRes == true)
                {
                    ScreenScale = skullsoftheshogun.droid.MainActivity.ScreenScale;

                    m_options.ItemScreenOffset *= (int)ScreenScale;
                }

                if (skullsoftheshogun.droid.MainActivity.PhoneRes == true)
                {
                    m_options.ItemScreenOffset = 45;
                }

                // Add order sets the item indices used by Disable and Enable: 1 is the army count
                // and 4 is the map list.
                m_options.AddItem(m_gameType);
                m_options.AddItem(m_maxArmies);
                m_options.AddItem(m_timeLimit);
                m_options.AddItem(m_rice);
                m_options.AddItem(m_mapList);
                m_options.SoundCue_Select = "2D_MenuHighlight";
            }

            // Positions are reset on every start because the widgets persist. The offsets are
            // relative to the bottom-right dock.
            m_createLabel.ClientPosition = new Vector2(-160, -205);
            m_cancelLabel.ClientPosition = new Vector2(-160, -155);

            m_options.ScreenPosition = SettingsListBox.SCREENPOS;

            if (skullsoftheshogun.droid.MainActivity.HighRes == true)
            {
                m_createLabel.ClientPosition = new Vector2(-160, -285);
                m_cancelLabel.ClientPosition = new Vector2(-160, -180);

                float fAspectRatio = (float)World.Instance.Camera.WindowWidth / (float)World.Instance.Camera.WindowHeight;

                // The shift scales with aspect ratio against 16:9. At 16:9 the list moves by about
                // 230, and at 4:3 by 230 × 1.333 / 1.7777, about 172.5. Here the else-if gives
                // HighRes precedence over PhoneRes.
                m_options.ScreenPosition = m_options.ScreenPosition - new Vector2(0, (230 * fAspectRatio )/ 1.7777f);
            }
            else  if (skullsoftheshogun.droid.MainActivity.PhoneRes == true)
            {
                m_createLabel.ClientPosition = new Vector2(-160, -155);
                m_cancelLabel.ClientPosition = new Vector2(-160, -105);

                m_options.ScreenPosition =  m_options.ScreenPosition - new Vector2(0, 50);
            }



            m_createLabel.Text = TBS.Properties.AllResources.FE_CREATEGAME;
            m_cancelLabel.Text = TBS.Properties.AllResources.FE_MATCH_CANCEL;

            // Confirm is bound to gamepad A and Start and to Space and Enter. Cancel is bound to
            // gamepad Back and B and to keys B and Escape. StopHavingTransitioned removes exactly
            // these eight pairs.
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnStartGameButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Start, OnStartGameButtonDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Space, OnStartGameKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Enter, OnStartGameKeyDown, this );

            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.B, OnCancelKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );

            World.Instance.Add( m_options, "UI" );
            World.Instance.Add( m_createLabel, "UI" );
            World.Instance.Add( m_cancelLabel, "UI" );

            // The map list is synced on each start because a reused army selector may still hold
            // an earlier choice. For example, option 1 tells the map list 3 armies.
            m_mapList.SetNumArmies( m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2 );

            // In trial mode, with gamer services initialized, the map list is forced to option 1
            // and its row is disabled. Otherwise the row is enabled again, undoing an earlier
            // lock.
            if( World.Instance.GameManager.IsGamerServiceInitialized && Platform.Instance.IsTrialMode )
            {
                m_mapList.SelectedOption = 1;
                m_options.Disable( 4 );
            }
            else
            {
                m_options.Enable( 4 );
            }

            m_options.HasFocus = true;

            // This disconnects any network session, so none stays open while a local match is
            // being set up.
            World.Instance.NetGameManager.Disconnect();
        }

        /// <summary>
        /// Mirrors StartAfterTransition: it removes the three widgets and the eight input bindings
        /// and drops list focus. The widgets themselves are kept for the next visit.
        /// </summary>
        protected override void StopHavingTransitioned()
        {
            World.Instance.Remove( m_options );
            World.Instance.Remove( m_createLabel );
            World.Instance.Remove( m_cancelLabel );

            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnStartGameButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Start, OnStartGameButtonDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Space, OnStartGameKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Enter, OnStartGameKeyDown, this );
            
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.Back, OnCancelButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.B, OnCancelKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Keys.Escape, OnCancelKeyDown, this );

            m_options.HasFocus = false;
        }

        /// <summary>
        /// Cancel moves to "MultiplayerSelect" before the base Back runs.
        /// </summary>
        public override void Back()
        {
            World.Instance.GameManager.MoveTo( "MultiplayerSelect" );

            base.Back();
        }

        /// <summary>
        /// Only the first controller may confirm. The keyboard path below skips this check and
        /// passes the first controller's index.
        /// </summary>
        private void OnStartGameButtonDown( object o, InputManager.GamePadButton b, int controllerIndex )
        {
            if( controllerIndex != (int)Screen.GetFirstController() )
            {
                return;
            }

            PlaySound_Select();
            CreateGame( controllerIndex );
        }

        private void OnStartGameKeyDown( object o, Keys k )
        {
            PlaySound_Select();
            CreateGame( (int)Screen.GetFirstController() );
        }

        private void OnCancelButtonDown( object o, InputManager.GamePadButton b, int controllerIndex )
        {
            if( controllerIndex != (int)Screen.GetFirstController() )
            {
                return;
            }

            Back();
        }

        private void OnCancelKeyDown( object o, Keys k )
        {
            Back();
        }

        /// <summary>
        /// Nothing happens when the map list yields a null or empty name, so player states and
        /// ScreenPlayLevel stay untouched.
        /// </summary>
        private void CreateGame( int controllerIndex )
        {
            string map = m_mapList.GetMapName();
            if (map == null || map.Length <= 0)
            {
                return;
            }

            // First, set each player according to whether they
            // are a human player.
            for (int playerIndex = 0; playerIndex < TBSPlayerList.Instance.Players.Count; ++playerIndex)
            {
                TBSPlayer player = TBSPlayerList.Instance.Players[ playerIndex ];
                if (player != null)
                {
                    // Players on the first controller become JOINED and all others INVALID. Null
                    // slots are skipped.
                    if (player.ControllerIndex == (int)Screen.GetFirstController())
                    {
                        player.State = TBSPlayer.PlayerState.JOINED;
                    }
                    else
                    {
                        player.State = TBSPlayer.PlayerState.INVALID;
                    }
                }
            }

            // If there are live gamers signed in, see if there is a player associated
            // with this live gamer and set it as a human player
            if( SignedInGamer.SignedInGamers.Count > 0 )
            {
                TBSPlayer player = TBSPlayerList.Instance.GetPlayerByGamer( World.Instance.GameManager.GetFirstSignedInGamer() );
                if( player != null )
                {
                    player.State = TBSPlayer.PlayerState.JOINED;
                }
            }
            // If no one is logged in to live, see if any of the xbox controllers
            // is associated with a player
            else if( controllerIndex >= 0 && controllerIndex < 4 )
            {
                // This is reached only when no gamer is signed in and the index is 0 to 3, the
                // values PlayerIndex can hold.
                TBSPlayer player = TBSPlayerList.Instance.GetLocalPlayerByController( (PlayerIndex)controllerIndex );
                if( player != null )
                {
                    player.State = TBSPlayer.PlayerState.JOINED;
                }
            }

            // there's always at least two armies
            int numArmies = m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2;

            // Choices go into ScreenPlayLevel's static fields for the later screens; for example,
            // army option 2 gives 4 armies here. Cloud save and async play are always off for a
            // local game.
            ScreenPlayLevel.MapFileName      = map;
            ScreenPlayLevel.NumArmies        = numArmies;
            ScreenPlayLevel.IsSaveGame       = m_mapList.GetIsSaveGame();
            ScreenPlayLevel.TryCloudSave     = false;
            ScreenPlayLevel.IsAutoSave       = m_mapList.GetIsAutoSave();
            ScreenPlayLevel.IsAsyncGame      = false;
            ScreenPlayLevel.Game             = m_gameType.GetGameType();
            ScreenPlayLevel.TimeLimit        = m_timeLimit.GetTimeLimit();
            ScreenPlayLevel.StartingRice     = m_rice.GetStartingRice();

            ScreenArmySelect.EnableArmies();

            World.Instance.GameManager.MoveTo( "LocalArmySelect" );
        }

        /// <summary>
        /// Passes the new army count to the map list each time the army selector raises OnSelected.
        /// </summary>
        private void ValidateNumArmies( object sender, UICancelEventArgs e )
        {
            m_mapList.SetNumArmies( m_maxArmies.SelectedOption > 0 ? m_maxArmies.SelectedOption + 2 : 2 );
        }

        /// <summary>
        /// Team Deathmatch forces option 2, which is four armies, and disables the army row. Any
        /// other type enables the row again but keeps whatever option is currently set.
        /// </summary>
        public void OnGameTypeSelect( Object sender, UICancelEventArgs e )
        {
            OptionSelectorGameType gt = sender as OptionSelectorGameType;
            if( gt == null )
            {
                return;
            }

            if( gt.GetGameType() == ScreenPlayLevel.GameType.TeamDeathMatch )
            {
                m_maxArmies.SelectedOption = 2;
                m_options.Disable( 1 );
            }
            else
            {
                m_options.Enable( 1 );
            }
        }


        /// <summary>
        /// Create is tested before Cancel, and each only while added to the world. A create touch
        /// goes through the keyboard path, so there is no controller check. A touch that hits
        /// neither returns false.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {

            if (m_createLabel != null && m_createLabel.IsAddedToWorld)
            {
                BoundingBox2D boxCreate = m_createLabel.ResolutionAdjustedScreenBoundingBox;
                if (boxCreate.Contains(screenCoordinates))
                {
                    OnStartGameKeyDown(this, Keys.Space);
                    return true;
                }
            }

            if (m_cancelLabel != null && m_cancelLabel.IsAddedToWorld)
            {
                if (m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                {
                    Back();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the left button is tested, and without the IsAddedToWorld check used by the touch
        /// path. Misses and other buttons fall through to the base handler.
        /// </summary>
        public override bool MouseDownEvent(Vector2 screenCoordinates, AngelXNA.Input.InputManager.MouseButton button)
        {
            if (button == AngelXNA.Input.InputManager.MouseButton.Left)
            {
                if (m_createLabel != null)
                {
                    BoundingBox2D boxCreate = m_createLabel.ResolutionAdjustedScreenBoundingBox;
                    if (boxCreate.Contains(screenCoordinates))
                    {
                        OnStartGameKeyDown(this, Keys.Space);
                        return true;
                    }
                }

                if (m_cancelLabel != null)
                {
                    if (m_cancelLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
                    {
                        Back();
                        return true;
                    }
                }
            }


            return base.MouseDownEvent(screenCoordinates, button);
        }

        /// <summary>
        /// Create is relabelled only when the save-game state changes. Moving from a map to a save
        /// shows FE_LOAD_GAME, and moving back restores FE_CREATEGAME.
        /// </summary>
        private void OnMapSelect(Object sender, UICancelEventArgs e)
        {
            bool isSaveGame = m_mapList.GetIsSaveGame();
            if( m_bOnSaveGame != isSaveGame )
            {
                m_bOnSaveGame = isSaveGame;

                if( isSaveGame )
                {
                    m_createLabel.Text = TBS.Properties.AllResources.FE_LOAD_GAME;
                }
                else
                {
                    m_createLabel.Text = TBS.Properties.AllResources.FE_CREATEGAME;
                }
            }
        }
    }

}
