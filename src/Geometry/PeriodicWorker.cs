/*
 * Runs a background job once through ProcessWork, while a System.Threading.Timer signals an
 * auto-reset work event every period. Subclasses supply Execute. Callers of WaitForWork block
 * until the timer, QueueWork or Abort sets that event. doneWorkEvent lets other threads wait until
 * a worker parks in WaitForWork. waitEvent is set once ProcessWork ends, so WaitStop and IsStopped
 * can observe completion. A mutex offers a separate gate through AcquireGate and ReleaseGate.
 */
using System;
using System.Threading;


namespace Geometry
{
	public abstract class PeriodicWorker
	{
		int pendingCount;

		int threadCount;

		String threadName;
		
		TaskContainer container;

		int period;

		Timer timer;

		public abstract void SetPriority(ThreadPriority priority);

		protected abstract void Execute(Object arg);

		AutoResetEvent hasWorkToDoEvent = new AutoResetEvent(false);

		AutoResetEvent doneWorkEvent = new AutoResetEvent(false);

		ManualResetEvent abortedEvent = new ManualResetEvent(false);

		ManualResetEvent waitEvent = new ManualResetEvent(false);

		Mutex mutex = new Mutex();

		protected PeriodicWorker(TaskContainer container, String name, int period)
		{
			this.container = container;
			threadName = name;
			this.period = period;
		}

		public int PendingCount() { return pendingCount; }
		public int ActiveCount() { return threadCount; }
		public AutoResetEvent WorkEvent() { return hasWorkToDoEvent; }
		public AutoResetEvent DoneEvent() { return doneWorkEvent; }

		protected void ProcessWork(Object arg)
		{
			// restart the timer with the configured period
			int startPeriod = period;
			// Period is zeroed first because ChangePeriod returns early when the value is
			// unchanged. With a period of 50, for example, it is set to 0 and ChangePeriod(50)
			// then creates a timer firing every 50 ms.
			period = 0;
			ChangePeriod(startPeriod);
			
			// do work
			Interlocked.Increment(ref threadCount);
			Execute(arg);
			// Disposing the timer after Execute returns stops further ticks from setting the work
			// event.
			if(timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			Interlocked.Decrement(ref threadCount);

			// waitEvent is manual-reset, so it stays signalled, and Abort, WaitStop and IsStopped
			// all treat the worker as finished from then on.
			waitEvent.Set();
		}

		public int Period() { return period; }

		public void SetPeriod(int value)
		{
			ChangePeriod(value);
		}

		void ChangePeriod(int value)
		{
			if (period == value) return;

			period = value;
			// Zero disposes and drops the timer. The first non-zero value creates a timer whose
			// due time and interval both equal the value, and later values reuse it through
			// Change.
			if(value == 0)
			{
				if (timer != null)
					timer.Dispose();
				timer = null;
				return;
			}

			if (timer == null)
			{
				// The state object is the work event, which OnTimer sets on each tick.
				timer = new Timer(new TimerCallback(OnTimer), hasWorkToDoEvent, value, value);
				return;
			}

			timer.Change(value, value);
		}

		public void OnTimer(Object stateInfo)
		{
			AutoResetEvent hasWorkToDoEvent = (AutoResetEvent)stateInfo;
			hasWorkToDoEvent.Set();
		}

		static void WaitMore(EventWaitHandle waitHandle)
		{
			waitHandle.WaitOne();
		}
		
		public void QueueWork()
		{
			Interlocked.Increment(ref threadCount);
			hasWorkToDoEvent.Set();
		}

		public void WaitForWork()
		{
			WaitForWork(hasWorkToDoEvent);
		}

		protected void WaitForWork(AutoResetEvent workEvent)
		{
			// The caller is counted as pending rather than active, and doneWorkEvent is signalled
			// so WaitDone returns before this thread blocks. Being auto-reset, each Set of the
			// work event releases one waiter.
			Interlocked.Decrement(ref threadCount);
			Interlocked.Increment(ref pendingCount);
			doneWorkEvent.Set();
			WaitMore(workEvent);
			Interlocked.Decrement(ref pendingCount);
		}

		public void WaitDone()
		{
			WaitMore(doneWorkEvent);
		}

		public virtual void Abort()
		{
			// Once the worker has stopped, Abort does nothing. Otherwise it sets all three events,
			// so threads blocked in WaitForWork or WaitDone resume.
			if (waitEvent.WaitOne(0, false))
				return;
			this.hasWorkToDoEvent.Set();
			this.doneWorkEvent.Set();
			this.abortedEvent.Set();
		}

		public void WaitStop()
		{
			if (waitEvent.WaitOne(0, false))
				return;
			WaitMore(waitEvent);
		}

		public bool IsStopped { get { return waitEvent.WaitOne(0, false); } }
		
		public void AcquireGate()
		{
			mutex.WaitOne();
		}
		
		public void ReleaseGate()
		{
			mutex.ReleaseMutex();
		}
	}
}
