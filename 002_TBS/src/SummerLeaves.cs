/*
 * Summer decorative leaves that load their sprite and start on a random animation, so placed
 * copies don't all look the same.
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
  public class SummerLeaves : BuildingDecorative
  {
    public SummerLeaves()
      : base()
    {
      LoadASEFile("Anims\\Buildings\\Summer_leaves.ase", true);

      if (SpriteObject != null)
      {
        AnimIndex = MathUtil.RandomInt(0, SpriteObject.Anims.Count);
      }
    }
  }
}
