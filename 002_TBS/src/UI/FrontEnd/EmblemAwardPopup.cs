/*
 * Runs a timed reveal of earned emblems, one at a time, over the UI layer. Start builds one hidden
 * EmblemIcon per earned id, SetupRenderQueue places and adds the widgets to the world, and
 * StartPopup opens a round in which the choice icons scroll for up to ten seconds. StepForward,
 * reached when the timer runs out or on OnAccept, plays a pointing animation, and
 * UpdateAwardingEmblem reveals the current emblem shortly before that animation ends. OnAccept
 * then moves to the next round or closes. UpdatePopup, called each frame, drives this through
 * m_curState and a 1-based counter into the reward list, which the methods share.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using TBS.UI.Util;

namespace TBS.UI.FrontEnd
{
    /// <summary>
    /// Holds the widgets and the per-batch state for one emblem reveal sequence; widgets are built
    /// once in the constructor and reused for later batches.
    /// </summary>
    public class EmblemAwardPopup
    {
        /// <summary>
        /// Per-round progression: Spinning goes to AwardingEmblem (StepForward), then to
        /// AwardingEmblemWaiting (reveal), and either back to Spinning for the next emblem or on to
        /// Finished.
        /// </summary>
        public enum EmblemAwardStates
        {
            EmblemPopupSpinning,
            AwardingEmblem,
            AwardingEmblemWaiting,
            Finished
        }

        private const int STAT_TOTAL_SUM_BAR_SIZE_X = 128;
        private const int STAT_TOTAL_SUM_BAR_SIZE_Y = 4;
        private const string TOTAL_SUM_BAR_PATH = "UI\\Experience\\TotalSumBar";
        private const string POPUP_BACKGROUND_PATH = "UI\\pause_menu";
        private const int POPUP_BACKGROUND_SIZE_X = 620;
        private const int POPUP_BACKGROUND_SIZE_Y = 510;
        private const int POPUP_BACKGROUND_POS_Y = 65;
        private const string POPUP_TITLE_FONT = "IGMenuTitle";
        private const int POPUP_TITLE_Y = 138;
        private const string EMBLEM_POPUP_MASK_PATH = "UI\\Experience\\EmblemPopupMask";
        private const int EMBLEM_CHOICES_COUNT = 4;
        private const int EMBLEM_CHOICE_POS_X = 705;
        private const int EMBLEM_CHOICE_POS_Y_START = 75;
        private const int EMBLEM_CHOICE_Y_STEP = 100;
        private const int EMBLEM_CHOICE_BAR_POS_X = 680;
        private const int EMBLEM_CHOICE_POS_Y_END = 482;
        private const string EMBLEM_CHOICE_PATH = "UI\\Experience\\EmblemBack";
        private const int EMBLEM_CHOICE_SIZE = 90;
        private const int EMBLEM_SKELLY_POS_X = 632;
        private const int EMBLEM_SKELLY_POS_Y = 335;
        private const float EMBLEM_SKELLY_SIZE_X = 28.444445f;
        private const float EMBLEM_SKELLY_SIZE_Y = 28.444445f;
        private const string EMBLEM_SKELLY_PATH = "Anims\\UI\\skulldrop.ase";
        private const string SKELLY_IDLE_PATH = "point_idling";
        private const int SKELLY_POINT_ANIM_COUNT = 5;
        private const string SKELLY_POINT_ANIM_PREPEND = "point_";
        /// <summary>
        /// Pixels per second that the choice icons move down while spinning or awarding.
        /// </summary>
        private const float EMBLEM_CHOICE_SCROLL_SPEED = 500.0f;
        /// <summary>
        /// Seconds before the end of the pointing animation at which the emblem is revealed.
        /// </summary>
        private const float EMBLEM_ANIM_POINT_OFFSET_FROM_END = 0.5f;
        private const float EMBLEM_SIZE = 196f;
        private const int EMBLEM_POS_X = 748;
        private const int EMBLEM_POS_Y = 320;
        private const int EMBLEM_REWARD_TEXT_POS_X = 420;
        private const int EMBLEM_REWARD_TEXT_POS_Y = 415;
        private const int EMBLEM_REWARD_TEXT_LINE_SPACE = -5;
        /// <summary>
        /// Seconds a round spins before StepForward is called without input.
        /// </summary>
        private const float EMBLEM_SPINNER_DURATION = 10.0f;
        private const string STAT_FONT = "CustardTiny";
        private const string STAT_FONT_SMALL = "CustardSmall";
        private const string POPUP_OPEN_SOUND = "UI_Dialog_Enter";
        private const string EMBLEM_GET_SOUND = "UI_RankingAppear";
        private const string EMBLEM_SPINNER_SOUND = "UI_RankingSpinner";

        private EmblemAwardStates m_curState;

        protected UILabel m_popupTitle;
        protected UIWidget m_popupBackground;
        protected UIWidget m_emblemPopupMask;
        protected UISpriteWidget m_emblemSkelly;
        protected AnimStateMachine m_emblemSkellySM;
        protected UIWidget m_emblemBarTop;
        protected UIWidget m_emblemBarBottom;
        protected UILabel m_emblemRewardText;

        /// <summary>
        /// The caller's list reference is stored as is, so ResetVariables clearing it also empties
        /// the list the caller passed in.
        /// </summary>
        protected List<int> m_emblemsEarned = new List<int>();
        /// <summary>
        /// Index k holds the icon revealed in round k+1; filled by SetupEmblemRewards and cleared
        /// by FinishPopup.
        /// </summary>
        protected List<EmblemIcon> m_emblemRewards = new List<EmblemIcon>();
        protected List<UIWidget> m_emblemChoices = new List<UIWidget>();
        /// <summary>
        /// Number of rounds stepped so far; once StepForward has run it is the 1-based index of the
        /// current emblem, so rewards[counter - 1] is the one being shown. FinishPopup does not
        /// reset it.
        /// </summary>
        protected int m_emblemAwardedCounter;
        /// <summary>
        /// Re-armed to the spinner duration by each StartPopup; it keeps falling during awarding,
        /// but only the Spinning state acts on it.
        /// </summary>
        protected float m_spinnerCountdown = -1.0f;
        protected float m_awardingAnimFinishedDuration; // count down to 0 after a point animation

        /// <summary>
        /// Builds every widget hidden; nothing is added to the world until SetupRenderQueue.
        /// </summary>
        public EmblemAwardPopup()
        {
            CreatePopup();
            CreateEmblemPopup();
            CreateEmblemRewards();
        }

        public bool IsFinishedAwarding()
        {
            return m_curState == EmblemAwardStates.Finished;
        }

        /// <summary>
        /// Must run before StartPopup, since StartPopup ends at once when no reward icons exist.
        /// Re-hides widgets left over from an earlier batch before building this batch's icons.
        /// </summary>
        public virtual void Start(List<int> emblemsEarned)
        {
            m_emblemsEarned = emblemsEarned;

            SetupPopup();
            SetupEmblemPopup();
            SetupEmblemRewards();
        }

        private void CreatePopup()
        {
            // Pause Menu background sprite widget.
            m_popupBackground = new UIWidget();
            m_popupBackground.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_popupBackground.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_popupBackground.SetSprite(POPUP_BACKGROUND_PATH);
            m_popupBackground.ScreenSize = new Vector2(POPUP_BACKGROUND_SIZE_X, POPUP_BACKGROUND_SIZE_Y);
            m_popupBackground.Enabled = false;
            m_popupBackground.Visible = false;

            // Pause Menu title.
            m_popupTitle = new UILabel();
            m_popupTitle.FontName = POPUP_TITLE_FONT;
            m_popupTitle.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_popupTitle.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_popupTitle.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            // The base-resolution Y is turned into an offset from the screen middle because the
            // label is docked MiddleCenter.
            m_popupTitle.ClientPosition = new Vector2(0, POPUP_TITLE_Y - (UIWidget.BaseWindowHeight / 2));
            m_popupTitle.HorizontalAlignment = TextActor.Alignment.Center;
            m_popupTitle.Color = Color.Black;
            m_popupTitle.AddText(TBS.Properties.AllResources.DLG_LEVEL_UP);
            m_popupTitle.Enabled = false;
            m_popupTitle.Visible = false;
        }

        /// <summary>
        /// Builds the mask, the scrolling choice icons, the two divider bars and the animated
        /// figure with its idle and pointing states.
        /// </summary>
        private void CreateEmblemPopup()
        {
            m_emblemPopupMask = new UIWidget();
            m_emblemPopupMask.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_emblemPopupMask.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_emblemPopupMask.ScreenSize = new Vector2(POPUP_BACKGROUND_SIZE_X, POPUP_BACKGROUND_SIZE_Y);
            m_emblemPopupMask.SetSprite(EMBLEM_POPUP_MASK_PATH);
            m_emblemPopupMask.Enabled = false;
            m_emblemPopupMask.Visible = false;

            for (int i = 0; i < EMBLEM_CHOICES_COUNT; ++i)
            {
                UIWidget icon = new UIWidget();
                icon.ClientDock = UIWidget.ClientDockType.MiddleCenter;
                icon.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
                // Converts top-left base-resolution coordinates into offsets from the centre dock;
                // for example, icon i = 2 sits at base Y 75 + 200 = 275.
                icon.ClientPosition = new Vector2(EMBLEM_CHOICE_POS_X - (UIWidget.BaseWindowWidth / 2),
                                                    EMBLEM_CHOICE_POS_Y_START + (i*EMBLEM_CHOICE_Y_STEP) - (UIWidget.BaseWindowHeight / 2));
                icon.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
                icon.SetSprite(EMBLEM_CHOICE_PATH);
                icon.ScreenSize = new Vector2(EMBLEM_CHOICE_SIZE, EMBLEM_CHOICE_SIZE);
                icon.Enabled = false;
                icon.Visible = false;
                m_emblemChoices.Add(icon);
            }

            m_emblemBarTop = new UIWidget();
            m_emblemBarTop.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_emblemBarTop.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_emblemBarTop.SetSprite(TOTAL_SUM_BAR_PATH);
            m_emblemBarTop.Enabled = false;
            m_emblemBarTop.Visible = false;

            m_emblemBarBottom = new UIWidget();
            m_emblemBarBottom.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.None;
            m_emblemBarBottom.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_emblemBarBottom.SetSprite(TOTAL_SUM_BAR_PATH);
            m_emblemBarBottom.Enabled = false;
            m_emblemBarBottom.Visible = false;

            m_emblemSkelly = new UISpriteWidget();
            m_emblemSkelly.LoadASEFile(EMBLEM_SKELLY_PATH, true);
            m_emblemSkelly.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_emblemSkelly.ScreenPosition = new Vector2(EMBLEM_SKELLY_POS_X, EMBLEM_SKELLY_POS_Y);
            m_emblemSkelly.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            m_emblemSkelly.ScreenSize = new Vector2(EMBLEM_SKELLY_SIZE_X, EMBLEM_SKELLY_SIZE_Y);
            m_emblemSkelly.Enabled = false;
            m_emblemSkelly.Visible = false;

            // States are registered by name, "idle" and "point1" to "point5"; StepForward and
            // StartPopup look them up by these exact strings.
            m_emblemSkellySM = new AnimStateMachine();
            m_emblemSkellySM.Owner = m_emblemSkelly;
            m_emblemSkellySM.Sprite = m_emblemSkelly.SpriteObject;

            AnimState_Idle idleState = new AnimState_Idle(SKELLY_IDLE_PATH);
            m_emblemSkellySM.AddState("idle", idleState);

            // Registers five states, "point1" to "point5", each playing the matching "point_N"
            // animation from the loaded file.
            for (int i = 0; i < SKELLY_POINT_ANIM_COUNT; ++i)
            {
                AnimState_PlayCustom pointState = new AnimState_PlayCustom(SKELLY_POINT_ANIM_PREPEND + (i + 1).ToString());
                m_emblemSkellySM.AddState("point" + (i + 1).ToString(), pointState);
            }
        }

        /// <summary>
        /// Re-hides the background and title so a reused popup starts out closed.
        /// </summary>
        private void SetupPopup()
        {
            m_popupBackground.Enabled = false;
            m_popupBackground.Visible = false;
            m_popupTitle.Enabled = false;
            m_popupTitle.Visible = false;
        }

        private void SetupEmblemPopup()
        {
            m_emblemPopupMask.Enabled = false;
            m_emblemPopupMask.Visible = false;
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                m_emblemChoices[i].Enabled = false;
                m_emblemChoices[i].Visible = false;
            }
            m_emblemBarTop.Enabled = false;
            m_emblemBarTop.Visible = false;
            m_emblemBarBottom.Enabled = false;
            m_emblemBarBottom.Visible = false;
            m_emblemSkelly.Enabled = false;
            m_emblemSkelly.Visible = false;
        }

        private void CreateEmblemRewards()
        {
            m_emblemRewardText = new UILabel();
            m_emblemRewardText.FontName = STAT_FONT;
            m_emblemRewardText.ClientDock = UIWidget.ClientDockType.MiddleCenter;
            m_emblemRewardText.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByXY;
            m_emblemRewardText.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            m_emblemRewardText.ClientPosition = new Vector2(EMBLEM_REWARD_TEXT_POS_X - (UIWidget.BaseWindowWidth / 2),
                                                            EMBLEM_REWARD_TEXT_POS_Y - (UIWidget.BaseWindowHeight / 2));
            m_emblemRewardText.HorizontalAlignment = TextActor.Alignment.Left;
            m_emblemRewardText.Color = Color.Black;
            m_emblemRewardText.LineSpacing = EMBLEM_REWARD_TEXT_LINE_SPACE;
        }

        /// <summary>
        /// Icons are appended rather than replacing earlier ones, so the list holds only this batch
        /// if FinishPopup cleared it after the previous one.
        /// </summary>
        private void SetupEmblemRewards()
        {
            for (int i = 0; i < m_emblemsEarned.Count; ++i)
            {
                // Each earned id becomes a Normal-rank icon placed at the reveal spot and kept
                // hidden until its round is revealed.
                EmblemIcon icon = new EmblemIcon((uint)m_emblemsEarned[i], EmblemUtility.RankType.Normal, false, false);
                icon.SetScreenSize(new Vector2(EMBLEM_SIZE, EMBLEM_SIZE));
                icon.SetScreenPosition(new Vector2(EMBLEM_POS_X, EMBLEM_POS_Y));
                icon.SetVisible(false);
                m_emblemRewards.Add(icon);
                icon.Start("UI");
            }

            m_emblemRewardText.Enabled = false;
            m_emblemRewardText.Visible = false;
        }

        /// <summary>
        /// Positions are computed from the current camera window, so call this after the window
        /// size is known; it also puts the widgets into the world's "UI" layer.
        /// </summary>
        public void SetupRenderQueue()
        {
            // Ratio of the real window height to the base height; for example, a window twice the
            // base height gives 2, so the popup becomes 1240 wide, centred, with its top at 130.
            float screenScalar = ((float)World.Instance.Camera.WindowHeight / ((float)UIWidget.BaseWindowHeight));

            m_popupBackground.ScreenPosition = new Vector2((World.Instance.Camera.WindowWidth / 2) - ((POPUP_BACKGROUND_SIZE_X * screenScalar) / 2.0f),
                                       POPUP_BACKGROUND_POS_Y * screenScalar);
            m_emblemPopupMask.ScreenPosition = new Vector2((World.Instance.Camera.WindowWidth / 2) - ((POPUP_BACKGROUND_SIZE_X * screenScalar) / 2.0f),
                                       POPUP_BACKGROUND_POS_Y * screenScalar);
            // Bars are placed right of centre and 145 and 370 scaled units below the mask's
            // adjusted top, so the mask must be positioned first.
            m_emblemBarTop.ScreenPosition = new Vector2((World.Instance.Camera.WindowWidth / 2) + (35 * screenScalar),
                                                        m_emblemPopupMask.ResolutionAdjustedScreenPosition.Y + (145 * screenScalar));
            m_emblemBarTop.ScreenSize = new Vector2(STAT_TOTAL_SUM_BAR_SIZE_X, STAT_TOTAL_SUM_BAR_SIZE_Y);
            m_emblemBarBottom.ScreenPosition = new Vector2((World.Instance.Camera.WindowWidth / 2) + (35 * screenScalar),
                                                            m_emblemPopupMask.ResolutionAdjustedScreenPosition.Y + (370 * screenScalar));
            m_emblemBarBottom.ScreenSize = new Vector2(STAT_TOTAL_SUM_BAR_SIZE_X, STAT_TOTAL_SUM_BAR_SIZE_Y);

            // The choice icons are added after the background and before the mask, the title and
            // the figure.
            World.Instance.Add(m_popupBackground, "UI");
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                World.Instance.Add(m_emblemChoices[i], "UI");
            }
            World.Instance.Add(m_emblemPopupMask, "UI");
            World.Instance.Add(m_popupTitle, "UI");
            World.Instance.Add(m_emblemSkelly, "UI");
            World.Instance.Add(m_emblemRewardText, "UI");
            World.Instance.Add(m_emblemBarTop, "UI");
            World.Instance.Add(m_emblemBarBottom, "UI");
        }

        /// <summary>
        /// Removes the widgets from the world and stops the reward icons; the icons are stopped
        /// only if their list has not yet been cleared by FinishPopup.
        /// </summary>
        public void ClearFromRenderQueue()
        {
            World.Instance.Remove(m_popupBackground);
            World.Instance.Remove(m_popupTitle);
            World.Instance.Remove(m_emblemPopupMask);
            World.Instance.Remove(m_emblemBarTop);
            World.Instance.Remove(m_emblemBarBottom);
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                World.Instance.Remove(m_emblemChoices[i]);
            }
            for (int i = 0; i < m_emblemRewards.Count; ++i)
            {
                m_emblemRewards[i].Stop();
            }
            World.Instance.Remove(m_emblemSkelly);
            World.Instance.Remove(m_emblemRewardText);
        }

        /// <summary>
        /// Opens one round. Pass true for the first round of a batch; later rounds, called from
        /// FinishAwardingEmblem, leave the counter as it is so it keeps indexing the rewards.
        /// </summary>
        public void StartPopup(bool resetEmblemAwardedCounter = false)
        {
            // State and timer are set before the empty check, so an empty batch still passes
            // through Spinning straight to Finished.
            m_curState = EmblemAwardStates.EmblemPopupSpinning;
            m_spinnerCountdown = EMBLEM_SPINNER_DURATION;

            if (m_emblemRewards.Count < 1)
            {
                FinishPopup();
                return;
            }

            // The spinner sound starts after the empty check, so it only plays when there is an
            // emblem to reveal. It is stopped by name and owner in UpdateAwardingEmblem.
            World.Instance.SoundManager.PlayInGameSound(EMBLEM_SPINNER_SOUND, this);

            m_popupBackground.Enabled = true;
            m_popupBackground.Visible = true;
            m_popupTitle.Enabled = true;
            m_popupTitle.Visible = true;
            m_emblemPopupMask.Enabled = true;
            m_emblemPopupMask.Visible = true;
            m_emblemBarTop.Enabled = true;
            m_emblemBarTop.Visible = true;
            m_emblemBarBottom.Enabled = true;
            m_emblemBarBottom.Visible = true;
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                m_emblemChoices[i].Enabled = true;
                m_emblemChoices[i].Visible = true;
            }
            m_emblemSkelly.Enabled = true;
            m_emblemSkelly.Visible = true;
            m_emblemSkellySM.GoToState("idle", true);

            if (POPUP_OPEN_SOUND.Length > 0)
            {
                World.Instance.SoundManager.PlayInGameSound(POPUP_OPEN_SOUND);
            }

            // The title shows counter + 1, the emblem about to be revealed; for example, with 3
            // rewards and counter 1 it reads "2/3".
            if (resetEmblemAwardedCounter)
            {
                m_emblemAwardedCounter = 0;
            }
            AppendEmblemCountToTitle(m_emblemAwardedCounter + 1);
        }

        /// <summary>
        /// Writes "&lt;title&gt; n/total" into the title's first text line; the rare subclass
        /// overrides this to use its own title.
        /// </summary>
        virtual protected void AppendEmblemCountToTitle(int numerator)
        {
            m_popupTitle.ReplaceFirstText(TBS.Properties.AllResources.DLG_GET_EMBLEM + " " + numerator.ToString() + "/" + m_emblemRewards.Count.ToString());
        }

        /// <summary>
        /// Returns FinalWait once finished and EmblemPopup otherwise, so the caller keeps the
        /// dialog on this step. The AwardingEmblemWaiting state does no work here and waits for
        /// OnAccept.
        /// </summary>
        public DialogGameStats.States UpdatePopup(float dt)
        {
            DebugDraw();

            switch (m_curState)
            {
                case EmblemAwardStates.Finished:
                    return DialogGameStats.States.FinalWait;

                case EmblemAwardStates.EmblemPopupSpinning:
                    UpdatePopupSpinning(dt);
                    break;

                case EmblemAwardStates.AwardingEmblem:
                    UpdateAwardingEmblem(dt);
                    break;
            }

            return DialogGameStats.States.EmblemPopup;
        }

        /// <summary>
        /// Also used during awarding so the icons keep moving behind the figure; only the Spinning
        /// state lets the timer call StepForward.
        /// </summary>
        public void UpdatePopupSpinning(float dt)
        {
            m_spinnerCountdown -= dt;
            if (m_spinnerCountdown < 0
                && m_curState == EmblemAwardStates.EmblemPopupSpinning)
            {
                StepForward();
            }

            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                // Moves each icon down by dt times 500 and wraps anything past 482 back toward 75,
                // carrying the overshoot; for example, Y 480 with dt 0.016 gives 488, which wraps
                // to 75 + 6 = 81.
                float temp = m_emblemChoices[i].ScreenPosition.Y + (dt * EMBLEM_CHOICE_SCROLL_SPEED);
                if (temp > EMBLEM_CHOICE_POS_Y_END)
                {
                    temp = EMBLEM_CHOICE_POS_Y_START + (temp - EMBLEM_CHOICE_POS_Y_END);
                }   
                m_emblemChoices[i].ScreenPosition = new Vector2(m_emblemChoices[i].ScreenPosition.X,
                                                                temp );
            }
        }

        /// <summary>
        /// Moves the round into awarding, counts the emblem and starts a pointing animation whose
        /// length sets the reveal time.
        /// </summary>
        public void StepForward()
        {
            m_curState = EmblemAwardStates.AwardingEmblem;
            m_emblemAwardedCounter++;

            AppendEmblemCountToTitle(m_emblemAwardedCounter);

            // The last emblem of the batch always uses "point5"; other rounds cycle through the
            // five states.
            if (m_emblemAwardedCounter == m_emblemsEarned.Count)
            {
                m_emblemSkellySM.GoToState("point" + SKELLY_POINT_ANIM_COUNT.ToString());
                // The reveal waits until 0.5 s before the end of the animation; for example, a 2.0
                // s animation gives a 1.5 s countdown.
                m_awardingAnimFinishedDuration = m_emblemSkellySM.GetState("point" + SKELLY_POINT_ANIM_COUNT.ToString()).GetDuration() - EMBLEM_ANIM_POINT_OFFSET_FROM_END;
            }
            else
            {
                // Maps the counter onto 1 to 5, with multiples of five going to 5; for example,
                // counter 7 gives "point2" and counter 10 gives "point5".
                string state = (m_emblemAwardedCounter % SKELLY_POINT_ANIM_COUNT == 0)
                                    ? SKELLY_POINT_ANIM_COUNT.ToString()
                                    : (m_emblemAwardedCounter % SKELLY_POINT_ANIM_COUNT).ToString();

                m_emblemSkellySM.GoToState("point" + state);
                m_awardingAnimFinishedDuration = m_emblemSkellySM.GetState("point" + state).GetDuration() - EMBLEM_ANIM_POINT_OFFSET_FROM_END;
            }
        }

        /// <summary>
        /// Counts down the animation time and, once it runs out, reveals the current emblem a
        /// single time and enters the waiting state.
        /// </summary>
        public void UpdateAwardingEmblem(float dt)
        {
            UpdatePopupSpinning(dt);

            m_awardingAnimFinishedDuration -= dt;
            // Valid only after StepForward has raised the counter to at least 1.
            EmblemIcon curEmblem = m_emblemRewards[m_emblemAwardedCounter - 1];
            // The visibility check lets the reveal run once even if this method is called again
            // for the same emblem.
            if (m_awardingAnimFinishedDuration < 0
                && !curEmblem.GetVisible())
            {
                m_curState = EmblemAwardStates.AwardingEmblemWaiting;

                for (int i = 0; i < m_emblemChoices.Count; ++i)
                {
                    m_emblemChoices[i].Enabled = false;
                    m_emblemChoices[i].Visible = false;
                }

                // Only Visible is cleared on the bars; StartPopup shows them again for the next
                // round.
                m_emblemBarTop.Visible = false;
                m_emblemBarBottom.Visible = false;

                World.Instance.SoundManager.Stop(EMBLEM_SPINNER_SOUND, this);

                curEmblem.SetVisible(true);
                m_emblemRewardText.Clear();
                string text = curEmblem.GetEmblemText(true);
                // special case for custom emblems... some emblem names are too long so this will push out the emblem
                if (curEmblem.GetEmblemNum() == EmblemIcon.SPECIAL_ICON_NUM && text.Length > 30)
                {
                    m_emblemRewardText.FontName = STAT_FONT_SMALL;
                }
                else
                {
                    m_emblemRewardText.FontName = STAT_FONT;
                }

                m_emblemRewardText.AddText(text);
                m_emblemRewardText.Enabled = true;
                m_emblemRewardText.Visible = true;
                
                if (EMBLEM_GET_SOUND.Length > 0)
                {
                    World.Instance.SoundManager.PlayInGameSound(EMBLEM_GET_SOUND);
                }

                // Revealing a VeryRare emblem awards the achievement, once for each such emblem
                // revealed.
                if (m_emblemRewards[m_emblemAwardedCounter - 1].GetRarity() == EmblemIcon.RarityType.VeryRare)
                {
                    AchievementManager.Instance.AwardAchievement(AchievementType.GET_VERY_RARE_EMBLEM);
                }
            }
        }

        /// <summary>
        /// Called from OnAccept while waiting; hides the revealed emblem and its text, then either
        /// opens the next round or closes.
        /// </summary>
        public void FinishAwardingEmblem()
        {
            m_emblemRewards[m_emblemAwardedCounter - 1].SetVisible(false);
            m_emblemRewardText.Enabled = false;
            m_emblemRewardText.Visible = false;

            // For example, with 3 rewards, counters 1 and 2 open another round and counter 3
            // finishes.
            if (m_emblemAwardedCounter < m_emblemRewards.Count)
            {
                StartPopup();
            }
            else
            {
                FinishPopup();
            }
        }

        /// <summary>
        /// Hides the popup chrome and the figure, then clears both lists, so the next batch needs
        /// Start again before StartPopup.
        /// </summary>
        public void FinishPopup()
        {
            m_curState = EmblemAwardStates.Finished;
            m_popupBackground.Enabled = false;
            m_popupBackground.Visible = false;
            m_popupTitle.Enabled = false;
            m_popupTitle.Visible = false;
            m_emblemPopupMask.Enabled = false;
            m_emblemPopupMask.Visible = false;
            m_emblemBarTop.Enabled = false;
            m_emblemBarTop.Visible = false;
            m_emblemBarBottom.Enabled = false;
            m_emblemBarBottom.Visible = false;
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                m_emblemChoices[i].Enabled = false;
                m_emblemChoices[i].Visible = false;
            }
            m_emblemSkelly.Enabled = false;
            m_emblemSkelly.Visible = false;
            ResetVariables();
        }

        /// <summary>
        /// Both lists are emptied. The icons are not stopped here, and the counter is left
        /// unchanged.
        /// </summary>
        private void ResetVariables()
        {
            m_emblemsEarned.Clear();
            m_emblemRewards.Clear();
        }

        /// <summary>
        /// Accept skips the rest of the spin or closes a revealed emblem; input while the reveal
        /// animation plays or after finishing is ignored.
        /// </summary>
        public void OnAccept()
        {
            switch (m_curState)
            {
                case EmblemAwardStates.EmblemPopupSpinning:
                    StepForward();
                    break;

                case EmblemAwardStates.AwardingEmblemWaiting:
                    FinishAwardingEmblem();
                    break;
            }
        }

        /// <summary>
        /// Runs on every UpdatePopup, outlining the background and the figure on the overlay's
        /// Objects channel.
        /// </summary>
        private void DebugDraw()
        {
            Overlay.Instance.DrawBox2DLines(Overlay.Channel.Objects, World.Instance.Camera.ScreenToWorld(m_popupBackground.ResolutionAdjustedScreenBoundingBox.Min),
                                                         World.Instance.Camera.ScreenToWorld(m_popupBackground.ResolutionAdjustedScreenBoundingBox.Max), Color.Magenta);
            Overlay.Instance.DrawBox2DLines(Overlay.Channel.Objects, World.Instance.Camera.ScreenToWorld(m_emblemSkelly.ResolutionAdjustedScreenBoundingBox.Min),
                                                         World.Instance.Camera.ScreenToWorld(m_emblemSkelly.ResolutionAdjustedScreenBoundingBox.Max), Color.SkyBlue);
        }
    }

    /// <summary>
    /// Same sequence with shiny choice icons and the rare-emblem title.
    /// </summary>
    class EmblemAwardPopupRare : EmblemAwardPopup
    {
        private const string EMBLEM_CHOICE_PATH_RARE = "UI\\Experience\\EmblemBackShiny";
        /// <summary>
        /// Swaps the visuals after base.Start so they apply to the icons already built in the
        /// constructor.
        /// </summary>
        override public void Start(List<int> emblemsEarned)
        {
            base.Start(emblemsEarned);
            ModifyBaseElements();
        }

        /// <summary>
        /// The title set here is replaced by AppendEmblemCountToTitle once StartPopup runs, but the
        /// replacement also uses the rare title.
        /// </summary>
        private void ModifyBaseElements()
        {
            for (int i = 0; i < m_emblemChoices.Count; ++i)
            {
                m_emblemChoices[i].SetSprite(EMBLEM_CHOICE_PATH_RARE);
            }

            m_popupTitle.ReplaceFirstText(TBS.Properties.AllResources.DLG_GET_RARE_EMBLEM);
        }

        /// <summary>
        /// Keeps the rare title in each count update made by StartPopup and StepForward.
        /// </summary>
        override protected void AppendEmblemCountToTitle(int numerator)
        {
            m_popupTitle.ReplaceFirstText(TBS.Properties.AllResources.DLG_GET_RARE_EMBLEM + " " + numerator.ToString() + "/" + m_emblemRewards.Count.ToString());
        }
    }
}
