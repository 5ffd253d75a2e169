/*
 * Placeholder dialog that shows nothing of its own and counts as finished once the platform Guide
 * overlay is no longer visible; Create always returns one shared instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    public class DialogStubWaitForGuide : Dialog
    {
        private static DialogStubWaitForGuide s_instance;

        public static DialogStubWaitForGuide Create()
        {
            if (s_instance == null)
                s_instance = new DialogStubWaitForGuide();

            return s_instance;
        }

        public override bool IsDone()
        {
            return !Guide.IsVisible;
        }

        
    }
}
