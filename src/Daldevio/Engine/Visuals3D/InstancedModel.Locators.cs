using System;
using Microsoft.Xna.Framework.Content;
using Daldevio.Engine.Resources;

namespace Daldevio.Engine.Visuals3D
{
    /// <summary>
    /// The named points of an instanced model.
    /// </summary>
    public sealed partial class InstancedModel
    {
        /// <summary>
        /// A property, so that the content reads it after the fields of the other half, whatever the file order.
        /// </summary>
        [ContentSerializer]
        private Locator[] Locators { get; set; }

        /// <summary>
        /// The first locator whose name compares equal wins. With no match this throws
        /// ArgumentException, and locator is left unset.
        /// </summary>
        public void TryLocate(string name, out Locator locator)
        {
            for (int i = 0; i < Locators.Length; ++i)
            {
                if (Locators[i].Name.CompareTo(name) == 0)
                {
                    locator = Locators[i];
                    return;
                }
            }

            throw new ArgumentException("Locator '" + name + "' not found");
        }
    }
}
