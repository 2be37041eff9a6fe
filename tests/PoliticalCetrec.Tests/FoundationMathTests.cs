/*
 * Checks the engine's maths. This covers angle and vector helpers, matrix builders checked against
 * the XNA equivalents, 2D affine transforms, Euler and axis-angle conversions, quaternion slerp,
 * segments, planes, circles, spheres and boxes with their intersection checks, guard and
 * finiteness checks, the A* PathSearch on small graphs, Tick arithmetic, the Rope particle body
 * and ScheduledItem sorting. The two Near helpers compare vectors by Euclidean distance below eps
 * (1e-4 by default), because float results differ in their last bits. DQuaternion names the
 * engine's quaternion so that Quaternion still means XNA's.
 */
using System;
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;
using DQuaternion = Daldevio.Engine.Geometry3D.Quaternion;

namespace PoliticalCetrec.Tests
{
    /// <summary>Engine foundation: maths, primitives, checks, A*, time values and the particle rigid body.</summary>
    public class FoundationMathTests
    {
        /// <summary>
        /// Passes when the distance between the two vectors is below eps. The message prints both
        /// vectors so a failure shows the gap.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual, float eps = 1e-4f)
        {
            Assert.True(Vector2.Distance(expected, actual) < eps, "expected " + expected + " got " + actual);
        }

        static void Near(Vector3 expected, Vector3 actual, float eps = 1e-4f)
        {
            Assert.True(Vector3.Distance(expected, actual) < eps, "expected " + expected + " got " + actual);
        }

        // Job 1: angles, vectors, matrices and rotations.
        [Fact]
        public void AnglesVectorsAndRangesCompute()
        {
            // -90 + 360 = 270. Likewise 370 - 360 = 10 makes the next two angles equal.
            Assert.Equal(270.0, AngleMath.Normalize(-90.0));
            Assert.True(AngleMath.AreAnglesEqual(10, 370));
            Assert.Equal(MathHelper.Pi, AngleMath2.ToRadians(180f), 5);
            Assert.Equal(90f, AngleMath2.ToDegrees(MathHelper.PiOver2), 4);

            Vector3 x = VectorHelper.UnitX, y = VectorHelper.UnitY;
            Assert.Equal(VectorHelper.UnitZ, VectorHelper.Cross(ref x, ref y));
            Vector3 far = new Vector3(3, 4, 0);
            Vector3 origin = Vector3.Zero;
            Assert.Equal(5f, VectorHelper.Distance(ref far, ref origin));
            Assert.Equal(5f, VectorDistance.Distance(Vector2.Zero, new Vector2(3, 4)));
            // The result is in degrees, and the lengths of the two vectors do not matter: (0, 2)
            // is not a unit vector.
            Assert.Equal(90f, VectorUtil.AngleBetween(new Vector2(1, 0), new Vector2(0, 2)), 3);
            Assert.Equal(0f, VectorUtil.AngleBetween(new Vector2(1, 4), new Vector2(1, 4))); // the dot rounds above 1

            Vector2 a = new Vector2(1, 0);
            // (1, 0) turns to (0, 1), a quarter turn counter-clockwise.
            Assert.Equal(new Vector2(0, 1), Vector2Helpers.Perpendicular(a));
            Vector2 b = new Vector2(0, 1);
            // 1 × 1 - 0 × 0 = 1.
            Assert.Equal(1f, Vector2Helpers.Cross2D(ref a, ref b));

            Assert.Equal(0.3f, MathUtility.MoveTowards(0f, 1f, 0.3f), 5);
            // 0.9 + 0.3 would pass the target, so the result stops at 1.
            Assert.Equal(1f, MathUtility.MoveTowards(0.9f, 1f, 0.3f));
            // t = 1.5 is clamped to 1, giving the end value 10.
            Assert.Equal(10f, MathUtility.LerpClamped(0f, 10f, 1.5f));
            var range = new FloatRange(0f, 10f);
            Assert.Equal(10f, range.Clamp(12f));
            Assert.Equal(FloatRange.RangePosition.Below, range.GetPosition(-1f));
            Assert.Equal(5f, range.Lerp(0.5f));
        }

        [Fact]
        public void MatricesAndRotationsAgreeWithXna()
        {
            Matrix m = MatrixUtil.CreateTranslation(new Vector3(1, 2, 3));
            Matrix xna = Matrix.CreateTranslation(1, 2, 3);
            Assert.True(MatrixHelper.AreNearlyEqual(ref m, ref xna, 1e-6f, 1e-6f));
            // Field of view and aspect are both 1, so the comparison with XNA holds whichever
            // outer argument is which.
            MatrixHelper.CreatePerspectiveFieldOfView(out Matrix p1, 1f, 0.5f, 100f, 1f);
            MatrixUtil.CreatePerspectiveFieldOfView(out Matrix p2, 1f, 0.5f, 100f, 1f);
            Matrix p3 = Matrix.CreatePerspectiveFieldOfView(1f, 1f, 0.5f, 100f);
            Assert.True(MatrixHelper.AreNearlyEqual(ref p1, ref p3, 1e-5f, 1e-5f));
            Assert.True(MatrixUtil.AlmostEquals(ref p2, ref p3, 1e-5f, 1e-5f));
            foreach (Matrix p in new[] { p1, p2 }) // a point on the far plane lands at depth 1
            {
                // XNA cameras look down -Z, so z = -100 lies on the far plane at distance 100.
                Vector4 far = Vector4.Transform(new Vector4(0, 0, -100, 1), p);
                Assert.Equal(1f, far.Z / far.W, 4);
            }
            Matrix scaled = Matrix.CreateScale(3f);
            // Each row of a uniform scale-3 matrix, scaled to unit length, gives back identity.
            MatrixHelper.NormalizeRows(ref scaled);
            Matrix identity = Matrix.Identity;
            Assert.True(MatrixHelper.AreNearlyEqual(ref scaled, ref identity, 1e-6f, 1e-6f));
            Vector3 eye = Vector3.Zero, target = -Vector3.UnitZ, up = Vector3.UnitY;
            // Looks from the origin towards -Z with Y up.
            MatrixHelper.CreateLookAt(ref eye, ref target, ref up, out Matrix look);
            Assert.Equal(1f, look.Determinant(), 5); // a rotation, not a mirror
            // look's Up matches the inverse of XNA's view matrix, and the next line expects look
            // to carry +Z onto the viewing direction (0, 0, -1).
            Near(Matrix.Invert(Matrix.CreateLookAt(eye, target, up)).Up, look.Up);
            Near(target, Vector3.TransformNormal(Vector3.UnitZ, look));

            var affine = new AffineTransform(0, 1, -1, 0, 5, 6);
            // Round trip through a 4x4 matrix. The next two lines expect the same transform back
            // and the same image of (2, 3).
            MatrixHelper.CreateFromXY(ref affine, out Matrix fromXY);
            MatrixHelper.ExtractXY(ref fromXY, out AffineTransform back);
            Assert.True(back == affine);
            Near(affine.Transform(new Vector2(2, 3)), new Vector2(Vector3.Transform(new Vector3(2, 3, 0), fromXY).X, Vector3.Transform(new Vector3(2, 3, 0), fromXY).Y));

            Quaternion q = QuaternionMath.FromEulerAngles(0.3f, 0.2f, 0.1f);
            EulerAngles e = EulerAngles.FromQuaternion(ref q);
            Assert.Equal(0.3f, e.Yaw, 4);
            Assert.Equal(0.2f, e.Pitch, 4);
            Assert.Equal(0.1f, e.Roll, 4);

            // The angle goes in as degrees and comes out as radians: 90 becomes π/2.
            Quaternion turn = AxisAngleConverter.FromAxisAngle(Vector3.UnitY, 90f);
            AxisAngleConverter.ToAxisAngle(ref turn, out Vector3 axis, out float angle);
            Near(Vector3.UnitY, axis);
            Assert.Equal(MathHelper.PiOver2, angle, 4);
            Quaternion none = Quaternion.Identity;
            // Identity has no axis, so the conversion gives a zero axis and angle 0.
            AxisAngleConverter.ToAxisAngle(ref none, out axis, out angle);
            Assert.Equal(Vector3.Zero, axis);
            Assert.Equal(0f, angle);

            // Halfway from identity to a quarter turn about Z is an eighth turn, π/4. Its Z and W
            // are compared.
            DQuaternion half = DQuaternion.Slerp(DQuaternion.Identity, new DQuaternion(Vector3.UnitZ, MathHelper.PiOver2), 0.5f);
            DQuaternion expected = new DQuaternion(Vector3.UnitZ, MathHelper.PiOver4);
            Assert.Equal(expected.Z, half.Z, 4);
            Assert.Equal(expected.W, half.W, 4);
            DQuaternion tiny = new DQuaternion(Vector3.UnitZ, 0.0015f); // its negation is the same turn
            Assert.Equal(tiny.Z, DQuaternion.Slerp(DQuaternion.Identity, tiny, 1f).Z, 6);
            // Slerp towards the negated quaternion must take the short way. Halfway it stays next
            // to identity, so |W| ≈ 1. Going the long way would put W near 0.
            DQuaternion halfTiny = DQuaternion.Slerp(DQuaternion.Identity, new DQuaternion(-tiny.X, -tiny.Y, -tiny.Z, -tiny.W), 0.5f);
            Assert.Equal(1f, Math.Abs(halfTiny.W), 4);
        }

        [Fact]
        public void MatrixMath2DBuildsAndSetsRotation()
        {
            // Translation (5, 6) with scale 2, as the next two points show.
            MatrixMath2D.CreateScaledTranslation(out AffineTransform t, 5f, 6f, 2f);
            Vector2 direction = new Vector2(0, 3);
            // The axes turn to the normalised direction and the scale stays 2. (1, 0) maps to (0,
            // 2) + (5, 6) = (5, 8), and (0, 1) maps to (-2, 0) + (5, 6) = (3, 6). The length 3 of
            // direction does not matter.
            MatrixMath2D.SetRotation(ref t, ref direction);
            Near(new Vector2(5, 8), t.Transform(new Vector2(1, 0)));
            Near(new Vector2(3, 6), t.Transform(new Vector2(0, 1)));

            MatrixMath2D.CreateRotation(out AffineTransform r, MathHelper.PiOver2);
            Near(new Vector2(0, 1), r.Transform(new Vector2(1, 0)));

            AABox2 region = new AABox2(2, 3, 1, 2);
            // Maps the unit square onto region: (0, 0) goes to TopLeft and (1, 1) to BottomRight.
            MatrixMath2D.CreateFromRegion(out AffineTransform unit, ref region);
            Near(region.TopLeft, unit.Transform(Vector2.Zero));
            Near(region.BottomRight, unit.Transform(Vector2.One));

            MatrixMath2D.CreateTranslation(out AffineTransform w, 4f, 0f);
            MatrixMath2D.WrapTranslation(ref w, region);
            Near(new Vector2(2, 4), w.GetTranslation());
        }

        [Fact]
        public void AffineRotateTurnsEveryRowTheSameWay()
        {
            MatrixMath2D.CreateRotation(out AffineTransform a, 0.3f);
            // Rotations add: 0.3 + 0.4 gives the 0.7 rotation.
            a.Rotate(0.4f);
            MatrixMath2D.CreateRotation(out AffineTransform b, 0.7f);
            Assert.True(MatrixMath2D.AreNear(ref a, ref b, 1e-5f, 1e-5f), a.ToString());

            // The translation (1, 0) is itself rotated by the angle, ending at (0, 1).
            MatrixMath2D.CreateRotatedTranslation(out AffineTransform c, new Vector2(1, 0), MathHelper.PiOver2);
            MatrixMath2D.CreateRotation(out AffineTransform quarter, MathHelper.PiOver2);
            Near(quarter.Transform(new Vector2(1, 0)), c.GetTranslation());
        }

        [Fact]
        public void RandomOnSphereReachesThePoles()
        {
            // A fixed seed keeps the 2000 samples the same on every run.
            var random = new Random(1);
            float maxZ = 0f;
            for (int i = 0; i < 2000; i++)
            {
                Vector3 v = VectorHelper.RandomOnSphere(random);
                Assert.Equal(1f, v.Length(), 3);
                maxZ = Math.Max(maxZ, Math.Abs(v.Z));
            }
            // At least one sample must come within |z| > 0.95, so the sampler reaches near the
            // poles.
            Assert.True(maxZ > 0.95f, "max |z| " + maxZ);
        }

        [Fact]
        public void InterceptMeetsARecedingTarget()
        {
            Vector2 shooter = Vector2.Zero, target = new Vector2(10, 0), targetSpeed = new Vector2(1, 0);
            // With projectile speed 2, the shot meets the target when 2t = 10 + t. That gives t =
            // 10, at (20, 0).
            Near(new Vector2(20, 0), Vector2Helpers.PredictIntercept(ref shooter, 2f, ref target, ref targetSpeed));
        }

        // Job 2: geometric primitives.
        [Fact]
        public void PrimitivesMeasureAndIntersect()
        {
            Segment s = Segment.FromStartEnd(Vector2.Zero, new Vector2(10, 0));
            Assert.Equal(new Vector2(5, 0), s.ClosestPoint(new Vector2(5, 3)));
            // (12, 0) lies past the end (10, 0), so the distance is measured to that end: 2.
            Assert.Equal(2f, s.DistanceTo(new Vector2(12, 0)));
            // The direction is the segment's full offset, not a unit vector.
            Assert.Equal(new Vector3(10, 0, 0), Ray3D.FromRay2D(s, 5f).Direction);

            var s3 = new Segment3(Vector3.Zero, new Vector3(0, 4, 0));
            Vector3 p = new Vector3(1, 2, 0);
            s3.ClosestPoint(ref p, out Vector3 closest);
            Assert.Equal(new Vector3(0, 2, 0), closest);
            float t = 0;
            Vector3 above = new Vector3(1, 5, 0);
            // (1, 5) lies past the segment's end, so t clamps to 1 and the closest point is (0,
            // 4). The squared distance is 1 + 1 = 2.
            Assert.Equal(2f, s3.SquaredDistanceTo(ref above, ref t));
            Assert.Equal(1f, t);
            var point3 = new Segment3(Vector3.Zero, Vector3.Zero);
            // A zero-length segment measures to its single point: 1 + 4 = 5, with t = 0.
            Assert.Equal(5f, point3.SquaredDistanceTo(ref p, ref t));
            Assert.Equal(0f, t);

            // Used as a plane with normal (0, 2, 0) and offset 2. The next lines show it as y = 2:
            // (0, 5, 0) is 3 away, and (1, 5, 0) projects to (1, 2, 0).
            var plane = new AxisAngle(new Vector3(0, 2, 0), 2f);
            Assert.Equal(3.0, plane.DistanceToPlane(new Vector3(0, 5, 0)), 5);
            Assert.Equal(new Vector3(1, 2, 0), plane.Orthogonalize(new Vector3(1, 5, 0)));
            Assert.True(s3.IntersectPlane3(ref plane, out Vector3 hit));
            Assert.Equal(new Vector3(0, 2, 0), hit);
            var ray = new Ray3D(Vector3.Zero, new Vector3(0, 3, 0));
            // The ray direction has length 3, yet the hit is still at (0, 2, 0).
            Assert.True(ray.IntersectPlane(ref plane, out Vector3 rayHit));
            Assert.Equal(new Vector3(0, 2, 0), rayHit);

            // The four points give centre (1, 0) and radius 1.
            var circle = new BoundingCircle(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, 1), new Vector2(1, -1) });
            Assert.Equal(new Vector2(1, 0), circle.center);
            Assert.Equal(1f, circle.radius);
            // Scale 2 then translation (3, 0): the centre becomes 2 × (1, 0) + (3, 0) = (5, 0),
            // the radius 2 and the bounds x 3..7.
            MatrixMath2D.CreateScaledTranslation(out AffineTransform grow, 3f, 0f, 2f);
            BoundingCircle moved = circle.Transform(grow);
            Assert.Equal(new Vector2(5, 0), moved.center);
            Assert.Equal(2f, moved.radius);
            AABox2 bounds = moved.GetBounds();
            Assert.Equal(3f, bounds.Left);
            Assert.Equal(7f, bounds.Right);

            var sphere = new PositionScale(new Vector3(1, 0, 0), 1f);
            // XNA multiplies row vectors, so the scale applies first: (1, 0, 0) becomes (2, 0, 0),
            // then (2, 0, 1).
            Matrix world = Matrix.CreateScale(2f) * Matrix.CreateTranslation(0, 0, 1);
            sphere.Transform(ref world, out PositionScale big);
            var expected = new PositionScale(new Vector3(2, 0, 1), 2f);
            Assert.True(big.IsApproximatelyEqual(ref expected, 1e-5, 1e-5));
            Assert.Equal(new Vector2(1, 0), sphere.ToPosition2D().Center);
            Matrix identity = Matrix.Identity;
            var inside = new PositionScale(new Vector3(0.5f, 0.5f, 0), 1f);
            var outside = new PositionScale(new Vector3(2f, 0, 0), 1f);
            // With identity as the matrix, clip space runs from -1 to 1 on x and y. outside only
            // reaches x = 1 and is reported not visible. straddling spans x 0.5..2.5 and is
            // visible.
            Assert.True(ClipSpace.IsVisible(ref identity, ref inside));
            Assert.False(ClipSpace.IsVisible(ref identity, ref outside));
            var straddling = new PositionScale(new Vector3(1.5f, 0, 0), 1f);
            Assert.True(ClipSpace.IsVisible(ref identity, ref straddling));

            // box spans -1..1. near starts at 0.5 and overlaps it, while away starts at 2 and does
            // not.
            var box = new AABox2(0, 0, 1);
            var near = new AABox2(1.5f, 0, 1);
            var away = new AABox2(3f, 0, 1);
            Assert.True(box.Contains(new Vector2(0.5f, 0.5f)));
            Assert.True(box.Overlaps(ref near));
            Assert.False(box.Overlaps(ref away));
            // The segment lies along y = 0. A circle at y = 1 with radius 1.5 reaches y = -0.5 and
            // crosses it, but one at y = 2 only reaches 0.5.
            Assert.True(CollisionTests.IntersectsCircle(s, new BoundingCircle(new Vector2(5, 1), 1.5f)));
            Assert.False(CollisionTests.IntersectsCircle(s, new BoundingCircle(new Vector2(5, 2), 1.5f)));
            Assert.True(CollisionTests.IntersectsCircle(box, new BoundingCircle(new Vector2(1.5f, 0), 1f)));

            // Two points of weight 1 at x = 0 and x = 2: centroid 1, total weight 2, and inertia 1
            // × 1² + 1 × 1² = 2.
            var metrics = new ShapeMetrics(WeightedPoint.FromPositions(new[] { Vector2.Zero, new Vector2(2, 0) }, 1f));
            Assert.Equal(new Vector2(1, 0), metrics.Centroid);
            Assert.Equal(2f, metrics.TotalWeight);
            Assert.Equal(2f, metrics.Inertia);
        }

        [Fact]
        public void XnaPlanesAreMetWhereTheyLie()
        {
            // XNA planes satisfy n·p + D = 0, so D = -2 with normal +Y. The intersections must
            // match those found with AxisAngle.
            var plane = new Plane(Vector3.UnitY, -2f); // y = 2
            var segment = new Segment3(Vector3.Zero, new Vector3(0, 4, 0));
            Assert.True(segment.IntersectPlane(ref plane, out Vector3 hit));
            Near(new Vector3(0, 2, 0), hit);
            var ray = new Ray3D(Vector3.Zero, new Vector3(0, 3, 0));
            Assert.True(ray.IntersectPlane(ref plane, out Vector3 rayHit));
            Near(new Vector3(0, 2, 0), rayHit);
        }

        [Fact]
        public void CircleNearABoxCornerDoesNotTouchIt()
        {
            // The box spans -0.1..0.1. The circle at (0.9, 0.9) overlaps it on each axis alone,
            // but the corner (0.1, 0.1) is √(0.64 + 0.64) ≈ 1.13 away, beyond the radius 1. From
            // (0.5, 0.5) the corner is about 0.57 away.
            var box = new AABox2(0, 0, 0.1f);
            Assert.False(CollisionTests.IntersectsCircle(box, new BoundingCircle(new Vector2(0.9f, 0.9f), 1f)));
            Assert.True(CollisionTests.IntersectsCircle(box, new BoundingCircle(new Vector2(0.5f, 0.5f), 1f)));
        }

        // Job 3: argument and finite checks.
        [Fact]
        public void ChecksRaiseOnBadInputAndPassGoodInput()
        {
            Guard.Require(true, "ok");
            Assert.Throws<ArgumentException>(() => Guard.Require(false, "bad"));
            Assert.Throws<ArgumentException>(() => Guard.Forbid(true));
            Guard.ThrowIfNotOfType<string>("text");
            Assert.Throws<ArgumentNullException>(() => Guard.ThrowIfNotOfType<string>(new object()));
            Guard.ThrowIfNotNull(null);
            Assert.Throws<ArgumentNullException>(() => Guard.ThrowIfNotNull(new object()));
            // The closed interval accepts the endpoint 1.0, and the open one rejects it.
            Guard.RequireInsideClosedInterval(1.0, 1.0, 2.0);
            Assert.Throws<ArgumentException>(() => Guard.RequireInsideOpenInterval(1.0, 1.0, 2.0));

            // Constructors reject a NaN coordinate, a negative radius, a null point array and an
            // out-of-range interval.
            Assert.Throws<ArgumentException>(() => new Segment3(new Vector3(float.NaN, 0, 0), Vector3.Zero));
            Assert.Throws<ArgumentException>(() => new BoundingCircle(Vector2.Zero, -1f));
            Assert.Throws<ArgumentNullException>(() => new BoundingCircle((Vector2[])null));
            Assert.Throws<ArgumentException>(() => new TickInterval(ulong.MaxValue));

            Assert.True(FiniteCheck.IsFinite(new Vector3(1, 2, 3)));
            Assert.False(FiniteCheck.IsFinite(new Vector2(1, float.PositiveInfinity)));
            Assert.False(FiniteCheck.IsFinite(new Quaternion(0, float.NaN, 0, 1)));
        }

        [Fact]
        public void ComparisonsAndMatrixChecksHoldTheirRule()
        {
            Guard.RequireLessThan(1f, 2f);
            Guard.RequireLessThanOrEqual(2f, 2f);
            Guard.RequireGreaterThan(2f, 1f);
            Guard.RequireGreaterThanOrEqual(1f, 1f);
            // The strict forms fail on the wrong side, and the inclusive forms accept equality.
            Assert.Throws<ArgumentException>(() => Guard.RequireLessThan(2f, 1f));
            Assert.Throws<ArgumentException>(() => Guard.RequireGreaterThanOrEqual(0f, 1f));

            Matrix bad = Matrix.Identity;
            // One NaN element is enough to make the whole matrix non-finite.
            bad.M44 = float.NaN;
            Assert.False(FiniteCheck.IsFinite(bad));
            Assert.Throws<ArgumentException>(() => Guard.RequireFinite(bad));
            Guard.RequireFinite(Matrix.Identity);
        }

        // Job 4: A* path search on a 3x3 grid whose centre is dear to enter.
        [Fact]
        public void PathSearchFindsTheCheapestWayAroundADearCell()
        {
            // On the 3x3 grid, going straight through the centre costs 5 + 1 = 6. Going around via
            // (0,0), (1,0), (2,0) and (2,1) costs 4, so the path has 5 nodes and avoids the
            // centre.
            Point start = new Point(0, 1), goal = new Point(2, 1), dear = new Point(1, 1);
            var search = new PathSearch<Point, Point>(
                node => node,
                node => Neighbours(node),
                (costs, from, to) =>
                {
                    // X carries the cost so far, and Y the Manhattan distance left to the goal.
                    var next = new Coordinate();
                    next.X = costs.X + (to == dear ? 5 : 1);
                    next.Y = Math.Abs(goal.X - to.X) + Math.Abs(goal.Y - to.Y);
                    return next;
                },
                node => node == goal,
                EqualityComparer<Point>.Default);

            Assert.True(search.Seed(start, 1000, 2f));
            List<Point> path = search.FindPath();
            Assert.Equal(5, path.Count);
            Assert.Equal(start, path[0]);
            Assert.Equal(goal, path[4]);
            Assert.DoesNotContain(dear, path);
            // Seeding again resets the search, so it can be run a second time with the same
            // result.
            Assert.True(search.Seed(start, 1000, 2f));
            Assert.Equal(5, search.FindPath().Count);

            // states already expanded are not expanded again: the walk from 0 to 12 along a row takes 13 steps
            var row = new PathSearch<int, int>(
                n => n,
                n => n > 0 ? new[] { n - 1, n + 1 } : new[] { n + 1 },
                (costs, from, to) => { var next = new Coordinate(); next.X = costs.X + 1; return next; },
                n => n == 12,
                EqualityComparer<int>.Default);
            Assert.True(row.Seed(0, 13, 0f));
            Assert.Equal(13, row.FindPath().Count);
        }

        /// <summary>
        /// Yields the four side neighbours that stay inside 0..2 on both axes.
        /// </summary>
        static IEnumerable<Point> Neighbours(Point p)
        {
            foreach (var d in new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) })
            {
                var n = new Point(p.X + d.X, p.Y + d.Y);
                if (n.X >= 0 && n.X <= 2 && n.Y >= 0 && n.Y <= 2)
                    yield return n;
            }
        }

        // Job 5: time values.
        [Fact]
        public void TicksAndIntervalsAddCompareAndDivide()
        {
            var start = new Tick(10);
            var step = new TickInterval(5L);
            Tick later = start + step;
            Assert.Equal(15ul, later.Value);
            Assert.True(later > start);
            // The difference of two ticks is an interval, which converts to 5.
            Assert.Equal(5L, (long)(later - start));
            Assert.Equal(start, later - step);
            later++;
            Assert.Equal(16ul, later.Value);
            // 20 is a multiple of 5, and 21 is not.
            Assert.True(new Tick(20).IsMultipleOf(step));
            Assert.False(new Tick(21).IsMultipleOf(step));
            Assert.Equal(TickInterval.One, TickInterval.One + TickInterval.Zero);
            long r = TickInterval.RandomBetween(3, 7);
            Assert.InRange(r, 3, 7);
        }

        // Job 7: particle rigid body.
        [Fact]
        public void RopeTakesMassCentreAndMovesByForceOverMass()
        {
            // Two particles of mass 1 at x = 0 and x = 2: total mass 2, centre (1, 0, 0). The test
            // expects the first particle's Color to be its offset from that centre, 0 - 1 = -1.
            ParticleData[] particles = ParticleData.FromPositions(new[] { Vector3.Zero, new Vector3(2, 0, 0) }, 1f);
            var rope = new Rope(particles);
            Assert.Equal(2f, rope.Mass);
            Assert.Equal(new Vector3(-1, 0, 0), particles[0].Color);

            // The force adds (4, 0, 0) to momentum. Integrate then moves the body by momentum over
            // mass, 4 / 2 = 2.
            rope.ApplyForce(new Vector3(4, 0, 0));
            Assert.Equal(new Vector3(4, 0, 0), rope.Momentum);
            rope.Integrate();
            Near(new Vector3(2, 0, 0), rope.Transform.Translation);
            // Damp leaves velocity 2 × 0.99 = 1.98.
            rope.Damp();
            Near(new Vector3(1.98f, 0, 0), rope.Pose.Velocity);
            // Velocity follows from momentum, so zeroing momentum stops the body.
            rope.Momentum = Vector3.Zero;
            Assert.Equal(Vector3.Zero, rope.Pose.Velocity);
        }

        [Fact]
        public void RopeSpinsByTorqueOverInertia()
        {
            var rope = new Rope(new[] { Vector3.Zero, new Vector3(2, 0, 0) }, 1f);
            // The push acts 1 to the right of the centre (1, 0, 0), giving torque (1, 0, 0) × (0,
            // 1, 0) = (0, 0, 1). Over inertia 1² + 1² = 2 that is a spin of 0.5 about Z.
            rope.ApplyForceAt(Vector3.UnitY, new Vector3(2, 0, 0));
            Near(Vector3.UnitZ, rope.Pose.RotationAxis);
            Assert.Equal(0.5f, rope.Pose.RotationAngle, 4);
            Assert.Equal(1f, rope.AngularMomentum, 4);
            Assert.Equal(Vector3.Zero, rope.Pose.Velocity);

            // A second equal push adds another 0.5, giving 1 radian.
            rope.ApplyForceAt(Vector3.UnitY, new Vector3(2, 0, 0));
            Assert.Equal(1f, rope.Pose.RotationAngle, 4);
            // One step turns the body 1 radian about Z, so X maps to (cos 1, sin 1, 0).
            rope.Integrate();
            Near(new Vector3((float)Math.Cos(1), (float)Math.Sin(1), 0), Vector3.TransformNormal(Vector3.UnitX, rope.Transform));
            // Damp cuts the spin by a tenth: 1 becomes 0.9.
            rope.Damp();
            Assert.Equal(0.9f, rope.Pose.RotationAngle, 4);

            Pose unturned = rope.Pose; // a push on a given pose moves along that pose's axes
            unturned.Transform = Matrix.Identity;
            // A push along X, passing through the centre, adds velocity 1 / 2 = 0.5 along X.
            Near(new Vector3(0.5f, 0, 0), rope.ApplyForceAt(Vector3.UnitX, new Vector3(2, 0, 0), unturned).Velocity);

            // With particles at 0 and 3, the centre is 1.5. Equal and opposite pushes at 3 add
            // opposite torques that cancel.
            var balanced = new Rope(new[] { Vector3.Zero, new Vector3(3, 0, 0) }, 1f);
            balanced.ApplyForceAt(2 * Vector3.UnitY, new Vector3(3, 0, 0));
            balanced.ApplyForceAt(-2 * Vector3.UnitY, new Vector3(3, 0, 0)); // pushed back: the spin is undone
            Assert.InRange(balanced.Pose.RotationAngle, 0f, 0.001f);
        }

        [Fact]
        public void ScheduledItemsSortByMedianDistance()
        {
            var items = new List<ScheduledItem>();
            foreach (float d in new[] { 3f, 1f, 2f, 1f })
                items.Add(new ScheduledItem { medDistance = d });
            // Sorts by medDistance ascending and keeps both items at 1.
            items.Sort(new AscendingKeyComparer());
            Assert.Equal(new[] { 1f, 1f, 2f, 3f }, items.ConvertAll(i => i.medDistance));
        }
    }
}
