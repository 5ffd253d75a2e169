/*
 * A modal dialog for buying or summoning a unit at a shrine, shown as a centred row of up to four
 * SummonIcon cards. Create fills the row from the shrine's archetypes and returns one of two
 * reusable instances, and Start puts the widgets and input bindings into the world. Each frame,
 * Update frames the shrine with the camera, moves the cursor on left/right input and counts down
 * to completion. Buttons, keys, mouse and touch all end in Select, PurchaseSelected or Cancel, and
 * PurchaseSelected buys or spawns the unit and tears the dialog down through RemoveStuff. Requests
 * made while a dialog is open wait in a static queue and are opened one at a time as each dialog
 * finishes.
 */
using System.Collections.Generic;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Lets the player choose which unit to buy or summon at a shrine.
    /// </summary>
    public partial class DialogShrineSummon : Dialog
    {
        private const float SPAWN_TIMER = 1.0f;      // Time to wait after choosing before the dialog is done
        private const float CARD_BASESIZE = 107.0f;  // Size of a card at the base resolution
        private const float CARD_OFFSET = 210.0f;    // Horizontal spacing between cards at the base resolution
        private const float BOTTOM_OFFSET = 270.0f;  // Distance of the card row from the bottom of the screen at the base resolution
        private const float OFFSET = 6.0f;           // Vertical shift applied when framing the shrine

        //----------------------------------------------------------------
        //----------------------------------------------------------------
        private static DialogShrineSummon s_instance = null;        // Global singleton to the only instance of this dialog we have
        private static DialogShrineSummon s_backup = null;          // We need a second instance for the case of the player spawning a talisman skeleton in combat for the card attack

        /// <summary>
        /// Seconds left before left/right input is read again. It is reset after each move so a
        /// held direction steps at a fixed rate.
        /// </summary>
        private float m_inputDelay;
        /// <summary>
        /// Set once a choice is made or the dialog is cancelled. IsDone also needs m_doneTimer
        /// below zero.
        /// </summary>
        private bool m_bDone;
        /// <summary>
        /// Guards RemoveStuff, which PurchaseSelected runs early. Stop then does not remove the
        /// widgets or delegates a second time.
        /// </summary>
        private bool m_bRemoved;
        private float m_doneTimer;
        private UnitOwner m_player;
        private Shrine m_shrine;
        private Vector2 m_spawnPos;
        private bool m_bPurchase;
        private UIWidget m_infoBkgd;
        private UILabel m_infoLabel;
        private UILabel m_playerRice;
        private SummonIcon m_infantryIcon;
        private SummonIcon m_cavalryIcon;
        private SummonIcon m_archerIcon;
        private SummonIcon m_foxIcon;
        private SummonIcon m_salamanderIcon;
        private SummonIcon m_crowIcon;
        private SummonIcon m_tanukiIcon;
        /// <summary>
        /// Index into m_activeIcons. -1 means nothing is selected, and the cursor can rest on an
        /// empty slot, where Select highlights nothing and PurchaseSelected does nothing.
        /// </summary>
        private int m_curIcon;
        /// <summary>
        /// Camera offset saved in Start and put back in Stop, because Update keeps reframing the
        /// camera on the shrine.
        /// </summary>
        private Vector2 m_oldCamOffset;

        /// <summary>
        /// The arguments of one deferred Create call, kept until the open dialog finishes.
        /// </summary>
        private struct QueuedMenu
        {
            internal UnitOwner m_player;
            internal Shrine m_shrine;
            internal Vector2 m_spawnPos;
            internal bool m_bPurchase;

            internal QueuedMenu( UnitOwner player, Shrine shrine, Vector2 spawnPos, bool bPurchase )
            {
                m_player = player;
                m_shrine = shrine;
                m_spawnPos = spawnPos;
                m_bPurchase = bPurchase;
            }
        }
        private static List<QueuedMenu> s_queuedMenus = new List<QueuedMenu>();        // Menus to create when we're done in here; needed for multiple converting shogun summon spawning

        /// <summary>
        /// Only records the request. Update opens queued menus in order, oldest first, once the
        /// current dialog is done.
        /// </summary>
        public static void Queue( UnitOwner player, Shrine shrine, Vector2 spawnPos, bool bPurchase )
        {
            s_queuedMenus.Add( new QueuedMenu( player, shrine, spawnPos, bPurchase ) );
        }

        /// <summary>
        /// Used to instance the dialog, setting up all its basic parameters.
        /// </summary>
        public static DialogShrineSummon Create( UnitOwner player, Shrine shrine, Vector2 spawnPos, bool bPurchase )
        {
            DialogShrineSummon newDialog = null;
            // If this dialog is the one on screen, the other instance is used, so a queued menu
            // never overwrites the dialog still showing. When no dialog is current and s_instance
            // is still null, null == null holds and the backup is created and used.
            if ( World.Instance.GameManager.GetCurrentDialog() == s_instance )
            {
                if ( s_backup == null )
                {
                    s_backup = new DialogShrineSummon();
                }
                newDialog = s_backup;
            }
            else
            {
                if ( s_instance == null )
                {
                    s_instance = new DialogShrineSummon();
                }
                newDialog = s_instance;
            }

            // Setup entry params
            newDialog.m_player = player;
            newDialog.m_shrine = shrine;
            newDialog.m_spawnPos = spawnPos;
            newDialog.m_bPurchase = bPurchase;

            // Get the list of choices
            UnitArchetype[] purchaseArchetypes = null;
            // Purchases ask the shrine for the player's buyable archetypes, and summons for its
            // summon list. A null shrine leaves the list null.
            if ( shrine != null )
            {
                if ( bPurchase )
                {
                    purchaseArchetypes = shrine.GetPurchaseArchetypes( player );
                }
                else
                {
                    purchaseArchetypes = shrine.GetSummonArchetypes();
                }
            }
            // With no list the method returns null and none of the dialog's row is touched.
            if ( purchaseArchetypes == null )
            {
                return null;
            }

            // Clear the row
            int i;
            // Slots from the previous use are cleared first, so only the cards picked below
            // appear.
            for ( i = 0; i < newDialog.m_activeIcons.Length; i++ )
            {
                newDialog.m_activeIcons[i] = null;
            }

            // Make the row
            int activeIndex = 0;
            // Matching archetypes are packed into the row from slot 0 in list order, so empty
            // slots are always at the end.
            for ( i = 0; i < purchaseArchetypes.Length; i++ )
            {
                UnitArchetype purchaseArchetype = purchaseArchetypes[i];
                // Only archetypes for the player's map placement with a positive cost get a card.
                if ( purchaseArchetype != null && purchaseArchetype.m_mapPos == player.MapPlacement && purchaseArchetype.m_purchaseCost > 0 )
                {
                    if ( purchaseArchetype is UnitArchetype_Infantry )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_infantryIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_Cavalry )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_cavalryIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_Archer )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_archerIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_FoxMonk )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_foxIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_SalamanderMonk )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_salamanderIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_CrowMonk )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_crowIcon;
                    }
                    else if ( purchaseArchetype is UnitArchetype_TanukiMonk )
                    {
                        newDialog.m_activeIcons[activeIndex] = newDialog.m_tanukiIcon;
                    }

                    // Each card is rebound to the real archetype and player here. The archetypes
                    // the cards were built with only supplied their sprites.
                    newDialog.m_activeIcons[activeIndex].SetPlayer( player, purchaseArchetype, bPurchase );
                    activeIndex++;
                }
            }

            return newDialog;
        }

        public bool IsPurchasing
        {
            get { return m_bPurchase; }
        }

        //----------------------------------------------------------------
        //----------------------------------------------------------------
        private SummonIcon[] m_activeIcons = new SummonIcon[4];

        /// <summary>
        /// Grey applied by SummonIcon.SetPlayer to cards the player cannot afford.
        /// </summary>
        private static Color s_unavailableColor = new Color( 110, 110, 110, 255 );

        //----------------------------------------------------------------
        //----------------------------------------------------------------
        protected DialogShrineSummon()
        {            
            // These cue names are used by the PlaySound_Select, PlaySound_Highlight and
            // PlaySound_Cancel calls below.
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";

            // Info background
            m_infoBkgd = new UIWidget();
            m_infoBkgd.SetSprite( @"UI\spellselect_infomenu" );
            m_infoBkgd.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_infoBkgd.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            // Position and size are given at the base resolution and scaled by window height
            // through ByY.
            m_infoBkgd.ScreenPosition = new Vector2( 50.0f, 580.0f );
            m_infoBkgd.ScreenSize = new Vector2( 1180.0f, 120.0f );

            // Info
            m_infoLabel = new UILabel();
            m_infoLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_infoLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_infoLabel.FontName = "ShowcardGothicUISmall";
            m_infoLabel.Color = Color.Black;
            m_infoLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_infoLabel.ClientPosition = new Vector2( 0.0f, -80.0f );
            m_infoLabel.HorizontalAlignment = TextActor.Alignment.Center;
            m_infoLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Center;

            // Player rice
            m_playerRice = new UILabel();
            m_playerRice.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByY;
            m_playerRice.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
            m_playerRice.FontName = "ShowcardGothicTitle";
            m_playerRice.Color = Color.White;
            m_playerRice.ClientDock = UIWidget.ClientDockType.TopLeft;
            m_playerRice.HorizontalAlignment = TextActor.Alignment.Left;
            m_playerRice.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
            m_playerRice.DropShadowColor = Color.Black;
            m_playerRice.ClientPosition = new Vector2( 100.0f, 150.0f );
            
            // Create the icons
            m_infantryIcon = new SummonIcon( UnitArchetypes.P1Infantry );
            // Every dialog instance builds its own seven cards from the P1 archetypes. SetPlayer
            // later replaces the archetype and tint for the actual player.
            m_cavalryIcon = new SummonIcon( UnitArchetypes.P1Cavalry );
            m_archerIcon = new SummonIcon( UnitArchetypes.P1Archer );
            m_foxIcon = new SummonIcon( UnitArchetypes.P1FoxMonk );
            m_salamanderIcon = new SummonIcon( UnitArchetypes.P1SalamanderMonk );
            m_crowIcon = new SummonIcon( UnitArchetypes.P1CrowMonk );
            m_tanukiIcon = new SummonIcon( UnitArchetypes.P1TanukiMonk );
        }

        /// <summary>
        /// Runs when the dialog is shown, after Create has filled m_activeIcons.
        /// </summary>
        public override void Start()
        {
            base.Start();

            ButtonHints.Instance.SetDefaultHints();

            World.Instance.Add( m_infoBkgd, "UI" );
            World.Instance.Add( m_infoLabel, "UI" );

            // The rice total appears only when buying. Summoning shows no cost.
            if ( m_bPurchase )
            {
                m_playerRice.Clear();
                m_playerRice.AddText( AllResources.UI_RICE + ":" + ( m_player.Rice - m_player.RicePromisedForAlliance ).ToString() );
                World.Instance.Add( m_playerRice, "UI" );

                // If at least one option is available, show the rice as white.  Else red
                bool bOK = false;
                // The total turns red when no card in the row costs a positive amount within the
                // spendable rice (Rice minus RicePromisedForAlliance).
                int i;
                for ( i = 0; i < m_activeIcons.Length; i++ )
                {
                    if ( m_activeIcons[i] != null && m_activeIcons[i].PurchaseArchetype != null )
                    {
                        if ( m_activeIcons[i].PurchaseArchetype.m_purchaseCost > 0 &&
                            m_activeIcons[i].PurchaseArchetype.m_purchaseCost <= ( m_player.Rice - m_player.RicePromisedForAlliance ) )
                        {
                            bOK = true;
                            break;
                        }
                    }
                }
                m_playerRice.Color = bOK ? Color.White : Color.Red;
            }

            // Remember the camera offset and let the camera move while paused
            m_oldCamOffset = World.Instance.Camera.GetOffset();
            // Update reframes the camera while the game is paused, so the camera must be allowed
            // to update during the pause.
            World.Instance.Camera.CanUpdateWhilePaused = true;

            // Info
            m_infoLabel.Clear();

            // Add the row
            int i2;
            // Only the filled slots are added to the UI layer, and RemoveStuff removes the same
            // set.
            for ( i2 = 0; i2 < m_activeIcons.Length; i2++ )
            {
                if ( m_activeIcons[i2] != null )
                {
                    World.Instance.Add( m_activeIcons[i2], "UI" );
                }
            }

            // Run these to make sure we get the resolution adjustment
            OnGraphicsDeviceReset();

            // Select the first one
            m_curIcon = -1;
            // m_curIcon is first set to -1 because Select returns early when the index is
            // unchanged. Select(0) therefore always highlights the first card and fills the info
            // label.
            Select( 0 );

            // A short pause before left/right input is read, counted down in Update.
            m_inputDelay = INITIAL_INPUT_DELAY;
            m_bDone = false;
            m_doneTimer = 0.0f;
            m_bRemoved = false;

            // Assign delegates
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.X, OnSelectButtonDown, this );
            // X and A both select and B cancels. RemoveStuff unbinds these same button, handler
            // and owner triples.
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.AssignOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );

            // The attack and order keys select. Cancel is bound twice, to the configured key and
            // to Escape.
            InputManager.Instance.AssignOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Attack, OnSelectKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Order, OnSelectKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Cancel, OnCancelKeyDown, this );
            InputManager.Instance.AssignOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Escape, OnCancelKeyDown, this );        // For some reason that I cannot understand, the above TBSOptionsCampaign.Instance.Key_Cancel break
                                                                                                                                        // when opening the SpellSelect menu twice in a row without closing it.  It looks like when you 
                                                                                                                                        // reassign a key, the value gets reset to its default value.
        }

        /// <summary>
        /// Lays out the row: the cards are spaced evenly and centred horizontally at a fixed height
        /// above the bottom, all scaled by window height.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            // Both the card size and the spacing are truncated to whole pixels after scaling.
            float resAdjust = ( ( float )World.Instance.Camera.WindowHeight / ( float )( UIWidget.BaseWindowHeight ) );
            int cardSize = ( int )( CARD_BASESIZE * resAdjust );
            int cardSpacing = ( int )( ( float )( CARD_OFFSET ) * resAdjust );

            // Determine how many cards we're spawning, and how wide the total thing is
            int totalWidth = 0;
            int i;
            // The row's width is one spacing per filled slot.
            for ( i = 0; i < m_activeIcons.Length; i++ )
            {
                if ( m_activeIcons[i] != null )
                {
                    totalWidth += cardSpacing;
                }
            }

            // For example, at resAdjust 1 with three cards, totalWidth is 630. In a 1280-wide
            // window x starts at 640 - 315 = 325, and the card centres fall at 430, 640 and 850.
            int x = World.Instance.Camera.WindowWidth / 2 - totalWidth / 2;
            // The row sits 270 base pixels above the bottom. At the base height H this gives y = H
            // - 270.
            int y = World.Instance.Camera.WindowHeight - ( int )( BOTTOM_OFFSET * World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight );
            int i2;
            for ( i2 = 0; i2 < m_activeIcons.Length; i2++ )
            {
                if ( m_activeIcons[i2] != null )
                {
                    // Adding half a spacing places each card at the centre of its slot and not at
                    // the slot's left edge.
                    m_activeIcons[i2].ScreenPosition = new Vector2( ( float )x + cardSpacing / 2, ( float )y );
                    m_activeIcons[i2].ScreenSize = new Vector2( ( float )cardSize, ( float )cardSize );
                    x += cardSpacing;
                }
            }
        }

        public override void Stop()
        {
            // Restores the camera: drops the shrine target, zooms back to the current player's
            // saved zoom distance or 35 when there is no player, and puts back the offset saved in
            // Start.
            World.Instance.Camera.ClearTargetPosition();
            float savedZoomDist = ScreenPlayLevel.GetPlayer() != null ? ScreenPlayLevel.GetPlayer().ZoomDistance : 35.0f;
            World.Instance.Camera.ZoomLevel = World.Instance.Camera.CalcRelativeZoom( savedZoomDist );
            World.Instance.Camera.ClearOffset();
            World.Instance.Camera.AddOffset( m_oldCamOffset );
            World.Instance.Camera.CanUpdateWhilePaused = false;

            // RemoveStuff has already run when a purchase was made, so this only tidies up after
            // cancel or end turn.
            if ( !m_bRemoved )
            {
                RemoveStuff();
            }

            base.Stop();

            // Release memory for nothing being selected
            m_player = null;
            // References are dropped so the reused instance does not hold on to the last player
            // and shrine.
            m_shrine = null;
        }

        /// <summary>
        /// Takes the dialog's widgets and cards out of the world, empties the row and unbinds every
        /// input handler from Start. m_bRemoved stops it from running twice.
        /// </summary>
        private void RemoveStuff()
        {
            // Remove the models
            World.Instance.Remove( m_infoLabel );
            World.Instance.Remove( m_infoBkgd );
            if ( m_bPurchase )
            {
                World.Instance.Remove( m_playerRice );
            }

            // Remove the icons
            int i;
            // Clearing the slots also stops later Select and PurchaseSelected calls from reaching
            // cards that are no longer shown.
            for ( i = 0; i < m_activeIcons.Length; i++ )
            {
                if ( m_activeIcons[i] != null )
                {
                    World.Instance.Remove( m_activeIcons[i] );
                    m_activeIcons[i] = null;
                }
            }

            // Stop listening for button events
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.A, OnSelectButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.X, OnSelectButtonDown, this );
            InputManager.Instance.RemoveOnButtonDownDelegate( InputManager.GamePadButton.B, OnCancelButtonDown, this );

            InputManager.Instance.RemoveOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Attack, OnSelectKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Order, OnSelectKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( TBSOptionsCampaign.Instance.Key_Cancel, OnCancelKeyDown, this );
            InputManager.Instance.RemoveOnKeyDownDelegate( Microsoft.Xna.Framework.Input.Keys.Escape, OnCancelKeyDown, this );

            m_bRemoved = true;
        }

        /// <summary>
        /// Runs every frame while the dialog is active: it frames the camera, reads left/right
        /// input, counts down the done timer and opens the next queued menu once finished.
        /// </summary>
        public override void Update( GameTime aTime )
        {
            Shrine shrine = m_shrine;
            BoundingBox2D shrineBB = shrine.BoundingBox;
            // The shrine's box is moved down by OFFSET world units before framing, which shifts
            // where the shrine sits on screen.
            shrineBB.Min.Y -= OFFSET;
            shrineBB.Max.Y -= OFFSET;
            World.Instance.Camera.Frame( shrineBB, ( float )( 10.0f ) );

            // The delay only counts down while it is positive. Once it reaches zero or below,
            // input is read and a move sets it back to INPUT_DELAY.
            if ( m_inputDelay > 0.0f )
            {
                m_inputDelay -= ( float )( aTime.ElapsedGameTime.TotalSeconds );
            }
            float elapsedTime = ( float )( aTime.ElapsedGameTime.TotalSeconds );
            if ( m_inputDelay <= 0.0f )
            {
                // Left
                if ( Screen.IsPressingLeft( ( PlayerIndex )ScreenPlayLevel.GetPlayerGamePadIndex() ) )
                {
                    PrevArchetype();
                    m_inputDelay = INPUT_DELAY;
                }
                // Right
                else if ( Screen.IsPressingRight( ( PlayerIndex )ScreenPlayLevel.GetPlayerGamePadIndex() ) )
                {
                    NextArchetype();
                    m_inputDelay = INPUT_DELAY;
                }
            }

            // Once done, the timer counts down. After a purchase with SPAWN_TIMER at 1.0, IsDone
            // becomes true about one second later. With a time limit the purchase leaves the timer
            // at the 0 set in Start, so it goes negative on the next frame.
            if ( m_bDone )
            {
                // Count down until the dialog is done
                m_doneTimer -= elapsedTime;
            }
            else if ( m_bPurchase && m_player.WantsEndTurn() )
            {
                // A purchase dialog closes at once, with no purchase, when the player asks to end
                // the turn. A summon dialog ignores this.
                m_bDone = true;
                m_doneTimer = -1.0f;
            }

            // Only one queued menu is opened per finished dialog. The new dialog opens the next
            // one when it finishes in turn.
            if ( IsDone() )
            {
                // Do a queued one
                if ( s_queuedMenus.Count > 0 )
                {
                    // Create runs while this dialog is still current, so it picks the other
                    // instance.
                    QueuedMenu menu = s_queuedMenus[0];
                    s_queuedMenus.RemoveAt( 0 );
                    World.Instance.GameManager.AddDialog( Create( menu.m_player, menu.m_shrine, menu.m_spawnPos, menu.m_bPurchase ) );
                }
            }
        }

        //---------------------------------------------------------------------------------------
        //---------------------------------------------------------------------------------------

        public void OnSelectButtonDown( object o, InputManager.GamePadButton button, int controllerIndex )
        {
            // Gamepad input counts only from the controller of the player this dialog serves.
            if ( Enabled && ( int )m_player.ControlPlayerIndex == controllerIndex )
            {
                PurchaseSelected();
            }
        }

        public void OnSelectKeyDown( object o, Keys key )
        {
            // Keyboard input is accepted from any source as long as the dialog is enabled.
            if ( !Enabled )
            {
                return;
            }

            PurchaseSelected();
        }

        public void OnCancelButtonDown( object o, InputManager.GamePadButton button, int controllerIndex )
        {
            // Same controller check as for selecting, so another pad cannot cancel.
            if ( Enabled && controllerIndex == ( int )m_player.ControlPlayerIndex )
            {
                Cancel();
            }
        }

        public void OnCancelKeyDown( object o, Keys key )
        {
            if ( Enabled )
            {
                Cancel();
            }
        }

        protected void Cancel()
        {
            // A summon cannot be cancelled, so a unit must be chosen.
            if ( !m_bPurchase )
            {
                return;
            }

            m_bDone = true;
            // A timer of -1 makes IsDone true at once, with no delay.
            m_doneTimer = -1.0f;
            PlaySound_Cancel();
        }

        public override bool IsDone()
        {
            // True only after a choice or cancel and once the timer has passed zero.
            return m_bDone && m_doneTimer < 0.0f;
        }


        //---------------------------------------------------------------------------------------
        //---------------------------------------------------------------------------------------

        private void PrevArchetype()
        {
            // Wraps around the four slots: from 0 the cursor goes to 3 even if that slot is empty.
            int tmp = m_curIcon - 1;
            if ( tmp < 0 )
            {
                tmp += m_activeIcons.Length;
            }

            Select( tmp );
        }

        private void NextArchetype()
        {
            // Wraps forward: (3 + 1) % 4 = 0.
            int tmp = ( m_curIcon + 1 ) % m_activeIcons.Length;

            Select( tmp );
        }

        /// <summary>
        /// Highlights the icon at the given index and shows its info.
        /// </summary>
        private void Select( int newIndex )
        {
            // Re-selecting the current index does nothing, so no sound plays and the info text is
            // not rebuilt.
            if ( m_curIcon == newIndex )
            {
                return;
            }

            // Deselect the old one
            if ( m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null )
            {
                // The previous card returns to idle before the new one starts its selected
                // animation.
                m_activeIcons[m_curIcon].Deselect();
            }

            // Select the new one
            m_curIcon = newIndex;
            // An out-of-range or empty slot still becomes m_curIcon but highlights nothing.
            if ( m_curIcon >= 0 && m_curIcon < m_activeIcons.Length && m_activeIcons[m_curIcon] != null )
            {
                m_activeIcons[m_curIcon].Select();

                // The highlight sound plays when the unit is affordable or is a summon, and the
                // cancel sound plays at the shrine otherwise, so the player hears that they cannot
                // afford it.
                if ( !m_bPurchase || ( m_player.Rice - m_player.RicePromisedForAlliance ) >= m_activeIcons[m_curIcon].PurchaseArchetype.m_purchaseCost )
                {
                    PlaySound_Highlight();
                }
                else
                {
                    World.Instance.SoundManager.PlayInGameSound( "TargetAttack_Cancel", m_shrine );
                }

                m_infoLabel.Clear();
                // The info panel shows the selected archetype's description.
                m_infoLabel.AddText( m_activeIcons[m_curIcon].PurchaseArchetype.GetInfoString() );
            }
        }

        private void PurchaseSelected()
        {
            // Nothing happens when the cursor is not on a filled card.
            if ( m_curIcon < 0 || m_curIcon >= m_activeIcons.Length || m_activeIcons[m_curIcon] == null )
            {
                return;
            }

            // A summon always goes through. A purchase needs the spendable rice to cover the cost.
            if ( !m_bPurchase || ( m_player.Rice - m_player.RicePromisedForAlliance ) >=
                m_activeIcons[m_curIcon].PurchaseArchetype.m_purchaseCost )
            {
                m_bDone = true;
                // With a time limit on purchases, the timer is not set to SPAWN_TIMER. It keeps
                // its current value, so the dialog finishes on the next Update.
                if ( ScreenPlayLevel.TimeLimit == ScreenPlayLevel.RoundTime.None || !m_bPurchase )
                {
                    m_doneTimer = SPAWN_TIMER;
                }
                PlaySound_Select();

                // Spawn the unit
                Unit spawnedUnit = null;
                if ( m_bPurchase )
                {
                    // Buying goes through the player with the chosen archetype, spawn point and
                    // shrine.
                    spawnedUnit = m_player.BuyUnit( m_activeIcons[m_curIcon].PurchaseArchetype, m_spawnPos, m_shrine );

                    // Pop up the end turn prompt if needed
                    ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    if ( spl != null )
                    {
                        // The end-turn check is scheduled one second later under a fixed key,
                        // rather than run immediately.
                        DelegateSequencer.Add( "SpawnCheckEndTurn", new DelegateSequencer.simpleDelegate( spl.SpawningCheckEndTurnPrompt ), 1.0f );
                    }
                }
                else
                {
                    spawnedUnit = m_player.SpawnUnit( m_activeIcons[m_curIcon].PurchaseArchetype, m_spawnPos, m_shrine );
                }

                // Set up the orders, moves, whatever
                if ( m_shrine != null && spawnedUnit != null )
                {
                    // The shrine is told about every new unit when both the shrine and the unit
                    // exist.
                    m_shrine.OnSpawn( spawnedUnit );

                    // If there is no choice, this is a spawn skeleton
                    if ( !m_bPurchase )
                    {
                        // A summoned unit is linked back to its shrine, while a bought unit gets
                        // the shrine's orders issued instead.
                        spawnedUnit.Shrine = m_shrine;
                    }
                    else
                    {
                        ScreenPlayLevel.IssueOrders( m_shrine );
                    }
                }

                // Widgets and input go away at once, while the dialog itself stays until IsDone
                // turns true.
                RemoveStuff();
                // When more menus are queued, the screen stays paused and disabled for the next
                // one.
                if ( s_queuedMenus.Count <= 0 )
                {
                    World.Instance.GameManager.GetCurrentScreen().Unpause();
                    World.Instance.GameManager.GetCurrentScreen().Enabled = true;
                }
            }
            else
            {
                World.Instance.SoundManager.PlayInGameSound( "TargetAttack_Cancel", m_shrine );
            }
        }

        //---------------------------------------------------------------------------------------
        //---------------------------------------------------------------------------------------

        public override bool MouseDownEvent( Vector2 screenCoordinates, InputManager.MouseButton button )
        {
            if ( !Enabled )
            {
                return false;
            }

            // A left click on a card both selects and buys it in one step.
            if ( button == InputManager.MouseButton.Left )
            {
                for ( int i = 0; i < m_activeIcons.Length; i++ )
                {
                    if ( m_activeIcons[i] != null && m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                    {
                        Select( i );
                        PurchaseSelected();
                        return true;
                    }
                }
            }
            else if ( button == InputManager.MouseButton.Right )
            {
                // A right click cancels, which Cancel ignores for summons, and the event is
                // consumed either way.
                Cancel();
                return true;
            }

            // Clicks that hit nothing go to the base dialog.
            return base.MouseDownEvent( screenCoordinates, button );
        }

        public override bool MouseMotionEvent( Vector2 screenCoordinates )
        {
            if ( !Enabled )
            {
                return false;
            }

            // Returns whether the point lies over any card, and selects the first card under it
            // that is not already selected.
            bool bHovering = false;
            for ( int i = 0; i < m_activeIcons.Length; i++ )
            {
                if ( m_activeIcons[i] != null )
                {
                    bool bInside = m_activeIcons[i].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates );
                    // Once any card has contained the point, the result stays true.
                    bHovering = ( bHovering ? true : bInside );
                    if ( m_curIcon != i )
                    {
                        if ( bInside )
                        {
                            Select( i );
                            // Stopping at the first hovered card means overlapping boxes never
                            // select two cards in one event.
                            break;
                        }
                    }
                }
            }

            return bHovering;
        }

        public override bool TouchDownEvent( int id, Vector2 screenCoordinates )
        {
            // Remembering the old selection separates a first tap, which only selects, from a tap
            // on the card already selected, which buys it. For example, with card 0 selected, a
            // tap on card 1 selects it and a second tap on card 1 buys it.
            int oldIcon = m_curIcon;
            bool bRet = MouseMotionEvent( screenCoordinates );
            if ( bRet )
            {
                // If it's the same one, and we're still inside the button, spawn it
                if ( oldIcon == m_curIcon )
                {
                    if ( m_curIcon >= 0 && m_curIcon < m_activeIcons.Length )
                    {
                        if ( m_activeIcons[m_curIcon].ResolutionAdjustedScreenBoundingBox.Contains( screenCoordinates ) )
                        {
                            PurchaseSelected();
                        }
                    }
                }
                // Any touch over a card is consumed, whether or not it bought anything.
                return true;
            }
            return false;
        }

        public override bool TouchUpEvent( int id, Vector2 screenCoordinates )
        {
            // Lifting or dragging a touch only moves the highlight, just like mouse hover.
            return MouseMotionEvent( screenCoordinates );
        }

        public override bool TouchMotionEvent( int id, Vector2 screenCoordinates )
        {
            return MouseMotionEvent( screenCoordinates );
        }

        public override bool TouchGestureEvent( GestureManager.Touch[] touches )
        {
            // Only the first touch is examined, and an instant tap is consumed so it goes no
            // further.
            GestureManager.Touch.Type curEvent = touches[0].type;

            if ( curEvent == GestureManager.Touch.Type.TapInstant )
            {
                return true;
            }

            return false;
        }
    }
}
