/*
 * Relays events from one EventDispatcher to Changed subscribers. The constructor builds the
 * dispatcher with default key and id values and subscribes OnDispatched, which passes each
 * InputTracker on and drops the state argument.
 */
using System;
using Geometry;

namespace App.Beams
{
	public sealed class PageHost
	{
		public readonly PageOwner Owner;

		internal EventDispatcher Dispatcher;

		internal PageIndex Index;

		public readonly Id<EventDispatcher> Pending = default(Id<EventDispatcher>);

		public PageHost(PageIndex index, PageOwner owner)
		{
			Index = index;
			Dispatcher = new EventDispatcher(EmptyKey, Pending);
			Dispatcher.Subscribe(new PageEventCallback<InputTracker>(OnDispatched));
			Owner = owner;
		}

		public event PageChangedHandler Changed;

		public static readonly Id<PageKey> EmptyKey = default(Id<PageKey>);

		private void OnDispatched(InputTracker tracker, object state)
		{
			// Copying to a local makes the null check and the call use the same delegate.
			PageChangedHandler handler = Changed;
			if (handler != null)
			{
				handler(tracker);
			}
		}
	}
}
