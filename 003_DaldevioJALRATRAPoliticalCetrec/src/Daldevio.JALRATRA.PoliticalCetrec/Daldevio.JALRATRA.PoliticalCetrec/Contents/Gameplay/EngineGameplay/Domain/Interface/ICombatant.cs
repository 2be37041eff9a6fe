namespace Game
{
	public interface ICombatant
	{
		string Name { get; }
		string Description { get; }
		ITarget Owner { get; }
		Footprint Squad { get; }
		CargoSpace Condition { get; }
		IDamageable Damage { get; }
		FrameSet PrimaryWeapon { get; }
		IUnitSource ActiveEffects { get; }
		IItemSource Cooldown { get; }
		MoverFactory CurrentClock { get; }
		Interaction Motion { get; }
		void Join(Binding binding);
	}
}
