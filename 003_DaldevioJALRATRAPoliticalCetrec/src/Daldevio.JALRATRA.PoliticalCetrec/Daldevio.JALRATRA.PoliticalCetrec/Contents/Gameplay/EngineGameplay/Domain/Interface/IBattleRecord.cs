using System;
using Geometry;

namespace Game
{
	public interface IBattleRecord : IEquatable<IBattleRecord>
	{
		void Snapshot(out ZeroBasedRange zeroBased, out BoundedRange bounded, out ModedRange moded, out UnboundedRange unbounded, out FloatPair pair);
		void Evaluate(TickInterval filter, out Body body);
		bool TryEvaluate(TickInterval filter, ref Body body);
	}
}
