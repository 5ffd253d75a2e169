/*
 * Decorative pine tree that starts on a random animation from its sprite. Outside the editor it is
 * frozen on that animation's current frame, and it reports that it can obscure units.
 */
using System;
using System.Linq;
using AngelXNA.PlacementTool;
using AngelXNA.Level;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using TBS.Properties;
using AngelXNA;

namespace TBS
{
  [APTExportAttribute()]
  [APTSizeConstrainProportionAttribute(false)]
  [APTCategoryAttribute("Summer")]
  public class PineTree : BuildingDecorative
  {
    public PineTree()
      : base()
    {
      LoadASEFile("Anims\\Buildings\\Small_Pine_Trees.ase", true);

      if (SpriteObject != null)
      {
        // Picks a random animation index at construction, so neighbouring trees vary.
        AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
      }
    }

    public override int AnimIndex
    {
      get
      {
        return base.AnimIndex;
      }
      set
      {
        // The base setter switches animation. Outside the editor the sprite is then stopped, so
        // the tree holds a still image.
        base.AnimIndex = value;

        // If we're selecting pine trees in the editor, we don't want them to animate
        if (SpriteObject != null && !World.Instance.IsEditor)
        {
          SpriteObject.Stop();
        }
      }
    }

    /// <summary>
    /// Always true for this tree, unlike the other decorative types in these files, which do not
    /// override it.
    /// </summary>
    public override bool CanObscureUnits()
    {
      return true;
    }
  }
}
