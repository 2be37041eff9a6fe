/*
 * Wraps a single Entity reference that cannot be reassigned after construction.
 */
namespace Geometry {
	public sealed class EntityHolder {
		public readonly Entity Target;
		public EntityHolder(Entity target) {
			this.Target = target;
		}
	}
}
