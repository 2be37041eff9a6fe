using Microsoft.Xna.Framework;

namespace Geometry {
	public static partial class SphereIndex<T>
	where T : class {
		// The node boxes cover the XZ plane; along Y they reach the whole scene.
		const float NodeHeight = 1e30f;

		/// <summary>
		/// Writes the ids of the items whose spheres meet the frustum into
		/// result, from index count on, and advances count.
		/// </summary>
		public static unsafe void GetIntersections(ref BoundingFrustum frustum, ushort[] result, ref int count) {
			// The stack and counter are static and shared, so every traversal must hold SyncRoot.
			// result needs room for every match; its length is not checked.
			lock(SphereIndex<T>.SyncRoot) {
				fixed(ushort* stack = SphereIndex<T>.buffers.Ids)
				fixed(bool* inside = SphereIndex<T>.buffers.Flags) {
					// Each stack entry pairs a node id with whether that node already lies wholly
					// inside the frustum. A node is pushed at most once, so MaxNodes entries
					// suffice.
					SphereIndex<T>.counter = 0;
					stack[0] = RootId;
					inside[0] = false;
					SphereIndex<T>.counter++;

					while (SphereIndex<T>.counter > 0) {
						SphereIndex<T>.counter--;
						ushort nodeId = stack[SphereIndex<T>.counter];
						bool contained = inside[SphereIndex<T>.counter];
						ref SphereIndex<T>.QuadNode node = ref SphereIndex<T>.nodePool.items[nodeId];

						// The root also keeps the items that fit nowhere, so it is never culled.
						if (!contained && nodeId != RootId) {
							BoundingBox box = new BoundingBox(
								new Vector3(node.Bounds.Left, -NodeHeight, node.Bounds.Top),
								new Vector3(node.Bounds.Right, NodeHeight, node.Bounds.Bottom));
							ContainmentType containment = frustum.Contains(box);
							if (containment == ContainmentType.Disjoint) {
								continue;
							}
							// A contained node passes that to its children, which then skip both
							// the box and the sphere tests.
							contained = containment == ContainmentType.Contains;
						}

						fixed(ushort* items = node.Items) {
							for (int i = 0; i < node.ItemCount; i++) {
								ushort id = items[i];
								if (contained || frustum.Intersects(SphereIndex<T>.spheres[id])) {
									result[count++] = id;
								}
							}
						}

						fixed(ushort* children = node.Children) {
							for (int k = 0; k < 4; k++) {
								if (children[k] != NoNode) {
									stack[SphereIndex<T>.counter] = children[k];
									inside[SphereIndex<T>.counter] = contained;
									SphereIndex<T>.counter++;
								}
							}
						}
					}
				}
			}
		}

		unsafe partial struct QuadNode {
			/// <summary>
			/// Takes the item out of the node; a leaf left empty leaves its parent.
			/// </summary>
			internal unsafe void RemoveItem(ushort id) {
				fixed(ushort* items = Items) {
					for (int i = 0; i < ItemCount; i++) {
						if (items[i] == id) {
							ItemCount--;
							// Swap-remove: the last item fills the hole, so item order is not
							// kept.
							items[i] = items[ItemCount];
							break;
						}
					}
				}

				// Only an empty leaf below the root detaches; RemoveChild releases it and may
				// cascade to emptied ancestors.
				if (ItemCount == 0 && ChildCount == 0 && ParentIndex != NoNode) {
					SphereIndex<T>.nodePool.items[ParentIndex].RemoveChild(ref this);
					ParentIndex = NoNode;
				}
			}
		}
	}
}
