/*
 * Holds the width and depth limits and the occupant constraints of one cargo area. CreateCargo
 * makes a Cargo bound to this space, and that Cargo checks each load against these values.
 */
using Geometry;

namespace Game
{
    public sealed class CargoSpace
    {
        [Tunable]
        public readonly double width;
        [Tunable]
        public readonly double depth;
        public readonly FilterRule<Occupancy> constraints = default(FilterRule<Occupancy>);

        public CargoSpace(double width, double depth)
        {
            this.width = width;
            this.depth = depth;
        }

        public Cargo CreateCargo()
        {
            return new Cargo(this);
        }
    }
}
