/*
 * Four stages valued 0 to 3: Setup, Ready, Running and Finished.
 */
namespace Game
{
	public enum Stage
	{
		Setup = 0,
		Ready = 1,
		Running = 2,
		Finished = 3
	}
}
