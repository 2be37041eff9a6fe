/*
 * Keeps a registry of ActionNode commands keyed by id, plus a tree hung under one root
 * ActionGroup. AddChild finds the parent group, registers the command, then attaches it. Lookups,
 * enumeration and the filter helpers read only the registry, which never holds the root itself.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
	public sealed class CommandManager : IEnumerable<ActionNode>, System.Collections.IEnumerable
	{
		private ActionGroup root = new ActionGroup(rootId, "Root", Id<ClipData>.Empty);
		private Dictionary<Id<ActionNode>, ActionNode> commands = new Dictionary<Id<ActionNode>, ActionNode>();
		/// <summary>
		/// Static and shared by every manager; static fields are initialized before instance
		/// fields, so the root initializer already sees it.
		/// </summary>
		private static Id<ActionNode> rootId = Id<ActionNode>.Create();

		public static Id<ActionNode> RootId
		{
			get
			{
				return rootId;
			}
		}

		public ActionGroup Root
		{
			get
			{
				return root;
			}
		}

		public void Register(ActionNode command)
		{
			if (commands.ContainsKey(command.Id()))
			{
				throw new ArgumentException("Command has the same id as an existing command in this manager.");
			}
			commands[command.Id()] = command;
		}

		public void AddChild(Id<ActionNode> parentId, ActionNode command)
		{
			ActionGroup parentGroup;
			// The root id is checked first because the root group is never stored in the registry.
			if (!parentId.Equals(rootId))
			{
				ActionNode parent;
				if (!commands.TryGetValue(parentId, out parent))
				{
					throw new ArgumentException("Parent command not found in this manager.");
				}
				// A parent that is not an ActionGroup throws here, before anything is registered.
				parentGroup = (ActionGroup)parent;
			}
			else
			{
				parentGroup = root;
			}
			// Registering first means a duplicate id throws before the parent group changes.
			this.Register(command);
			parentGroup.AddChild(command);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new ValueEnumerator<Id<ActionNode>, ActionNode>(this.commands);
		}

		IEnumerator<ActionNode> System.Collections.Generic.IEnumerable<ActionNode>.GetEnumerator()
		{
			return new ValueEnumerator<Id<ActionNode>, ActionNode>(this.commands);
		}

		public ActionNode this[Id<ActionNode> id]
		{
			get
			{
				return commands[id];
			}
		}

		public bool Contains(Id<ActionNode> id)
		{
			return commands.ContainsKey(id);
		}

		public bool TryGetCommand(Id<ActionNode> id, out ActionNode command)
		{
			return commands.TryGetValue(id, out command);
		}

		/// <summary>
		/// Unknown ids are skipped; when none match, it returns false with null rather than an
		/// empty list.
		/// </summary>
		public bool CollectExisting(IEnumerable<Id<ActionNode>> ids, InputEvent inputEvent, out IEnumerable<ActionNode> found)
		{
			List<ActionNode> existing = new List<ActionNode>();
			foreach (Id<ActionNode> current in ids)
			{
				ActionNode command;
				if (commands.TryGetValue(current, out command))
				{
					existing.Add(command);
				}
			}
			if (existing.Count > 0)
			{
				found = existing;
				return true;
			}
			found = null;
			return false;
		}

		public bool ApplyFilter(Id<ActionNode> id, InputEvent inputEvent)
		{
			ActionNode command;
			if (!commands.TryGetValue(id, out command))
			{
				return false;
			}
			ConditionalTrigger trigger = command as ConditionalTrigger;
			return trigger != null && trigger.Execute(inputEvent);
		}
	}
}
