using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
	/// <summary>
	/// Polls the keyboard and the mouse once a frame: a key going down raises GestureRecognized, a key going up
	/// GestureEnded, each with the key and the cursor position.
	/// </summary>
	public sealed class InputHandler
	{
		private event ChangedEventHandler GestureRecognized;

		private event ChangedEventHandler GestureEnded;

		private readonly List<Keys> down = new List<Keys>();

		private Vector2 cursor;

		public void AddGestureRecognizedHandler(ChangedEventHandler handler)
		{
			GestureRecognized += handler;
		}

		public void RemoveGestureRecognizedHandler(ChangedEventHandler handler)
		{
			GestureRecognized -= handler;
		}

		public void AddGestureEndedHandler(ChangedEventHandler handler)
		{
			GestureEnded += handler;
		}

		public void RemoveGestureEndedHandler(ChangedEventHandler handler)
		{
			GestureEnded -= handler;
		}

		public Vector2 CursorPosition()
		{
			return cursor;
		}

		public void Update()
		{
			Update(Keyboard.GetState(), Mouse.GetState());
		}

		public void Update(KeyboardState keyboard, MouseState mouse)
		{
			// The cursor is updated first, so this frame's events carry this frame's position.
			cursor = new Vector2(mouse.X, mouse.Y);
			// A copy, because keys are removed while iterating. Releases are raised before this
			// frame's presses.
			foreach (Keys key in down.ToArray())
			{
				if (keyboard.IsKeyUp(key))
				{
					down.Remove(key);
					Raise(GestureEnded, key);
				}
			}
			foreach (Keys key in keyboard.GetPressedKeys())
			{
				// A key held across frames raises GestureRecognized only once.
				if (!down.Contains(key))
				{
					down.Add(key);
					Raise(GestureRecognized, key);
				}
			}
		}

		/// <summary>
		/// The event is passed in as a value, so the null check and the call use the same delegate.
		/// </summary>
		private void Raise(ChangedEventHandler handler, Keys key)
		{
			if (handler != null)
			{
				handler(this, new KeyLocationEventArgs(new KeyLocation(KeyPress.FromKey(key), cursor)));
			}
		}
	}
}
