using System;


namespace Geometry
{
	public class SourceEventArgs<ResourceDependency>
	{
		Object arg;
		ResourceDependency resource;
		int id;
		
		public SourceEventArgs(ResourceDependency resource, Object arg, int cntInstancing)
		{
			this.resource = resource;
			this.arg = arg;
			this.id = cntInstancing;
		}
		
		public ResourceDependency Source()
		{
			return resource;
		}
		
		public object Tag()
		{
			return arg;
		}
		
		public int Index()
		{
			return id;
		}
	}

	public sealed class InvokeEventArgs : SourceEventArgs<WorkerThread>
	{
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
			this.slot = slot;
		}

		public int Slot()
		{
			return slot;
		}
	}
}
