using System.Collections.Generic;

namespace App.Beams
{
    /// <summary>
    /// The visual an IVisualItem shows at a time; one object per visual.
    /// </summary>
    public class InputState
    {
    }

    /// <summary>
    /// A transform source's area (Width, Height) and the visuals of the nodes under it that it tracks.
    /// </summary>
    public class UiDispatchedSet : List<InputState>
    {
        public float Width;

        public float Height;

        /// <summary>
        /// Track adds even a visual already in the set, and Untrack removes only its first
        /// occurrence, doing nothing for one not tracked.
        /// </summary>
        public void Track(InputState visual)
        {
            Add(visual);
        }

        public void Untrack(InputState visual)
        {
            Remove(visual);
        }
    }
}
