using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Beams
{
    /// <summary>
    /// input key event message parameter structure
    /// </summary>
    public sealed class KeyLocationEventArgs : EventArgs
    {
        /// <summary>
        /// keyboard information
        /// </summary>
        private KeyLocation keyLocation;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="inputKeybroadEventInformation">input information</param>
        public KeyLocationEventArgs(KeyLocation inputKeybroadEventInformation)
        {
            // KeyLocation is a struct, so the args hold a copy; later changes to the caller's
            // value do not reach handlers.
            keyLocation = inputKeybroadEventInformation;
        }

        /// <summary>
        /// keyboard information
        /// </summary>
        public KeyLocation GetLocation()
        {
            // Each call returns a further copy of the stored value.
            return keyLocation;
        }
    }
}
