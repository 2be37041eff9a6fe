using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public class QuadTreeNode<A, T1> : MultiLevelIndex<AABox2, AABox2, A, T1>
    {
        public QuadTreeNode(AABox2 pos, float speed, MultiLevelIndex<AABox2, AABox2, A, T1>.ContainerResolver resolve, MultiLevelIndex<AABox2, AABox2, A, T1>.KeySelector inRangeMove) :
            base(new QuadSplit(speed), pos, resolve, inRangeMove)
        {
        }

        public sealed class QuadSplit : MultiLevelIndex<AABox2, AABox2, A, T1>.ILevelStrategy
        {
            private float speed;

            public QuadSplit(float speed)
            {
                this.speed = speed;
            }

            public int ChildCount
            {
                get { return 4; }
            }

            public bool TryFind(MultiLevelIndex<AABox2, AABox2, A, T1>.Node a, AABox2 b, out int collisionCase)
            {
                if (a.RootKey.Extents.X > speed || a.RootKey.Extents.Y > speed)
                {
                    if (b.Right < a.RootKey.Center.X)
                    {
                        if (b.Left > a.RootKey.Left)
                        {
                            if (b.Top > a.RootKey.Center.Y)
                            {
                                if (b.Bottom < a.RootKey.Bottom)
                                {
                                    collisionCase = 1;
                                    return true;
                                }
                            }
                            else if (b.Bottom < a.RootKey.Center.Y)
                            {
                                if (b.Top > a.RootKey.Top)
                                {
                                    collisionCase = 2;
                                    return true;
                                }
                            }
                        }
                    }
                    else if (b.Left > a.RootKey.Center.X)
                    {
                        if (b.Right < a.RootKey.Right)
                        {
                            if (b.Top > a.RootKey.Center.Y)
                            {
                                if (b.Bottom < a.RootKey.Bottom)
                                {
                                    collisionCase = 3;
                                    return true;
                                }
                            }
                            else if (b.Bottom < a.RootKey.Center.Y)
                            {
                                if (b.Top > a.RootKey.Top)
                                {
                                    collisionCase = 4;
                                    return true;
                                }
                            }
                        }
                    }
                }

                if (a.RootKey.Contains(b))
                {
                    collisionCase = 0;
                    return true;
                }

                collisionCase = -1;
                return false;
            }

            private static AABox2 expandedAABB(MultiLevelIndex<AABox2, AABox2, A, T1>.Node a, float px, float py)
            {
                AABox2 aabb = new AABox2();
                Vector2 v = a.RootKey.Extents;
                v.X *= 0.5f * px;
                v.Y *= 0.5f * py;
                aabb.Center = a.RootKey.Center + v;
                v.X = Math.Abs(v.X);
                v.Y = Math.Abs(v.Y);
                aabb.Extents = v;
                return aabb;
            }

            public MultiLevelIndex<AABox2, AABox2, A, T1>.Node CreateChild(MultiLevelIndex<AABox2, AABox2, A, T1>.Node a, int num)
            {
                switch (num)
                {
                    case 0:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(a, num, QuadSplit.expandedAABB(a, -1f, 1f));
                    case 1:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(a, num, QuadSplit.expandedAABB(a, -1f, -1f));
                    case 2:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(a, num, QuadSplit.expandedAABB(a, 1f, 1f));
                    case 3:
                        return new MultiLevelIndex<AABox2, AABox2, A, T1>.Node(a, num, QuadSplit.expandedAABB(a, 1f, -1f));
                    default:
                        throw new Exception();
                }
            }
        }
    }
}
