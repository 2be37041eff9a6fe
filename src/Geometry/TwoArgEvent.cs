/*
 * Holds two-argument handlers in an ItemSet built by the first AddHandler call; Raise forwards
 * both arguments unchanged to each handler the set enumerates.
 */
using System;
using System.Collections.Generic;

namespace Geometry {
    /// <summary>
    /// An event whose handler set is dropped once its last handler is removed.
    /// </summary>
    public sealed class TwoArgEvent<A, T1> {

        private ItemSet<Action<A,T1>> handlers;

        public void AddHandler(Action<A, T1> function) {
            if (handlers == null)
                handlers = new ItemSet<Action<A, T1>>();
            handlers.Add(function);
        }
        public void RemoveHandler(Action<A, T1> function) {
            if (handlers == null)
                return;
            handlers.Remove(function);
            if (handlers.Count == 0) {
                handlers = null;
            }
        }
        public void Raise(A a, T1 b) {
            // A null set means no handlers are registered, so raising costs only this check and
            // allocates no enumerator.
            if (handlers == null)
                return;
            using (var enumerator = handlers.EnumerateKeys()) {
                while (enumerator.MoveNext()) {
                    enumerator.Current(a, b);
                }
            }
        }
    }
}
