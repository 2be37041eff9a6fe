namespace Game
{
	public enum Tile
	{
		Sword = 0,
		Spear = 1,
		Bow = 2,
		Crossbow = 3,
		Axe = 4,
		Mace = 5,
		Staff = 6
	}
}
