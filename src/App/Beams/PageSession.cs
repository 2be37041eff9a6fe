/*
 * Controls whether one PageMap, built from the host index's primary section and an InputTracker,
 * is attached to its host. Enabling attaches the map to the host's dispatcher, current frame and
 * owner; disabling calls Update, and setting the current value does nothing.
 */
using System;
using Geometry;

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
				return Map.IsEnabled;
			}
			set
			{
				PageHandle<Id<PageMap>, Id<EventDispatcher>, Id<PageKey>, InputTracker> handle = Map;
				if (handle.IsEnabled == value)
				{
					return;
				}
				handle.IsEnabled = value;
				if (value)
				{
					handle.Attach(Host.Dispatcher, Host.Index.GetFrame(), Host.Owner);
				}
				else
				{
					handle.Update();
				}
			}
		}
	}
}
