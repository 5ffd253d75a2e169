/*
 * Top-level script for a map. It is a command queue whose instance registers itself in
 * s_internalDefaultScript, the queue that the CmdAll and CmdQ constructors take their children
 * back out of. Enter and RestoreToIndex both run Init before the queue starts; Init captures the
 * camera, installs the tutorial-tip filter and hides script actors. Exit puts the camera back and
 * clears the filter. As the queue advances, the current index is written to the TerritoryMap
 * page's ScriptCommand. NextBookmark jumps to a recorded queue position by exiting the current
 * command and skipping the ones in between. The script also counts as complete once the first
 * player is defeated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class MapScript : CmdQ
    {
        private bool m_bAllowBattle = true;
        public bool AllowBattle
        { 
            get { return m_bAllowBattle; }
            // Turning battle off also ends any drag unit move and disables screen movement.
            // Turning it back on does not re-enable them.
            set 
            { 
                m_bAllowBattle = value;
                if (!m_bAllowBattle)
                {
                    ScreenPlayLevel.IsInDragUnitMove = false;
                    ScreenPlayLevel.ScreenMoveEnabled = false;
                }
            }
        }

        /// <summary>
        /// True only during RestoreToIndex. Util.UpdateRoundForSpacing checks it, so a restore does
        /// not overwrite the spacing round that Init seeded.
        /// </summary>
        public bool RestoringFromSaveGame { get; set; }

        /// <summary>
        /// Queue positions recorded by AddBookmark in the order they were added; NextBookmark takes
        /// the first one past the current command.
        /// </summary>
        protected List<int> m_bookmarks = new List<int>();

        public static MapScript s_internalDefaultScript = null;

        /// <summary>
        /// base(true) goes to the CmdQ noAdd constructor, which adds no children, and this instance
        /// becomes the default script.
        /// </summary>
        public MapScript()
            : base(true)
        {
            s_internalDefaultScript = this;
        }

        public virtual void internalRemove(int num)
        {
            // Removes the num entries that come before the last entry and keeps the last one.
            // Example: with 6 entries and num 2, indexes 3 and 4 go and 5 stays. RemoveRange
            // throws if num + 1 exceeds Count.
            if( m_commands.Count > 0 )
                m_commands.RemoveRange(m_commands.Count - num - 1, num);
        }
        public virtual void internalRemoveLast(int num)
        {
            // Removes the final num entries; with 6 entries and num 2, indexes 4 and 5 go.
            if( m_commands.Count > 0 )
                m_commands.RemoveRange(m_commands.Count - num, num);
        }

        public static void DrawLayerActorNames(string layerName)
        {
            RenderLayer layer = World.Instance.GetLayer(layerName);
            if (layer != null)
            {
                for (int i = 0; i < layer.Renderables.Count; ++i)
                {
                    Actor a = layer.Renderables[i] as Actor;
                    if (a != null)
                    {
                        Overlay.Instance.DrawText2D(Overlay.Channel.Labels, a.Position, a.Name, Color.White);
                    }
                }
            }
        }

        public void UpdateRestoreCommandIndex()
        {
            // Records the index only while a StartBattle or ContinueBattle command is current. The
            // cast expects the current page to be a TerritoryMap and throws otherwise.
            if (m_curCommand >= 0 && m_curCommand < m_commands.Count)
            {
                Command curCommand = m_commands[m_curCommand];
                if (curCommand is ScriptCommands.StartBattle || curCommand is ScriptCommands.ContinueBattle)
                {
                    ((TerritoryMap)Map.Instance.CurrentPage).ScriptCommand = m_curCommand;
                }
            }
        }

        public override void Update(float dt)
        {
            int prevCommand = m_curCommand;
            
            base.Update(dt);

            // Saves the new position whenever base.Update advanced the queue, including when it
            // reached the end.
            if (prevCommand < m_curCommand)
            {
                ((TerritoryMap)Map.Instance.CurrentPage).ScriptCommand = m_curCommand;
            }

            // Debug labels: names of the actors on both layers, plus the type of the running
            // command.
            if (Overlay.Instance.IsChannelEnabled(Overlay.Channel.Labels))
            {
                DrawLayerActorNames("ScriptActors");
                DrawLayerActorNames("Units");

                if (m_curCommand < m_commands.Count)
                    Overlay.Instance.DrawText2D(World.Instance.Camera.ScreenToWorld(10, 10), "Command: " + m_commands[m_curCommand].GetType(), Color.White);
            }
        }

        public override void Enter()
        {
            AllowBattle = true;
           
            Init();

            // Run the command queue
            base.Enter();
        }

        public override void Exit(bool bIsLevelExiting)
        {
            base.Exit(bIsLevelExiting);

            AllowBattle = true;
            TutorialTipManager.Instance.AllowNewTipFunc = null;
            // Puts back the camera captured by Init, replacing any camera the script's commands
            // set.
            if (m_defaultCamera != null)
                World.Instance.Camera = m_defaultCamera;
        }

        public override void RestoreToIndex(int savedCommandIndex)
        {
            // The flag is raised only while Init and the base restore run, and the base restore
            // enters the saved command.
            RestoringFromSaveGame = true;
            
            AllowBattle = true;

            Init();

            base.RestoreToIndex(savedCommandIndex);

            RestoringFromSaveGame = false;
        }

        /// <summary>
        /// hacky function to allow entering script mode when battle has completed
        /// or don't enter script mode.
        /// This is problematic if there is a CmdAll()
        /// </summary>
        /// <returns></returns>
        public virtual bool BattleFinishedGotoScriptMode()
        {
            return true;
        }

        public virtual bool MaybeSetupTeammates() { return false; }

        public virtual int GetNumScriptedDeaths() { return 0; }

        public bool ShouldDisplayRoundNum()
        {
            // disallow display round num because we enter script mode to stop the screen from moving. 
            // Maybe there is a better way to deterimine when we should show the round number.

            if (m_curCommand < m_commands.Count)
            {
                // The round number is hidden only while the current command is a SendMsg carrying
                // the ModeScriptOnly message name.
                ScriptCommands.SendMsg msgCmd = m_commands[m_curCommand] as ScriptCommands.SendMsg;
                if (msgCmd != null)
                {
                    if (msgCmd.MsgName == Messages.ModeScriptOnly.Name)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected AngelXNA.Infrastructure.Camera m_defaultCamera;

        protected void Init()
        {
            s_internalDefaultScript = this;
            // Captured here so that Exit can restore it.
            m_defaultCamera = World.Instance.Camera;
            TutorialTipManager.Instance.AllowNewTipFunc = AllowTutorialTip;
            TerritoryMap terrMap = Map.Instance.CurrentPage as TerritoryMap;
            if (terrMap != null)
            {
                // Seeds WaitForRoundSpacing with the round saved on the map page.
                ScriptCommands.WaitForRoundSpacing.SetLastValidRound(terrMap.LastSpacingRoundNum);
            }
            
            // Every script actor starts hidden.
            RenderLayer scriptLayer = World.Instance.GetLayer("ScriptActors");
            if( scriptLayer != null )
            {
                for( int i = 0; i < scriptLayer.Renderables.Count; ++i )
                    scriptLayer.Renderables[i].Visible = false;
            }

        }

        /// <summary>
        /// Filter installed as AllowNewTipFunc. It refuses new tips at the start of a turn, while a
        /// dialog is open, and while a SpeechScroll command is current.
        /// </summary>
        private bool AllowTutorialTip()
        {
            if (DelegateSequencer.IsInStartTurn())
                return false;

            if (World.Instance.GameManager != null && World.Instance.GameManager.GetCurrentDialog() != null)
                return false;

            // hack to make sure we don't immediately allow tips to show while scrolling a speech script
            if (m_curCommand >= 0 &&
                m_curCommand < m_commands.Count &&
                m_commands[m_curCommand] is ScriptCommands.SpeechScroll)
            {
                return false;
            }

            return true;
        }

        public void AddBookmark()
        {
            // Stores the index that the next added command will take, so a bookmark marks the
            // command added after it.
            m_bookmarks.Add(m_commands.Count);
        }

        protected static bool s_isSkippingForward = false;
        public static bool IsSkippingForward { get { return s_isSkippingForward; } }
        /// <summary>
        /// Example: current index 2 with bookmarks [1, 5] picks 5; command 2 is exited, 3 and 4 are
        /// skipped and 5 is entered. A bookmark at or past Count leaves the queue at Count, which
        /// means complete. IsSkippingForward reports true while this runs.
        /// </summary>
        public virtual void NextBookmark()
        {
            TutorialTip tip = TutorialTipManager.Instance.GetActiveTip();
            if (tip is TT_CommandWrapper)
            {
                // completes the tip and moves the script on to the next command
                s_isSkippingForward = true;
                ((TT_CommandWrapper)tip).Skip();
                s_isSkippingForward = false;
            }
            else
            {
                s_isSkippingForward = true;
                for (int i = 0; i < m_bookmarks.Count; ++i)
                {
                    if (m_bookmarks[i] > m_curCommand)
                    {
                        TutorialTipManager.Instance.ClearTip();

                        // A queue that has already finished has no command to exit.
                        if (m_curCommand >= m_commands.Count) 
                            break;
                        ((TerritoryMap)Map.Instance.CurrentPage).ScriptCommand = m_bookmarks[i];
                        
                        m_commands[m_curCommand].Exit(false);
                        ++m_curCommand;
                        while( m_curCommand < m_commands.Count && m_curCommand < m_bookmarks[i] )
                        {
                            m_commands[m_curCommand].Skip();
                            ++m_curCommand;
                        }
                        // Past the end, the queue is left finished with nothing entered.
                        if (m_bookmarks[i] >= m_commands.Count) break;
                        m_curCommand = m_bookmarks[i];
                        m_commands[m_curCommand].Enter();
                        break;
                    }
                }
                s_isSkippingForward = false;
            }
        }

        public virtual UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            // Default enemy colour for any placement.
            return UnitArchetype.TeamColor.Blue;
        }

        public override bool IsComplete()
        {
            ScreenPlayLevel level = AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            // Also complete once the first player in the screen's list is defeated, whatever the
            // queue position.
            return base.IsComplete() || (level != null && level.Players[0].Defeated);
        }
    }
}
