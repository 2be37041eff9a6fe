using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Geometry {
    /// <summary>
    /// Base class for a collision shape. Raises notifications when it changes and on contact and separation.
    /// </summary>
    public abstract class CollisionShape {

        /// <summary>
        /// Base class with three handler lists. Adding and removing handlers locks on the instance.
        /// The raise methods copy the field to a local first: delegates are immutable, so a removal
        /// on another thread after the null check cannot leave a null to invoke. Handlers run on
        /// the raising thread.
        /// </summary>
        protected Tick primaryPoints;
        protected Tick secondaryPoints;

        // Event handlers
        private ConsumerCallback changedHandlers;
        private ProducerCallback contactHandlers;
        private ProducerCallback separationHandlers;


        /// <summary>
        /// Gets whether the shape is enabled.
        /// </summary>
        public abstract bool IsEnabled { get; }

        /// <summary>
        /// Tests the shape against a bounding sphere.
        /// </summary>
        public abstract bool Intersects(ref BoundingSphere sphere);

        
        /// <summary>
        /// Attaches a node to the shape.
        /// </summary>
        public abstract void AttachCollidable(BoundedNode node, float distanceSquared);

        /// <summary>
        /// Detaches a node from the shape.
        /// </summary>
        public abstract void DetachCollidable(BoundedNode node);

        /// <summary>
        /// Tests whether the body overlaps the shape.
        /// </summary>
        public abstract bool Overlaps(IPhysicalBody body);

        /// <summary>
        /// Attaches a body to the shape.
        /// </summary>
        public abstract void AttachInfo(IPhysicalBody body);

        /// <summary>
        /// Detaches a body from the shape.
        /// </summary>
        public abstract void DetachInfo(IPhysicalBody body);


        /// <summary>
        /// Gets the indices.
        /// </summary>
        public abstract IEnumerable<ushort> Indices { get; }
        /// <summary>
        /// Gets the primary points
        /// </summary>
        public Tick GetPrimaryPoints { get { return primaryPoints; } }
        /// <summary>
        /// Gets the secondary points
        /// </summary>
        public Tick GetSecondaryPoints { get { return secondaryPoints; } }


        /// <summary>
        /// Adds a function to the changed event
        /// </summary>
        /// <param name="function">The function to add</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddChangedHandler(ConsumerCallback function) { changedHandlers += function; }

        /// <summary>
        /// Removes a function from the changed event
        /// </summary>
        /// <param name="function">The function to remove</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveChangedHandler(ConsumerCallback function) { changedHandlers -= function; }

        /// <summary>
        /// Invokes the changed event.
        /// </summary>
        public void RaiseChanged() { ConsumerCallback handlers = changedHandlers; if (handlers != null) { handlers(this); } }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddContactHandler(ProducerCallback function) { contactHandlers += function; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveContactHandler(ProducerCallback function) { contactHandlers -= function; }
        /// <summary>
        /// Contact and separation are protected, so only subclasses raise them.
        /// </summary>
        protected void OnContact(IPhysicalBody body) { ProducerCallback handlers = contactHandlers; if (handlers != null) { handlers(body); } }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSeparationHandler(ProducerCallback function) { separationHandlers += function; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveSeparationHandler(ProducerCallback function) { separationHandlers -= function; }
        protected void OnSeparation(IPhysicalBody body) { ProducerCallback handlers = separationHandlers; if (handlers != null) { handlers(body); } }
    }
}
