/*
 * Shows a "turn complete" label with a loading spinner over a dimmed screen, then waits on
 * AsyncTurnLog's send state before closing. Update keeps the message up for at least TIMEOUT
 * seconds. Once the send state is Success or one of the two failures, it swaps the text, hides the
 * spinner and moves to Finished. After another TIMEOUT seconds it marks itself done, queuing a
 * DialogAsyncConnectTurnRetry on a connectivity failure. Stop restores the player scroll and,
 * unless the game is ending, clears the fade and either broadcasts a return to the async game list
 * or resets the send state. Create hands out one shared instance, setting the controller and the
 * game-ending flag before each show.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using AngelXNA.Messaging;

namespace TBS
{
    /// <summary>
    /// Asynchronous Game - During a human's turn. Don't continue until a go-ahead from the server
    /// </summary>
    public class DialogAsyncTurnComplete : Dialog
    {
        //Display TurnComplete
        //Then updates based on what's happening in AsyncTurnLog (SendingTurn and other stuff)
        //Then goes back to the list.

        private const float TIMEOUT = 2f;
        /// <summary>
        /// Two phases driven by Update; m_timer is reset on entering each one, so TIMEOUT is
        /// measured per phase.
        /// </summary>
        private enum State
        {
            DisplayTurnComplete,
            Finished
        }

        /// <summary>
        /// Create reconfigures this same object on every call, so fields carry over between shows
        /// until Start resets them.
        /// </summary>
        private static DialogAsyncTurnComplete s_instance;
        private UILabel m_label;
        /// <summary>
        /// Seconds accumulated since Start, or since the switch to Finished.
        /// </summary>
        private float m_timer;
        private bool m_bDone;
        /// <summary>
        /// Set by Create; when true, Stop leaves the fade in place and skips all the turn-log
        /// follow-up.
        /// </summary>
        private bool m_bGameEnding;
        private State m_state;
        /// <summary>
        /// Built once and shared; Stop broadcasts it when a turn still needs sending.
        /// </summary>
        private static Message s_returnToAsyncListMsg = new Message("AsyncGameList");

        private UISpriteWidget m_loadingAnim;


        public static DialogAsyncTurnComplete Create(bool bGameEnding)
        {
            if (s_instance == null)
            {
                s_instance = new DialogAsyncTurnComplete();
            }

            // The first controller is used whatever player finished the turn.
            s_instance.PlayerIndex = Screen.GetFirstController(); 	  // for back button and other signalling
            s_instance.m_bGameEnding = bGameEnding;
            return s_instance;
        }

        /// <summary>
        /// Widgets are built once here, then added to and removed from the World in Start and Stop;
        /// the spinner stays hidden until Start.
        /// </summary>
        protected DialogAsyncTurnComplete()
        {
            m_label = new UILabel();
            m_label.HorizontalAlignment = TextActor.Alignment.Center;
            m_label.FontName = "RoundTitlePlayer";
            m_label.HorizontalAlignment = TextActor.Alignment.Center;
            m_label.VerticalAlignment = UILabel.VerticalAlignmentType.Center;
            m_label.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_label.AddText(Properties.AllResources.DLG_ASYNC_TURNCOMPLETE);
            m_label.DropShadowColor = Color.Black;

            m_loadingAnim = new UISpriteWidget();
            m_loadingAnim.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_loadingAnim.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_loadingAnim.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.None;
            // Resolution adjustment is off for both position and size, and the size is fixed at 24
            // by 24.
            m_loadingAnim.LoadASEFile("Anims\\UI\\loading.ase", true);
            m_loadingAnim.ScreenSize = new Vector2(24, 24);
            m_loadingAnim.Visible = false;
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override void Start()
        {
            // Stop turns the scroll back on, whatever the outcome.
            PlayerScroll.Instance.Enabled = false;
            PlayerScroll.Instance.Visible = false;

            m_timer = 0;
            m_bDone = false;
            m_state = State.DisplayTurnComplete;

            ScreenPlayLevel.Fade(Color.Black, new Color(0, 0, 0, 96), -1f, false);

            m_loadingAnim.Visible = true;
            m_loadingAnim.PlayAnimNoBlend(0, true);


            // Update may have replaced the text on an earlier show, so it is rebuilt here.
            // CalcDisplay must run before the size is read so the spinner is placed from the
            // current text. Example: with an adjusted label height of 60, the label sits at Y -40
            // and the spinner at 60/2 + 40 = 70.
            m_label.Clear();
            m_label.ClientPosition = new Vector2(0, -40);
            m_label.AddText(Properties.AllResources.DLG_ASYNC_TURNCOMPLETE);
            m_label.CalcDisplay();
            m_loadingAnim.ClientPosition = new Vector2(0, ( m_label.ResolutionAdjustedScreenSize.Y / 2 ) + 40);


            World.Instance.Add(m_label, "UI");
            World.Instance.Add(m_loadingAnim, "UI");
        }

        public override void Stop()
        {
            PlayerScroll.Instance.Enabled = true;
            PlayerScroll.Instance.Visible = true;

            if (!m_bGameEnding)
            {
                ScreenPlayLevel.StopFade();

                // On a connectivity failure nothing happens here, because Update has already
                // queued the retry dialog.
                if (AsyncTurnLog.Instance.SendingTurn != AsyncTurnLog.SendTurnState.Failure_Connectivity)
                {
                    // A pending turn sends the player back to the async list; otherwise the send
                    // state is reset for the next turn.
                    if (AsyncTurnLog.Instance.NeedsTurnSend)
                    {
                        Switchboard.Instance.Broadcast(s_returnToAsyncListMsg);
                    }
                    else
                    {
                        AsyncTurnLog.Instance.SendTurnStateReset();
                    }
                }
            }
            World.Instance.Remove(m_label);
            World.Instance.Remove(m_loadingAnim);

            
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;
            
            if (m_state == State.DisplayTurnComplete)
            {
                // Even a send that finished early keeps the message up for TIMEOUT seconds. Any
                // other state, such as one still in progress, keeps this phase and the spinner
                // running with no limit.
                if (m_timer > TIMEOUT)
                {
                    if (AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Success)
                    {
                        m_loadingAnim.Visible = false;
                        m_label.Clear();
                        m_label.AddText(Properties.AllResources.DLG_ASYNC_DATASENT);

                        m_state = State.Finished;
                        m_timer = 0;
                    }
                    else if (AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Failure_Connectivity
                            || AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Failure_OutOfSync)
                    {
                        m_loadingAnim.Visible = false;
                        m_label.Clear();
                        m_label.AddText(Properties.AllResources.DLG_ASYNC_SENDFAILED);

                        m_state = State.Finished;
                        m_timer = 0;
                    }
                }
            }

            else if (m_state == State.Finished)
            {
                // The result text stays for another TIMEOUT seconds before the dialog closes.
                if (m_timer > TIMEOUT)
                {
                    // The retry dialog is queued before m_bDone is set, and Stop then sees the
                    // same failure and skips the list broadcast.
                    if (AsyncTurnLog.Instance.SendingTurn == AsyncTurnLog.SendTurnState.Failure_Connectivity)
                    {
                        World.Instance.GameManager.AddDialog(new DialogAsyncConnectTurnRetry());
                    }

                    m_bDone = true;
                }
            }
        }

    }
}
