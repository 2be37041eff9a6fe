/*
 * Plain data records name a resource location (id, name, path and transform) and a skeleton bone
 * by index and name, and two interfaces build bounds nodes from a transform and expose an update
 * scheduler.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daldevio.Engine.Resources
{
    public struct Locator
    {
        public int Id;
        public string Name;
        public string Path;
        public Matrix Transform;
    }

    public struct Bone
    {
        public int Index;
        public string Name;
    }
}

namespace Geometry
{
    public interface IBoundsSource
    {
        BoundedNode CreateBounds(ref Matrix transform);

        void Initialize(GraphicsDevice device);
        /// <summary>
        /// The method returns nothing, so the out locator is the only result the caller gets.
        /// </summary>
        void TryLocate(string name, out Daldevio.Engine.Resources.Locator locator);
    }

    public interface IBoundsProvider
    {
        UpdateScheduler Bounds();
    }
}
