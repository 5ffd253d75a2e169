using System;
using System.Linq;

using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;

namespace TBS
{
    /// <summary>
    /// Class <c SummerGod /c> represents the summer boss sprite
    /// and its associated animation information.
    /// </summary>
    [APTSizeConstrainProportion(true)]
    [APTCategoryAttribute("Summer")]
    [APTExport]
    public class SummerGod : SeasonGod
    {
        // -----------------------------------
        // Constructors and Destructor
        // -----------------------------------
        #region Constructors and Destructor

        /// <summary>
        /// Default constructor, sets up the animation and sprite
        /// information for the boss summer monster.
        /// </summary>
        public SummerGod():base(@"Anims\Units\SummerGod.ase")
        {
        }

        #endregion // Constructors and Destructor

        // -----------------------------------
        // Public methods and functions
        // -----------------------------------
        #region Public methods and functions

        public override SpritePart GetTalkSpritePart()
        {
            // The talk portrait is a named part inside this unit's sprite, and the path must match
            // a part in the .ase file.
            return SpriteObject.FindPart(@"Units\Raiden\FACE");
        }

        // Summer god uses only 0.5 norm length for attack phase because the animation itself is
        // very fast.
        public override float GetNormalizedPhaseLength(SpriteAnim anim)
        {
            // The match is a case-sensitive substring test, so any animation whose name contains
            // "Idle" keeps full length. All other animations are halved.
            if (anim.Name.Contains("Idle"))
                return 1.0f;

            return 0.5f;
        }


        #endregion // Public methods and functions
    }
}
