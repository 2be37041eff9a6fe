/*
 * Handle over a unit's health, damage and destruction events, and its alive, dead and can-act
 * status, with direct damage application.
 */
namespace Game
{
	public interface IUnitHandle
	{
		IDamageable Damage { get; }
		Binding Unit { get; }
		event DamageHandler Damaged;
		event DestroyedHandler Destroyed;
		bool IsAlive { get; }
		bool CanAct { get; }
		void TakeDamage(float amount);
		bool IsDead { get; }
		float CurrentHealth { get; set; }
		float MaxHealth { get; set; }
	}
}
