using System;

namespace Game
{
	public interface IBattleRecord : IEquatable<IBattleRecord>
	{
		void Snapshot(out ZeroBasedRange zeroBased, out BoundedRange bounded, out ModedRange moded, out UnboundedRange unbounded, out FloatPair pair);
		void Evaluate(IQueryFilter filter, out Body body);
		bool TryEvaluate(IQueryFilter filter, ref Body body);
	}
}
