/*
 * Keeps a loose quadtree over the X/Z plane of bounding spheres, where each node is a value in a
 * shared pool and each stored item is known by a ushort id. Insert takes an id, parks the item in
 * the root node and calls Update, which walks the item down into the smallest quadrant that
 * strictly holds its sphere, or up toward the root when the sphere leaves its node. The id-indexed
 * arrays spheres and itemNodes record each item's last sphere and owning node, and ItemMap maps
 * ids back to items. Initialize must run before any other call, and Insert, Remove and Update all
 * take SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Geometry {
	public static partial class SphereIndex<T>
	where T : class {
		public const ushort RootId = 0;

		/// <summary>
		/// Marks an empty child slot, the root's missing parent, and an item id that is in no node.
		/// </summary>
		const ushort NoNode = ushort.MaxValue;

		/// <summary>
		/// Padding added to the radius only in the quadrant test, so a sphere lying within this
		/// distance of a split line stays in the parent node.
		/// </summary>
		const float Margin = 0.01f;

		/// <summary>
		/// Upper bound that Initialize checks nodeCapacity against; it also sizes the arrays in
		/// FixedBuffers.
		/// </summary>
		const int MaxNodes = 1000;

		public static readonly object SyncRoot;
		
		static float minNodeSize;
		static ValuePool<SphereIndex<T>.QuadNode> nodePool;

		public static Dictionary<ushort, T> ItemMap;
		
		static IndexPool2 idPool;

		static BoundingSphere[] spheres;

		/// <summary>
		/// For each item id, the pool index of the node whose Items list holds it, or NoNode while
		/// the id is unused.
		/// </summary>
		static ushort[] itemNodes;

		public static readonly DeferredActionQueue PendingUpdates;

		static FixedBuffers buffers;

		static int counter;

		static SphereIndex() {
			SphereIndex<T>.SyncRoot = new object();

			SphereIndex<T>.buffers = default(SphereIndex<T>.FixedBuffers);
			
			SphereIndex<T>.PendingUpdates = new DeferredActionQueue();
		}

		[SpecialName]
		public static IEnumerable<T> Items() {
			return SphereIndex<T>.ItemMap.Values;
		}

		/// <summary>
		/// Returns true with quadrant 1 to 4 when the padded sphere fits strictly inside one child
		/// quadrant, true with 0 when it only fits this node, and false when it leaves the node.
		/// Quadrants 1 and 2 are the low-X half, and 3 and 4 the high-X half; 1 and 3 cover Z above
		/// the center, and 2 and 4 cover Z below it.
		/// </summary>
		static bool FindQuadrant(
			ref SphereIndex<T>.QuadNode node,
			ref BoundingSphere sphere,
			out byte quadrant) {

			float radius = sphere.Radius + Margin;

			float x = sphere.Center.X, z = sphere.Center.Z;

			// Splits only while a child's half-extent would exceed minNodeSize: with minNodeSize
			// 1, extents 4 give children of 2 and may split, but extents 2 give children of 1 and
			// do not.
			if (node.Bounds.Extents.X / 2 > SphereIndex<T>.minNodeSize ||
				node.Bounds.Extents.Y / 2 > SphereIndex<T>.minNodeSize) {
				float right = x + radius;
				float left = x - radius;

				if (right <= node.Bounds.Center.X) {
					if (left > node.Bounds.Left) {
						float low = z - radius;
						float high = z + radius;

						if (low > node.Bounds.Center.Y) {
							if (high < node.Bounds.Bottom) {
								quadrant = 1;
								return true;
							}
						}
						else {
							if (high < node.Bounds.Center.Y) {
								if (low > node.Bounds.Top) {
									quadrant = 2;
									return true;
								}
							}
						}
					}
				}
				else {
					if (left > node.Bounds.Center.X &&
						right < node.Bounds.Right) {
						float low = z - radius;
						float high = z + radius;

						if (low > node.Bounds.Center.Y) {
							if (high < node.Bounds.Bottom) {
								quadrant = 3;
								return true;
							}
						}
						else {
							if (high < node.Bounds.Center.Y) {
								if (low > node.Bounds.Top) {
									quadrant = 4;
									return true;
								}
							}
						}
					}
				}
			}

			// Reached when the node is too small to split or the sphere straddles a split line;
			// the unpadded sphere is then tested against the node itself.
			if (node.Bounds.ContainsCircle(x, z, sphere.Radius)) {
				quadrant = 0;
				return true;
			}

			quadrant = 255;
			return false;
		}

		public static void Initialize(ushort nodeCapacity, ushort itemCapacity, ref AABox2 bounds, int queueCapacity, float minSize) {
			SphereIndex<T>.nodePool = new ValuePool<SphereIndex<T>.QuadNode>(nodeCapacity);
			SphereIndex<T>.idPool = new IndexPool2(itemCapacity);
			SphereIndex<T>.ItemMap = new Dictionary<ushort, T>(itemCapacity);
			Guard.Require(nodeCapacity <= MaxNodes);
			SphereIndex<T>.spheres = new BoundingSphere[itemCapacity];
			SphereIndex<T>.itemNodes = new ushort[itemCapacity];

			for (int k = 0; k < itemCapacity; k++) {
				SphereIndex<T>.itemNodes[k] = NoNode;
			}

			// The root is written into pool slot RootId before it is acquired, and the Guard below
			// checks that the pool hands out that slot first.
			SphereIndex<T>.nodePool.items[RootId].Initialize(NoNode, QuadNode.NoSlot, ref bounds);

			SphereIndex<T>.PendingUpdates.Resize(queueCapacity);
			
			SphereIndex<T>.minNodeSize = minSize;
			
			Guard.Require(RootId == SphereIndex<T>.nodePool.Acquire());

			// Takes one id out of the item pool before any Insert and discards it.
			SphereIndex<T>.idPool.Acquire();
		}

		public static ushort Insert(T item, ref BoundingSphere sphere) {
			lock(SphereIndex<T>.SyncRoot) {
				ushort id = SphereIndex<T>.idPool.Acquire();

				SphereIndex<T>.ItemMap[id] = item;

				Guard.Require(SphereIndex<T>.itemNodes[id] == NoNode);

				SphereIndex<T>.nodePool.items[RootId].AddItem(id);
				SphereIndex<T>.itemNodes[id] = RootId;
				
				// Update takes SyncRoot again; Monitor locks are reentrant, so this nests inside
				// the lock already held.
				SphereIndex<T>.Update(id, ref sphere);

				return id;
			}
		}

		/// <summary>
		/// An id with no node is ignored, so removing the same id twice does nothing the second
		/// time.
		/// </summary>
		public static void Remove(ushort id) {
			lock(SphereIndex<T>.SyncRoot) {
				ushort node = SphereIndex<T>.itemNodes[id];

				if (node != NoNode) {
					SphereIndex<T>.nodePool.items[node].RemoveItem(id);

					SphereIndex<T>.ItemMap.Remove(id);
					SphereIndex<T>.idPool.Release(id);

					SphereIndex<T>.itemNodes[id] = NoNode;
				}
			}
		}

		/// <summary>
		/// Starts at the item's current node, descending into children (creating them on demand)
		/// while a quadrant fits, and climbing to the parent while the sphere leaves the node. The
		/// item is moved only when the final node differs from its starting one.
		/// </summary>
		public static bool Update(ushort id, ref BoundingSphere sphere) {
			lock(SphereIndex<T>.SyncRoot) {
				byte quadrant;

				ushort parent, previous, current = SphereIndex<T>.itemNodes[id];

				previous = current;
				
				SphereIndex<T>.spheres[id] = sphere;
				
				while (current != NoNode) {
					if (SphereIndex<T>.FindQuadrant(ref SphereIndex<T>.nodePool.items[current], ref SphereIndex<T>.spheres[id], out quadrant)) {
						if (0 < quadrant) {
							// Turns the 1-based quadrant from FindQuadrant into a Children slot
							// index from 0 to 3.
							quadrant--;
							
							current = SphereIndex<T>.nodePool.items[current].GetOrCreateChild(current, quadrant);

							continue;
						}
					}
					else {
						parent = SphereIndex<T>.nodePool.items[current].ParentIndex;

						if (parent != NoNode) {
							current = parent;

							continue;
						}
					}
					
					// Reached when the sphere belongs in current: either FindQuadrant gave 0, or
					// the root rejected the sphere and there is no parent left to climb to.
					if (previous != NoNode && previous == current) {
						return true;
					}

					SphereIndex<T>.nodePool.items[current].AddItem(id);
					SphereIndex<T>.itemNodes[id] = current;

					if (previous != NoNode) {
						SphereIndex<T>.nodePool.items[previous].RemoveItem(id);
					}

					return true;
				}

				// Reached only when itemNodes held NoNode, meaning the id was never inserted or
				// has been removed.
				return false;
			}
		}

		internal static T GetItem(ushort id) {
			lock(SphereIndex<T>.SyncRoot) {
				return SphereIndex<T>.ItemMap[id];
			}
		}

		internal static bool TryGetItem(ushort id, out T item) {
			lock(SphereIndex<T>.SyncRoot) {
				return SphereIndex<T>.ItemMap.TryGetValue(id, out item);
			}
		}

		[SpecialName]
		internal static int ItemCount() {
			lock(SphereIndex<T>.SyncRoot) {
				return SphereIndex<T>.ItemMap.Count;
			}
		}

		unsafe partial struct QuadNode:IEnumerable<ushort> {
			/// <summary>
			/// AddItem throws once a node already holds this many ids.
			/// </summary>
			public const int ItemCapacity = 64;

			public const byte NoSlot = 255;

			public AABox2 Bounds;

			public ushort ParentIndex;

			/// <summary>
			/// This node's index in its parent's Children, or NoSlot for the root.
			/// </summary>
			public byte SlotIndex;

			public fixed ushort Children[4];

			public byte ChildCount;

			public fixed ushort Items[ItemCapacity];

			public byte ItemCount;

			public unsafe void Initialize(ushort parent, byte slot, ref AABox2 bounds) {
				ParentIndex = parent;
				SlotIndex = slot;
				Bounds = bounds;
				// Writes NoNode into all four child slots; the short cast keeps the same 0xFFFF
				// bits.
				fixed(ushort* children = Children) {
					ushort* slot0 = children;
					nint slot1 = (nint)children + sizeof(ushort);
					nint slot2 = (nint)children + sizeof(ushort) * 2;
					nint slot3 = (nint)children + sizeof(ushort) * 3;
					const int empty = NoNode;
					ushort value = empty;
					*((short*)slot3) = unchecked((short)empty);
					*slot0 = *((ushort*)slot1) = *((ushort*)slot2) = value;
				}
			}

			/// <summary>
			/// Releases the child's pool slot and clears its entry. A non-root node left with no
			/// children and no items then detaches itself from its own parent, so empty branches
			/// collapse upward.
			/// </summary>
			unsafe void RemoveChild(ref SphereIndex<T>.QuadNode child) {
				fixed(ushort* children = Children) {
					ushort childId = children[child.SlotIndex];

					SphereIndex<T>.nodePool.Release(childId);
					
					children[child.SlotIndex] = NoNode;
					child.SlotIndex = NoSlot;
					ChildCount--;

					if (this.ChildCount == 0 &&
						this.ParentIndex != NoNode) {
						if (this.ItemCount == 0) {
							SphereIndex<T>.nodePool.items[this.ParentIndex].RemoveChild(ref this);

							this.ParentIndex = NoNode;
						}
					}
				}
			}

			/// <summary>
			/// Counts and creates the child only on first use, so repeated calls for the same
			/// quadrant return the same pool id.
			/// </summary>
			internal unsafe ushort GetOrCreateChild(ushort selfId, byte quadrant) {
				fixed(ushort* children = Children) {
					if (children[quadrant] == NoNode) {
						ChildCount++;
						children[quadrant] = this.CreateChild(selfId, quadrant);
					}

					return children[quadrant];
				}
			}

			/// <summary>
			/// Builds one quarter of the parent: parent center (0,0), extents (8,8), signs -1 and
			/// +1 give center (-4,4) and extents (4,4).
			/// </summary>
			static void ComputeChildBounds(out AABox2 result, ref QuadNode parent, float signX, float signY) {
				result = default(AABox2);

				Vector2 offset = parent.Bounds.Extents;

				offset.X *= 0.5f * signX;
				offset.Y *= 0.5f * signY;
				
				result.Center = parent.Bounds.Center + offset;

				offset.X = Math.Abs(offset.X);
				offset.Y = Math.Abs(offset.Y);

				result.Extents = offset;
			}

			public ushort CreateChild(ushort parentId, byte quadrant) {
				ushort childId = SphereIndex<T>.nodePool.Acquire();

				AABox2 bounds;

				// Slot 0 is low X and high Y, 1 is low both, 2 is high both, and 3 is high X and
				// low Y, matching FindQuadrant's order.
				switch (quadrant) {
					case 0:
						SphereIndex<T>.QuadNode.ComputeChildBounds(out bounds, ref SphereIndex<T>.nodePool.items[parentId], -1, 1);
						break;

					case 1:
						SphereIndex<T>.QuadNode.ComputeChildBounds(out bounds, ref SphereIndex<T>.nodePool.items[parentId], -1, -1);
						break;

					case 2:
						SphereIndex<T>.QuadNode.ComputeChildBounds(out bounds, ref SphereIndex<T>.nodePool.items[parentId], 1, 1);
						break;

					case 3:
						SphereIndex<T>.QuadNode.ComputeChildBounds(out bounds, ref SphereIndex<T>.nodePool.items[parentId], 1, -1);
						break;

					default:
						throw new Exception();
				}

				SphereIndex<T>.nodePool.items[childId].Initialize(parentId, quadrant, ref bounds);

				return childId;
			}

			internal unsafe void AddItem(ushort id) {
				if (ItemCount >= ItemCapacity) {
					throw new ApplicationException();
				}

				fixed(ushort* items = Items) {
					byte count = ItemCount;
					ItemCount = (byte)(count + 1);
					items[count] = id;
				}
			}

			/// <summary>
			/// Finds this node's own pool id through its parent's Children, or uses RootId for the
			/// root, and enumerates that subtree.
			/// </summary>
			unsafe IEnumerator<ushort> IEnumerable<ushort>.GetEnumerator() {
				if (ParentIndex != NoNode) {
					fixed(ushort* siblings = SphereIndex<T>.nodePool.items[this.ParentIndex].Children) {
						return new QuadNodeEnumerator(siblings[this.SlotIndex]);
					}
				}
				
				return new QuadNodeEnumerator(RootId);
			}
			
			unsafe IEnumerator IEnumerable.GetEnumerator() {
				if (ParentIndex != NoNode) {
					fixed(ushort* siblings = SphereIndex<T>.nodePool.items[this.ParentIndex].Children) {
						return new QuadNodeEnumerator(siblings[this.SlotIndex]);
					}
				}
				
				return new QuadNodeEnumerator(RootId);
			}
		}
		
		public struct QuadNodeEnumerator:IEnumerator<ushort> {
			ushort start, current;

			int childIndex;
			
			public QuadNodeEnumerator(ushort node) {
				start = node;
				current = node;
				childIndex = -1;
			}
			
			public void Dispose() {
				start = NoNode;
				current = NoNode;

				GC.SuppressFinalize(this);
			}

			public ushort Current {
				get {
					return current;
				}
			}

			object IEnumerator.Current {
				get {
					return current;
				}
			}
			
			/// <summary>
			/// Yields the descendants of start depth-first, never start itself. For example, if
			/// start has only child 5 in slot 2 and 5 has no children, the first call skips slots 0
			/// and 1 and yields 5. The next call exhausts 5's slots, climbs back with childIndex 2,
			/// tries slot 3 and stops at start.
			/// </summary>
			public unsafe bool MoveNext() {
				childIndex++;

				for (; current != NoNode; childIndex++) {
					if (childIndex >= 4) {
						if (current == start) {
							return false;
						}
						
						childIndex = SphereIndex<T>.nodePool.items[current].SlotIndex;

						current = SphereIndex<T>.nodePool.items[current].ParentIndex;

						continue;
					}
					
					ushort child;

					fixed(ushort* children = SphereIndex<T>.nodePool.items[current].Children) {
						child = children[childIndex];
					}

					if (child == NoNode) {
						continue;
					}

					current = child;
					childIndex = -1;

					return true;
				}

				return false;
			}

			public void Reset() {
				childIndex = -1;
				current = start;
			}
		}

		unsafe struct FixedBuffers {
			public fixed ushort Ids[MaxNodes];

			public fixed bool Flags[MaxNodes];
		}
	}
}
