/*
 * Event argument types that carry a source, an untyped tag and an integer index. InvokeEventArgs
 * stores a Priority as the index, and IndexedEventArgs adds a slot number.
 */
using System;


namespace Geometry
{
	public class SourceEventArgs<TSource>
	{
		Object arg;
		TSource source;
		int index;
		
		public SourceEventArgs(TSource source, Object arg, int index)
		{
			this.source = source;
			this.arg = arg;
			this.index = index;
		}
		
		public TSource Source()
		{
			return source;
		}
		
		public object Tag()
		{
			return arg;
		}
		
		public int Index()
		{
			return index;
		}
	}

	public sealed class InvokeEventArgs : SourceEventArgs<WorkerThread>
	{
		/// <summary>
		/// The priority is cast to int and stored as the index, so Index() returns its numeric
		/// value.
		/// </summary>
		public InvokeEventArgs(WorkerThread owner, Object arg, Priority priority)
			: base(owner, arg, (int)priority)
		{
		}
	}

	public sealed class IndexedEventArgs : SourceEventArgs<WorkerThreadGroup>
	{
		int slot;

		public IndexedEventArgs(WorkerThreadGroup owner, Object arg, int slot, int index)
			: base(owner, arg, index)
		{
			// The slot is kept separately from the index, so both can be read back from the same
			// event.
			this.slot = slot;
		}

		public int Slot()
		{
			return slot;
		}
	}
}
