/*
 * Tracks one unit's health against a maximum read from ThrottleSettings. Each activation event
 * rebinds the unit and refills its health. TakeDamage routes through SetCurrentHealth, which
 * clamps the value, raises Damaged here and through the settings, and on reaching zero raises
 * Destroyed and releases the binding.
 */
namespace Game {
	public sealed class Throttle : IUnitHandle {
		private Binding binding;
		private readonly ThrottleSettings settings;
		private float currentHealth;
		private float maxHealth;
		private bool isDead;
		public Throttle(ThrottleSettings settings, EntityEvents events) {
			this.settings = settings;
			maxHealth = settings.Health;
			events.AddActivatedListener(new UnitCallback(Bind));
		}
		public Binding Unit {
			get {
				return binding;
			}
		}
		public event DamageHandler Damaged;
		public event DestroyedHandler Destroyed;
		private void SetCurrentHealth(float value) {
			if (!binding.IsActive()) {
				return;
			}
			// A dead unit's health can only rise, up to the maximum; otherwise it stays within
			// 0..max. With max 100, health 30 and damage 50, an alive unit drops to 0 and is
			// destroyed, while a dead one keeps 30.
			if (isDead) {
				value = global::System.Math.Max(value, currentHealth);
				value = global::System.Math.Min(maxHealth, value);
			}
			else {
				value = global::System.Math.Min(maxHealth, value);
				value = global::System.Math.Max(value, 0f);
			}
			float previous = currentHealth;
			currentHealth = value;
			if (Damaged != null) {
				Damaged(this, value, previous);
			}
			settings.RaiseValueChanged(this, value, previous);
			if (!IsAlive) {
				if (Destroyed != null) {
					Destroyed(this);
				}
				binding.Release();
			}
		}
		[RenderProperty]
		public IDamageable Damage {
			get {
				return settings;
			}
		}
		[EditorOnly]
		public bool IsAlive {
			get {
				return currentHealth > 0f;
			}
		}
		/// <summary>
		/// True only at full health.
		/// </summary>
		public bool CanAct {
			get {
				return currentHealth >= maxHealth;
			}
		}
		public void TakeDamage(float amount) {
			SetCurrentHealth(currentHealth - amount);
		}
		[EditorOnly]
		public bool IsDead {
			get {
				return isDead;
			}
			set {
				isDead = value;
			}
		}
		[Inspectable]
		public float CurrentHealth {
			get {
				return currentHealth;
			}
			// The direct setters skip clamping and events.
			set {
				currentHealth = value;
			}
		}
		[Inspectable]
		public float MaxHealth {
			get {
				return maxHealth;
			}
			set {
				maxHealth = value;
			}
		}
		private void Bind(Binding newBinding) {
			currentHealth = maxHealth;
			binding = newBinding;
		}
	}
}
