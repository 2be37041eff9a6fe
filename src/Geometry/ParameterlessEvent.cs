/*
 * Stores parameterless handlers in an ItemSet that AddHandler creates on demand; Raise invokes
 * each handler the set enumerates, and does nothing while no set exists.
 */
using System;
using System.Collections.Generic;

namespace Geometry {
    /// <summary>
    /// An event whose handler set is dropped once its last handler is removed.
    /// </summary>
    public sealed class ParameterlessEvent {

        private ItemSet<Action> handlers;

        public void AddHandler(Action function) {
            if (handlers == null)
                handlers = new ItemSet<Action>();
            handlers.Add(function);
        }
        public void RemoveHandler(Action function) {
            if (handlers == null)
                return;
            handlers.Remove(function);
            if (handlers.Count == 0) {
                handlers = null;
            }
        }
        public void Raise() {
            if (handlers == null)
                return;
            // The using block disposes the enumerator even if a handler throws, which stops the
            // loop and passes the exception to the caller.
            using (var enumerator = handlers.EnumerateKeys()) {
                while (enumerator.MoveNext()) {
                    enumerator.Current();
                }
            }
        }
    }
}
