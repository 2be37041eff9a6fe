/*
 * Serializable settings holding a name and a health value. Each Resolve builds a new Throttle
 * bound to the given events, and damage taken by those Throttles is relayed to this object's
 * Damaged subscribers.
 */
namespace Game {
	public sealed class ThrottleSettings : IDescribable, IDamageable {
		public string Name;
		/// <summary>
		/// Serialised under the element name Health; the Health property below is ignored by the
		/// serializer.
		/// </summary>
		[global::Microsoft.Xna.Framework.Content.ContentSerializerAttribute(ElementName = "Health")]
		private float health;
		public ThrottleSettings() { }
		public ThrottleSettings(float health) {
			this.health = health;
		}
		public AbilityKind Category() {
			return AbilityKind.Wind;
		}
		public string Label() {
			return Name;
		}
		[Inspectable]
		[global::Microsoft.Xna.Framework.Content.ContentSerializerIgnoreAttribute]
		public float Health {
			get {
				return health;
			}
			set {
				health = value;
			}
		}
		public IUnitHandle Resolve(EntityEvents events) {
			return new Throttle(this, events);
		}
		public event DamageHandler Damaged;
		internal void RaiseValueChanged(Throttle source, float value, float previous) {
			if (Damaged != null) {
				Damaged(source, value, previous);
			}
		}
	}
}
