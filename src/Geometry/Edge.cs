/*
 * Declares an immutable pair of endpoints; RelationGraph treats Source and Target alike, filing
 * each edge under both nodes.
 */
#pragma warning disable CS1591, CS0729, CS8673, CS8670

namespace Geometry
{
    /// <summary>Edge between two nodes.</summary>
    public class Edge<T>
    {
        /// <summary>Source node.</summary>
        public readonly T Source;

        /// <summary>Target node.</summary>
        public readonly T Target;

        public Edge(T source, T target)
        {
            this.Source = source;
            this.Target = target;
        }
    }
}
