/*
 * Keeps per-axis chains of interval endpoints for a broadphase, queues entity additions, removals
 * and destructions, and tracks overlapping entity pairs. Endpoints live in one static pool shared
 * by every instance and link to each other by pool index, with infinite sentinels at the ends of
 * each axis chain. Callers queue work through AddProxy, QueueProxyRemoval and the entity Destroyed
 * event under syncRoot. ProcessPendingUpdates then drains removals, updates proxies and drains
 * additions, in that order. Pair changes reach the PairAdded and PairRemoved events through
 * callbacks registered on the pairs allocator, which map ids back to entities through the entity
 * pool.
 */
using System;
using System.Runtime.CompilerServices;

namespace Geometry
{
	public sealed partial class SweepAndPrune : IDisposable
	{
		public  delegate void PairCallback(Entity physicalA, Entity physicalB);

		private partial struct Endpoint : IComparable<Endpoint>
		{
			/// <summary>
			/// Holds the endpoint's own pool slot, set by CreateEndpoint, so a pinned pointer can
			/// be turned back into its index.
			/// </summary>
			internal ushort Id;
			internal ushort Previous;
			internal ushort Next;
			/// <summary>
			/// NullIndex marks sentinels and freed nodes; ReleaseChain frees only nodes whose value
			/// differs from it.
			/// </summary>
			internal ushort ProxyIndex;
			internal float Position;
			public bool IsMin;
			/// <summary>
			/// Splices index between target and target's Next neighbour. Target's Next must be a
			/// valid index, because that neighbour's Previous is rewritten.
			/// </summary>
			internal static unsafe void LinkBefore(ushort index, Endpoint *target)
			{
				fixed (Endpoint* node = &endpoints.items[index])
				{
					node->Previous = target->Id;
					node->Next = target->Next;
					target->Next = index;
					endpoints.items[node->Next].Previous = index;
				}
			}

			/// <summary>
			/// The mirror of LinkBefore: it splices index between target's Previous neighbour and
			/// target, so target's Previous must be valid.
			/// </summary>
			internal static unsafe void LinkAfter(ushort index, Endpoint *target)
			{
				fixed (Endpoint* node = &endpoints.items[index])
				{
					node->Previous = target->Previous;
					node->Next = target->Id;
					target->Previous = index;
					endpoints.items[node->Previous].Next = index;
				}
			}

			/// <summary>
			/// Both neighbour links must be valid indices. Afterwards the node's own links are
			/// NullIndex, so it can be relinked with no stale pointers.
			/// </summary>
			internal static unsafe void Unlink(ushort index)
			{
				fixed (Endpoint* node = &endpoints.items[index])
				{
					fixed (Endpoint* previous = &endpoints.items[node->Previous])
					{
						fixed (Endpoint* next = &endpoints.items[node->Next])
						{
							previous->Next = node->Next;
							next->Previous = node->Previous;
							node->Next = NullIndex;
							node->Previous = NullIndex;
						}
					}
				}
			}

			/// <summary>
			/// Unlinking first joins the old neighbours to each other before the new links
			/// overwrite the node's fields.
			/// </summary>
			internal static unsafe void MoveAfter(ushort index, Endpoint *target)
			{
				Unlink(index);
				LinkAfter(index, target);
			}

			internal static unsafe void MoveBefore(ushort index, Endpoint *target)
			{
				Unlink(index);
				LinkBefore(index, target);
			}

			/// <summary>
			/// Walks Previous links from index and clears each node. With only the sentinels
			/// linked, ReleaseChain(minX) clears minX, steps to maxX, clears it, and stops at
			/// maxX's NullIndex Previous. Neither sentinel is freed inside the loop because both
			/// have a NullIndex ProxyIndex. Only index itself is freed at the end.
			/// </summary>
			internal static void ReleaseChain(ushort index)
			{
				ushort i = index;
				while (true)
				{
					ref Endpoint free = ref endpoints.items[i];
					i = free.Previous;
					free.Next = NullIndex;
					free.Previous = NullIndex;
					if (free.ProxyIndex != NullIndex)
					{
						FreeEndpoint(free.Id);
					}
					if (i == NullIndex)
					{
						break;
					}
				}

				FreeEndpoint(index);
			}

			/// <summary>
			/// Orders endpoints by Position. At equal positions a min endpoint sorts before a max,
			/// so at 2.0 a min compared with a max gives -1. Field-equal structs give 0, and other
			/// ties fall back to hash codes.
			/// </summary>
			public int CompareTo(Endpoint other)
			{
				if (Position < other.Position)
				{
					return -1;
				}

				if (Position > other.Position)
				{
					return 1;
				}

				if (this.Equals(other))
				{
					return 0;
				}

				var isMin = IsMin;
				if (isMin != other.IsMin)
				{
					if (!isMin)
					{
						return 1;
					}

					return -1;
				}

				return this.GetHashCode().CompareTo(other.GetHashCode());
			}

			internal static unsafe ushort CreateEndpoint(ushort proxyIndex, float position, bool isMin)
			{
				var id = endpoints.Acquire();
				fixed (Endpoint* node = &endpoints.items[id])
				{
					node->Id = id;
					node->ProxyIndex = proxyIndex;
					node->Position = position;
					node->IsMin = isMin;
					node->Previous = NullIndex;
					node->Next = NullIndex;
				}
				return id;
			}

			internal static unsafe void FreeEndpoint(ushort index)
			{
				fixed (Endpoint* node = &endpoints.items[index])
				{
					node->ProxyIndex = NullIndex;
				}

				endpoints.Release(index);
			}

			/// <summary>
			/// Stable in-place insertion sort of endpoint indices by ascending Position. The strict
			/// &gt; keeps equal positions in their input order. A count of 0 or 1 leaves the array
			/// unchanged.
			/// </summary>
			internal static unsafe void InsertionSortByPosition(ushort* indices, ushort count)
			{
				fixed (Endpoint* nodes = endpoints.items)
				{
					for (var i = 1; i < count; ++i)
					{
						var current = indices[i];
						var node = &nodes[current];
						float position = node->Position;
						int j;
						for (j = i; j > 0 && nodes[indices[j - 1]].Position > position; --j)
						{
							indices[j] = indices[j - 1];
						}

						indices[j] = current;
					}
				}
			}
		}

		/// <summary>
		/// Nine inline fixed arrays of 500 ushorts each, sized to MaxEntities. They are pinned with
		/// fixed before each write.
		/// </summary>
		private unsafe struct Buffers
		{
			public fixed ushort Destroyed[500];
			public fixed ushort Added[500];
			public fixed ushort PendingRemovals[500];
			public fixed ushort ScratchA[500];
			public fixed ushort ScratchB[500];
			public fixed ushort ScratchC[500];
			public fixed ushort ScratchD[500];
			public fixed ushort ScratchE[500];
			public fixed ushort ScratchF[500];
		}

		/// <summary>
		/// Marks a missing link or a sentinel owner, so usable pool indices stay below 65535.
		/// </summary>
		public const ushort NullIndex = ushort.MaxValue;
		private const int MaxEntities = 500;
		private const int QueueCapacity = 128;
		public const float MinimumExtent = 0.0f;

		Buffers buffers;
		/// <summary>
		/// Static, so every instance allocates its four sentinels and its endpoints from this same
		/// pool.
		/// </summary>
		static ValuePool<Endpoint> endpoints = new ValuePool<Endpoint>(2500);// 2500 is the expected node count in the broadphase.

		ushort pendingAdds;
		ushort destroyedCount;
		ushort addedCount;
		ushort pendingRemovalCount;

		readonly PhysicalCallback destroyedHandler;
		Action<Entity, Entity> pairAdded;
		Action<Entity, Entity> pairRemoved;

		bool isDirty;
		object syncRoot = new object();

		ObjectPool2<Entity> entities = new ObjectPool2<Entity>(MaxEntities);
		readonly IdAllocator<SweepAndPrune> pairs = new IdAllocator<SweepAndPrune>();

		/// <summary>
		/// Field initializers run before the constructor body, so the sentinels already exist when
		/// it links them. Min sentinels sit at negative infinity and max sentinels at positive
		/// infinity.
		/// </summary>
		readonly ushort minX = Endpoint.CreateEndpoint(NullIndex, float.NegativeInfinity, true);
		readonly ushort maxX = Endpoint.CreateEndpoint(NullIndex, float.PositiveInfinity, false);
		readonly ushort minY = Endpoint.CreateEndpoint(NullIndex, float.NegativeInfinity, true);
		readonly ushort maxY = Endpoint.CreateEndpoint(NullIndex, float.PositiveInfinity, false);

		/// <summary>
		/// The destroyed handler is stored once, so AddProxy subscribes it and Dispose unsubscribes
		/// the same delegate.
		/// </summary>
		public unsafe SweepAndPrune()
		{
			destroyedHandler = OnEntityDestroyed;
			pairs.AddAllocated(OnPairAdded);
			pairs.AddReleased(OnPairRemoved);

			// Only the links between the two sentinels are set here; their outer links stay
			// NullIndex from CreateEndpoint.
			fixed (Endpoint* nodes = endpoints.items)
			{
				// Link the sentinels of each axis together.
				nodes[minX].Previous = maxX;
				nodes[maxX].Next = minX;
				nodes[minY].Previous = maxY;
				nodes[maxY].Next = minY;
			}
		}

		public int PendingAdds
		{
			get { return pendingAdds; }
		}

		public int DestroyedCount
		{
			get { return destroyedCount; }
		}

		public int RemovedCount
		{
			get { return pendingRemovalCount; }
		}

		public int PairCount
		{
			get { return pairs.GetCount(); }
		}

		/// <summary>
		/// Wraps the callback so that pair ids from the allocator are resolved to entities through
		/// the entity pool before it is called.
		/// </summary>
		public void SubscribePairCallback(PairCallback callback)
		{
			pairs.Subscribe((firstId, secondId) =>
			{
				var first = entities.Get(firstId);
				var second = entities.Get(secondId);
				callback(first, second);
			});
		}

		/// <summary>
		/// Pair ids come from each entity's GetCategory, so the argument order must match the
		/// allocator's own handling of the two ids.
		/// </summary>
		public bool ContainsPair(Entity entityA, Entity entityB)
		{
			var firstId = entityA.GetCategory();
			var secondId = entityB.GetCategory();
			return pairs.IsAllocated(firstId, secondId);
		}

		public event Action<Entity, Entity> PairAdded
		{
			// Synchronized on an instance accessor locks the instance itself, which keeps
			// concurrent subscribers from losing updates.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				pairAdded += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				pairAdded -= value;
			}
		}

		public event Action<Entity, Entity> PairRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				pairRemoved += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				pairRemoved -= value;
			}
		}

		private void OnPairAdded(ushort firstId, ushort secondId)
		{
			if (pairAdded != null)
			{
				var first = entities.Get(firstId);
				var second = entities.Get(secondId);
				pairAdded(first, second);
			}
		}

		private void OnPairRemoved(ushort firstId, ushort secondId)
		{
			if (pairRemoved != null)
			{
				var first = entities.Get(firstId);
				var second = entities.Get(secondId);
				pairRemoved(first, second);
			}
		}

		/// <summary>
		/// Runs from the entity's Destroyed event and may be raised off the update thread, hence
		/// the lock.
		/// </summary>
		private unsafe void OnEntityDestroyed(Entity entity)
		{
			lock (syncRoot)
			{
				// A nonzero slot means the entity is already queued, so a second destruction is
				// ignored.
				if (entity.Data.DestroyedSlot != 0)
				{
					return;
				}

				fixed (ushort* destroyed = buffers.Destroyed)
				{
					destroyed[destroyedCount++] = entity.GetCategory();
				}
				// The slot is one-based: the first destroyed entity gets slot 1, so 0 can mean not
				// queued.
				entity.Data.DestroyedSlot = destroyedCount;
			}
		}

		/// <summary>
		/// The entity pool is locked on its own, then the queue is updated under syncRoot. IsSet is
		/// cleared so the entity counts as not yet inserted until its add is processed.
		/// </summary>
		unsafe public void AddProxy(Entity entity)
		{
			var id = ushort.MaxValue;
			lock (entities)
			{
				id = entities.Add(entity);
			}
			lock (syncRoot)
			{
				fixed (ushort* added = buffers.Added)
				{
					added[addedCount++] = id;
				}
				entity.Destroyed += destroyedHandler;
				entity.Data.IsSet = false;
				entity.Data.AddedSlot = addedCount;
				entity.Data.DestroyedSlot = 0;
				entity.Data.RemovalSlot = 0;
			}
		}

		unsafe public void QueueProxyRemoval(Entity entity)
		{
			lock (syncRoot)
			{
				fixed (ushort* pendingRemovals = buffers.PendingRemovals)
				{
					pendingRemovals[pendingRemovalCount++] = entity.GetCategory();
				}
				entity.Data.RemovalSlot = pendingRemovalCount;
			}
		}

		/// <summary>
		/// Skips self-pairs and pairs that are already allocated, so each overlapping pair is
		/// allocated at most once.
		/// </summary>
		private void TryAddPair(ushort firstId, ushort secondId)
		{
			// Is this pair already exists in the list of overlapping pairs.
			if (proxyEnds.Overlaps(firstId, secondId) &&
				firstId != secondId &&
				!pairs.IsAllocated(firstId, secondId))
			{
				pairs.Allocate(firstId, secondId);
			}
		}

		/// <summary>
		/// Brute-force check over every pair of set entities. It requires the overlap test and the
		/// allocated pair set to agree, then reports each pair with its overlap flag.
		/// </summary>
		internal void ForEachOverlap(Action<bool, Entity, Entity> callback)
		{
			// The outer loop stops at 499 because the inner loop needs j = i + 1 to stay below
			// 500.
			for (var i = 0; i < 499; ++i)
			{
				var current = entities.items[i];
				if (current == null)
				{
					continue;
				}

				if (current.Data.IsSet)
				{
					ushort firstId = current.GetCategory();
					for (var j = i + 1; j < MaxEntities; ++j)
					{
						var other = entities.items[j];
						if (other == null)
						{
							continue;
						}

						if (other.Data.IsSet)
						{
							ushort secondId = other.GetCategory();

							var overlaps = proxyEnds.Overlaps(firstId, secondId);
							Guard.Require(overlaps == pairs.IsAllocated(firstId, secondId));

							if (callback != null)
							{
								var first = entities.Get(firstId);
								var second = entities.Get(secondId);
								callback(overlaps, first, second);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The loops end only when ProcessPendingRemoval and ProcessPendingAdd reduce their
		/// counters.
		/// </summary>
		public void ProcessPendingUpdates()
		{
			while (pendingRemovalCount > 0)
			{
				ProcessPendingRemoval();
			}

			UpdateProxies();

			while (addedCount > 0)
			{
				ProcessPendingAdd();
			}
		}

		/// <summary>
		/// Releases all pairs before the entity slots are reset. It then detaches every entity from
		/// the destroyed event and clears its slot flags.
		/// </summary>
		public void Dispose()
		{
			pairs.ReleaseAll();

			for (var i = 0; i < MaxEntities; ++i)
			{
				var entity = entities.items[i];
				if (entity == null)
				{
					continue;
				}

				entity.Destroyed -= destroyedHandler;
				entity.Data.IsSet = false;
				entity.Data.DestroyedSlot = 0;
				entity.Data.AddedSlot = 0;
				entity.Data.RemovalSlot = 0;
			}

			destroyedCount = 0;
			// The min chains are walked first. Each max sentinel is freed by its own later call,
			// since the walk skips nodes with a NullIndex ProxyIndex.
			Endpoint.ReleaseChain(minX);
			Endpoint.ReleaseChain(minY);
			Endpoint.ReleaseChain(maxX);
			Endpoint.ReleaseChain(maxY);

			lock (syncRoot)
			{
				addedCount = 0;
			}

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns true only when all four sentinel chains pass their order checks.
		/// </summary>
		public bool IsSorted()
		{
			if (Endpoint.IsOrderedFromHead(minX) &&
				Endpoint.IsOrderedFromHead(minY) &&
				Endpoint.IsOrderedFromTail(maxX) &&
				Endpoint.IsOrderedFromTail(maxY))
			{
				return true;
			}

			return false;
		}
	}
}
