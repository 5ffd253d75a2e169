/*
 * Map script for the Beach1 level. It reports Kurokawa as the enemy colour for every map position.
 * A flag decides whether a finished battle switches to script mode; Enter sets it to true and the
 * private helpers can turn it off or back on. The TTGroup_ methods register sets of tutorial tips,
 * and most of them first unregister the TTC_GENERAL category. A nested WaitForEndTurn command
 * waits for the round to reach its exit mode.
 */
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Input;
using AngelXNA.UI;



namespace TBS
{
    public class Script_Beach1 : MapScript
    {
        bool m_bBattleFinishedTriggerScriptMode = false;

        /// <summary>
        /// The mapPos argument is ignored.
        /// </summary>
        public override UnitArchetype.TeamColor GetEnemyColor(int mapPos)
        {
            return UnitArchetype.TeamColor.Kurokawa;
        }

        public Script_Beach1()
        {
        }

        #region Overrides
        public override void Enter()
        {
            // The base Enter runs first, then the flag is set to true for each new run of the
            // level.
            base.Enter();

            // By default, if a unit dies and the game is over, it will trigger the script mode and goto script mode
            m_bBattleFinishedTriggerScriptMode = true;
        }
        #endregion

        #region Auto Goto Script Mode Support
        /// <summary>
        /// Blocks the automatic switch to script mode when the battle finishes.
        /// Call AllowAutoTriggerScript to turn it back on.
        /// </summary>
        private void DisallowAutoTriggerScript()
        {
            m_bBattleFinishedTriggerScriptMode = false;
        }

        private void AllowAutoTriggerScript()
        {
            m_bBattleFinishedTriggerScriptMode = true;
        }

        /// <summary>
        /// The script base reads this to decide whether a finished battle switches to script mode.
        /// </summary>
        public override bool BattleFinishedGotoScriptMode()
        {
            return m_bBattleFinishedTriggerScriptMode;
        }
        #endregion

        #region Tutorial Tip Groups
        private void TTGroup_Start()
        {
        }

        /// <summary>
        /// The keyboard variant of the select-unit tip is registered only when a keyboard is
        /// connected; the gamepad tip is always registered.
        /// </summary>
        private void TTGroup_SelectNext()
        {
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTip.TTCategory.TTC_GENERAL);

            TutorialTipManager.Instance.RegisterTip(new TT_NoSwordNoAP());
            TutorialTipManager.Instance.RegisterTip(new TT_Deactivate());

            TutorialTipManager.Instance.RegisterTip(new TT_SelectUnitGamepad());
            if (InputManager.Instance.IsKeyboardConnected())
            {
                TutorialTipManager.Instance.RegisterTip(new TT_SelectUnitKeyboard());
            }
        }

        private void TTGroup_FlagRip()
        {
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTip.TTCategory.TTC_GENERAL);

            TutorialTipManager.Instance.RegisterTip(new TT_AttackDeathFlag());

            // This tip is moved to the TTC_ACTNOTSELECTED category, so clearing TTC_GENERAL does
            // not remove it.
            TutorialTip tip = new TT_GeneralLose();
            tip.Category = (int)TutorialTip.TTCategory.TTC_ACTNOTSELECTED;
            TutorialTipManager.Instance.RegisterTip(tip);
            TutorialTipManager.Instance.RegisterTip(new TT_WeakenedAttack());
            TutorialTipManager.Instance.RegisterTip(new TT_UseCavalry());
            TutorialTipManager.Instance.RegisterTip(new TT_MoveAfterAttack());
            TutorialTipManager.Instance.RegisterTip(new TT_MoveAfterAttack2());
            TutorialTipManager.Instance.RegisterTip(new TT_MoveAnotherUnit());

            TT_DeactivateNoAct tip_deact = new TT_DeactivateNoAct();
            TutorialTipManager.Instance.RegisterTip(tip_deact);

            TT_EndTurnGentle end_turn = new TT_EndTurnGentle();
            // The gentle end-turn tip is given tip_deact as a prerequisite.
            end_turn.AddPreRequisite(tip_deact);
            TutorialTipManager.Instance.RegisterTip(end_turn);

            TutorialTipManager.Instance.RegisterTip(new FlagRipGroup_EndTurn());
        }

        /// <summary>
        /// End-turn tip that is fixed to the TTC_MOVEORACT category.
        /// </summary>
        class FlagRipGroup_EndTurn : TT_EndTurn
        {
            public FlagRipGroup_EndTurn()
                : base(TT_EndTurn.TT_EndTurnCategory.TTC_MOVEORACT)
            {
            }
        }

        private void TTGroup_Unused()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_FlagMultiples());
        }

        private void TTGroup_NumOrders()
        {
            // Move the old ones out ...
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTip.TTCategory.TTC_GENERAL);
            TutorialTip tip = new TT_Orders(5);
            TutorialTipManager.Instance.RegisterTip(tip);
        }

        /// <summary>
        /// Unlike the other groups, this one adds its tips without clearing any category first.
        /// </summary>
        private void TTGroup_PlayerScroll()
        {
            TutorialTipManager.Instance.RegisterTip(new TT_Scroll1());
            TutorialTipManager.Instance.RegisterTip(new TT_UnitStats());
            TutorialTip tip = new TT_GeneralPowerful();
            tip.Category = (int)TutorialTip.TTCategory.TTC_ACTNOTSELECTED;
            TutorialTipManager.Instance.RegisterTip(tip);
        }

        private void TTGroup_General()
        {
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTip.TTCategory.TTC_GENERAL);

            TutorialTipManager.Instance.RegisterTip(new TT_SelectTheGeneral());
            TutorialTipManager.Instance.RegisterTip(new TT_GeneralLose());
        }

        /// <summary>
        /// Removes every registered tip, whereas UnregisterCategory0Tips removes only TTC_GENERAL.
        /// </summary>
        private void UnregisterTutorialTips()
        {
            TutorialTipManager.Instance.UnRegisterAll();
        }

        private void UnregisterCategory0Tips()
        {
            TutorialTipManager.Instance.UnRegisterCategory(TutorialTip.TTCategory.TTC_GENERAL);
        }
        #endregion


        /// <summary>
        /// Completes once ScreenPlayLevel.RoundMode reports ROUND_EXIT.
        /// </summary>
        public class WaitForEndTurn : Command
        {
            public override bool IsComplete()
            {
                return ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_EXIT;
            }
        }
    }
}
