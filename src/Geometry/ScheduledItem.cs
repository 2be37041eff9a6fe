namespace Geometry
{
    /// <summary>
    /// An item ordered by its median (depth) distance.
    /// </summary>
    public class ScheduledItem
    {
        /// <summary>
        /// Public and unchecked; a NaN here cannot be ordered consistently against other items.
        /// </summary>
        public float medDistance;
    }
}
