using AngelXNA.Infrastructure;
using AngelXNA.PlacementTool;

namespace AngelXNA.Actors
{
    /// <summary>
    /// A box placed in a level that names the area a ScenarioCamera shows: its Position is the
    /// centre and its Size the width and height. It only draws in the editor.
    /// </summary>
    [APTExport]
    [APTCategory("Script")]
    public class ScenarioCameraData : Actor
    {
        public override void Render(Camera aCamera, Microsoft.Xna.Framework.Graphics.GraphicsDevice aDevice)
        {
            if (World.Instance.IsEditor)
                base.Render(aCamera, aDevice);
        }
    }
}
