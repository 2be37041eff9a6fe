using System;
using System.Collections.Generic;
using Geometry;

namespace App.Beams
{
	/// <summary>
	/// The pages of the window by section, and the input trackers it runs each frame (<see cref="Update"/>).
	/// </summary>
	public sealed class PageIndex
	{
		public enum Section
		{
			Primary
		}

		private readonly Dictionary<Section, PageKey> keys = new Dictionary<Section, PageKey>();

		private readonly List<InputTracker> trackers = new List<InputTracker>();

		private Tick frame = Tick.Zero;

		/// <summary>
		/// A section's key is created on first lookup, and the same key is returned after that.
		/// </summary>
		public PageKey Lookup(Section section)
		{
			PageKey key;
			if (!keys.TryGetValue(section, out key))
			{
				key = new PageKey();
				keys[section] = key;
			}
			return key;
		}

		/// <summary>The frame the index is at: the stamp a page is attached with.</summary>
		public Tick GetFrame()
		{
			return frame;
		}

		internal void Add(InputTracker tracker)
		{
			trackers.Add(tracker);
		}

		/// <summary>One frame: every tracker's update, then every tracker's end.</summary>
		public void Update()
		{
			// Advanced first, so GetFrame during this update already returns the new frame.
			frame++;
			// A tracker added during the frame runs from the next Update.
			InputTracker[] current = trackers.ToArray();
			for (int i = 0; i < current.Length; i++)
			{
				current[i].RaiseUpdate();
			}
			// Every tracker's update runs before any tracker's end.
			for (int i = 0; i < current.Length; i++)
			{
				current[i].RaiseEnd();
			}
		}
	}

	public sealed class PageKey
	{
	}

	public sealed class PageOwner
	{
	}

	public delegate void PageEventCallback<T>(T tracker, object state);

	public delegate void PageChangedHandler(InputTracker tracker);

	public interface IEventSource<TSource, TKey, TTracker>
	{
		void Subscribe(PageEventCallback<TTracker> callback);

		void Dispatch(TTracker tracker, object state);
	}

	public interface PageHandle<TMap, TSource, TKey, TTracker>
	{
		bool IsEnabled { get; set; }

		void Attach(IEventSource<TSource, TKey, TTracker> source, Tick stamp, PageOwner owner);

		void Update();
	}

	/// <summary>Hands the events raised on it to its subscribers.</summary>
	public sealed class EventDispatcher : IEventSource<Id<EventDispatcher>, Id<PageKey>, InputTracker>
	{
		private PageEventCallback<InputTracker> callbacks;

		public EventDispatcher(Id<PageKey> key, Id<EventDispatcher> parent)
		{
		}

		public void Subscribe(PageEventCallback<InputTracker> callback)
		{
			// Each call adds to the multicast list, so a callback subscribed twice runs twice.
			callbacks += callback;
		}

		public void Dispatch(InputTracker tracker, object state)
		{
			PageEventCallback<InputTracker> handler = callbacks;
			if (handler != null)
			{
				handler(tracker, state);
			}
		}
	}

	/// <summary>
	/// One page of a section: while it is attached to an event source, each update of its tracker is dispatched
	/// there, with the frames since it was attached as the state.
	/// </summary>
	public sealed class PageMap : PageHandle<Id<PageMap>, Id<EventDispatcher>, Id<PageKey>, InputTracker>
	{
		private readonly PageKey key;

		private readonly InputTracker tracker;

		private IEventSource<Id<EventDispatcher>, Id<PageKey>, InputTracker> source;

		private Tick attached;

		private Tick frame;

		public PageMap(PageKey key, InputTracker tracker)
		{
			this.key = key;
			this.tracker = tracker;
		}

		public bool IsEnabled { get; set; }

		public void Attach(IEventSource<Id<EventDispatcher>, Id<PageKey>, InputTracker> source, Tick stamp, PageOwner owner)
		{
			this.source = source;
			// frame then counts this page's updates from the stamp. Attached at 10, its third
			// update dispatches 3.0.
			attached = frame = stamp;
			// Each Attach adds the handler again. Only Update with IsEnabled off removes it.
			tracker.AddUpdateHandler(OnTrackerUpdate);
		}

		/// <summary>Brings the page in line with IsEnabled: a page turned off leaves its event source.</summary>
		public void Update()
		{
			// Only detaches. Turning a page on does nothing here.
			if (!IsEnabled && source != null)
			{
				tracker.RemoveUpdateHandler(OnTrackerUpdate);
				source = null;
			}
		}

		private void OnTrackerUpdate(InputTracker t)
		{
			frame++;
			// The state is passed as a boxed double.
			source.Dispatch(t, (double)(frame - attached));
		}
	}
}
