using System;

namespace App.Beams
{
	public sealed class PageSession
	{
		public readonly PageHost Host;

		internal PageMap Map;

		public PageSession(PageHost host, InputTracker tracker)
		{
			Host = host;
			Map = new PageMap(host.Index.Lookup(PageIndex.Section.Primary), tracker);
		}

		public bool IsEnabled
		{
			get
			{
				return ((PageHandle<Optional<PageMap>, Optional<EventDispatcher>, Optional<PageKey>, InputTracker>)Map).IsEnabled;
			}
			set
			{
				PageHandle<Optional<PageMap>, Optional<EventDispatcher>, Optional<PageKey>, InputTracker> handle = (PageHandle<Optional<PageMap>, Optional<EventDispatcher>, Optional<PageKey>, InputTracker>)Map;
				if (handle.IsEnabled == value)
				{
					return;
				}
				handle.IsEnabled = value;
				if (value)
				{
					handle.Attach((IEventSource<Optional<EventDispatcher>, Optional<PageKey>, InputTracker>)Host.Dispatcher, IdGenerator.Generate(Host.Index.GetRoot(), Host.Owner), Host.Owner);
				}
				else
				{
					handle.Update();
				}
			}
		}
	}
}
