/*
 * Lists the targeting states, from NONE through ACTING and NOTACTING, that
 * ITargetable.SetTargetingState takes and GetTargetingState returns.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Messaging;
using AngelXNA.Input;

namespace TBS
{
    //==========================================================================================
    // TARGETING STATE
    //==========================================================================================
    public enum TargetingState
    {
        NONE,
        GLEAM,
        NOTVALID,
        NOTSELECTED,
        SELECTED,
        ACTING,
        NOTACTING
    };
}
