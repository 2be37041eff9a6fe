/*
 * Turns the multi-level index into a quadtree over 2D axis-aligned boxes by giving it QuadSplit as
 * its level strategy. QuadSplit decides whether a box goes into one of a node's four quadrants or
 * stays with the node itself. It also builds the child nodes whose bounds split the node's box at
 * its center.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public class QuadTreeNode<A, T1> : MultiLevelIndex<AABox2, AABox2, A, T1>
    {
        public QuadTreeNode(AABox2 bounds, float minSize, MultiLevelIndex<AABox2, AABox2, A, T1>.ContainerResolver containerResolver, MultiLevelIndex<AABox2, AABox2, A, T1>.KeySelector keySelector) :
            base(new QuadSplit(minSize), bounds, containerResolver, keySelector)
        {
        }

        public sealed class QuadSplit : MultiLevelIndex<AABox2, AABox2, A, T1>.ILevelStrategy
        {
            /// <summary>
            /// Quadrant placement is tried only while either extent of the node's box exceeds this
            /// value. Below it, a box can at most land in slot 0.
            /// </summary>
            private float minSize;

            public QuadSplit(float minSize)
            {
                this.minSize = minSize;
            }

            public int ChildCount
            {
                get { return 4; }
            }

            public bool TryFind(MultiLevelIndex<AABox2, AABox2, A, T1>.Node node, AABox2 box, out int childSlot)
            {
                if (node.RootKey.Extents.X > minSize || node.RootKey.Extents.Y > minSize)
                {
                    // Slots 1 and 2 take boxes with Right below Center.X and Left above the node's
                    // Left, and slots 3 and 4 mirror this on the right half. Slots 1 and 3 need
                    // Top above Center.Y and Bottom below the node's Bottom. Slots 2 and 4 need
                    // Bottom below Center.Y and Top above the node's Top. The comparisons are
                    // strict, so a box touching a center line or a node edge gets no quadrant.
                    if (box.Right < node.RootKey.Center.X)
                    {
                        if (box.Left > node.RootKey.Left)
                        {
                            if (box.Top > node.RootKey.Center.Y)
                            {
                                if (box.Bottom < node.RootKey.Bottom)
                                {
                                    childSlot = 1;
                                    return true;
                                }
                            }
                            else if (box.Bottom < node.RootKey.Center.Y)
                            {
                                if (box.Top > node.RootKey.Top)
                                {
                                    childSlot = 2;
                                    return true;
                                }
                            }
                        }
                    }
                    else if (box.Left > node.RootKey.Center.X)
                    {
                        if (box.Right < node.RootKey.Right)
                        {
                            if (box.Top > node.RootKey.Center.Y)
                            {
                                if (box.Bottom < node.RootKey.Bottom)
                                {
                                    childSlot = 3;
                                    return true;
                                }
                            }
                            else if (box.Bottom < node.RootKey.Center.Y)
                            {
                                if (box.Top > node.RootKey.Top)
                                {
                                    childSlot = 4;
                                    return true;
                                }
                            }
                        }
                    }
                }

                // Reached when no quadrant fits. Slot 0 keeps the box with this node, while false
                // with -1 means the node does not contain the box.
                if (node.RootKey.Contains(box))
                {
                    childSlot = 0;
                    return true;
                }

                childSlot = -1;
                return false;
            }

            /// <summary>
            /// Moves the center by half the parent extents in the direction of the signs, and
            /// halves the extents. For center (0,0), extents (8,4) and signs (-1,1), the child gets
            /// center (-4,2) and extents (4,2).
            /// </summary>
            private static AABox2 ChildBounds(MultiLevelIndex<AABox2, AABox2, A, T1>.Node node, float signX, float signY)
            {
                AABox2 aabb = new AABox2();
                Vector2 v = node.RootKey.Extents;
                v.X *= 0.5f * signX;
                v.Y *= 0.5f * signY;
                aabb.Center = node.RootKey.Center + v;
                // The signs only steer the center, so the extents are made positive again.
                v.X = Math.Abs(v.X);
                v.Y = Math.Abs(v.Y);
                aabb.Extents = v;
                return aabb;
            }

            public MultiLevelIndex<AABox2, AABox2, A, T1>.Node CreateChild(MultiLevelIndex<AABox2, AABox2, A, T1>.Node node, int childIndex)
            {
                // Indexes 0 to 3 map to the sign pairs (-X,+Y), (-X,-Y), (+X,+Y) and (+X,-Y). Any
                // other index throws.
                switch (childIndex)
                {
                    case 0:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(node, childIndex, QuadSplit.ChildBounds(node, -1f, 1f));
                    case 1:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(node, childIndex, QuadSplit.ChildBounds(node, -1f, -1f));
                    case 2:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(node, childIndex, QuadSplit.ChildBounds(node, 1f, 1f));
                    case 3:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(node, childIndex, QuadSplit.ChildBounds(node, 1f, -1f));
                    default:
                        throw new Exception();
                }
            }
        }
    }
}
