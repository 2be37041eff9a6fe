/*
 * Plays an action resource's bone and bool channels on an actor's skeleton one frame per update,
 * alongside helper types: GUID-backed typed ids, a fixed-capacity ring buffer, a tree of named
 * action nodes and input-driven triggers. ClipPlayer.Start rewinds and subscribes its cached
 * OnUpdate delegate to the actor. Each update advances the frame according to Mode, samples every
 * bone channel into its sampler, copies the results into the skeleton and applies the bool
 * channels. Stop removes the same delegate. ConditionalTrigger.Execute maps an input event's
 * activation state to its started, stopped or triggered callbacks, gated by an optional progress
 * source.
 */
using Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class ClipPlayer
    {
		private ActionResource action;
        /// <summary>
        /// Parallel to action.BoneChannelList: sampler i serves channel i. Null when the action has
        /// no bone channels, and both SampleBones and OnUpdate check for that before indexing.
        /// </summary>
        private BoneChannelSampler[] samplers;
        /// <summary>
        /// Playback position in frames, not seconds. Progress() divides it by action.Duration.
        /// </summary>
        private float frame;
        private bool playing;
        public BoundsKind Mode;
        /// <summary>
        /// Created once, so Start and Stop hand the same delegate instance to AddSubscriber and
        /// RemoveSubscriber.
        /// </summary>
        private Action<Actor> updateCallback;

        internal ClipPlayer(ActionResource action, BoundsKind mode)
        {
            this.Mode = mode;
            this.action = action;
            
            if(this.action.BoneChannelList != null)
            {
				this.samplers = new BoneChannelSampler[this.action.BoneChannelList.Length];
				for(int i = 0; i < this.action.BoneChannelList.Length; i++)
				{
					this.samplers[i] = new BoneChannelSampler();
				}
            }
            this.updateCallback = this.OnUpdate;
			
        }

        public bool IsPlaying()
        {
            return this.playing;
        }

        public float Progress()
        {
            // Example: frame 30 with Duration 60 gives 0.5. In Box mode the frame can pass
            // Duration, so the result can exceed 1.
            return this.frame / this.action.Duration;
        }

        public void Progress(float value)
        {
            // Clamps to the range 0 to 1 before scaling. 1.5 becomes 1, which puts frame at
            // Duration, and -0.2 becomes 0.
            value = ((value < 0f) ? 0f : value);
            value = ((value > 1f) ? 1f : value);
            this.frame = value * this.action.Duration;
        }

        /// <summary>
        /// Each sampler evaluates its channel at time, receiving by reference the matrix at that
        /// channel's BoneIndex. OnUpdate later reads each sampler's ResultMatrix.
        /// </summary>
        private void SampleBones(Matrix[] transforms, float time)
        {
            if(this.samplers != null)
            {
				for(int i = 0; i < this.action.BoneChannelList.Length; i++)
				{
					BoneChannelResource boneChannelResource = this.action.BoneChannelList[i];
					this.samplers[i].Sample(boneChannelResource, ref transforms[boneChannelResource.BoneIndex], time);
				}
			}
        }

        public void Start(Actor actor)
        {
            // Rewinds to frame 0 before subscribing, so a restart plays from the beginning.
            this.frame = 0f;
            actor.AddSubscriber(this.updateCallback);
            this.playing = true;
        }

        public void OnUpdate(Actor actor)
        {
			// Actors whose mesh is not ObservableBounds are skipped entirely: the frame does not
			// advance and nothing is applied.
			ObservableBounds bounds = actor.GetMesh() as ObservableBounds;
			if(bounds == null)
			{
				return;
			}
			switch(this.Mode)
			{
			case BoundsKind.Box:
				// Box mode has no end check. The frame keeps growing past Duration, and the
				// samplers receive times beyond the clip.
				this.frame += 1f;
				break;
			case BoundsKind.Sphere:
			{
				this.frame += 1f;

				// With Duration 60, the update that raises the frame to 61 calls Stop. That same
				// update still samples and applies frame 61, because execution continues below the
				// switch.
				if(action.Duration < frame) {
					Stop(actor);
				}
				break;
			}
			case BoundsKind.Unbounded:
				// Unbounded holds the frame in place. It only changes through Progress(value) or
				// Start.
				break;
			}

			// The resource skeleton's BindPoses array supplies the per-bone matrices passed to the
			// samplers.
			this.SampleBones(bounds.Skeleton.Resource.Skeleton.BindPoses, this.frame);
			SkeletonInstance skeleton = bounds.Skeleton;
            if (action.BoneChannelList != null)
            {
                for (int k = 0; k < action.BoneChannelList.Length; k++)
				{
					// Index k selects both the channel's target bone and sampler k, relying on the
					// parallel arrays set up in the constructor.
					skeleton.SetBoneTransform(action.BoneChannelList[k].BoneIndex, ref this.samplers[k].ResultMatrix);
				}
            }
			// Bool channels are applied at the current frame whether or not the action has bone
			// channels.
			if (action.BoolChannelList != null)
            {
                for (int k = 0; k < action.BoolChannelList.Length; k++)
                {
	                skeleton.ApplyBoolChannel(action.BoolChannelList[k], this.frame);
                }
            }
			
        }

        public void Stop(Actor actor)
        {
            actor.RemoveSubscriber(this.updateCallback);
            this.playing = false;
        }
    }

    /// <summary>
    /// Wraps a Guid. T only tags what kind of object the id refers to, so ids of different kinds
    /// cannot be mixed up at compile time.
    /// </summary>
    public sealed class UniqueId<T> : IComparable<UniqueId<T>>, IEquatable<UniqueId<T>>, IComparable where T : class
    {
		private Guid value;

		public UniqueId()
		{
			this.value = Guid.NewGuid();
		}
		
        public UniqueId(Guid value)
        {
            this.value = value;
        }

        public UniqueId(string value)
        {
            // Guid parsing throws FormatException on malformed text.
            this.value = new Guid(value);
        }

        public static Guid ToGuid(UniqueId<T> id)
        {
            return id.value;
        }

        public static UniqueId<T> Empty()
        {
            return new UniqueId<T>(Guid.Empty);
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value.ToString();
        }

        public int CompareTo(object obj)
        {
            // obj must be a UniqueId<T>, since the cast throws for any other type.
            return this.value.CompareTo(((UniqueId<T>)obj).value);
        }

        public int CompareTo(UniqueId<T> other)
        {
            return this.value.CompareTo(other.value);
        }

        public bool Equals(UniqueId<T> other)
        {
            return this.value.Equals(other.value);
        }

        public bool IsEmpty()
        {
            // True when the wrapped value equals Guid.Empty, the value that Empty() wraps.
            return this.value.Equals(UniqueId<T>.Empty().value);
        }

        public void ThrowIfEmpty()
        {
            if(!this.IsEmpty())
            {
                return;
            }
            throw new InvalidOperationException();
        }

        public static UniqueId<T> FromGuid(Guid guid)
        {
            return new UniqueId<T>(guid);
        }
    }

    /// <summary>
    /// Fixed-capacity circular buffer. head is the next slot to write, and count is capped at the
    /// capacity. Once full, each Push overwrites the oldest item.
    /// </summary>
    public sealed class RingBuffer<T>
    {
        private T[] items;
        private int head;
        private int count;

        public RingBuffer(uint capacity)
        {
			// With capacity 0, the modulo in Push and the Peek methods divides by zero.
			this.items = new T[capacity];
        }

        public int Count()
        {
            return this.count;
        }

        public T PeekNewest(int index)
        {
            // Index 0 is the most recent item. The adjustment below is needed because C# % keeps
            // the dividend's sign. Example with capacity 4 and head 1: index 0 gives slot 0, and
            // index 1 gives -1 % 4 = -1, corrected to 3. Index is not checked against count.
            int slot = (this.head - index - 1) % this.items.Length;
			if(slot < 0)
			{
				slot += this.items.Length;
			}
            return this.items[slot];
        }

        public T PeekOldest(int index)
        {
            // Index 0 is the oldest retained item. Example with capacity 4, head 1 and count 3: (1
            // - 3 + 0) % 4 = -2, corrected to slot 2.
            int slot = (this.head - this.count + index) % this.items.Length;
            if (slot < 0)
            {
                slot += this.items.Length;
            }
            return this.items[slot];
        }

        public void Push(T item)
        {
            // Example with capacity 3: the fourth Push leaves count at 3, writes slot 0
            // (overwriting the first item) and moves head to 1.
            if (this.count < this.items.Length)
            {
                this.count++;
            }
            this.items[this.head] = item;
            this.head++;
            this.head %= this.items.Length;
        }

        public void Trim(int length)
        {
            // Only count shrinks, and head stays put. PeekOldest therefore starts later and drops
            // the oldest items, while PeekNewest is unaffected. A length above count throws.
            if (length <= this.count)
            {
                this.count = length;
                return;
            }
            throw new Exception("Invalid trim length " + length + " > " + this.count);
        }
    }

    public class ActionNode
    {
        private Id<ActionNode> id;
        private string name;
        private Id<ClipData> clip;

        protected ActionNode(Id<ActionNode> id, string name, Id<ClipData> clip)
        {
            // Rejects an empty id before any field is stored.
            id.ThrowIfEmpty();
            this.id = id;
            this.name = name;
            this.clip = clip;
        }

        public Id<ActionNode> Id()
        {
            return this.id;
        }

        public string Name()
        {
            return this.name;
        }

        public Id<ClipData> Clip()
        {
            return this.clip;
        }
    }

    public sealed class ActionGroup : ActionNode, IEnumerable<ActionNode>, IEnumerable
    {
        /// <summary>
        /// Kept in insertion order. Every enumerator below is the List's own, so adding a child
        /// during enumeration makes the enumerator throw.
        /// </summary>
        internal List<ActionNode> children;

        public ActionGroup(Id<ActionNode> id, string name, Id<ClipData> clip) : base(id, name, clip)
        {
            this.children = new List<ActionNode>();
        }

        internal void AddChild(ActionNode child)
        {
            this.children.Add(child);
        }

        public IEnumerator<ActionNode> GetChildEnumerator()
        {
            return this.children.GetEnumerator();
        }

        IEnumerator<ActionNode> IEnumerable<ActionNode>.GetEnumerator()
        {
            return this.children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.children.GetEnumerator();
        }
    }

    /// <summary>
    /// Immutable after construction. Execute switches on Command.
    /// </summary>
    public sealed class InputEvent
    {
        public readonly ActivationState Command;

        public readonly Vector2 Position;

        public readonly Tick State;

        public InputEvent(ActivationState command, Vector2 position, Tick state)
        {
            this.Command = command;
            this.Position = position;
            this.State = state;
        }
    }

    public sealed class ConditionalTrigger : ActionNode
    {
        private ActorEventCallback started;

        private ActorEventCallback stopped;

        private ActorEventCallback triggered;

        public FloatProvider ProgressSource;

        private bool active;

        public ConditionalTrigger(Id<ActionNode> id, string name, Id<ClipData> clip, ActorEventCallback onStart, ActorEventCallback onStop, ActorEventCallback onTrigger, FloatProvider progressSource) : base(id, name, clip)
        {
            if(onStart != null)
            {
                // These fields are still null here, so += and the plain assignment used for
                // onTrigger have the same effect.
                this.started += onStart;
            }
            if(onStop != null)
            {
                this.stopped += onStop;
            }
            if(onTrigger != null)
            {
                this.triggered = onTrigger;
            }
            this.ProgressSource = progressSource;
        }

        public ConditionalTrigger(Id<ActionNode> id, string name, Id<ClipData> clip, ActorEventCallback onStart, ActorEventCallback onStop, FloatProvider progressSource) : this(id, name, clip, onStart, onStop, null, progressSource)
        {
        }

        public ConditionalTrigger(Id<ActionNode> id, string name, Id<ClipData> clip, ActorEventCallback onStart, ActorEventCallback onStop) : this(id, name, clip, onStart, onStop, null, null)
        {
        }

        public ConditionalTrigger(Id<ActionNode> id, string name, Id<ClipData> clip, ActorEventCallback onTrigger, FloatProvider progressSource) : this(id, name, clip, null, null, onTrigger, progressSource)
        {
        }

        public ConditionalTrigger(Id<ActionNode> id, string name, Id<ClipData> clip, ActorEventCallback onTrigger) : this(id, name, clip, null, null, onTrigger, null)
        {
        }

        /// <summary>
        /// Synchronized locks on this instance, because += and -= on a delegate field are
        /// read-modify-write operations.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStarted(ActorEventCallback callback)
        {
            this.started += callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStarted(ActorEventCallback callback)
        {
            this.started -= callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStopped(ActorEventCallback callback)
        {
            this.stopped += callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStopped(ActorEventCallback callback)
        {
            this.stopped -= callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTriggered(ActorEventCallback callback)
        {
            this.triggered += callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveTriggered(ActorEventCallback callback)
        {
            this.triggered -= callback;
        }

        public bool IsActive()
        {
            return this.active;
        }

        private bool CanFire()
        {
            // A missing source always allows firing. Otherwise the value must reach 1, so 0.99
            // blocks and 1.0 fires.
            return this.ProgressSource == null || this.ProgressSource() >= 1f;
        }

        private void LogCommand(string command)
        {
            Logger.Log("Command {0}: {1}", new object[]
			{
				command,
				this.Name()
			});
        }

        /// <summary>
        /// Returns true only when a callback ran. Inactive starts the trigger and sets active,
        /// Active stops it and clears active, and Finished fires triggered without changing active.
        /// A missing callback or a progress below 1 returns false. Undefined enum values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool Execute(InputEvent inputEvent)
        {
            switch (inputEvent.Command)
            {
                case ActivationState.Inactive:
                    if (this.started != null && this.CanFire())
                    {
                        this.LogCommand("Start");
                        this.active = true;
                        this.started(inputEvent);
                        return true;
                    }
                    return false;
                case ActivationState.Active:
                    if (this.stopped != null)
                    {
                        if (!this.CanFire())
                        {
                            return false;
                        }
                        this.LogCommand("Stop");
                        this.active = false;
                        this.stopped(inputEvent);
                        return true;
                    }
                    return false;
                case ActivationState.Finished:
                    if (this.triggered != null)
                    {
                        if (!this.CanFire())
                        {
                            return false;
                        }
                        this.LogCommand("Trigger");
                        this.triggered(inputEvent);
                        return true;
                    }
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public sealed class ActionRegistry
    {
        private ItemSet<Id<ActionNode>> nodes = new ItemSet<Id<ActionNode>>();
        /// <summary>
        /// Created once per process when the class initializes, and shared by every registry.
        /// </summary>
        public static readonly Id<ActionMarker> Root = Id<ActionMarker>.Create();

        public ItemSet<Id<ActionNode>> Nodes()
        {
            return this.nodes;
        }
    }
}
