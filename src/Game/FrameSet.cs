/*
 * Holds a private array of INamed items; the constructor leaves it unset.
 */
namespace Game {
	public sealed class FrameSet {
		private INamed[] items;
		public FrameSet() { }
	}
}
