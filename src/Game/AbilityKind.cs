/*
 * Thirteen ability categories, valued 0 for Fire through 12 for Shield.
 */
namespace Game
{
	public enum AbilityKind
	{
		Fire = 0,
		Ice = 1,
		Lightning = 2,
		Poison = 3,
		Holy = 4,
		Dark = 5,
		Wind = 6,
		Earth = 7,
		Water = 8,
		Arcane = 9,
		Magic = 10,
		Heal = 11,
		Shield = 12
	}
}
