/*
 * Two comparers order ScheduledItem values by ascending medDistance, and neither ever returns 0.
 */
using System.Collections.Generic;

namespace Geometry
{
    public sealed class AscendingKeyComparer : IComparer<ScheduledItem>
    {
        public int Compare(ScheduledItem a, ScheduledItem b)
        {
            float dif = a.medDistance - b.medDistance;

            // Equal keys report the first item as greater, so a tie never yields 0.
            if (dif == 0) return 1;
            if (dif < 0) return -1;
            return 1;
        }
    }
        sealed class StableKeyComparer : IComparer<ScheduledItem>
        {
            public int Compare(ScheduledItem a, ScheduledItem b)
            {
                float dif = a.medDistance - b.medDistance;

                // Here a tie reports the first item as smaller instead.
                if (dif == 0) return -1;
                if (dif < 0) return -1;
                return 1;
        }
        }
}
