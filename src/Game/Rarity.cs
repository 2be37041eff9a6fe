/*
 * Three rarity levels, valued 0 for Common through 2 for Rare.
 */
namespace Game
{
	public enum Rarity
	{
		Common = 0,
		Uncommon = 1,
		Rare = 2
	}
}
