/*
 * An attack applies itself from attacker to target and may rewrite the ref locator.
 */
using Daldevio.Engine.Resources;

namespace Game
{
	public interface IAttack
	{
		IHost<Binding> Pending { get; }
		void Apply(Binding attacker, Binding target, ref Locator locator);
	}
}
