/*
 * Same monk shrine, but it loads the no-snow animation through the base's sprite-free constructor
 * and sets its flame offset at 1 instead of 0.5.
 */
using System.Xml.Serialization;
using AngelXNA.PlacementTool;
using AngelXNA.Level;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Polenter.Serialization;
using TBS.Properties;
using AngelXNA;
using AngelXNA.Actors;

namespace TBS
{
  [APTExportAttribute()]
  [APTSizeConstrainProportionAttribute(false)]
  [APTCategoryAttribute("HauntBuildings")]

  public class MonkShrineNoSnow : MonkShrine
  {
    public MonkShrineNoSnow() :
      base(true)
    {
      LoadASEFile("Anims\\Buildings\\Monk_Shrine_No_Snow.ase", true);
      PlayAnim("Idle", true);
      m_selectOffset = new Vector2(4.25f, 5.0f);
      m_flameOffset = new Vector2(0, 1);
    }
  }
}
