/*
 * Runs a callback on a dedicated thread started in the constructor. That thread calls ProcessWork
 * once with an InvokeEventArgs holding this worker, the tag and the priority. Execute passes those
 * arguments to the callback.
 */
using System;
using System.Threading;


namespace Geometry
{
	public sealed class WorkerThread : PeriodicWorker
	{
		ParametersCallback callback;

		private Thread thread;
		
		public WorkerThread(TaskContainer container, String name, ParametersCallback callback, Object tag, int period, Priority priority)
			: base(container, name, period)
		{
			this.callback = callback;
			InvokeEventArgs args = new InvokeEventArgs(this, tag, priority);

			// The Priority value only travels inside the event arguments; the thread's own
			// priority changes only through ApplyPriority or SetPriority.
			ThreadStart startDelegate = new ThreadStart(delegate()
			{
				ProcessWork(args);
			});
			thread = new Thread(startDelegate);
			// The thread starts before the constructor returns, so the callback may run before the
			// caller holds the reference.
			thread.Start();
		}

		protected override void Execute(Object arg)
		{
			callback((InvokeEventArgs)arg);
		}
		
		public Thread Thread() { return thread; }
		public ThreadPriority Priority() { return thread.Priority; }
		public void ApplyPriority(ThreadPriority value) { thread.Priority = value; }

		public override void SetPriority(ThreadPriority priority)
		{
			ApplyPriority(priority);
		}
	}
}
