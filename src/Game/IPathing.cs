/*
 * Exposes the current movement path and a way to stop it.
 */
namespace Game
{
	internal interface IPathing
	{
		Movement Path { get; }
		void Stop();
	}
}
