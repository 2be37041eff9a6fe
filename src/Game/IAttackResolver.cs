/*
 * Single-method contract that delivers an attack to a target binding.
 */
namespace Game
{
	public interface IAttackResolver
	{
		void Deliver(Binding target, IAttack attack);
	}
}
