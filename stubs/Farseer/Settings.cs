// Stands in for the game's sensor category bits kept in its Farseer Physics copy: FarseerPhysics.Settings'
// AOE_FLAG and PORTAL_SENSOR_FLAG, and FarseerPhysics.Dynamics.B2Collisions' carry and unit-avoid sensor
// categories (Farseer's Cat14 and Cat15). Fixtures in these categories are made sensors by their owners.
// The bits sit above the engine's Physics.CollisionLayer (Terrain 0, map flags 1-8, Lethal 9, IntTral 10)
// so no map flag or engine layer shares them. Written from the callers; not Farseer's code.
using FarseerPhysics.Dynamics;

namespace FarseerPhysics
{
    public static class Settings
    {
        public const Category AOE_FLAG = (Category)(1 << 11);
        public const Category PORTAL_SENSOR_FLAG = (Category)(1 << 12);
    }
}

namespace FarseerPhysics.Dynamics
{
    [System.Flags]
    public enum B2Collisions
    {
        Category14_CarrySensors = 1 << 13,
        Category15_UnitAvoidSensors = 1 << 14,
    }
}
