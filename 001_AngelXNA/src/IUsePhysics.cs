/*
 * Declares a pair of calls to create and destroy an object's physics.
 */
namespace AngelXNA
{
    public interface IUsePhysics
    {
        void CreatePhysics();
        void DestroyPhysics();
    }
}
