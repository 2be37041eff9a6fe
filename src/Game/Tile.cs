/*
 * Mixes weapon kinds and fit statuses in one enum.
 */
namespace Game
{
	public enum Tile
	{
		/// <summary>
		/// Implicit values run from 8 up to Loaded at 13, so they never collide with weapons 0 to
		/// 6.
		/// </summary>
		NoFootprint = 7, NotAllowed, TooWide, TooDeep, Fits, AlreadyCarried, Loaded,
		Sword = 0,
		Spear = 1,
		Bow = 2,
		Crossbow = 3,
		Axe = 4,
		Mace = 5,
		Staff = 6
	}
}
