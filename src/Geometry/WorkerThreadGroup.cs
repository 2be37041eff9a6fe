using System.Threading;

namespace Geometry {
    /// <summary>
    /// Runs a handler on several threads. Each thread is assigned one set bit of the given flags.
    /// </summary>
    public sealed class WorkerThreadGroup : PeriodicWorker {

        // Event wait handle
        private AutoResetEvent[] events;

        // Array of threads from 0 to N
        private Thread[] threads;

        // Thread priority
        private ThreadPriority priority;
 

        // Handler invoked by each thread
        private ParametersHandler handler;

        
        /// <summary>
        /// Initialize threads with an action for them to complete.
        /// </summary>
        /// <param name="numThreads">The number of threads. Cannot be changed once constructed.</param>
        /// <param name="container">The owning task container.</param>
        /// <param name="name">The name of each thread.</param>
        /// <param name="action">The handler each thread invokes with its own arguments.</param>
        public WorkerThreadGroup(int numThreads, TaskContainer container, string name, ParametersHandler action, object arg, int period, int flags)
            : base(container, name, period) {

            // Arrays
            handler = action;
            threads = new Thread[numThreads];
            events = new AutoResetEvent[numThreads];

            // Task/thread ID
            int bitIndex = 0;
            int threadID = 0;

            // Start threads
            while (threadID < threads.Length) {

                // Find flag
                int flag;
                // Thread i takes the i-th lowest set bit of flags: flags 0b1010 with two threads
                // gives flags 2 and 8.
                for (; (flags & (1 << bitIndex)) == 0; ++bitIndex) ;
                flag = 1 << bitIndex;
                // Step past the bit just taken so the next thread searches above it.
                ++bitIndex;

                // Create AutoResetEvent
                events[threadID] = new AutoResetEvent(false);

                // Declared inside the loop, so each lambda captures its own context rather than
                // the last one.
                var context = new IndexedEventArgs(this, arg, threadID, flag);
                threads[threadID] = new Thread(new ThreadStart(() => ProcessWork(context)));
                threads[threadID].Start();

                ++threadID;
            }
        }

        protected override void Execute(object args) {
            handler((IndexedEventArgs)args);
        }

        public int GetThreadCount {
            get { return threads.Length; }
        }

        public ThreadPriority GetPriority {
            get { return priority; }
        }

        public void SetThreadPriority(ThreadPriority value) {
            priority = value;
            for (int i = 0; i < threads.Length; ++i) {
                var thread = threads[i];
                if (thread == null)
                    continue;
                thread.Priority = value;
            }
        }
    
        public override void SetPriority(ThreadPriority value) {
            SetThreadPriority(value);
        }
        public void SignalThread(int thread) {
            WaitForWork(events[thread]);
        }

        public void SignalAll() {
            for (int i = 0; i < threads.Length; ++i) {
                // One unit of work is queued per thread before that thread's event is set.
                QueueWork();
                events[i].Set();
            }
        }

        public void DrainWorkers() {
            // Keeps waiting until ActiveCount reaches zero.
            while (ActiveCount() != 0) {
                WaitDone();
            }
        }

        public override void Abort() {
            // Signalling after base.Abort releases any thread blocked on its AutoResetEvent.
            base.Abort();
            SignalAll();
        }
    }
}
