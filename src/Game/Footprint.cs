/*
 * Occupancy pairs a footprint with a reference to the Cargo that carries it. Footprint gives the
 * width and depth that Cargo adds to its used totals, and its occupant mask is what a CargoSpace's
 * constraints are matched against.
 */
using Geometry;

namespace Game
{
    public sealed class Occupancy
    {
        public readonly Footprint footprint;
        private Cargo carrier;

        public Occupancy(Footprint footprint)
        {
            this.footprint = footprint;
        }

        private Cargo Carrier
        {
            get
            {
                return this.carrier;
            }
            set
            {
                this.carrier = value;
            }
        }
    }

    public sealed class Footprint
    {
        [Tunable]
        public readonly double width;
        [Tunable]
        public readonly double depth;
        public readonly BitMask<Occupancy> occupant = default(BitMask<Occupancy>);

        public Footprint(double width, double depth)
        {
            this.width = width;
            this.depth = depth;
        }
    }
}
