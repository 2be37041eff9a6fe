/*
 * Three phases valued 0 to 2: Idle, Active and Done.
 */
namespace Game
{
	public enum Phase
	{
		Idle = 0,
		Active = 1,
		Done = 2
	}
}
