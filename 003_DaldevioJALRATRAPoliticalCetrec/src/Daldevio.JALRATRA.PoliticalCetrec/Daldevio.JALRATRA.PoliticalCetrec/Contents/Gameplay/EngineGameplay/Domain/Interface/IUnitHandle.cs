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
		void Restore(float amount);
		bool IsDead { get; }
		float Mana { get; set; }
		float Health { get; set; }
	}
}
