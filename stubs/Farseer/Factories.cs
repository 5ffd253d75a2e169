// Stands in for Farseer Physics' FarseerPhysics.Factories (BodyFactory, FixtureFactory): creating
// bodies in a world and a body with one rectangle fixture. Written from the callers; not Farseer's
// code.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>
        /// A static body at the origin with no fixtures.
        /// </summary>
        public static Body CreateBody(World world, object userData = null)
        {
            return world.CreateBody(Vector2.Zero, userData);
        }

        public static Body CreateBody(World world, Vector2 position, object userData = null)
        {
            return world.CreateBody(position, userData);
        }
    }

    public static class FixtureFactory
    {
        /// <summary>
        /// A static body at position holding one width by height box centred on it.
        /// </summary>
        public static Fixture CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            Body body = BodyFactory.CreateBody(world, position);
            Vertices box = PolygonTools.CreateRectangle(width * 0.5f, height * 0.5f, Vector2.Zero, 0);
            return body.CreateFixture(new PolygonShape(box, density));
        }
    }
}
