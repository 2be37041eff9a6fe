/*
 * Static query helper; FindNearby returns null, so callers must handle a null list.
 */
using System.Collections.Generic;

namespace Game
{
    public static class EntityQueries
    {
        public static List<Binding> FindNearby()
        {
            return null;
        }
    }
}
