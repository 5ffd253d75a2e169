/*
 * Defines four tutorial tips, each a TBSTutorialTip subclass that checks the player's selected
 * unit through ScreenPlayLevel to decide whether a step applies or is done. The skull and infantry
 * tips call InitActionRequired and set DisableUnitSelect. The archer-attack tip only calls
 * InitActionRequired. The counterattack hint overrides HasRequirements instead of HasPerformed.
 * Two tips also override Start: one registers input handlers that Stop removes again, and the
 * other selects a named unit before the base start runs.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Input;
using TBS.Properties;
using Microsoft.Xna.Framework;

namespace TBS
{
    public class TT_EatSkull : TBSTutorialTip
    {
        public TT_EatSkull()
            : base()
        {
            DisableUnitSelect = true;
            InitActionRequired();

            // The prompt is chosen once, at construction. With a gamepad it shows the shared text
            // plus the X button image. With a mouse and no gamepad it shows the keyboard text
            // alone. With neither it shows the shared text plus the mobile use-button icon.
            if (InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_EATSKULL);
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.X));
            }
            else if (InputManager.Instance.IsMouseConnected())
                AddText(AllResources.TT_EATSKULL_KEYBD);
            else
            {
                AddText(AllResources.TT_EATSKULL);
                AddImage("Mobile\\usebtn_icon");
            }
        }

        /// <summary>
        /// Counts as done as soon as the selected unit is in ACTION mode with the PICKUP_SKULL
        /// action; with no selected unit it returns false.
        /// </summary>
        public override bool HasPerformed()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if ((unit != null) && (unit.GetMode() == Unit.Modes.ACTION) && (unit.GetAction() == UnitAction.Types.PICKUP_SKULL))
                return true;

            return false;
        }

        public override void Start()
        {
            base.Start();
            // Each listed button and key gets an empty handler, registered with this tip as owner.
            // X, the button shown in the prompt, is not among them. Stop removes exactly this set,
            // so both lists must stay identical or a registration outlives the tip.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnNothingBtn, this, true);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnNothingBtn, this, true);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnNothingBtn, this, true);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Y, OnNothingBtn, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Tab, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Y, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.B, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.A, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnNothingKey, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.I, OnNothingKey, this, true);
        }

        public override void Stop()
        {
            base.Stop();
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnNothingBtn, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnNothingBtn, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnNothingBtn, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Y, OnNothingBtn, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Tab, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Y, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.B, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.A, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnNothingKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.I, OnNothingKey, this);
        }

        /// <summary>
        /// Both handlers have empty bodies; they exist only to be registered in Start and removed
        /// in Stop.
        /// </summary>
        void OnNothingBtn(Object sender, InputManager.GamePadButton btn, int controllerIndex)
        {
        }
        void OnNothingKey(Object sender, Microsoft.Xna.Framework.Input.Keys k)
        {
        }
    }

    public class TT_AttackArcher : TBSTutorialTip
    {
        public TT_AttackArcher()
            : base()
        {
            InitActionRequired();
            AddText(AllResources.TT_ATTACKARCHER1);
            AddText(AllResources.TT_ATTACKARCHER2);
        }

        public override bool HasPerformed()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // All five checks must hold: an archer, executing an order, in ACTION mode, with
            // ATTACK chosen. The null test comes first, so the later calls never run on a null
            // unit.
            if ((unit != null) && (unit.GetArchetype() is UnitArchetype_Archer) && unit.IsExecutingOrder && (unit.GetMode() == Unit.Modes.ACTION) && (unit.GetAction() == UnitAction.Types.ATTACK))
                return true;

            return false;
        }
    }

    public class TT_ArcherNoMeleeCounterAttack : TBSTutorialTip
    {
        public TT_ArcherNoMeleeCounterAttack()
            : base()
        {
            AddText(AllResources.TT_ARCHERNOMELEECOUNTER);
        }

        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // True only while an archer is still picking an ATTACK target in TARGET_SELECT mode,
            // the target is not an archer, and TestCounter reports no counter for this pair. The
            // target null test comes before the target's archetype test, so GetArchetype is never
            // called on null.
            if ((unit != null) && (unit.GetArchetype() is UnitArchetype_Archer) && unit.IsExecutingOrder && (unit.GetMode() == Unit.Modes.TARGET_SELECT) && (unit.GetAction() == UnitAction.Types.ATTACK) &&
                (unit.GetTarget() != null) && !(unit.GetTarget().GetArchetype() is UnitArchetype_Archer) && !UnitAction_Attack.TestCounter(unit, unit.GetTarget()))
                return true;

            return false;
        }
    }

    public class TT_ActivateInfantryKnockoff : TBSTutorialTip
    {
        public TT_ActivateInfantryKnockoff()
            : base()
        {
            InitActionRequired();
            DisableUnitSelect = true;
            AddText(AllResources.TT_ACTIVATEINFANTRY);
        }

        public override void Start() 
        {
            // Prefers the unit named TomTom and falls back to the one named Infantry. A name that
            // resolves to a non-Unit actor yields null through the as cast, and dead units are
            // skipped, so if neither qualifies the selection is left unchanged.
            Unit unit = Actor.GetNamed("TomTom") as Unit;
            if ((unit != null) && !unit.IsDead())
            {
                SelectedActor.Instance.SetSelection(unit, true);
            }
            else
            {
                unit = Actor.GetNamed("Infantry") as Unit;
                if ((unit != null) && !unit.IsDead())
                {
                    SelectedActor.Instance.SetSelection(unit, true);
                }
            }
            base.Start();            
        }

        public override bool HasPerformed()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            // Done once the selected unit is any infantry executing an order, not necessarily the
            // unit Start selected.
            if ((unit != null) && (unit.GetArchetype() is UnitArchetype_Infantry) && unit.IsExecutingOrder)
                return true;

            return false;
        }
    }
}
