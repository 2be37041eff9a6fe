/*
 * Keeps single-argument handlers in an ItemSet created on the first AddHandler call; Raise calls
 * each handler enumerated from that set with the same argument.
 */
using System;
using System.Collections.Generic;

namespace Geometry {
    /// <summary>
    /// An event whose handler set is dropped once its last handler is removed.
    /// </summary>
    public sealed class OneArgEvent<A> {

        private ItemSet<Action<A>> handlers;

        public void AddHandler(Action<A> function) {
            if (handlers == null)
                handlers = new ItemSet<Action<A>>();
            handlers.Add(function);
        }
        public void RemoveHandler(Action<A> function) {
            if (handlers == null)
                return;
            handlers.Remove(function);
            // Setting the set to null lets Raise and RemoveHandler take their early-return path
            // until a handler is added again.
            if (handlers.Count == 0) {
                handlers = null;
            }
        }
        public void Raise(A a) {
            if (handlers == null)
                return;
            using (var enumerator = handlers.EnumerateKeys()) {
                while (enumerator.MoveNext()) {
                    enumerator.Current(a);
                }
            }
        }
    }
}
