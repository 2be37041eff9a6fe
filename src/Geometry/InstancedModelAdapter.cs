/*
 * Lets the bounds system place an InstancedModel: each ApplyTransform queues one instance at that
 * world transform through AddInstance. The parameterless constructor leaves Model null until it is
 * set.
 */
#region Using Statements

using Daldevio.Engine.Visuals3D;
using Microsoft.Xna.Framework;

#endregion

namespace Geometry
{
    /// <summary>
    /// Forwards positioned transforms to an instanced model.
    /// </summary>
    public sealed class InstancedModelAdapter : IPositionable
    {
        public InstancedModel Model;

        public InstancedModelAdapter()
        {
        }

        public InstancedModelAdapter(InstancedModel model)
        {
            Model = model;
        }

        public void ApplyTransform(GraphicsHost host, ref Matrix worldTransform)
        {
            Model.AddInstance(host, ref worldTransform);
        }
    }
}
