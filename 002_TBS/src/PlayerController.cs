/*
 * Declares three event delegate shapes and four interfaces for game objects that carry effects,
 * can be selected, can be targeted by unit actions, or can execute issued orders. The delegates
 * follow the usual sender-plus-event-args pattern, each with its own args type. Unit, UnitAction
 * and TargetingState appear in these signatures, so targeting and order code can work through the
 * interfaces instead of concrete classes.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using AngelXNA;
using AngelXNA.Messaging;

using TBS;
using TBS.UI;
using TBS.UI.InGameDialogs;

namespace TBS
{
    public delegate void PlayerControllerDisconnectEventHandler( Object sender, PlayerControllerDisconnectEventArgs e );

    public delegate void GamerEventHandler( Object sender, GamerEventArgs e );

    public delegate void PlayerEventHandler( Object sender, PlayerEventArgs e );

    public interface IEffectOwner
    {
        /// <summary>
        /// Live list of effects currently attached to the owner.
        /// </summary>
        List<UnitFX> Effects { get;}
        /// <summary>
        /// Effect types kept separately from the live Effects list.
        /// </summary>
        List<UnitFX.FXType> SavedEffectTypes { get; }
    };

    public interface ISelectable
    {
        bool IsSelected { get; }
        bool IsSelectable { get; }
        Vector2 SelectHighlightPosition { get; }

        void Select();
        void Deselect();

    };

    public interface ITargetable
    {
        /// <summary>
        /// Sets the visual targeting state, given the unit doing the targeting and the action type,
        /// with allowOutline as a flag passed along with the state.
        /// </summary>
        void SetTargetingState(TargetingState value, Unit targeter, UnitAction.Types actionType, bool allowOutline);
        TargetingState GetTargetingState();

        /// <summary>
        /// Asks whether this object can be targeted by the given unit for the given action type.
        /// </summary>
        bool IsPossibleTarget( UnitAction.Types actionType, Unit targeter);

        Vector2 GetPos();

        void RenderShapeForHint(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice);

        string GetHUDText(UnitAction.Types actionType, Unit instigator);
        string GetInfoString();

        /// <summary>
        /// Hit-tests a world position against this target and returns true on a hit.
        /// </summary>
        bool TargetPick(Vector2 worldPos);

        Vector2 DefaultSize { get; }
        bool RaycastCacheNeedsUpdate();
    };

    public interface IOrderExecutor
    {
        bool IsOrderable { get; }
        /// <summary>
        /// Has a setter as well as a getter, so callers of the interface can change this flag
        /// themselves.
        /// </summary>
        bool IsExecutingOrder { get; set; }
        bool AcceptsMultipleOrders { get; }

        UnitOwner GetOwner();

        void OnOrderIssue();
        void OnOrderCancel();

        void OrderExecuteStart();   // Set up order execution.  Order will not execute until the player moves or acts
        void OrderExecuteStop(); // Called when the order is done. This is where we would update best point outcomes

        /// <summary>
        /// Four separate action arrays, split into primary, secondary, tertiary and cancel groups.
        /// </summary>
        UnitAction[] PrimaryActions{ get;}
        UnitAction[] SecondaryActions{ get;}
        UnitAction[] TertiaryActions{ get;}
        UnitAction[] CancelActions{ get;}
    };
}
