using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
    /// <summary>
    /// keyboard key
    /// </summary>
    public struct KeyPress
    {
        /// <summary>
        /// input type
        /// </summary>
        public enum KeyState
        {
            /// <summary>
            /// undefined
            /// </summary>
            Released,
            /// <summary>
            /// keyboard
            /// </summary>
            Pressed
        }

        /// <summary>
        /// input type
        /// </summary>
        private KeyState state;

        /// <summary>
        /// Input (the scanning code of the keyboard)
        /// </summary>
        private Int32 code;


        /// <summary>
        /// initialization
        /// </summary>
        /// <param name="key">keyboard</param>
        public KeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            // A constructed key always starts Pressed; Released values come only from
            // default(KeyPress) or Release().
            code = (int)key;
            state = KeyState.Pressed;
        }

        /// <summary>
        /// whether it is a defined key
        /// </summary>
        public bool IsDown()
        {
            // With only two states this gives the same result as IsPressed.
            return state != KeyState.Released;
        }

        /// <summary>
        /// whether the hotkey  of the keyboard
        /// </summary>
        public bool IsPressed()
        {
            return state == KeyState.Pressed;
        }

        /// <summary>
        /// set undefined
        /// </summary>
        public void Release()
        {
            state = KeyState.Released;
            // Clearing the code makes every released key equal to every other one, and to
            // default(KeyPress), whatever key was held before.
            code = 0;
        }

        /// <summary>
        /// set keyboard
        /// </summary>
        /// <param name="key">keyboard</param>
        public void Press(Microsoft.Xna.Framework.Input.Keys key)
        {
            // This changes only this instance; calling it on a copy returned by a getter leaves
            // the stored key unchanged.
            code = (int)key;
            state = KeyState.Pressed;
        }


        /// <summary>
        /// Whether it is equal (instance function)
        /// </summary>
        /// <param name="q">Another key</param>
        /// <returns>True if the same, otherwise false</returns>
        public bool IsSameKey(KeyPress q)
        {
            return state == q.state &&
                code == q.code;
        }

        /// <summary>
        /// Whether it is equal (static function)
        /// </summary>
        /// <param name="p">One key</param>
        /// <param name="q">Another key</param>
        /// <returns>True if the same, otherwise false</returns>
        public static bool IsEqualTo(KeyPress p, KeyPress q)
        {
            return p.state == q.state &&
                p.code == q.code;
        }

        /// <summary>
        /// Is it unequal (make static functions)
        /// </summary>
        /// <param name="p">One key</param>
        /// <param name="q">Another key</param>
        /// <returns>True if different, otherwise false</returns>
        public static bool IsNotEqualTo(KeyPress p, KeyPress q)
        {
            return p.state != q.state ||
                p.code != q.code;
        }

        /// <summary>
        /// Whether it is equal (instance function)
        /// </summary>
        /// <param name="q">Another key</param>
        /// <returns>True if the same, otherwise false</returns>
        public bool Matches(KeyPress q)
        {
            return state == q.state &&
                code == q.code;
        }

        /// <summary>
        /// Whether it is equal (instance function)
        /// </summary>
        /// <param name="obj">Another key</param>
        /// <returns>True if the same, otherwise false</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is KeyPress))
            {
                throw new ArgumentException();
            }
            return Matches((KeyPress)obj);
        }

        /// <summary>
        /// Hash
        /// </summary>
        /// <returns>hash value</returns>
        public override int GetHashCode()
        {
            // Both fields feed the hash, so equal keys hash alike. Example: Keys.A (65) pressed
            // gives 65 + 1 * 65536 = 65601; every released key gives 0.
            return code + (int)state * 65536;
        }


        /// <summary>
        /// Types of hot keys
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>Hotkey type</returns>
        public static KeyPress FromKey(Microsoft.Xna.Framework.Input.Keys key)
        {
            return new KeyPress(key);
        }

        /// <summary>
        /// string translation
        /// </summary>
        /// <returns>text</returns>
        public override string ToString()
        {
            switch (state)
            {
                case KeyState.Pressed:
                    // Only a pressed key carries a code worth naming; released keys fall through
                    // to "Undefined".
                    return "Key=" + ((Keys)code).ToString();
            }
            return "Undefined";
        }
    }
}
