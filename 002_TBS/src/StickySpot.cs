/*
 * Runs a script marker that is never hauntable but keeps haunt collision and base physics only
 * while visible. It draws its 5×5 marker sprite only when no unit occupies it. Its Visible setter
 * orders teardown and setup around the flag, because CreatePhysics and DestroyPhysics act only
 * while Visible is true.
 */
using AngelXNA.PlacementTool;
using AngelXNA.Level;
using AngelXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace TBS
{
  [APTExportAttribute()]
  [APTSizeConstrainProportionAttribute(false)]
  [APTCategoryAttribute("Script")]
  public class StickySpot : BuildingHauntable
  {
    public override bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        // Setting the same value does nothing, so physics is never created or destroyed twice.
        if (value != base.Visible)
        {
          if (!value)
          {
            // Destroyed while still visible, otherwise DestroyPhysics would skip it; on showing,
            // the flag is set before CreatePhysics for the same reason.
            DestroyPhysics();
            base.Visible = value;
          }
          else
          {
            base.Visible = value;
            CreatePhysics();
          }
        }
      }
    }

    public StickySpot()
    {
      SetSprite("Props\\marker");
      Size = new Vector2(5.0f, 5.0f);
    }

    public override bool IsHauntable()
    {
      return false;
    }

    public override Vector2 GetHauntPosition()
    {
      return Position;
    }

    public override void CreatePhysics()
    {
      if (Visible)
      {
        base.CreatePhysics();
        CreateHauntCollision();
      }
    }

    public override void DestroyPhysics()
    {
      if (Visible)
      {
        DestroyHauntCollision();
        base.DestroyPhysics();
      }
    }

    public override void Render(Camera aCamera, GraphicsDevice aDevice)
    {
      // The marker is hidden while a unit occupies the spot.
      if (m_occupier == null)
      {
        base.Render(aCamera, aDevice);
      }
    }
  }
}
