#region Using Statements

using System;
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;
using Daldevio.Engine.Visuals3D;

#endregion

namespace Daldevio.Engine.Visuals3D
{
    /// <summary>
    /// Defines an instanced 3D model.
    /// </summary>
    public sealed partial class InstancedModel : IBoundsSource
    {
        /// <summary>
        /// Stores the parts of the model.
        /// </summary>
        [ContentSerializer]
        private List<InstancedModelPart> meshes;

        /// <summary>
        /// The asset name of the model.
        /// </summary>
        [ContentSerializer]
        public string AssetName;
        
        /// <summary>
        /// The maximum initial capacity of the batches.
        /// </summary>
        private const int maxinitBatches = 10;
        
        /// <summary>
        /// Defines the model bounding sphere, which encompasses all parts of the model.
        /// </summary>
        public BoundingSphere Bounds;
        
        /// <summary>
        /// Stores the queue of transformations.
        /// </summary>
        private List<Matrix> TransformQueue = new List<Matrix>(maxinitBatches);

        /// <summary>
        /// Kept in one field, so no delegate is allocated each time AddInstance subscribes.
        /// </summary>
        private Action<GraphicsHost> drawInstance;

        private Matrix[] absoluteBoneTrans;

        /// <summary>
        /// Determines if the model is already within the instancing queue.
        /// </summary>
        private bool inQueue = false;

        public InstancedModel()
        {
            drawInstance = DrawQueuedInstances;
        }

        public BoundedNode CreateBounds(ref Matrix worldTransform)
        {
            return new UnboundedBounds(new InstancedModelAdapter(this), ref worldTransform, true);
        }

        /// <summary>
        /// The inQueue flag makes only the first instance queued subscribe to host.Changed. A
        /// second subscription would draw the whole queue twice.
        /// </summary>
        public void AddInstance(GraphicsHost host, ref Matrix worldTransform)
        {
            if (!inQueue)
            {
                inQueue = true;
                host.Changed += drawInstance;
            }
            
            TransformQueue.Add(worldTransform);
        }

        /// <summary>
        /// Draws every mesh at every queued transform, then empties the queue but stays subscribed.
        /// The next Changed event that finds the queue empty unsubscribes, and AddInstance
        /// subscribes again later.
        /// </summary>
        void DrawQueuedInstances(GraphicsHost host)
        {
            if (TransformQueue.Count == 0)
            {
                inQueue = false;
                host.Changed -= drawInstance;

                return;
            }
            
            for (int i = 0; i < meshes.Count; i++)
            {
                meshes[i].DrawInstances(host, TransformQueue);
            }
            
            TransformQueue.Clear();
        }

        /// <summary>
        /// Must be called before the first draw, since the parts' buffers and effects are created
        /// here.
        /// </summary>
        public void Initialize(GraphicsDevice graphicsDevice)
        {
            for (var i = 0; i < meshes.Count; i++)
            {
                meshes[i].Initialize(graphicsDevice);
            }
        }
    }
}
