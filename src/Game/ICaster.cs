/*
 * A caster turns entity events into a thrust host.
 */
namespace Game
{
	public interface ICaster
	{
		IThrustHost Cast(EntityEvents events);
	}
}
