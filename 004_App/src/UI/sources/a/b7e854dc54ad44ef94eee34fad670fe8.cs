using System;

namespace App.Beams
{
	public sealed class PageHost
	{
		public readonly PageOwner Owner;

		internal EventDispatcher Dispatcher;

		internal PageIndex Index;

		public readonly Optional<EventDispatcher> Pending = default(Optional<EventDispatcher>);

		public PageHost(PageIndex index, PageOwner owner)
		{
			Index = index;
			Dispatcher = new EventDispatcher(EmptyKey, Pending);
			((IEventSource<Optional<EventDispatcher>, Optional<PageKey>, InputTracker>)Dispatcher).Subscribe(new PageEventCallback<InputTracker>(OnDispatched));
			Owner = owner;
		}

		public event PageChangedHandler Changed;

		public static readonly Optional<PageKey> EmptyKey = default(Optional<PageKey>);

		private void OnDispatched(InputTracker tracker, object state)
		{
			PageChangedHandler handler = Changed;
			if (handler != null)
			{
				handler(tracker);
			}
		}
	}
}
