using System;

namespace Geometry
{
	// The pending updates of SweepAndPrune. Each axis is a list of endpoints running from its head sentinel (-inf)
	// through Previous up to its tail sentinel (+inf), kept sorted by Endpoint.CompareTo.
	// ScratchE/F hold the new endpoints of a batch of adds.
	public sealed partial class SweepAndPrune
	{
		private partial struct Endpoint
		{
			/// <summary>
			/// Positions must never decrease along Previous from the head.
			/// </summary>
			internal static unsafe bool IsOrderedFromHead(ushort head)
			{
				fixed (Endpoint* nodes = endpoints.items)
				{
					for (var i = head; nodes[i].Previous != NullIndex; i = nodes[i].Previous)
					{
						if (nodes[nodes[i].Previous].Position < nodes[i].Position)
						{
							return false;
						}
					}
				}
				return true;
			}

			internal static unsafe bool IsOrderedFromTail(ushort tail)
			{
				fixed (Endpoint* nodes = endpoints.items)
				{
					for (var i = tail; nodes[i].Next != NullIndex; i = nodes[i].Next)
					{
						if (nodes[nodes[i].Next].Position > nodes[i].Position)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		// The endpoints of each proxy id, and the overlap of the boxes of two proxies on both axes.
		private sealed class ProxyEnds
		{
			internal readonly ushort[] MinX = new ushort[MaxEntities];
			internal readonly ushort[] MaxX = new ushort[MaxEntities];
			internal readonly ushort[] MinY = new ushort[MaxEntities];
			internal readonly ushort[] MaxY = new ushort[MaxEntities];

			internal bool Overlaps(ushort first, ushort second)
			{
				var nodes = endpoints.items;
				// Closed intervals: boxes that only touch count as overlapping.
				return nodes[MinX[first]].Position <= nodes[MaxX[second]].Position &&
					nodes[MinX[second]].Position <= nodes[MaxX[first]].Position &&
					nodes[MinY[first]].Position <= nodes[MaxY[second]].Position &&
					nodes[MinY[second]].Position <= nodes[MaxY[first]].Position;
			}
		}

		readonly ProxyEnds proxyEnds = new ProxyEnds();

		private unsafe void ProcessPendingRemoval()
		{
			lock (syncRoot)
			{
				fixed (ushort* pendingRemovals = buffers.PendingRemovals, added = buffers.Added, destroyed = buffers.Destroyed)
				{
					var id = pendingRemovals[--pendingRemovalCount];
					var entity = entities.Get(id);
					// Linked again since it was queued (here or in another layer): its category and Data are no longer this proxy's.
					var relinked = entity.GetCategory() != id || entity.Data.RemovalSlot == 0;
					// A proxy still in the add queue has no endpoints or pairs yet, so only its
					// queue entry goes.
					if (!Dequeue(added, ref addedCount, id))
					{
						ReleasePairs(id);
						foreach (var end in new[] { proxyEnds.MinX[id], proxyEnds.MaxX[id], proxyEnds.MinY[id], proxyEnds.MaxY[id] })
						{
							Endpoint.Unlink(end);
							Endpoint.FreeEndpoint(end);
						}
					}

					// Dropped from the destroyed queue so UpdateProxies never touches a released
					// id.
					Dequeue(destroyed, ref destroyedCount, id);
					entity.Destroyed -= destroyedHandler;
					lock (entities)
					{
						if (relinked)
						{
							// Only the pool slot is cleared; the entity's category and Data belong
							// to its newer link.
							entities.items[id] = null;
							entities.Release(id);
						}
						else
						{
							entity.Data = default(GridCell);
							entities.Remove(entity);
						}
					}
				}
			}
		}

		private static unsafe bool Dequeue(ushort* queue, ref ushort count, ushort id)
		{
			for (var i = 0; i < count; ++i)
			{
				if (queue[i] == id)
				{
					// Swap-remove: the last entry fills the hole, so queue order is not kept.
					queue[i] = queue[--count];
					return true;
				}
			}
			return false;
		}

		private unsafe void UpdateProxies()
		{
			lock (syncRoot)
			{
				// Destroyed entities leave their pairs and take no further part.
				fixed (ushort* destroyed = buffers.Destroyed)
				{
					while (destroyedCount > 0)
					{
						var id = destroyed[--destroyedCount];
						var entity = entities.Get(id);
						// A zero DestroyedSlot lets the entity be queued again; IsSet false keeps
						// it out of position updates and pair tests.
						entity.Data.DestroyedSlot = 0;
						entity.Data.IsSet = false;
						ReleasePairs(id);
					}
				}

				fixed (Endpoint* nodes = endpoints.items)
				{
					for (var i = 0; i < MaxEntities; ++i)
					{
						var entity = entities.items[i];
						if (entity == null || !entity.Data.IsSet)
						{
							continue;
						}

						var shape = entity.Shape;
						// Positions change in place and may leave the lists unsorted; SortAxis
						// restores the order and updates pairs as endpoints cross.
						nodes[proxyEnds.MinX[i]].Position = shape.Left;
						nodes[proxyEnds.MaxX[i]].Position = shape.Right;
						nodes[proxyEnds.MinY[i]].Position = shape.Top;
						nodes[proxyEnds.MaxY[i]].Position = shape.Bottom;
					}
				}

				SortAxis(minX, maxX);
				SortAxis(minY, maxY);
			}
		}

		private unsafe void ProcessPendingAdd()
		{
			lock (syncRoot)
			{
				// At most QueueCapacity proxies per call, from the end of the queue, so 2 × 128
				// endpoints fit the 500-entry scratch buffers. Example: 300 queued processes
				// entries 172 to 299 and leaves 172.
				var count = addedCount < QueueCapacity ? addedCount : QueueCapacity;
				addedCount = (ushort)(addedCount - count);
				fixed (ushort* added = buffers.Added, xs = buffers.ScratchE, ys = buffers.ScratchF)
				{
					for (var i = 0; i < count; ++i)
					{
						var id = added[addedCount + i];
						var entity = entities.Get(id);
						var shape = entity.Shape;
						entity.Data.AddedSlot = 0;
						xs[2 * i] = proxyEnds.MinX[id] = Endpoint.CreateEndpoint(id, shape.Left, true);
						xs[2 * i + 1] = proxyEnds.MaxX[id] = Endpoint.CreateEndpoint(id, shape.Right, false);
						ys[2 * i] = proxyEnds.MinY[id] = Endpoint.CreateEndpoint(id, shape.Top, true);
						ys[2 * i + 1] = proxyEnds.MaxY[id] = Endpoint.CreateEndpoint(id, shape.Bottom, false);
					}

					// Sorting the batch first lets each axis take it in a single merge pass.
					Endpoint.InsertionSortByPosition(xs, (ushort)(2 * count));
					Endpoint.InsertionSortByPosition(ys, (ushort)(2 * count));
					InsertSorted(minX, xs, 2 * count);
					InsertSorted(minY, ys, 2 * count);

					for (var i = 0; i < count; ++i)
					{
						// IsSet is raised for the whole batch before the pair tests, so proxies of
						// one batch are tested against each other; TryAddPair skips self and pairs
						// already made.
						entities.Get(added[addedCount + i]).Data.IsSet = true;
					}

					for (var i = 0; i < count; ++i)
					{
						var id = added[addedCount + i];
						for (ushort other = 0; other < MaxEntities; ++other)
						{
							var entity = entities.items[other];
							if (entity != null && entity.Data.IsSet)
							{
								TryAddPair(id, other);
							}
						}
					}
				}
			}
		}

		// Links the endpoints, sorted by position, into the list of the axis, each above the last endpoint that comes before it
		// (at one position a min comes before a max, so the walk may step back).
		private static unsafe void InsertSorted(ushort head, ushort* sorted, int count)
		{
			fixed (Endpoint* nodes = endpoints.items)
			{
				var below = head;
				for (var i = 0; i < count; ++i)
				{
					var index = sorted[i];
					// The upward walk ends below the +inf tail, and each search starts at the last
					// endpoint placed.
					while (nodes[nodes[below].Previous].CompareTo(nodes[index]) < 0)
					{
						below = nodes[below].Previous;
					}

					while (nodes[index].CompareTo(nodes[below]) < 0)
					{
						below = nodes[below].Next;
					}

					Endpoint.LinkAfter(index, &nodes[below]);
					below = index;
				}
			}
		}

		// Insertion sort of the list of the axis: each endpoint moves down past those that now come after it,
		// and a min passing a max may start a pair, a max passing a min ends one.
		private unsafe void SortAxis(ushort head, ushort tail)
		{
			fixed (Endpoint* nodes = endpoints.items)
			{
				// Walks up from the lowest endpoint; the part below current is already sorted, and
				// above is saved before current moves.
				var current = nodes[head].Previous;
				while (current != tail)
				{
					var above = nodes[current].Previous;
					var below = nodes[current].Next;
					while (nodes[current].CompareTo(nodes[below]) < 0)
					{
						OnEndpointPassed(nodes[current], nodes[below]);
						below = nodes[below].Next;
					}

					if (below != nodes[current].Next)
					{
						Endpoint.MoveAfter(current, &nodes[below]);
					}

					current = above;
				}
			}
		}

		private void OnEndpointPassed(Endpoint moving, Endpoint passed)
		{
			var first = moving.ProxyIndex;
			var second = passed.ProxyIndex;
			if (first == second || !entities.items[first].Data.IsSet || !entities.items[second].Data.IsSet)
			{
				return;
			}

			// moving heads downward: a min passing below a max may start an overlap on this axis,
			// and TryAddPair checks both axes; a max passing below a min ends one.
			if (moving.IsMin && !passed.IsMin)
			{
				TryAddPair(first, second);
			}
			else if (!moving.IsMin && passed.IsMin && pairs.IsAllocated(first, second))
			{
				pairs.Release(first, second);
			}
		}

		private void ReleasePairs(ushort id)
		{
			for (ushort other = 0; other < MaxEntities && pairs.IsAllocated(id); ++other)
			{
				if (pairs.IsAllocated(id, other))
				{
					pairs.Release(id, other);
				}
			}
		}
	}
}
