/*
 * Equatable record that snapshots five ranges at once and evaluates a body for an elapsed
 * interval.
 */
using System;
using Geometry;

namespace Game
{
	public interface IBattleRecord : IEquatable<IBattleRecord>
	{
		void Snapshot(out ZeroBasedRange distanceRange, out BoundedRange speedRange, out ModedRange facingRange, out UnboundedRange angleRange, out FloatPair limits);
		void Evaluate(TickInterval elapsed, out Body body);
		/// <summary>
		/// Ref variant of Evaluate that returns a bool instead of an out result.
		/// </summary>
		bool TryEvaluate(TickInterval elapsed, ref Body body);
	}
}
