using System.Collections.Generic;

namespace Geometry {
    /// <summary>
    /// A queue of tasks.
    /// </summary>
    public sealed class TaskContainer {
        /// <summary>
        /// Holds both single workers and thread groups. AbortAll, WaitAllStopped and IsComplete
        /// walk them in the order they were added.
        /// </summary>
        private List<PeriodicWorker> workers = new List<PeriodicWorker>();

        /// <summary>
        /// Creates a worker task.
        /// </summary>
        /// <param name="name">The name of the task.</param>
        /// <param name="callback">The callback the task runs.</param>
        public WorkerThread AddTask(string name, ParametersCallback callback, object tag, int period, Priority priority) {
            var worker = new WorkerThread(this, name, callback, tag, period, priority);
            workers.Add(worker);
            return worker;
        }

        /// <summary>
        /// Creates a task manager.
        /// </summary>
        /// <param name="numThreads">The number of threads the manager will use.</param>
        /// <param name="name">The name of all the threads.</param>
        /// <param name="action">The event each thread will delegate to.</param>
        public WorkerThreadGroup AddWorkerGroup(int numThreads, string name, ParametersHandler action, object arg, int period, int flags) {
            WorkerThreadGroup group = new WorkerThreadGroup(numThreads, this, name, action, arg, period, flags);
            workers.Add(group);
            return group;
        }

        /// <summary>
        /// Aborts every task.
        /// </summary>
        public void AbortAll() {
            // Only asks each worker to abort. Follow with WaitAllStopped to block until they have
            // ended.
            for (int i = 0; i < workers.Count; ++i)
                workers[i].Abort();
        }

        /// <summary>
        /// Pauses execution until all tasks have finished.
        /// </summary>
        public void WaitAllStopped() {
            for (int i = 0; i < workers.Count; ++i)
                workers[i].WaitStop();
        }

        public bool IsComplete {
            get {
                // Returns true for an empty container, since no worker is left to report running.
                for (int i = 0; i < workers.Count; ++i)
                    if (!workers[i].IsStopped)
                        return false;
                return true;
            }
        }
    }
}
