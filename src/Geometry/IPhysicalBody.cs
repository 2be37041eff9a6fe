/*
 * Contract for a body that owns collision shapes. It lets callers attach and remove shapes,
 * refresh a shape's visibility, announce a bounds change and read a 16-bit spatial id. Listeners
 * subscribe to producer changes through the add and remove pair. Callback delegates for actors,
 * collisions, consumers and agents follow.
 */
using System;

namespace Geometry
{
    public delegate void ProducerCallback(IPhysicalBody producer);

    public interface IPhysicalBody
    {
        void Attach(CollisionShape shape);
        void UpdateVisibility(CollisionShape shape);
        void RaiseBoundsChanged();
        void Remove(CollisionShape shape);

        /// <summary>
        /// As a ushort, the spatial id ranges from 0 to 65535.
        /// </summary>
        ushort GetSpatialId();

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        void AddProducerChanged(ProducerCallback handler);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        void RemoveProducerChanged(ProducerCallback handler);
    }

    public delegate void ActorEventCallback(InputEvent e);
    public delegate void CollisionCallback(System.Collections.Generic.IEnumerable<Entity> collisions);

    /// <summary>
    /// Follows the standard sender-plus-EventArgs event shape.
    /// </summary>
    public delegate void ActorEventHandler(object Parameter, System.EventArgs e);

    public delegate void ConsumerCallback(CollisionShape consumer);
    public delegate void ActorCallback(Actor actor);
    public delegate void VoidCallback();
    public delegate void AgentCallback(SceneNode agent);
    public delegate void VoidAction();
}
