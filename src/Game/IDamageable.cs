/*
 * Settable health, a damage event, and resolution of a unit handle from entity events.
 */
namespace Game
{
	public interface IDamageable
	{
		float Health { get; set; }
		IUnitHandle Resolve(EntityEvents events);
		event DamageHandler Damaged;
	}
}
