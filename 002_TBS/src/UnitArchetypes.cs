/*
 * Holds one shared archetype instance per team and unit kind as public static fields, each built
 * with the name string passed to its constructor. Fields use a P1 to P4 prefix for the team, plus
 * one unprefixed Oni. Static initializers run in textual order when the class is first used.
 * Unless a field is reassigned, every reader gets the same object, so state changed on an
 * archetype is seen wherever that field is used. The four teams' sets are not identical: each team
 * has kinds the others lack.
 */
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;

namespace TBS
{
    public class UnitArchetypes : ActorArchetypeContainer
    {
        /// <summary>
        /// The instance constructor does nothing, because all archetypes live in static fields and
        /// exist without any instance being created.
        /// </summary>
        public UnitArchetypes()
        { }

        /// <summary>
        /// Team one's set is the only one with a Rifleman and the Yoko shogun variant.
        /// </summary>
        public static UnitArchetype P1Archer = new UnitArchetype_Archer("P1Archer");
        public static UnitArchetype P1Infantry = new UnitArchetype_Infantry("P1Infantry");
        public static UnitArchetype P1Cavalry = new UnitArchetype_Cavalry("P1Cavalry");
        public static UnitArchetype P1FoxMonk = new UnitArchetype_FoxMonk("P1FoxMonk");
        public static UnitArchetype P1CrowMonk = new UnitArchetype_CrowMonk("P1CrowMonk");
        public static UnitArchetype P1SalamanderMonk = new UnitArchetype_SalamanderMonk("P1SalamanderMonk");
        public static UnitArchetype P1General = new UnitArchetype_Shogun("P1General");
        public static UnitArchetype P1Oni = new UnitArchetype_Oni("P1Oni");
        public static UnitArchetype P1Rifleman = new UnitArchetype_Rifleman("P1Rifleman");
        public static UnitArchetype P1TanukiMonk = new UnitArchetype_TanukiMonk("P1TanukiMonk");
        /// <summary>
        /// The field name and the constructed name differ here: the field is P1ShogunYoko, but the
        /// archetype is built with the name P1GeneralYoko.
        /// </summary>
        public static UnitArchetype P1ShogunYoko = new UnitArchetype_ShogunYoko("P1GeneralYoko");

        /// <summary>
        /// Team two has the largest set. It adds a guard, the winter goddess, a shogun guard, and
        /// island variants of the shogun of the dead, guard and archer, none of which the other
        /// teams have.
        /// </summary>
        public static UnitArchetype P2Archer = new UnitArchetype_Archer("P2Archer");
        public static UnitArchetype P2Infantry = new UnitArchetype_Infantry("P2Infantry");
        public static UnitArchetype P2Cavalry = new UnitArchetype_Cavalry("P2Cavalry");
        public static UnitArchetype P2FoxMonk = new UnitArchetype_FoxMonk("P2FoxMonk");
        public static UnitArchetype P2CrowMonk = new UnitArchetype_CrowMonk("P2CrowMonk");
        public static UnitArchetype P2SalamanderMonk = new UnitArchetype_SalamanderMonk("P2SalamanderMonk");
        public static UnitArchetype P2General = new UnitArchetype_Shogun("P2General");
        public static UnitArchetype P2Guard = new UnitArchetype_Guard("P2Guard");
        public static UnitArchetype P2Oni = new UnitArchetype_Oni("P2Oni");
        public static UnitArchetype P2WinterGoddess = new UnitArchetype_WinterGoddess("P2WinterGoddess");
        public static UnitArchetype P2ShogunOfTheDead = new UnitArchetype_ShogunOfTheDead("P2ShogunOfTheDead");
        public static UnitArchetype P2ShogunGuard = new UnitArchetype_ShogunGuard("P2ShogunGuard");
        public static UnitArchetype P2TanukiMonk = new UnitArchetype_TanukiMonk("P2TanukiMonk");
        public static UnitArchetype P2ShogunOfTheDeadIsland = new UnitArchetype_ShogunOfTheDeadIsland("P2ShogunOfTheDeadIsland");
        public static UnitArchetype P2ShogunGuardIsland = new UnitArchetype_ShogunGuardIsland("P2ShogunGuardIsland");
        public static UnitArchetype P2ShogunArcherIsland = new UnitArchetype_ShogunArcherIsland("P2ShogunArcherIsland");

        /// <summary>
        /// Teams three and four have the same kinds: the basic archer, infantry and cavalry, three
        /// monks, a general, an oni, the shogun of the dead and the tanuki monk.
        /// </summary>
        public static UnitArchetype P3Archer = new UnitArchetype_Archer("P3Archer");
        public static UnitArchetype P3Infantry = new UnitArchetype_Infantry("P3Infantry");
        public static UnitArchetype P3Cavalry = new UnitArchetype_Cavalry("P3Cavalry");
        public static UnitArchetype P3FoxMonk = new UnitArchetype_FoxMonk("P3FoxMonk");
        public static UnitArchetype P3CrowMonk = new UnitArchetype_CrowMonk("P3CrowMonk");
        public static UnitArchetype P3SalamanderMonk = new UnitArchetype_SalamanderMonk("P3SalamanderMonk");
        public static UnitArchetype P3General = new UnitArchetype_Shogun("P3General");
        public static UnitArchetype P3Oni = new UnitArchetype_Oni("P3Oni");
        public static UnitArchetype P3ShogunOfTheDead = new UnitArchetype_ShogunOfTheDead("P3ShogunOfTheDead");
        public static UnitArchetype P3TanukiMonk = new UnitArchetype_TanukiMonk("P3TanukiMonk");

        public static UnitArchetype P4Archer = new UnitArchetype_Archer("P4Archer");
        public static UnitArchetype P4Infantry = new UnitArchetype_Infantry("P4Infantry");
        public static UnitArchetype P4Cavalry = new UnitArchetype_Cavalry("P4Cavalry");
        public static UnitArchetype P4FoxMonk = new UnitArchetype_FoxMonk("P4FoxMonk");
        public static UnitArchetype P4CrowMonk = new UnitArchetype_CrowMonk("P4CrowMonk");
        public static UnitArchetype P4SalamanderMonk = new UnitArchetype_SalamanderMonk("P4SalamanderMonk");
        public static UnitArchetype P4General = new UnitArchetype_Shogun("P4General");
        public static UnitArchetype P4Oni = new UnitArchetype_Oni("P4Oni");
        public static UnitArchetype P4ShogunOfTheDead = new UnitArchetype_ShogunOfTheDead("P4ShogunOfTheDead");
        public static UnitArchetype P4TanukiMonk = new UnitArchetype_TanukiMonk("P4TanukiMonk");

        /// <summary>
        /// This Oni has no team prefix. UnitDecorative.GetArchetype returns it for the ONI unit
        /// type.
        /// </summary>
        public static UnitArchetype Oni = new UnitArchetype_Oni("Oni");
    }
}
