namespace Game
{
    /// <summary>
    /// The unit component of a vehicle (a unit definition's SoundKey): its engine coefficients and sensor range.
    /// Each unit made with it gets its vehicle wiring, a VehicleBinding on the unit's events; an aiming one (Aims) gets
    /// the aiming wiring, a FormationAgent, and has no thrust host.
    /// </summary>
    public sealed class VehicleSettings : TimedBody, IDescribable, ICaster
    {
        private readonly string name;
        private readonly double range;
        public bool Aims;

        public VehicleSettings(string name, Dimensions engine, double range)
            : base(10L, ref engine)
        {
            this.name = name;
            this.range = range;
        }

        public AbilityKind Category()
        {
            return AbilityKind.Lightning;
        }

        public string Label()
        {
            return name;
        }

        /// <summary>
        /// An aiming unit gets a FormationAgent, built only for its effect on the unit's events. It
        /// returns no thrust host, so callers must accept null.
        /// </summary>
        public IThrustHost Cast(EntityEvents events)
        {
            if (this.Aims)
            {
                // The agent is not kept here; only its constructor's wiring on the events matters.
                new FormationAgent<VehicleSettings>(this, events, range);
                return null;
            }
            return new VehicleBinding<VehicleSettings>(this, events, range);
        }
    }
}
