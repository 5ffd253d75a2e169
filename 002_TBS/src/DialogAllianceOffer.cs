/*
 * Shows a reusable alliance-offer dialog in which the offering player can demand rice from, or
 * offer rice to, the accepting player in steps of 25, then confirm or cancel. Create reuses one
 * static instance and stores both players. Start rebuilds the rice lists, adds the two selectors
 * to the "UI" layer and lays out the labels and background. Stop removes the selectors and clears
 * the players. Update and the mouse and touch handlers move a three-way selection among the demand
 * row, the offer row and the confirm/cancel row, and SetSelection keeps colours, bounce curves and
 * focus in step. On confirm, the chosen amount becomes a signed rice delta that is recorded in the
 * async turn log, sent to remote machines, or handed to a local accept dialog.
 */
using System;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Anim;
using AngelXNA.UI;
using AngelXNA.Input;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Builds on DialogConfirm and uses its message, confirm, divider and cancel labels, its
    /// highlight state and its input delay, adding two rice selectors between the message and the
    /// buttons.
    /// </summary>
    public class DialogAllianceOffer : DialogConfirm
    {
        /// <summary>
        /// The two corners of a base-resolution region used only to size the background. The region
        /// is 880 by 370, so its half extents are 440 and 185.
        /// </summary>
        private const int SCREEN_MIN_X = 200;
        private const int SCREEN_MIN_Y = 180;

        private const int SCREEN_MAX_X = 1080;
        private const int SCREEN_MAX_Y = 550;

        /// <summary>
        /// The single shared dialog. Every Create call returns it and overwrites its players, so
        /// only one offer can be configured at a time.
        /// </summary>
        private static DialogAllianceOffer s_instance;
        /// <summary>
        /// Set by Create and read by Start and OnConfirm, so Create must run before Start. Stop
        /// clears both back to null.
        /// </summary>
        private UnitOwner m_offeringPlayer;
        private UnitOwner m_acceptingPlayer;

        private UIOptionSelectorBox m_demandRice, m_offerRice;
        /// <summary>
        /// Guards the two OnSelected handlers while one of them resets the other selector. If
        /// changing SelectedOption raises OnSelected again, the handlers cannot keep resetting each
        /// other.
        /// </summary>
        private bool m_bResettingRice;

        /// <summary>
        /// The Confirm value stands for the whole confirm/cancel row. m_highlightState then decides
        /// which of the two buttons is meant.
        /// </summary>
        private enum Selection
        {
            DemandRice = 0,
            OfferRice,
            Confirm
        }
        /// <summary>
        /// Tracks which row keyboard or gamepad input acts on. It starts at DemandRice on every
        /// Start.
        /// </summary>
        private Selection m_selection;

        /// <summary>
        /// Private, so the only way to get an instance is through Create. The message is empty here
        /// because Start fills it in for the current accepting player.
        /// </summary>
        private DialogAllianceOffer()
            : base("", AllResources.DLG_CONFIRM, AllResources.DLG_CANCEL)
        {
            SetBackground("UI\\pause_menu", 130, 100);
            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;
            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;
            HighlightText_BounceCurveX = TBSGameManager.UITextBounceCurveX;
            HighlightText_BounceCurveY = TBSGameManager.UITextBounceCurveY;
            SoundCue_Select = "2D_MenuSelect";
            SoundCue_Highlight = "2D_MenuHighlight";
            SoundCue_Cancel = "2D_MenuCancel";
            SoundCue_Start = "UI_Dialog_Enter";
            SoundCue_Stop = "UI_Dialog_Exit";
            FontName = "ShowcardGothicTitle";

            // Both selectors are built once and kept for the life of the shared instance. Start
            // clears and refills their options each time the dialog opens.
            m_demandRice = new UIOptionSelectorBox();
            m_demandRice.FontName = "ShowcardGothicTitle";
            m_demandRice.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_demandRice.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_demandRice.Text = AllResources.DLG_ALLIANCE_OFFER_DEMANDRICE;

            m_offerRice = new UIOptionSelectorBox();
            m_offerRice.FontName = "ShowcardGothicTitle";
            m_offerRice.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_offerRice.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_offerRice.Text = AllResources.DLG_ALLIANCE_OFFER_OFFERRICE;
        }

        public static DialogAllianceOffer Create(UnitOwner offeringPlayer, UnitOwner acceptingPlayer)
        {
            if (null == s_instance)
            {
                s_instance = new DialogAllianceOffer();
            }

            s_instance.m_offeringPlayer = offeringPlayer;
            s_instance.m_acceptingPlayer = acceptingPlayer;

            return s_instance;
        }

        public override void Start()
        {
            m_msgLabel.Clear();
            // Inserts the accepting player's team colour string into the prompt.
            m_msgLabel.AddText(string.Format(AllResources.DLG_ALLIANCE_OFFER_PROMPT, m_acceptingPlayer.TeamColorString));

            // Option index 0 is "no rice", and index n means n*25 rice, up to the accepting
            // player's current Rice. For example, Rice 60 gives the options none, 25 and 50, and
            // Rice below 25 gives only none. OnConfirm depends on this index-to-amount mapping.
            m_demandRice.ClearOptions();
            m_demandRice.AddOptionText(AllResources.DLG_ALLIANCE_NORICE);
            m_demandRice.OnSelected += new UICancelEventHandler(OnDemandRice);
            for (int i = 25; i <= m_acceptingPlayer.Rice; i += 25)
            {
                m_demandRice.AddOptionText(i.ToString() + " " + AllResources.UI_RICE);
            }
            // Built the same way as the demand list, but capped by the offering player's Rice, so
            // the offering player can only offer rice they hold.
            m_offerRice.ClearOptions();
            m_offerRice.AddOptionText(AllResources.DLG_ALLIANCE_NORICE);
            m_offerRice.OnSelected += new UICancelEventHandler(OnOfferRice);
            for (int i = 25; i <= m_offeringPlayer.Rice; i += 25)
            {
                m_offerRice.AddOptionText(i.ToString() + " " + AllResources.UI_RICE);
            }
            

            base.Start();

            // Input is read from the offering player's controller, so that player drives the
            // dialog.
            base.PlayerIndex = m_offeringPlayer.ControlPlayerIndex;

            // The selectors are separate world objects, so Start must add them and Stop must
            // remove them.
            World.Instance.Add(m_demandRice, "UI");
            World.Instance.Add(m_offerRice, "UI");

            // Opens on the demand row. The assignments below repeat part of the state that
            // SetSelection sets for that row.
            SetSelection(Selection.DemandRice);

            // Position the dialog components
            float fScaleX = 1.0f;
            float fScaleY = 1.0f;

            // Ratio of the real window size to the base UI size, used only to place the background
            // centre. A window twice the base width gives fResolutionScaleX = 2.
            float fResolutionScaleX = ((float)World.Instance.Camera.WindowWidth) / ((float)UIWidget.BaseWindowWidth);
            float fResolutionScaleY = ((float)World.Instance.Camera.WindowHeight) / ((float)UIWidget.BaseWindowHeight);

            // Client offsets from the middle-centre dock. In increasing Y they run message (-140),
            // demand (-50), offer (20), then buttons (120).
            int nMsgY = -140;
            int nConfirmCancelY = 120;
            int nDemandY = -50;
            int nOfferY = 20;

            // With both scales at 1, fWidth = (1080-200)*0.5 = 440 and fHeight = (550-180)*0.5 =
            // 185. These are the half extents of the background box.
            float fWidth = ((float)((float)(SCREEN_MAX_X - SCREEN_MIN_X) * fScaleX * 0.50f));
            float fHeight = ((float)((float)(SCREEN_MAX_Y - SCREEN_MIN_Y) * fScaleY * 0.50f));

            m_demandRice.HasFocus = true;
            m_offerRice.HasFocus = false;

            m_cancelLabel.Bounce = false;
            m_confirmLabel.Bounce = false;

            m_demandRice.HighlightText_BounceCurveX = HighlightText_BounceCurveX;
            m_demandRice.HighlightText_BounceCurveY = HighlightText_BounceCurveY;
            m_offerRice.HighlightText_BounceCurveX = null;
            m_offerRice.HighlightText_BounceCurveY = null;

            m_demandRice.Color = TextColor_Highlight;
            m_demandRice.DropShadowColor = DropShadow_Highlight;
            m_offerRice.Color = TextColor_Normal;
            m_offerRice.DropShadowColor = DropShadow_Normal;
            m_confirmLabel.Color = TextColor_Normal;
            m_cancelLabel.Color = TextColor_Normal;

            // The confirm, divider and cancel labels are placed left to right, centred on 0. For
            // widths 100, 20 and 80 the total is 200, so confirm starts at -100, the divider at 0
            // and cancel at 20.
            float fTotalWidth = m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X + m_cancelLabel.ScreenSize.X;

            BoundingBox2D demandBoundingBox = m_demandRice.ResolutionAdjustedScreenBoundingBox;
            // Half the demand selector's width. Both selectors are shifted left by this amount, so
            // the offer row lines up with the demand row by using the demand row's width.
            float r = (demandBoundingBox.Max.X - demandBoundingBox.Min.X) * 0.5f;
            m_demandRice.ClientPosition = new Vector2(-r, nDemandY);
            m_offerRice.ClientPosition = new Vector2(-r, nOfferY);
            m_msgLabel.ClientPosition = new Vector2(0, nMsgY);
            m_msgLabel.Color = TextColor_Normal;
            m_confirmLabel.ClientPosition = new Vector2(-fTotalWidth * 0.5f, nConfirmCancelY);
            m_divLabel.ClientPosition = new Vector2((-fTotalWidth * 0.5f) + m_confirmLabel.ScreenSize.X, nConfirmCancelY);
            m_cancelLabel.ClientPosition = new Vector2((-fTotalWidth * 0.5f) + m_confirmLabel.ScreenSize.X + m_divLabel.ScreenSize.X, nConfirmCancelY);

            // and the background
            Vector2 ptCenter = new Vector2(640 * fResolutionScaleX, 365 * fResolutionScaleY);
            // The background is centred at (640, 365) in base coordinates, scaled to the window,
            // and reaches 440 horizontally and 185 vertically from the centre. It is not scaled by
            // the resolution ratio.
            UpdateBackground(new BoundingBox2D(
                                                new Vector2(ptCenter.X - fWidth, ptCenter.Y - fHeight),
                                                new Vector2(ptCenter.X + fWidth, ptCenter.Y + fHeight)
                                             )
                            );
            return;
        }

        /// <summary>
        /// Each frame, recolours the confirm and cancel labels from m_highlightState, then handles
        /// directional input once the input delay has run out.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            float fElapsed = (float)aTime.ElapsedGameTime.TotalSeconds;

            m_msgLabel.Color = TextColor_Normal;
            // The highlight colour is shown only while AllowDirectionalInput is true. Otherwise
            // both buttons use the normal colour.
            m_confirmLabel.Color = ((m_highlightState == HighlightState.Confirm) && AllowDirectionalInput) ? TextColor_Highlight : TextColor_Normal;
            m_confirmLabel.DropShadowColor = ((m_highlightState == HighlightState.Confirm) && AllowDirectionalInput) ? DropShadow_Highlight : DropShadow_Normal;
            m_cancelLabel.Color = ((m_highlightState == HighlightState.Cancel) && AllowDirectionalInput) ? TextColor_Highlight : TextColor_Normal;
            m_cancelLabel.DropShadowColor = ((m_highlightState == HighlightState.Cancel) && AllowDirectionalInput) ? DropShadow_Highlight : DropShadow_Normal;


            // While the delay is non-negative it only counts down and all input is ignored. Each
            // accepted press resets it to Screen.INPUT_DELAY, so a held direction steps once per
            // delay period.
            if (m_inputDelay >= 0.0f)
            {
                m_inputDelay -= fElapsed;
            }
            else
            {
               
                // Down cycles demand, then offer, then the confirm row, then back to demand. When
                // m_bDisplayButtons is true, the confirm row is skipped and offer wraps straight
                // to demand.
                if (Screen.IsPressingDown(PlayerIndex))
                {
                    if (m_selection == Selection.DemandRice)
                    {
                        SetSelection(Selection.OfferRice);
                    }
                    else if ((m_selection == Selection.OfferRice) && (!m_bDisplayButtons))
                    {
                        SetSelection(Selection.Confirm);
                    }
                    else
                    {
                        SetSelection(Selection.DemandRice);
                    }
                    m_inputDelay = Screen.INPUT_DELAY;
                }
                else if (Screen.IsPressingUp(PlayerIndex))
                {
                    // Up cycles demand, then the confirm row, then offer, then back to demand.
                    // When m_bDisplayButtons is true, up from demand goes to offer instead.
                    if ((m_selection == Selection.DemandRice) && (!m_bDisplayButtons))
                    {
                        SetSelection(Selection.Confirm);
                    }
                    else if (m_selection == Selection.OfferRice)
                    {
                        SetSelection(Selection.DemandRice);
                    }
                    else
                    {
                        SetSelection(Selection.OfferRice);
                    }
                    m_inputDelay = Screen.INPUT_DELAY;
                }
                

                // Left or right flips between confirm and cancel, but only on the confirm row and
                // only when m_bDisplayButtons is false. From None, the first press selects Cancel.
                if ((!m_bDisplayButtons) && (m_selection == Selection.Confirm))
                {
                    if (Screen.IsPressingLeft(PlayerIndex) ||
                        Screen.IsPressingRight(PlayerIndex))
                    {
                        m_inputDelay = Screen.INPUT_DELAY;

                        if (m_highlightState == HighlightState.Cancel)
                        {
                            m_highlightState = HighlightState.Confirm;
                        }
                        else
                        {
                            m_highlightState = HighlightState.Cancel;
                        }
                        PlaySound_Highlight();
                        if (!m_bDisplayButtons)
                        {
                            // The colours and bounce are refreshed at once only when a bounce
                            // curve is set. Otherwise the recolouring at the top of the next
                            // Update shows the change.
                            if (HighlightText_BounceCurveX != null || HighlightText_BounceCurveY != null)
                            {
                                m_confirmLabel.Color = ((m_highlightState == HighlightState.Confirm) && (!m_bDisplayButtons)) ? TextColor_Highlight : TextColor_Normal;
                                m_confirmLabel.DropShadowColor = ((m_highlightState == HighlightState.Confirm) && (!m_bDisplayButtons)) ? DropShadow_Highlight : DropShadow_Normal;
                                m_cancelLabel.Color = ((m_highlightState == HighlightState.Cancel) && (!m_bDisplayButtons)) ? TextColor_Highlight : TextColor_Normal;
                                m_cancelLabel.DropShadowColor = ((m_highlightState == HighlightState.Cancel) && (!m_bDisplayButtons)) ? DropShadow_Highlight : DropShadow_Normal;
                                m_confirmLabel.Bounce = m_highlightState == HighlightState.Confirm;
                                m_cancelLabel.Bounce = m_highlightState == HighlightState.Cancel;
                            }
                        }
                        
                    }
                }
                
            }
        }

        /// <summary>
        /// Drops focus, removes both selectors from the world and clears the players. A new Create
        /// call is needed before the next Start.
        /// </summary>
        public override void Stop()
        {
            m_demandRice.HasFocus = false;
            m_offerRice.HasFocus = false;

            World.Instance.Remove(m_demandRice);
            World.Instance.Remove(m_offerRice);
            m_offeringPlayer = null;
            m_acceptingPlayer = null;
            base.Stop();
        }

        /// <summary>
        /// Turns the selections into one signed delta. A negative value is rice demanded from the
        /// accepting player, and a positive value is rice offered to them. Demand index 2 gives -50
        /// and offer index 3 gives 75. The demand row wins if both are non-zero, and if neither is
        /// set the delta is 0.
        /// </summary>
        protected override void OnConfirm()
        {
            int nRiceDelta = 0;
            if (m_demandRice.SelectedOption > 0)
            {
                nRiceDelta = (-m_demandRice.SelectedOption * 25);
            }
            else if (m_offerRice.SelectedOption > 0)
            {
                nRiceDelta = (m_offerRice.SelectedOption * 25);
            }

            // In networked or async games, a human offering player is marked as having offered
            // this turn. Only a positive delta, meaning an offer, is stored as rice promised for
            // the alliance.
            if (World.Instance.IsNetGame || ScreenPlayLevel.IsAsyncGame)
            {
                if (m_offeringPlayer is UnitOwner_Player)
                {
                    (m_offeringPlayer as UnitOwner_Player).OfferedAllianceThisTurn = true;
                    if (nRiceDelta > 0)
                    {
                        m_offeringPlayer.RicePromisedForAlliance = nRiceDelta;
                    }
                }
            }

            // Async games record the packet in the turn log. Otherwise a remote accepting player
            // in a net game receives the packet over the network, and any other accepting player
            // gets a local DialogAllianceAccept right away.
            if (ScreenPlayLevel.IsAsyncGame)
            {
                AsyncTurnLog.Instance.RecordPacket(NetPkt_AllianceOffer.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer, nRiceDelta), true);
            }
            else
            {
                if ((World.Instance.IsNetGame) && (m_acceptingPlayer.IsRemote))
                {
                    World.Instance.NetGameManager.SendMachines(NetPkt_AllianceOffer.CreatePacket(m_offeringPlayer.TBSPlayer, m_acceptingPlayer.TBSPlayer, nRiceDelta));
                }
                else
                {
                    World.Instance.GameManager.AddDialog(DialogAllianceAccept.Create(m_offeringPlayer, m_acceptingPlayer, nRiceDelta));
                }
            }
        }

        /// <summary>
        /// Picking a demand amount resets the offer selector to "no rice", so normally at most one
        /// of the two rows is non-zero.
        /// </summary>
        private void OnDemandRice(object sender, UICancelEventArgs e)
        {
            if (!m_bResettingRice)
            {
                m_bResettingRice = true;
                m_offerRice.SelectedOption = 0;
                m_bResettingRice = false;
            }
        }

        /// <summary>
        /// The mirror of OnDemandRice: picking an offer amount resets the demand selector to "no
        /// rice".
        /// </summary>
        private void OnOfferRice(object sender, UICancelEventArgs e)
        {
            if (!m_bResettingRice)
            {
                m_bResettingRice = true;
                m_demandRice.SelectedOption = 0;
                m_bResettingRice = false;
            }
        }

        /// <summary>
        /// Moves the selection and restyles all four controls to match. Only the selected selector
        /// gets the bounce curves, the highlight colour and focus. On the confirm row, neither
        /// selector has focus and the buttons follow m_highlightState.
        /// </summary>
        private void SetSelection(Selection selType)
        {
            m_selection = selType;
            if (m_selection == Selection.DemandRice)
            {
                m_cancelLabel.Bounce = false;
                m_confirmLabel.Bounce = false;
                m_demandRice.HighlightText_BounceCurveX = HighlightText_BounceCurveX;
                m_demandRice.HighlightText_BounceCurveY = HighlightText_BounceCurveY;
                m_offerRice.HighlightText_BounceCurveX = null;
                m_offerRice.HighlightText_BounceCurveY = null;

                m_demandRice.Color = TextColor_Highlight;
                m_demandRice.DropShadowColor = DropShadow_Highlight;
                m_offerRice.Color = TextColor_Normal;
                m_offerRice.DropShadowColor = DropShadow_Normal;
                m_confirmLabel.Color = TextColor_Normal;
                m_confirmLabel.DropShadowColor = DropShadow_Normal;
                m_cancelLabel.Color = TextColor_Normal;
                m_confirmLabel.DropShadowColor = DropShadow_Normal;

                m_demandRice.HasFocus = true;
                m_offerRice.HasFocus = false;
            }
            else if (m_selection == Selection.OfferRice)
            {
                m_cancelLabel.Bounce = false;
                m_confirmLabel.Bounce = false;
                m_demandRice.HighlightText_BounceCurveX = null;
                m_demandRice.HighlightText_BounceCurveY = null;
                m_offerRice.HighlightText_BounceCurveX = HighlightText_BounceCurveX;
                m_offerRice.HighlightText_BounceCurveY = HighlightText_BounceCurveY;

                m_demandRice.Color = TextColor_Normal;
                m_demandRice.DropShadowColor = DropShadow_Normal;
                m_offerRice.Color = TextColor_Highlight;
                m_offerRice.DropShadowColor = DropShadow_Highlight;
                m_confirmLabel.Color = TextColor_Normal;
                m_confirmLabel.DropShadowColor = DropShadow_Normal;
                m_cancelLabel.Color = TextColor_Normal;
                m_cancelLabel.DropShadowColor = DropShadow_Normal;

                m_demandRice.HasFocus = false;
                m_offerRice.HasFocus = true;
            }
            else
            {
                m_cancelLabel.Bounce = (m_highlightState == HighlightState.Cancel);
                m_confirmLabel.Bounce = m_highlightState == HighlightState.Confirm;
                m_demandRice.HighlightText_BounceCurveX = null;
                m_demandRice.HighlightText_BounceCurveY = null;
                m_offerRice.HighlightText_BounceCurveX = null;
                m_offerRice.HighlightText_BounceCurveY = null;
                m_demandRice.Color = TextColor_Normal;
                m_demandRice.DropShadowColor = DropShadow_Normal;
                m_offerRice.Color = TextColor_Normal;
                m_offerRice.DropShadowColor = DropShadow_Normal;
                // Buttons are highlighted only when m_bDisplayButtons is false, which matches the
                // condition under which Update allows left and right switching.
                m_confirmLabel.Color = ((m_highlightState == HighlightState.Confirm) && (!m_bDisplayButtons)) ? TextColor_Highlight : TextColor_Normal;
                m_confirmLabel.DropShadowColor = ((m_highlightState == HighlightState.Confirm) && (!m_bDisplayButtons)) ? DropShadow_Highlight : DropShadow_Normal;
                m_cancelLabel.Color = ((m_highlightState == HighlightState.Cancel) && (!m_bDisplayButtons)) ? TextColor_Highlight : TextColor_Normal;
                m_cancelLabel.DropShadowColor = ((m_highlightState == HighlightState.Cancel) && (!m_bDisplayButtons)) ? DropShadow_Highlight : DropShadow_Normal;
                m_demandRice.HasFocus = false;
                m_offerRice.HasFocus = false;
            }
        }

        /// <summary>
        /// If the pointer is still over the currently selected element, allowing a 5-unit margin,
        /// the method returns true at once. Moving within that element therefore neither replays
        /// the highlight sound nor restyles anything.
        /// </summary>
        public override bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            if (m_selection == Selection.DemandRice)
            {
                BoundingBox2D boundingBox = m_demandRice.ResolutionAdjustedScreenBoundingBox;
                if (boundingBox.Contains(screenCoordinates, 5f))
                {
                    return true;
                }
            }
            else if (m_selection == Selection.OfferRice)
            {
                BoundingBox2D boundingBox = m_offerRice.ResolutionAdjustedScreenBoundingBox;
                if (boundingBox.Contains(screenCoordinates, 5f))
                {
                    return true;
                }
            }
            else
            {
                if (m_highlightState == HighlightState.Confirm)
                {
                    BoundingBox2D boundingBox = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
                    if (boundingBox.Contains(screenCoordinates, 5f))
                    {
                        return true;
                    }
                }
                else if (m_highlightState == HighlightState.Cancel)
                {
                    BoundingBox2D boundingBox = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
                    if (boundingBox.Contains(screenCoordinates, 5f))
                    {
                        return true;
                    }
                }
            }

            // The buttons are hit-tested without the margin, while the selectors below use the
            // 5-unit margin. A hit on a button sets the matching highlight, plays the sound and
            // moves the selection to the confirm row.
            BoundingBox2D confirmBoundingBox = m_confirmLabel.ResolutionAdjustedScreenBoundingBox;
            if (confirmBoundingBox.Contains(screenCoordinates))
            {
                m_highlightState = HighlightState.Confirm;
                // A hit button bounces only while AllowDirectionalInput is true.
                m_confirmLabel.Bounce = AllowDirectionalInput;
                m_cancelLabel.Bounce = false;
                PlaySound_Highlight();
                SetSelection(Selection.Confirm);
                return true;
            }

            BoundingBox2D cancelBoundingBox = m_cancelLabel.ResolutionAdjustedScreenBoundingBox;
            if (cancelBoundingBox.Contains(screenCoordinates))
            {
                m_highlightState = HighlightState.Cancel;
                m_confirmLabel.Bounce = false;
                m_cancelLabel.Bounce = AllowDirectionalInput;
                PlaySound_Highlight();
                SetSelection(Selection.Confirm);
                return true;
            }

            BoundingBox2D offerBoundingBox = m_offerRice.ResolutionAdjustedScreenBoundingBox;
            if (offerBoundingBox.Contains(screenCoordinates, 5f))
            {
                // Moving onto a selector clears the button highlight to None, so neither button
                // stays highlighted.
                m_highlightState = HighlightState.None;
                PlaySound_Highlight();
                SetSelection(Selection.OfferRice);
                return true;
            }

            BoundingBox2D demandBoundingBox = m_demandRice.ResolutionAdjustedScreenBoundingBox;
            if (demandBoundingBox.Contains(screenCoordinates, 5f))
            {
                m_highlightState = HighlightState.None;
                PlaySound_Highlight();
                SetSelection(Selection.DemandRice);
                return true;
            }
            
            // If nothing in this dialog is under the pointer, the base dialog handles the event.
            return base.MouseMotionEvent(screenCoordinates);
        }

        /// <summary>
        /// A touch down is treated as hover, so it selects whatever is under the finger.
        /// </summary>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }
        /// <summary>
        /// A dragging finger moves the selection the same way a moving mouse does.
        /// </summary>
        public override bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return MouseMotionEvent(screenCoordinates);
        }
        /// <summary>
        /// Lifting the finger is passed on as a left mouse press at the same point, so a tap acts
        /// as a click on what the hover selected.
        /// </summary>
        public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            return MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
        }
    }
}
