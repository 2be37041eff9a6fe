/*
 * Pairs a target, as First, with an actor, as Second.
 */
using Geometry;

namespace Game
{
	public interface IUnitPair
	{
		ITarget First { get; }
		Actor Second { get; }
	}
}
