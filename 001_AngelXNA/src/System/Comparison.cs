/*
 * Declares System.Comparison; contravariant T lets a base-type comparer serve derived types.
 */
namespace System
{
    public delegate int Comparison<in T>(T x, T y);
}
