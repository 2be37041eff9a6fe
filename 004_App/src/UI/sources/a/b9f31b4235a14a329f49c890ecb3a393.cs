using System;

namespace App.Beams
{
	public sealed class ActivityFactory
	{
		private TraceSink sink;

		private ChunkStreamer processor;

		public ActivityFactory(InputHandler input)
		{
			Initialize(input);
		}

		public TraceSink Sink
		{
			get { return sink; }
		}

		public ChunkStreamer Processor
		{
			get { return processor; }
		}

		private void Initialize(InputHandler input)
		{
			sink = new TraceSink();
			processor = new ChunkStreamer();
			processor.SetSink(sink);
			processor.SetInput(input);
			processor.SetEnabled(true);
		}

		private Activity CreateActivity(string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			Optional<IActivity> id = Optional<IActivity>.New();
			Processor.BindCommand(keys, id);
			Activity activity = new Activity(id, name, parent, start, stop, update, finalizer);
			Sink.Register(activity);
			return activity;
		}

		public Activity Create(string name, KeyCombo keys)
		{
			return CreateActivity(name, keys, Optional<ActivityParent>.None, null, null, null, null);
		}

		public Activity Create(string name, KeyCombo keys, Optional<ActivityParent> parent)
		{
			return CreateActivity(name, keys, parent, null, null, null, null);
		}

		public Activity Create(string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			if (start != null && stop == null)
			{
				throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
			}
			if (start == null && stop != null)
			{
				throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
			}
			return CreateActivity(name, keys, parent, start, stop, update, finalizer);
		}

		public Activity Create(string name, KeyCombo keys, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			return CreateActivity(name, keys, Optional<ActivityParent>.None, start, stop, update, finalizer);
		}

		public Activity Create(string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop)
		{
			if (start == null || stop == null)
			{
				throw new ArgumentNullException("Both delegates must be valid.");
			}
			return CreateActivity(name, keys, parent, start, stop, null, null);
		}

		public Activity Create(string name, KeyCombo keys, ActivityCallback start, ActivityCallback stop)
		{
			return CreateActivity(name, keys, Optional<ActivityParent>.None, start, stop, null, null);
		}

		public Activity Create(string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback update)
		{
			return CreateActivity(name, keys, parent, null, null, update, null);
		}

		public Activity Create(string name, KeyCombo keys, ActivityCallback update)
		{
			return CreateActivity(name, keys, Optional<ActivityParent>.None, null, null, update, null);
		}

		private Activity CreateActivity(Optional<IActivity> container, string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			Optional<IActivity> id = Optional<IActivity>.New();
			Processor.BindCommand(keys, id);
			Activity activity = new Activity(id, name, parent, start, stop, update, finalizer);
			Sink.Register(container, activity);
			return activity;
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys)
		{
			return CreateActivity(container, name, keys, Optional<ActivityParent>.None, null, null, null, null);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, Optional<ActivityParent> parent)
		{
			return CreateActivity(container, name, keys, parent, null, null, null, null);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			if (start != null && stop == null)
			{
				throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
			}
			if (start == null && stop != null)
			{
				throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
			}
			return CreateActivity(container, name, keys, parent, start, stop, update, finalizer);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, ActivityCallback start, ActivityCallback stop, ActivityCallback update, ActivityFinalizer finalizer)
		{
			return CreateActivity(container, name, keys, Optional<ActivityParent>.None, start, stop, update, finalizer);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback start, ActivityCallback stop)
		{
			if (start == null || stop == null)
			{
				throw new ArgumentNullException("Both delegates must be valid.");
			}
			return CreateActivity(container, name, keys, parent, start, stop, null, null);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, ActivityCallback start, ActivityCallback stop)
		{
			return CreateActivity(container, name, keys, Optional<ActivityParent>.None, start, stop, null, null);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, Optional<ActivityParent> parent, ActivityCallback update)
		{
			return CreateActivity(container, name, keys, parent, null, null, update, null);
		}

		public Activity Create(Optional<IActivity> container, string name, KeyCombo keys, ActivityCallback update)
		{
			return CreateActivity(container, name, keys, Optional<ActivityParent>.None, null, null, update, null);
		}
	}
}
