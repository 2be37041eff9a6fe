/*
 * Describes a combatant's name, model, footprint, cargo, damage, weapon, effects, attacks and
 * movement, and lets it join a binding.
 */
namespace Game
{
	public interface ICombatant
	{
		string Name { get; }
		string Description { get; }
		ITarget Model { get; }
		Footprint Footprint { get; }
		CargoSpace CargoSpace { get; }
		IDamageable Damage { get; }
		FrameSet PrimaryWeapon { get; }
		IUnitSource ActiveEffects { get; }
		IItemSource Attacks { get; }
		MoverFactory Mover { get; }
		Interaction Motion { get; }
		void Join(Binding binding);
	}
}
