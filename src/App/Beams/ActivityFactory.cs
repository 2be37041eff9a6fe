/*
 * Builds ConditionalTrigger activities and wires each one into input handling. The constructor
 * creates one CommandManager and one ChunkStreamer, links the streamer to that manager and to the
 * given InputHandler, and turns tracking on, so every trigger made afterwards shares these two
 * objects. Each Create overload fills the arguments it does not take with null or
 * Id<ClipData>.Empty and forwards to one of two CreateActivity helpers. Those helpers make a new
 * Id<ActionNode>, bind the key combination to it on the streamer, build the trigger and hand it to
 * the manager, either at the top level or as a child of a given container.
 */
using System;
using Geometry;

namespace App.Beams
{
	public sealed class ActivityFactory
	{
		/// <summary>
		/// Receives every trigger this factory builds; it is assigned only in Initialize, which
		/// only the constructor calls, so Sink returns the same instance for the factory's whole
		/// life.
		/// </summary>
		private CommandManager sink;

		/// <summary>
		/// Holds every key binding made by the CreateActivity helpers; Initialize points its
		/// Commands at the sink and its Input at the handler given to the constructor.
		/// </summary>
		private ChunkStreamer processor;

		public ActivityFactory(InputHandler input)
		{
			Initialize(input);
		}

		public CommandManager Sink
		{
			get { return sink; }
		}

		public ChunkStreamer Processor
		{
			get { return processor; }
		}

		private void Initialize(InputHandler input)
		{
			sink = new CommandManager();
			processor = new ChunkStreamer();
			// This wiring is complete before any Create call can run, because Initialize is called
			// only from the constructor.
			processor.Commands = sink;
			processor.Input = input;
			processor.IsTracking = true;
		}

		/// <summary>
		/// Top-level path: each call makes a new id with Id&lt;ActionNode&gt;.Create, binds keys to
		/// that id before the trigger is built, then registers the trigger directly on Sink.
		/// </summary>
		private ConditionalTrigger CreateActivity(string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
		{
			Id<ActionNode> id = Id<ActionNode>.Create();
			Processor.BindCommand(keys, id);
			ConditionalTrigger activity = new ConditionalTrigger(id, name, parent, start, stop, update, finalizer);
			Sink.Register(activity);
			return activity;
		}

		public ConditionalTrigger Create(string name, KeyCombo keys)
		{
			return CreateActivity(name, keys, Id<ClipData>.Empty, null, null, null, null);
		}

		public ConditionalTrigger Create(string name, KeyCombo keys, Id<ClipData> parent)
		{
			return CreateActivity(name, keys, parent, null, null, null, null);
		}

		/// <summary>
		/// Start and stop must come as a pair: exactly one of them non-null throws
		/// ArgumentNullException, while both null passes and leaves only update and finalizer. For
		/// example, start set with stop null fails the first check.
		/// </summary>
		public ConditionalTrigger Create(string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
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

		public ConditionalTrigger Create(string name, KeyCombo keys, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
		{
			return CreateActivity(name, keys, Id<ClipData>.Empty, start, stop, update, finalizer);
		}

		/// <summary>
		/// Stricter than the seven-delegate form: both start and stop are required, so either one
		/// being null throws before anything is bound.
		/// </summary>
		public ConditionalTrigger Create(string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop)
		{
			if (start == null || stop == null)
			{
				throw new ArgumentNullException("Both delegates must be valid.");
			}
			return CreateActivity(name, keys, parent, start, stop, null, null);
		}

		public ConditionalTrigger Create(string name, KeyCombo keys, ActorEventCallback start, ActorEventCallback stop)
		{
			return CreateActivity(name, keys, Id<ClipData>.Empty, start, stop, null, null);
		}

		public ConditionalTrigger Create(string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback update)
		{
			return CreateActivity(name, keys, parent, null, null, update, null);
		}

		public ConditionalTrigger Create(string name, KeyCombo keys, ActorEventCallback update)
		{
			return CreateActivity(name, keys, Id<ClipData>.Empty, null, null, update, null);
		}

		/// <summary>
		/// Same steps as the top-level helper, except that the trigger is attached under container
		/// through Sink.AddChild instead of Register.
		/// </summary>
		private ConditionalTrigger CreateActivity(Id<ActionNode> container, string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
		{
			Id<ActionNode> id = Id<ActionNode>.Create();
			Processor.BindCommand(keys, id);
			ConditionalTrigger activity = new ConditionalTrigger(id, name, parent, start, stop, update, finalizer);
			Sink.AddChild(container, activity);
			return activity;
		}

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys)
		{
			return CreateActivity(container, name, keys, Id<ClipData>.Empty, null, null, null, null);
		}

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, Id<ClipData> parent)
		{
			return CreateActivity(container, name, keys, parent, null, null, null, null);
		}

		/// <summary>
		/// The pairing check runs before CreateActivity, so a rejected call leaves no key binding
		/// and no child in the container.
		/// </summary>
		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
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

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, ActorEventCallback start, ActorEventCallback stop, ActorEventCallback update, FloatProvider finalizer)
		{
			return CreateActivity(container, name, keys, Id<ClipData>.Empty, start, stop, update, finalizer);
		}

		/// <summary>
		/// Requires both start and stop; either one null throws before any binding is made.
		/// </summary>
		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback start, ActorEventCallback stop)
		{
			if (start == null || stop == null)
			{
				throw new ArgumentNullException("Both delegates must be valid.");
			}
			return CreateActivity(container, name, keys, parent, start, stop, null, null);
		}

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, ActorEventCallback start, ActorEventCallback stop)
		{
			return CreateActivity(container, name, keys, Id<ClipData>.Empty, start, stop, null, null);
		}

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, Id<ClipData> parent, ActorEventCallback update)
		{
			return CreateActivity(container, name, keys, parent, null, null, update, null);
		}

		public ConditionalTrigger Create(Id<ActionNode> container, string name, KeyCombo keys, ActorEventCallback update)
		{
			return CreateActivity(container, name, keys, Id<ClipData>.Empty, null, null, update, null);
		}
	}
}
