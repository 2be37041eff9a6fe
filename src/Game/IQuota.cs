/*
 * Quota that can be switched on or off and reports capacity, count and limit.
 */
namespace Game
{
	internal interface IQuota
	{
		bool IsEnabled { get; set; }
		int Capacity { get; }
		int Count { get; }
		int Limit { get; }
	}
}
