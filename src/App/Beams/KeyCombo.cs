/*
 * Holds up to four key presses in fixed slots A to D. Slots are filled by the constructors,
 * SetKeys and SetKeyAt, or one at a time through TryAddKey. A slot counts as occupied when its
 * KeyPress reports IsDown, and IsEmpty, CountKeys and HasUniqueKeys rely on that test. ContainsKey
 * and ContainsAll compare through IsSameKey across all four slots. Because this is a struct,
 * mutating methods change only the variable they are called on.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
	/// <summary>
	/// Represents a combination of 4 keys that the player can press.
	/// </summary>
	public struct KeyCombo
	{
		#region Fields

		public const int MaxKeys = 4;
		
		private KeyPress buttonA;
		private KeyPress buttonB;
		private KeyPress buttonC;
		private KeyPress buttonD;

		#endregion
		#region Initialization

		public KeyCombo(KeyPress a)
		{
			this.buttonA = a;
			// A struct constructor must assign every field, so the unused slots are set to
			// default(KeyPress) explicitly.
			this.buttonD = this.buttonC = this.buttonB = default(KeyPress);
		}

		public KeyCombo(KeyPress a, KeyPress b)
		{
			this.buttonA = a;
			this.buttonB = b;
			this.buttonC = this.buttonD = default(KeyPress);
		}

		public KeyCombo(KeyPress a, KeyPress b, KeyPress c)
		{
			this.buttonA = a;
			this.buttonB = b;
			this.buttonC = c;
			this.buttonD = default(KeyPress);
		}

		public KeyCombo(KeyPress a, KeyPress b, KeyPress c, KeyPress d)
		{
			this.buttonA = a;
			this.buttonB = b;
			this.buttonC = c;
			this.buttonD = d;
		}

		public KeyCombo(KeyCombo c)
		{
			this.buttonA = c.buttonA;
			this.buttonB = c.buttonB;
			this.buttonC = c.buttonC;
			this.buttonD = c.buttonD;
		}

		/// <summary>
		/// Rejects a key that IsSameKey matches in any slot, then stores it in the first slot, in
		/// order A to D, whose IsDown is false. With A and C occupied, the key goes into B even
		/// though D is also free. Returns false for a duplicate or when all four slots are
		/// occupied.
		/// </summary>
		public bool TryAddKey(KeyPress key)
		{
			if (this.buttonA.IsSameKey(key) || this.buttonB.IsSameKey(key) ||
				this.buttonC.IsSameKey(key) || this.buttonD.IsSameKey(key))
			{
				return false;
			}

			if (this.buttonA.IsDown() == false)
			{
				this.buttonA = key;
				return (true);
			}

			if (this.buttonB.IsDown() == false)
			{
				this.buttonB = key;
				return (true);
			}

			if (this.buttonC.IsDown() == false)
			{
				this.buttonC = key;
				return (true);
			}

			if (this.buttonD.IsDown() == false)
			{
				this.buttonD = key;
				return (true);
			}

			return (false);
		}

		public void CopyFrom(KeyCombo c)
		{
			this.buttonA = c.buttonA;
			this.buttonB = c.buttonB;
			this.buttonC = c.buttonC;
			this.buttonD = c.buttonD;
		}

		/// <summary>
		/// Gets the KeyPress at the specified index of this key combo.
		/// </summary>
		/// <param name="index">A value within the range [0, 3] that represents
		/// which key in the combination we want to get.</param>
		/// <returns>The KeyPress mapped to the specified index.</returns>
		public KeyPress this[int index]
		{
			get
			{
				switch (index)
				{
					default:
						throw new ArgumentOutOfRangeException("InputKey combo index must be between 0 and 3");
					case 0:
						return this.buttonA;
					case 1:
						return this.buttonB;
					case 2:
						return this.buttonC;
					case 3:
						return this.buttonD;
				}
			}
		}

		/// <summary>
		/// Sets the KeyPress at the specified index of this key combo.
		/// </summary>
		/// <param name="index">A value within the range [0, 3] that represents
		/// which key in the combination we want to set.</param>
		/// <param name="value">The KeyPress to map to the specified index.</param>
		public void SetKeyAt(int index, KeyPress value)
		{
			switch (index)
			{
				default:
					throw new ArgumentOutOfRangeException("InputKey combo index must be between 0 and 3");
				case 0:
					this.buttonA = value;
					return;
				case 1:
					this.buttonB = value;
					return;
				case 2:
					this.buttonC = value;
					return;
				case 3:
					this.buttonD = value;
					return;
			}
		}

		public KeyPress GetFirstKey()
		{
			return this.buttonA;
		}

		public KeyPress GetSecondKey()
		{
			return this.buttonB;
		}

		public KeyPress GetThirdKey()
		{
			return this.buttonC;
		}

		public KeyPress GetFourthKey()
		{
			return this.buttonD;
		}

		/// <summary>
		/// All four slots are assigned before the uniqueness check, so when the ArgumentException
		/// is thrown the combo already holds the new keys. A combo with no occupied slot also
		/// throws, since HasUniqueKeys returns false for it.
		/// </summary>
		public void SetKeys(KeyPress a, KeyPress b, KeyPress c, KeyPress d)
		{
			this.buttonA = a;
			this.buttonB = b;
			this.buttonC = c;
			this.buttonD = d;

			if (this.HasUniqueKeys() == false)
			{
				throw new ArgumentException("InputKey must be unique.");
			}
		}

		/// <summary>
		/// Shorter overloads fill the trailing slots with default(KeyPress) and pass through the
		/// same uniqueness check.
		/// </summary>
		public void SetKeys(KeyPress a, KeyPress b, KeyPress c)
		{
			this.SetKeys(a, b, c, default(KeyPress));
		}

		public void SetKeys(KeyPress a, KeyPress b)
		{
			this.SetKeys(a, b, default(KeyPress), default(KeyPress));
		}

		public void SetKeys(KeyPress a)
		{
			this.SetKeys(a, default(KeyPress), default(KeyPress), default(KeyPress));
		}

		/// <summary>
		/// Release is called on each slot in place; the slots are not reset to default(KeyPress)
		/// here.
		/// </summary>
		public void ReleaseAll()
		{
			this.buttonA.Release();
			this.buttonB.Release();
			this.buttonC.Release();
			this.buttonD.Release();
		}

		#endregion
		#region Query

		/// <summary>
		/// Determines if there are no keys on this combo.
		/// </summary>
		public bool IsEmpty()
		{
			return (this.buttonA.IsDown() == false && this.buttonB.IsDown() == false &&
					this.buttonC.IsDown() == false && this.buttonD.IsDown() == false);
		}

		/// <summary>
		/// Checks for a duplicate key in the combo.
		/// </summary>
		/// <returns>Returns false if the combo holds no key or a duplicate was found, true otherwise.</returns>
		public bool HasUniqueKeys()
		{
			// An empty combo counts as not unique, which is why SetKeys rejects it.
			if (this.buttonA.IsDown() == false && this.buttonB.IsDown() == false &&
				this.buttonC.IsDown() == false && this.buttonD.IsDown() == false)
			{
				return (false);
			}

			// Each occupied slot is compared only with the slots after it (A with B, C, D; B with
			// C, D; C with D), because earlier pairs are already covered, so at most six
			// comparisons are made.
			if (this.buttonA.IsDown())
			{
				if (this.buttonA.IsSameKey(this.buttonB) == false && this.buttonA.IsSameKey(this.buttonC) == false && this.buttonA.IsSameKey(this.buttonD) == false)
				{
				}
				else
				{
					return (false);
				}
			}

			if (this.buttonB.IsDown())
			{
				if (this.buttonB.IsSameKey(this.buttonC) == false && this.buttonB.IsSameKey(this.buttonD) == false)
				{
				}
				else
				{
					return (false);
				}
			}

			if (this.buttonC.IsDown())
			{
				if (this.buttonC.IsSameKey(this.buttonD) == false)
				{
				}
				else
				{
					return (false);
				}
			}

			return (true);
		}
		
		/// <summary>
		/// Result ranges from 0 to 4.
		/// </summary>
		public int CountKeys()
		{
			int count = 0;

			if (this.buttonA.IsDown())
			{
				++count;
			}

			if (this.buttonB.IsDown())
			{
				++count;
			}

			if (this.buttonC.IsDown())
			{
				++count;
			}

			if (this.buttonD.IsDown())
			{
				++count;
			}

			return (count);
		}

		public bool ContainsKey(KeyPress key)
		{
			return	(key.IsSameKey(this.buttonA) || key.IsSameKey(this.buttonB) ||
					 key.IsSameKey(this.buttonC) || key.IsSameKey(this.buttonD));
		}

		/// <summary>
		/// Each of the four slots of c, including slots that are not down, must match some slot
		/// here through ContainsKey.
		/// </summary>
		public bool ContainsAll(KeyCombo c)
		{
			if (this.ContainsKey(c.buttonA))
			{
			}
			else
			{
				return (false);
			}

			if (this.ContainsKey(c.buttonB))
			{
			}
			else
			{
				return (false);
			}

			if (this.ContainsKey(c.buttonC))
			{
			}
			else
			{
				return (false);
			}

			if (this.ContainsKey(c.buttonD))
			{
			}
			else
			{
				return (false);
			}

			return (true);
		}

		#endregion
		#region Accessors

		/// <summary>
		/// Writes all four slots, unoccupied ones included, separated by ", " with no trailing
		/// separator.
		/// </summary>
		public override string ToString()
		{
			StringBuilder s = new StringBuilder();

			s.AppendFormat("{0}, ", this.buttonA.ToString());
			s.AppendFormat("{0}, ", this.buttonB.ToString());
			s.AppendFormat("{0}, ", this.buttonC.ToString());
			s.AppendFormat("{0}", this.buttonD.ToString());

			return (s.ToString());
		}

		public static KeyCombo FromKeyCode(KeyPress key)
		{
			return new KeyCombo(key);
		}

		/// <summary>
		/// The Keys value is converted through KeyPress.FromKey and placed in slot A.
		/// </summary>
		public static KeyCombo FromXnaKeys(Keys key)
		{
			return new KeyCombo(KeyPress.FromKey(key));
		}
		#endregion
	}
}
