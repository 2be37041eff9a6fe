/*
 * Keeps track of which units are loaded into one CargoSpace and how much of its width and depth
 * their footprints use. CanLoad sorts a unit into one outcome and changes nothing. Load calls
 * CanLoad first and changes state only on Fits. Unload reverses what Load added.
 */
namespace Game
{
    using System;
    using System.Collections.Generic;
    using Geometry;

    public sealed class Cargo
    {
        public readonly CargoSpace space;
        /// <summary>
        /// These are running sums of the footprints of the carried units. Load adds to them and
        /// Unload subtracts, so they stay correct only if every change to units goes through those
        /// two methods.
        /// </summary>
        private double usedWidth;
        private double usedDepth;
        private readonly ItemSet<Binding> units = new ItemSet<Binding>();

        public Cargo(CargoSpace space)
        {
            this.space = space;
        }

        /// <summary>
        /// The checks run in order: a missing footprint, then the space's constraints, then whether
        /// the unit is already carried, then width, then depth. The limits use a strict
        /// greater-than, so reaching the limit exactly still fits. For example, with space width 10
        /// and used width 7, a footprint of width 3 fits, but width 4 gives 11 &gt; 10 and returns
        /// TooWide.
        /// </summary>
        private Tile CanLoad(Binding unit)
        {
            Footprint footprint = unit.Template.Footprint;
            if (footprint == null)
            {
                return Tile.NoFootprint;
            }
            if (!this.space.constraints.Matches(footprint.occupant))
            {
                return Tile.NotAllowed;
            }
            // A unit that is already carried skips the capacity checks and returns AlreadyCarried.
            // Loading it again therefore never counts its size twice.
            if (!this.units.Contains(unit))
            {
                if (this.usedWidth + footprint.width > this.space.width)
                {
                    return Tile.TooWide;
                }
                if (this.usedDepth + footprint.depth > this.space.depth)
                {
                    return Tile.TooDeep;
                }
                return Tile.Fits;
            }
            return Tile.AlreadyCarried;
        }

        private Tile Load(Binding unit)
        {
            Tile result = this.CanLoad(unit);
            if (result != Tile.Fits)
            {
                return result;
            }
            // Load returns Loaded rather than Fits, so callers can tell a completed load from a
            // check that only passed.
            this.units.Add(unit);
            Footprint footprint = unit.Template.Footprint;
            this.usedWidth += footprint.width;
            this.usedDepth += footprint.depth;
            return Tile.Loaded;
        }

        private void Unload(Binding unit)
        {
            // Unloading a unit that is not in the set throws. The totals are never reduced for a
            // unit that was never added.
            if (!this.units.Contains(unit))
            {
                throw new ArgumentException("Unit not carried by this carrier.");
            }
            this.units.Remove(unit);
            Footprint footprint = unit.Template.Footprint;
            // Only a unit with a footprint can have been loaded, so this guard matters only if the
            // template's footprint became null after loading.
            if (footprint != null)
            {
                this.usedWidth -= footprint.width;
                this.usedDepth -= footprint.depth;
            }
        }

        private bool Contains(Binding unit)
        {
            return this.units.Contains(unit);
        }

        public IEnumerable<Binding> Units()
        {
            // This returns the set itself, so callers see later loads and unloads.
            return this.units;
        }

        private double GetUsedWidth()
        {
            return this.usedWidth;
        }

        private double GetUsedDepth()
        {
            return this.usedDepth;
        }
    }
}
