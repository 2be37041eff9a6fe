/*
 * Four difficulty tiers, valued 0 for Tier1 through 3 for Tier4.
 */
namespace Game
{
	public enum Difficulty
	{
		Tier1 = 0,
		Tier2 = 1,
		Tier3 = 2,
		Tier4 = 3
	}
}
