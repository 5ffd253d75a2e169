/*
 * A menu button tied to the gamepad Y button, whose label is rebuilt each time it is added to the
 * world. With a controller connected, the label is the change text, the Y button image, then the
 * view text. Otherwise it is one combined change-view string.
 */
using Microsoft.Xna.Framework.GamerServices;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using TBS.Properties;

namespace TBS
{
    internal class ChangeViewButton : TBSFEMenuButton
    {
        public ChangeViewButton()
            : base( InputManager.GamePadButton.Y )
        {
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
            
            // The label is cleared first, so each addition rebuilds it from nothing.
            Clear();
            if ( InputManager.Instance.IsGamePadConnected() )
            {
                AddText( AllResources.DLG_LBOARDS_CHANGE + " " );
                AddImage( Screen.GetButtonImageName( InputManager.GamePadButton.Y ) );
                AddText( " " + AllResources.DLG_LBOARDS_VIEW );
                
            }
            else
            {
                AddText( AllResources.DLG_LBOARDS_CHANGEVIEW );
            }
        }
    }
}
