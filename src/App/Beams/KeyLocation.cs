using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
    /// <summary>
    /// input key event message structure
    /// </summary>
    public struct KeyLocation
    {
        /// <summary>
        /// key (keyboard scan code)
        /// </summary>
        private KeyPress key;

        /// <summary>
        /// position
        /// </summary>
        private Vector2 location;
        /// <summary>
        /// initialization
        /// </summary>
        public KeyLocation(KeyPress inputKey, Vector2 location)
        {
            // Both fields are value types, so this struct keeps its own copy of the key and
            // position.
            this.key = inputKey;
            this.location = location;
        }

        /// <summary>
        /// key
        /// </summary>
        public KeyPress GetKey()
        {
            // Returns a copy, since KeyPress is a struct; Release or Press on the result leaves
            // this key unchanged.
            return key;
        }

        /// <summary>
        /// position
        /// </summary>
        public Vector2 GetLocation()
        {
            return location;
        }

        /// <summary>
        /// convert to string
        /// </summary>
        public override string ToString()
        {
            // A released key prints as "InputKey=Undefined".
            return "InputKey=" + key.ToString() +
                " Location=" + location.ToString();
        }
    }
}
