/*
 * Shows the single-player victory or best-match dialog. Create configures one reused instance, the
 * constructor builds its widgets once, and Start fills in round and time values, gold-skull states
 * and a leaderboard preview, then registers the widgets and input handlers with the world. Stop
 * undoes Start by removing every widget and unbinding every handler, so the two must stay in step.
 * At the end of a level, Start also writes campaign progress to the leaderboards and enables the
 * stats button. Elsewhere, the current-value labels show the stored best match instead. Accepting
 * sets the done flag and moves on to the ending cutscene, the world map or the start menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Console;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.UI;
using TBS.Properties;

namespace TBS
{
  public class DialogSPGameOver : Dialog
  {
    private const int SCREEN_MIN_X = 0;
    private const int SCREEN_MAX_X = 1280;
    private const int SCREEN_MIN_Y = 0;
    private const int SCREEN_MAX_Y = 720;
    /// <summary>
    /// Grey used for the whole best-match block, so it reads as secondary to the black current-run
    /// values.
    /// </summary>
    private static readonly Color s_bestMatchColor = new Color(90, 90, 90);
    /// <summary>
    /// One instance is shared by every Create call, so widgets and flags survive between showings
    /// and Start must reset anything it relies on.
    /// </summary>
    private static DialogSPGameOver s_instance;
    private bool m_bShowLeaderboards;
    /// <summary>
    /// Gates UpdateLeaderboardPreview; Start resets it to false on every showing.
    /// </summary>
    private bool m_bWaitingForLeaderboardUploadFinish;
    private Gamer m_gamerWithScoreWritten;
    /// <summary>
    /// Picks the casual or normal leaderboard for the preview; Start sets it from the current page
    /// just before the first preview read.
    /// </summary>
    private bool m_bShowCasual;

    public static DialogSPGameOver Create(UnitOwner player, bool showLeaderboards)
    {
      if (s_instance == null)
      {
        s_instance = new DialogSPGameOver();
      }
      // Input from other controllers is ignored by the gamepad handlers, so this decides who can
      // drive the dialog; with no owner, the first controller is used.
      s_instance.PlayerIndex = player != null ? player.ControlPlayerIndex : (AngelXNA.UI.Screen.GetFirstController());
      // Because the instance is reused, this also undoes Start turning leaderboards off after a
      // post error on an earlier showing.
      s_instance.m_bShowLeaderboards = true; // Signed in users can always choose not view leaderboards.
      return s_instance;
    }

    /// <summary>
    /// Console helper that opens the dialog as if on map index 5, owned by a fresh player on
    /// controller 0.
    /// </summary>
    [ConsoleMethod]
    public static void Test()
    {
      ScreenWorldMap.CurrentMapIndex = 5;
      World.Instance.GameManager.AddDialog(Create(new UnitOwner_Player(new TBSPlayer(), 0), true));
    }

    /// <summary>
    /// Fans the enabled state out to every child widget, because they are added to the world
    /// separately and do not follow the dialog on their own.
    /// </summary>
    public override bool Enabled
    {
      get
      {
        return base.Enabled;
      }
      set
      {
        base.Enabled = value;
        m_contLabel.Enabled = value;
        // The stats button stays disabled outside the end of a level even when the dialog is
        // enabled.
        m_statsLabel.Enabled = value ? m_bEndOfLevel : false;
        m_victoryLabel.Enabled = value;
        m_curRoundsTextLabel.Enabled = value;
        m_curRoundsValueLabel.Enabled = value;
        m_curTimeTextLabel.Enabled = value;
        m_curTimeValueLabel.Enabled = value;
        m_bestMatchLabel.Enabled = value;
        m_bestRoundsTextLabel.Enabled = value;
        m_bestRoundsValueLabel.Enabled = value;
        m_bestTimeTextLabel.Enabled = value;
        m_bestTimeValueLabel.Enabled = value;
        m_lboardsLabel.Enabled = value;
        for (int i = 0; i < m_skulls.Length; ++i)
        {
          m_skulls[i].Enabled = value;
          m_skullInfos[i].Enabled = value;
        }
        // The preview table is only touched while leaderboards are shown, so it stays off after
        // Start turns leaderboards off.
        if (m_bShowLeaderboards)
        {
          m_leaderboardPreviewTable.Enabled = value;
        }
      }
    }

    /// <summary>
    /// Mirrors Enabled for visibility, with the same stats-button and leaderboard exceptions.
    /// </summary>
    public override bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        base.Visible = value;
        m_contLabel.Visible = value;
        m_statsLabel.Visible = value ? m_bEndOfLevel : false;
        m_victoryLabel.Visible = value;
        m_curRoundsTextLabel.Visible = value;
        m_curRoundsValueLabel.Visible = value;
        m_curTimeTextLabel.Visible = value;
        m_curTimeValueLabel.Visible = value;
        m_bestMatchLabel.Visible = value;
        m_bestRoundsTextLabel.Visible = value;
        m_bestRoundsValueLabel.Visible = value;
        m_bestTimeTextLabel.Visible = value;
        m_bestTimeValueLabel.Visible = value;
        m_lboardsLabel.Visible = value;
        for (int i = 0; i < m_skulls.Length; ++i)
        {
          m_skulls[i].Visible = value;
          m_skullInfos[i].Visible = value;
        }
        if (m_bShowLeaderboards)
        {
          m_leaderboardPreviewTable.Visible = value;
        }
      }
    }

    private TBSFEMenuButton m_contLabel;
    private TBSFEMenuButton m_statsLabel;
    private TBSFEMenuButton m_lboardsLabel;
    /// <summary>
    /// Returned by IsDone; OnAccept sets it and clears it again for the transitions that must be
    /// allowed to retry.
    /// </summary>
    private bool m_bDone;
    /// <summary>
    /// True when Start ran while the current screen was a ScreenPlayLevel; it decides the stats
    /// button, the leaderboard write and what the value labels mean.
    /// </summary>
    private bool m_bEndOfLevel;

    private UILabel m_victoryLabel;
    private UILabel m_curRoundsTextLabel;
    private UILabel m_curRoundsValueLabel;
    private UILabel m_curTimeTextLabel;
    private UILabel m_curTimeValueLabel;

    private UILabel m_bestMatchLabel;
    private UILabel m_bestRoundsTextLabel;
    private UILabel m_bestRoundsValueLabel;
    private UILabel m_bestTimeTextLabel;
    private UILabel m_bestTimeValueLabel;

    /// <summary>
    /// Three slots, indexed the same as the gold-skull objectives, levelData.m_goldSkulls and
    /// map.IsSkullNewlyUnlocked.
    /// </summary>
    private UISpriteWidget[] m_skulls = new UISpriteWidget[3];
    private UILabel[] m_skullInfos = new UILabel[3];

    private LeaderboardUITable m_leaderboardPreviewTable;

    /// <summary>
    /// Builds and lays out every widget once; text that depends on the run is added later in Start,
    /// since this runs only for the first Create.
    /// </summary>
    private DialogSPGameOver()
    {
      SetBackground("UI\\gameover_menu", 0, 0);

      Color selectedColor = TBSGameManager.DlgText_Selected;

      // Each menu button is tied to the gamepad button that triggers it: A continues, X opens
      // stats and Y opens leaderboards.
      m_contLabel = new TBSFEMenuButton(InputManager.GamePadButton.A);
      m_contLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_contLabel.FontName = "ShowcardGothicUIBig";
      m_statsLabel = new TBSFEMenuButton(InputManager.GamePadButton.X);
      m_statsLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_statsLabel.FontName = "ShowcardGothicUIBig";
      m_lboardsLabel = new TBSFEMenuButton(InputManager.GamePadButton.Y, true);
      m_lboardsLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_lboardsLabel.FontName = "ShowcardGothicUIBig";
      m_victoryLabel = new UILabel();
      m_victoryLabel.FontName = "AllianceMessage";
      if (TBSGameManager.AllowRoundTitlePlayerFontScaling())
      {
        m_victoryLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      }
      m_victoryLabel.HorizontalAlignment = TextActor.Alignment.Center;
      m_victoryLabel.Color = Color.Black;
      m_victoryLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_victoryLabel.AddText(AllResources.DLG_VICTORY_TITLE);

      m_curRoundsTextLabel = new UILabel();
      m_curRoundsTextLabel.FontName = "IGMenuTitle";
      m_curRoundsTextLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_curRoundsTextLabel.Color = Color.Black;
      m_curRoundsTextLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_curRoundsTextLabel.AddText(AllResources.DLG_VICTORY_ROUNDS);
      m_curRoundsTextLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_curRoundsValueLabel = new UILabel();
      m_curRoundsValueLabel.FontName = "IGMenuTitle";
      m_curRoundsValueLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_curRoundsValueLabel.Color = Color.Black;
      m_curRoundsValueLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;

      m_curTimeTextLabel = new UILabel();
      m_curTimeTextLabel.FontName = "IGMenuTitle";
      m_curTimeTextLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_curTimeTextLabel.Color = Color.Black;
      m_curTimeTextLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_curTimeTextLabel.AddText(AllResources.DLG_VICTORY_TIME);
      m_curTimeTextLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_curTimeValueLabel = new UILabel();
      m_curTimeValueLabel.FontName = "IGMenuTitle";
      m_curTimeValueLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_curTimeValueLabel.Color = Color.Black;
      m_curTimeValueLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      
      String bestMatchFontSmall = "SpaceCadetUISmall";
      String bestMatchFontBig = "ShowcardGothicUIBig";
      // High-resolution devices get the Retina variants of both best-match fonts.
      if (skullsoftheshogun.droid.MainActivity.HighRes)
      {
        bestMatchFontSmall = "SpaceCadetUISmallRetina";
        bestMatchFontBig = "ShowcardGothicUIBigRetina";
      }
      

      m_bestMatchLabel = new UILabel();
      m_bestMatchLabel.FontName = bestMatchFontBig;
      m_bestMatchLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_bestMatchLabel.Color = s_bestMatchColor;
      m_bestMatchLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_bestMatchLabel.AddText(AllResources.DLG_VICTORY_BESTMATCH);
      m_bestRoundsTextLabel = new UILabel();
      m_bestRoundsTextLabel.FontName = bestMatchFontSmall;
      m_bestRoundsTextLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_bestRoundsTextLabel.Color = s_bestMatchColor;
      m_bestRoundsTextLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_bestRoundsTextLabel.AddText(AllResources.DLG_VICTORY_ROUNDS);
      m_bestRoundsTextLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_bestRoundsValueLabel = new UILabel();
      m_bestRoundsValueLabel.FontName = bestMatchFontSmall;
      m_bestRoundsValueLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_bestRoundsValueLabel.Color = s_bestMatchColor;
      m_bestRoundsValueLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;

      m_bestTimeTextLabel = new UILabel();
      m_bestTimeTextLabel.FontName = bestMatchFontSmall;
      m_bestTimeTextLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_bestTimeTextLabel.Color = s_bestMatchColor;
      m_bestTimeTextLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;
      m_bestTimeTextLabel.AddText(AllResources.DLG_VICTORY_TIME);
      m_bestTimeTextLabel.HorizontalAlignment = TextActor.Alignment.Right;
      m_bestTimeValueLabel = new UILabel();
      m_bestTimeValueLabel.FontName = bestMatchFontSmall;
      m_bestTimeValueLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
      m_bestTimeValueLabel.Color = s_bestMatchColor;
      m_bestTimeValueLabel.ClientDock = UIWidget.ClientDockType.MiddleCenter;

      // The three buttons share x 1095 and are spaced 43 apart: stats at 176, leaderboards at 219,
      // continue at 262.
      m_statsLabel.ScreenPosition = new Vector2(1095, 176);
      m_lboardsLabel.ScreenPosition = new Vector2(1095, 219);
      m_contLabel.ScreenPosition = new Vector2(1095, 262);

      // The title's vertical offset depends on the language: 90 for Asian languages, 85 for
      // Russian and 60 otherwise.
      if (((TBSGameManager)(World.Instance.GameManager)).IsAsianLanguage())
      {
          m_victoryLabel.ClientPosition = new Vector2(0, 90);
      }
      else if ( AllResources.Culture.TwoLetterISOLanguageName == "ru")
      {
          m_victoryLabel.ClientPosition = new Vector2(0, 85);
      }
      else
      {
          m_victoryLabel.ClientPosition = new Vector2(0, 60);
      }

      // Text labels are right-aligned ending at -10, and values start at +10, so each pair meets
      // around the centre column.
      m_curRoundsTextLabel.ClientPosition = new Vector2(-10, 180);
      m_curRoundsValueLabel.ClientPosition = new Vector2(10, 180);
      m_curTimeTextLabel.ClientPosition = new Vector2(-10, 230);
      m_curTimeValueLabel.ClientPosition = new Vector2(0, 230);
      m_bestMatchLabel.ClientPosition = new Vector2(-420, 115);
      m_bestRoundsTextLabel.ClientPosition = new Vector2(-335, 140);
      m_bestRoundsValueLabel.ClientPosition = new Vector2(-320, 140);
      m_bestTimeTextLabel.ClientPosition = new Vector2(-335, 165);
      m_bestTimeValueLabel.ClientPosition = new Vector2(-325, 165);


      // Russian moves the best-match heading 50 further left than the position set just above.
      if (AllResources.Culture.TwoLetterISOLanguageName == "ru")
      {
        m_bestMatchLabel.ClientPosition = new Vector2(-470, 115);
      }
      else
      {
        m_bestMatchLabel.ClientPosition = new Vector2(-420, 115);
      }

      // Font for the skull captions: ShowcardGothicUIMed by default; on high-res devices, Spanish
      // and German get the small font and other languages the big Retina one.
      String goldSkullFont = "ShowcardGothicUIMed";
      if (skullsoftheshogun.droid.MainActivity.HighRes)
      {
        if (AllResources.Culture.TwoLetterISOLanguageName == "es" ||
             AllResources.Culture.TwoLetterISOLanguageName == "de")
        {
           goldSkullFont = "ShowcardGothicUISmall";
        }
        else
        {
          goldSkullFont = "ShowcardGothicUIBigRetina";
        }
      }

      for (int i = 0; i < m_skulls.Length; ++i)
      {
        m_skulls[i] = new UISpriteWidget();
        m_skulls[i].LoadASEFile(@"Anims\UI\worldmap_goldskull.ase", true);
        m_skulls[i].SpriteObject.BlendEnable = false;
        m_skulls[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
        // x = i * 325 + 315 gives 315, 640 and 965, centring the middle skull in a 1280-wide
        // layout; each caption sits 40 below its skull at the same x.
        m_skulls[i].ClientPosition = new Vector2(i * 325 + 315, 350);
        m_skulls[i].ScreenSize = new Vector2(90, 90);
        m_skullInfos[i] = new UILabel();
        m_skullInfos[i].FontName = goldSkullFont;

        m_skullInfos[i].Color = Color.Black;
        m_skullInfos[i].LineSpacing = (int)-5.0f;
        m_skullInfos[i].HorizontalAlignment = TextActor.Alignment.Center;
        m_skullInfos[i].BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByY;
        m_skullInfos[i].ScreenPosition = new Vector2(i * 325 + 315, 390);
      }

      // Alpha 48 gives the preview rows a faint translucent black backing.
      m_leaderboardPreviewTable = new LeaderboardUITable(true, new Color(0, 0, 0, 48));
      m_leaderboardPreviewTable.ScreenSize = new Vector2(1100, 170);
      m_leaderboardPreviewTable.ClientPosition = new Vector2(98, 470);
    }

    public override bool IsDone()
    {
      return m_bDone;
    }

    /// <summary>
    /// Order matters: the value labels are cleared before new text is appended, the end-of-level
    /// flag is computed before it is used, and m_bShowCasual is set before the final preview read.
    /// </summary>
    public override void Start()
    {
      base.Start();

      m_contLabel.Text = AllResources.FE_MATCH_CONTINUE;
      m_statsLabel.Text = AllResources.DLG_VICTORY_STATS;
      m_lboardsLabel.Text = AllResources.DLG_PAUSE_LEADERBOARDS;

      PlayerScroll.Instance.Enabled = false;
      PlayerScroll.Instance.Visible = false;

      // The shared instance keeps old text, so values from the previous showing would otherwise be
      // appended to.
      m_curRoundsValueLabel.Clear();
      m_curTimeValueLabel.Clear();
      m_bestRoundsValueLabel.Clear();
      m_bestTimeValueLabel.Clear();
      // Null when the current page is not a TerritoryMap; rounds then show as "--", and the
      // casual-dependent branches below fall through.
      TerritoryMap currentPage = Map.Instance.CurrentPage as TerritoryMap;

      // Assumes CurrentMapIndex is a valid campaign index; the gold-skull objectives come from the
      // same index.
      TBSOptionsCampaign.CampaignLevelData levelData = TBSOptionsCampaign.Instance.CampaignData[ScreenWorldMap.CurrentMapIndex];
      ScreenWorldMap.GoldSkullType[] goldSkullObj = ScreenWorldMap.GetGoldSkullObjectives(ScreenWorldMap.CurrentMapIndex);

      m_bDone = false;
      m_bWaitingForLeaderboardUploadFinish = false;
      World.Instance.Add(m_contLabel, "UI");
      World.Instance.Add(m_lboardsLabel, "UI");
      ScreenWorldMap map = World.Instance.GameManager.GetScreen("WorldMap") as ScreenWorldMap;

      m_bEndOfLevel = World.Instance.GameManager.GetCurrentScreen() is ScreenPlayLevel;

      // Stats are only available for the end of a level. Awards screen doesn't show stats.
      if (m_bEndOfLevel)
      {
        m_statsLabel.Enabled = true;
        m_statsLabel.Visible = true;
        World.Instance.Add(m_statsLabel, "UI");
        m_victoryLabel.Clear();
        m_victoryLabel.AddText(AllResources.DLG_VICTORY_TITLE);
        // For example, round 12 on the territory map gives "12"; with no territory map, the
        // placeholder "--" is used.
        string currentRounds = (currentPage != null) ? currentPage.RoundNumber.ToString() : "--";
        string currentTime = ScreenWorldMap.GetFormattedTimeString(MapPlayTimer.Instance.Time);
        m_curRoundsValueLabel.AddText(currentRounds);
        m_curTimeValueLabel.AddText(currentTime);

        // A negative best means nothing is recorded. A normal-mode run shows the stored normal
        // best, a casual run the casual best, and otherwise the current run is shown as the best:
        // on a first clear with m_bestRounds below zero, rounds 12 appears in both places.
        if (levelData.m_bestRounds >= 0 && currentPage != null && !currentPage.UsedCasual)
        {
          m_bestRoundsValueLabel.AddText(levelData.m_bestRounds.ToString());
          m_bestTimeValueLabel.AddText(ScreenWorldMap.GetFormattedTimeString(levelData.m_bestTime));
        }
        else if (levelData.m_bestRoundsCasual >= 0 && currentPage != null && currentPage.UsedCasual)
        {
          m_bestRoundsValueLabel.AddText(levelData.m_bestRoundsCasual.ToString());
          m_bestTimeValueLabel.AddText(ScreenWorldMap.GetFormattedTimeString(levelData.m_bestTimeCasual));
        }
        else
        {
          m_bestRoundsValueLabel.AddText(currentRounds);
          m_bestTimeValueLabel.AddText(currentTime);
        }

        World.Instance.Add(m_bestMatchLabel, "UI");
        World.Instance.Add(m_bestRoundsTextLabel, "UI");
        World.Instance.Add(m_bestRoundsValueLabel, "UI");
        World.Instance.Add(m_bestTimeTextLabel, "UI");
        World.Instance.Add(m_bestTimeValueLabel, "UI");

        float doomsday;
        float numTimeTravels;
        int minCleared;
        int minSkulls;
        map.UpdateCampaignInfo(out doomsday, out numTimeTravels, out minCleared, out minSkulls);
        // Integer percentages that truncate: 7 of 20 maps gives 700 / 20 = 35, and 7 of 30 gives
        // 23.
        int normalComplete = map.GetNumCompletedMapsNormal() * 100 / TBSOptionsCampaign.Instance.CampaignData.Length;
        int casualComplete = map.GetNumCompletedMapsCasual() * 100 / TBSOptionsCampaign.Instance.CampaignData.Length;
        int aggregateComplete = map.GetNumCompletedMapsAggregate() * 100 / TBSOptionsCampaign.Instance.CampaignData.Length;

        try
        {
          // The float campaign values are truncated by the int casts before writing.
          ScreenWorldMap.WriteLeaderboards(World.Instance.GameManager.GetActivatedGamer(), normalComplete, casualComplete, aggregateComplete,
            minCleared, (int)doomsday, (int)numTimeTravels, currentPage);
        }
        catch (Exception)
        {
          // Ignore errors. Will cause post error. Don't show unless show leaderboards selected.
        }
      }
      else
      {
        // Outside a level the title becomes the best-match heading and the current-value labels
        // are reused to show the stored best.
        m_statsLabel.Visible = false;
        m_statsLabel.Enabled = false;
        m_victoryLabel.Clear();
        m_victoryLabel.AddText(AllResources.DLG_VICTORY_BESTMATCH);
        // Normal best is preferred only when a territory page exists and the run was not casual;
        // otherwise the casual record is tried, keyed on its time being recorded.
        if (currentPage != null && !currentPage.UsedCasual && levelData.m_bestRounds >= 0)
        {
          m_curRoundsValueLabel.AddText(levelData.m_bestRounds.ToString());
          m_curTimeValueLabel.AddText(ScreenWorldMap.GetFormattedTimeString(levelData.m_bestTime));
        }
        else if (levelData.m_bestTimeCasual >= 0)
        {
          m_curRoundsValueLabel.AddText(levelData.m_bestRoundsCasual.ToString());
          m_curTimeValueLabel.AddText(ScreenWorldMap.GetFormattedTimeString(levelData.m_bestTimeCasual));
        }
        else
        {
          // Placeholders shown when neither mode has a record.
          m_curRoundsValueLabel.AddText("--");
          m_curTimeValueLabel.AddText("--:--:--");
        }
      }

      World.Instance.Add(m_victoryLabel, "UI");
      World.Instance.Add(m_curRoundsTextLabel, "UI");
      World.Instance.Add(m_curRoundsValueLabel, "UI");
      World.Instance.Add(m_curTimeTextLabel, "UI");
      World.Instance.Add(m_curTimeValueLabel, "UI");
  
      // Set only for a newly unlocked skull at the end of a level; the sound plays once after the
      // loop, however many skulls unlocked.
      bool bPlayUnlockSound = false;
      for (int i = 0; i < m_skulls.Length; ++i)
      {
        // Slots with no objective get neither skull nor caption added, leaving a gap at that
        // position.
        if (goldSkullObj[i] != ScreenWorldMap.GoldSkullType.INVALID)
        {
          World.Instance.Add(m_skulls[i], "UI");
          World.Instance.Add(m_skullInfos[i], "UI");

          if (map != null && map.IsSkullNewlyUnlocked(i))
          {
            // Plays the one-shot unlock animation instead of an idle loop.
            m_skulls[i].PlayAnim("Unlocked", false);
            bPlayUnlockSound = m_bEndOfLevel;
          }
          else if (levelData.m_goldSkulls[i])
          {
            m_skulls[i].PlayAnim("Unlocked_idle", true);
            // Offsets each unlocked idle loop by a third of its duration so the skulls don't
            // shimmer in sync; with a 1.5 s animation, the start times are 0, 0.5 and 1.0.
            float stagger = m_skulls[i].SpriteObject.GetCurrentAnim().GetDuration() / m_skulls.Length;
            m_skulls[i].SpriteObject.GetCurrentAnim().SetTime(stagger * i);
          }
          else
          {
            m_skulls[i].PlayAnim("Locked_idle", true);
          }

          m_skullInfos[i].Clear();
          m_skullInfos[i].AddText(ScreenWorldMap.GetGoldSkullText(goldSkullObj[i]));
        }
      }
      if (bPlayUnlockSound)
      {
        World.Instance.SoundManager.PlayInGameSound("TutorialActionPerform", this);
      }

      // Games lost level at very start and won't find the leaderboards, so turn off leaderboards
      if ( m_bEndOfLevel && m_bShowLeaderboards && ScreenWorldMap.LeaderboardPostError)
      {
        // This stays false for the rest of the showing, so Unpause will not refresh the preview
        // either; the next Create turns it back on.
        m_bShowLeaderboards = false;
      }

      if (m_bShowLeaderboards)
      {
        // The same lock guards the table in Stop, so starting and stopping it are serialised with
        // any other code that locks the table.
        lock (m_leaderboardPreviewTable)
        {
          m_leaderboardPreviewTable.IsStarted = true;
    
          World.Instance.Add(m_leaderboardPreviewTable, "UI");
        }
      }

      SoundCue_Start = "UI_Dialog_Enter";
      SoundCue_Stop = "UI_Dialog_Exit";

      // Sizes the background to the current window before the dialog is first drawn.
      UpdateBackground();

      // A, B, Back and Start all accept, X opens stats and Y opens leaderboards; every binding
      // here has a matching removal in Stop.
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnAcceptButtonDown, this);
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnAcceptButtonDown, this);
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnAcceptButtonDown, this);
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnAcceptButtonDown, this);
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnStatsButtonDown, this);
      InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnLBoardsButtonDown, this);
      // Only accept keys are bound; the key-based stats and leaderboard handlers are reached
      // through MouseDownEvent.
      InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnAcceptKeyDown, this);
      InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnAcceptKeyDown, this);
      InputManager.Instance.AssignOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnAcceptKeyDown, this);
      InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnAcceptKeyDown, this);

      // Must precede UpdateLeaderboardPreview, which reads it to choose the casual or normal
      // board.
      m_bShowCasual = currentPage != null && currentPage.UsedCasual;
      UpdateLeaderboardPreview();
    }

    /// <summary>
    /// Builds a box covering a 1280x720 layout scaled to the window: if both ratios are 1.5, the
    /// centre is (960, 540), the half-sizes are 960 and 540, and the box spans (0, 0) to (1920,
    /// 1080).
    /// </summary>
    private void UpdateBackground()
    {
        // Resize the frame to cover the background image.
        float widthRatio = (float)World.Instance.Camera.WindowWidth / UIWidget.BaseWindowWidth;
        float heightRatio = (float)World.Instance.Camera.WindowHeight / UIWidget.BaseWindowHeight;
        float halfSpriteWidth = 1280 * widthRatio * 0.5f;
        float halfSpriteHeight = 720 * heightRatio * 0.5f;
        const float screenCenterX = 640;
        const float screenCenterY = 360;
        Vector2 spritePos = new Vector2(screenCenterX * widthRatio, screenCenterY * heightRatio);
        UpdateBackground(new BoundingBox2D(new Vector2(spritePos.X - halfSpriteWidth, spritePos.Y - halfSpriteHeight), new Vector2(spritePos.X + halfSpriteWidth, spritePos.Y + halfSpriteHeight)));
    }

    public override void OnGraphicsDeviceReset()
    {

      // The window size may differ after a device reset, so the background box is recomputed
      // before the base handles the reset.
      UpdateBackground();

      base.OnGraphicsDeviceReset();
    }

    /// <summary>
    /// Clears the preview rows and requests a fresh read from DialogLeaderboards into the table,
    /// resetting its view to 0 first. A negative map index falls back to the campaign's default
    /// leaderboard. It does nothing while leaderboards are hidden or an upload is pending.
    /// </summary>
    public void UpdateLeaderboardPreview()
    {
      if (m_bShowLeaderboards && !m_bWaitingForLeaderboardUploadFinish)
      {
        m_leaderboardPreviewTable.ClearRows();
        DialogLeaderboards.Instance.SetView(0);
        int mapIdx = ScreenWorldMap.CurrentMapIndex;
        if (mapIdx >= 0)
        {
          DialogLeaderboards.Instance.ReadLeaderboard(m_leaderboardPreviewTable,
                                                      DialogLeaderboards.GetTypeFromMapIdx(mapIdx, m_bShowCasual));
        }
        else
        {
          DialogLeaderboards.Instance.ReadLeaderboard(m_leaderboardPreviewTable, TBSOptionsCampaign.Instance.DefaultLeaderboard);
        }
      }
    }

    /// <summary>
    /// Refreshes the preview when the dialog regains focus, for example after the stats or sign-in
    /// dialog closes.
    /// </summary>
    public override void Unpause()
    {
      base.Unpause();
      UpdateLeaderboardPreview();
    }

    /// <summary>
    /// Removes every widget Start might have added, including skulls for empty slots and the stats
    /// button outside a level, so Stop need not know which were added.
    /// </summary>
    public override void Stop()
    {
      base.Stop();

      // Restores the scroll control that Start hid.
      PlayerScroll.Instance.Enabled = true;
      PlayerScroll.Instance.Visible = true;

      World.Instance.Remove(m_contLabel);
      World.Instance.Remove(m_statsLabel);
      World.Instance.Remove(m_victoryLabel);
      World.Instance.Remove(m_curRoundsTextLabel);
      World.Instance.Remove(m_curRoundsValueLabel);
      World.Instance.Remove(m_curTimeTextLabel);
      World.Instance.Remove(m_curTimeValueLabel);
      World.Instance.Remove(m_bestMatchLabel);
      World.Instance.Remove(m_bestRoundsTextLabel);
      World.Instance.Remove(m_bestRoundsValueLabel);
      World.Instance.Remove(m_bestTimeTextLabel);
      World.Instance.Remove(m_bestTimeValueLabel);
      World.Instance.Remove(m_lboardsLabel);

      for (int i = 0; i < m_skulls.Length; ++i)
      {
        World.Instance.Remove(m_skulls[i]);
        World.Instance.Remove(m_skullInfos[i]);
      }

      lock (m_leaderboardPreviewTable)
      {
        World.Instance.Remove(m_leaderboardPreviewTable);
        m_leaderboardPreviewTable.ClearRows();
        // Clearing the rows and the started flag under the lock leaves the table ready for the
        // next Start.
        m_leaderboardPreviewTable.IsStarted = false;
      }

      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnAcceptButtonDown, this);
      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnAcceptButtonDown, this);
      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnAcceptButtonDown, this);
      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnAcceptButtonDown, this);
      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnStatsButtonDown, this);
      InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnLBoardsButtonDown, this);
      InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Attack, OnAcceptKeyDown, this);
      InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Order, OnAcceptKeyDown, this);
      InputManager.Instance.RemoveOnKeyDownDelegate(TBSOptionsCampaign.Instance.Key_Cancel, OnAcceptKeyDown, this);
      InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnAcceptKeyDown, this);
    }

    public override void Update(GameTime aTime)
    {
      base.Update(aTime);
    }

    /// <summary>
    /// Ignores presses from controllers other than the dialog's owner.
    /// </summary>
    public void OnStatsButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
    {
      if (!Enabled || controllerIndex != (int)PlayerIndex)
      {
        return;
      }

      OnStats();
    }

    /// <summary>
    /// The key path has no controller to compare, so only the enabled state is checked.
    /// </summary>
    public void OnStatsKeyDown(object o, Keys key)
    {
      if (!Enabled)
      {
        return;
      }
      OnStats();
    }

    private void OnStats()
    {
      // Visibility is the guard, since the X button stays bound even when stats are unavailable
      // outside a level.
      if (!m_statsLabel.Visible)
      {
        return;
      }

      // The level's player is passed as both player arguments.
      World.Instance.GameManager.AddDialog(DialogGameStats.Create(ScreenPlayLevel.GetPlayer(), ScreenPlayLevel.GetPlayer(), false));
    }

    public void OnLBoardsButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
    {
      if (!Enabled || controllerIndex != (int)PlayerIndex)
      {
        return;
      }

      OnLeaderboards();
    }

    public void OnLBoardsKeyDown(object o, Keys key)
    {
      if (!Enabled)
      {
        return;
      }
      OnLeaderboards();
    }

    /// <summary>
    /// Requires a non-guest gamer signed in to Live; anyone else gets the sign-in prompt on the
    /// first controller. This path does not check whether the preview is being shown.
    /// </summary>
    public void OnLeaderboards()
    {
      SignedInGamer player = World.Instance.GameManager.GetFirstSignedInGamer();
      if (player != null && player.IsSignedInToLive && !player.IsGuest)
      {
        // Show leaderboards.
        Guide.ShowLeaderboard();
      }
      else
      {
        // Prompt to sign-in.
        World.Instance.GameManager.AddDialog(DialogSignInToViewLeaderboards.Create(Screen.GetFirstController()));
      }
    }

    public void OnAcceptButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
    {
      if (!Enabled || controllerIndex != (int)PlayerIndex)
      {
        return;
      }
      OnAccept();
    }
    public void OnAcceptKeyDown(object o, Keys key)
    {
      if (!Enabled)
      {
        return;
      }
      OnAccept();
    }

    public void OnAccept()
    {
      // Prevent double click
      if (m_bDone)
      {
        return;
      }
      m_bDone = true;

      if (ScreenPlayLevel.InCampaignMode)
      {
        // Finishing map index 19 plays the ending cutscene, and m_bDone stays true.
        if (ScreenWorldMap.CurrentMapIndex == 19 && m_bEndOfLevel) // Game completion cutscene
        {
          World.Instance.GameManager.MoveTo("CutsceneEnding");
        }
        else
        {
          // When already on the world map nothing further happens and m_bDone stays true, so the
          // dialog reports itself done.
          if (!(World.Instance.GameManager.GetCurrentScreen() is ScreenWorldMap))
          {
            // Don't go to world map if we are currently there
            // (e.g. A leaderboard banner message is up BUT you already
            // exited the map)
            m_bDone = false; // must allow transition again
            DialogTransition.Transition("WorldMap");
          }
        }
      }
      else
      {
        m_bDone = false; // must allow transition again
        DialogTransition.Transition("StartMenu");
      }

    }
    /// <summary>
    /// Clicks are routed through the key handlers, so they skip the controller-ownership check but
    /// still respect Enabled and the stats visibility guard.
    /// </summary>
    public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
    {
      if (button == InputManager.MouseButton.Left)
      {
        if (m_contLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
        {
          OnAcceptKeyDown(this, Keys.Space);
          return true;
        }
        if (m_lboardsLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
        {
          OnLBoardsKeyDown(this, Keys.Y);
          return true;
        }
        // The stats button is only hit-tested while enabled, so outside a level a click there
        // falls through to the base handler.
        if (m_statsLabel.Enabled)
        {
          if (m_statsLabel.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
          {
            OnStatsKeyDown(this, Keys.X);
            return true;
          }
        }
      }
      else if (button == InputManager.MouseButton.Right)
      {
        // A right click anywhere accepts, like pressing B.
        OnAcceptKeyDown(this, Keys.Space);
        return true;
      }
      return base.MouseDownEvent(screenCoordinates, button);
    }

    /// <summary>
    /// Consumes touch-down so nothing underneath reacts; the action happens on release.
    /// </summary>
    public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
    {
        return true;
    }

    public override bool TouchUpEvent(int id, Vector2 screenCoordinates)
    {
        // A touch release acts as a left click at the release point.
        return MouseDownEvent(screenCoordinates, InputManager.MouseButton.Left);
    }  
  }
}
