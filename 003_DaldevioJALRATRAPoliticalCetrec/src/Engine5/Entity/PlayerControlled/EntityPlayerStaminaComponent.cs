namespace Game {
	public sealed class Throttle : IUnitHandle {
		private Binding binding;
		private readonly ThrottleSettings settings;
		private float mana;
		private float health;
		private bool isDead;
		public Throttle(ThrottleSettings settings, EntityEvents events) {
			this.settings = settings;
			health = settings.Health;
			events.AddDestroyedListener(new UnitCallback(Bind));
		}
		public Binding Unit {
			get {
				return binding;
			}
		}
		public event DamageHandler Damaged;
		public event DestroyedHandler Destroyed;
		private void SetMana(float value) {
			if (!binding.IsActive()) {
				return;
			}
			if (isDead) {
				value = global::System.Math.Max(value, mana);
				value = global::System.Math.Min(health, value);
			}
			else {
				value = global::System.Math.Min(health, value);
				value = global::System.Math.Max(value, 0f);
			}
			float previous = mana;
			mana = value;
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
				return mana > 0f;
			}
		}
		public bool CanAct {
			get {
				return mana >= health;
			}
		}
		public void Restore(float amount) {
			SetMana(mana - amount);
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
		public float Mana {
			get {
				return mana;
			}
			set {
				mana = value;
			}
		}
		[Inspectable]
		public float Health {
			get {
				return health;
			}
			set {
				health = value;
			}
		}
		private void Bind(Binding newBinding) {
			mana = health;
			binding = newBinding;
		}
	}
}
