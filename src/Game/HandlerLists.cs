/*
 * Static helpers that manage handler lists passed by ref, where null stands for an empty list.
 * Every operation takes the same single lock. The invoke methods copy the list to an array under
 * that lock and then call the handlers outside it. Handlers may therefore add or remove entries
 * while running; those changes only affect later invocations.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public static class HandlerLists
    {
        /// <summary>
        /// One lock object covers every list in the program, so work on unrelated lists still runs
        /// one thread at a time.
        /// </summary>
        private static System.Object syncRoot = new System.Object();

        public static void AddHandler(ref List<UnitCallback> handlers, UnitCallback handler)
        {
            lock (syncRoot)
            {
                if (handlers == null)
                    handlers = new List<UnitCallback>();
                handlers.Add(handler);
            }
        }

        public static void RemoveHandler(ref List<UnitCallback> handlers, UnitCallback handler)
        {
            lock (syncRoot)
            {
                if (handlers == null)
                    return;
                handlers.Remove(handler);
                // An emptied list goes back to null, so the invoke methods can return early
                // without allocating a snapshot.
                if (handlers.Count == 0)
                    handlers = null;
            }
        }

        public static void InvokeAll(ref List<UnitCallback> handlers, Binding binding)
        {
            UnitCallback[] snapshot;

            lock(syncRoot)
            {
                if (handlers == null)
                    return;

                // The snapshot keeps the list intact, so the same handlers fire again on the next
                // call.
                snapshot = handlers.ToArray();
            }

            int count = snapshot.Length;
            for(int i = 0; i < count; i++)
            {
                snapshot[i](binding);
            }
        }

        public static void InvokeAndClear(ref List<UnitCallback> handlers, Binding binding)
        {
            UnitCallback[] snapshot;
            lock (syncRoot)
            {
                if (handlers == null)
                    return;

                snapshot = handlers.ToArray();
                // Clearing and nulling the field under the lock means a concurrent or reentrant
                // raise finds null and fires nothing twice.
                handlers.Clear();
                handlers = null;
            }

            int count = snapshot.Length;
            for (int i = 0; i < count; i++)
            {
                snapshot[i](binding);
            }
        }
    }
}
