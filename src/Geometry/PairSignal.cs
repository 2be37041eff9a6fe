/*
 * Empty generic class with two type parameters and no members.
 */
namespace Geometry {
    public sealed class PairSignal<A, T1> {
    }
}
