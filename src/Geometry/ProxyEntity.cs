/*
 * Mirrors another entity: position, transform and velocity are read from the attached target, and
 * setting origin or transform throws. Attaching subscribes to the target's Destroyed and
 * LayerKeyChanged events and links the proxy into the target's links, so the proxy follows the
 * target between link sets and reports the target's destruction as its own. Detach or Dispose
 * removes both subscriptions and unlinks the proxy.
 */
namespace Geometry
{
    using System;
    using Microsoft.Xna.Framework;
    
public class ProxyEntity : Entity , IDisposable
{
    private Entity target;
    private PhysicalCallback destroyedHandler;

    public ProxyEntity()
    {
        // The delegate is kept in a field so Detach and Dispose can unsubscribe this same
        // instance; a new lambda there would not match, and the handler would stay attached.
        destroyedHandler = (sender) => OnTargetDestroyed(sender);
    }

    public ProxyEntity(Entity target)
    {
        destroyedHandler = (sender) => OnTargetDestroyed(sender);
        AttachTarget(target);
    }

    public Entity Target()
    {
        return target;
    }

    public void AttachTarget(Entity entity)
    {
        Guard.ThrowIfNotNull(LayerKey);
        Guard.ThrowIfNotNull(target);
        target = entity;
        target.Destroyed += destroyedHandler;
        target.LayerKeyChanged += OnTargetLayerKeyChanged;
        var links = target.LayerKey;
        // A target with no links leaves the proxy unlinked until a LayerKeyChanged event supplies
        // some.
        if (links != null) links.Link(this);
    }

    private void OnTargetLayerKeyChanged(Entity entity, EntityLinks links)
    {
        Guard.ThrowIfNull(target);
        if (LayerKey != null) LayerKey.Unlink(this);
        if (links != null) links.Link(this);
    }

    public void Detach()
    {
        Guard.ThrowIfNull(target);
        target.Destroyed -= destroyedHandler;
        target.LayerKeyChanged -= OnTargetLayerKeyChanged;
        target = null;
        if (LayerKey != null) LayerKey.Unlink(this);
    }

    public void Dispose()
    {
        // Unlike Detach, this accepts a proxy with no target, so disposing after Detach still
        // unlinks without failing.
        if (target != null)
        {
            target.Destroyed -= destroyedHandler;
            target.LayerKeyChanged -= OnTargetLayerKeyChanged;
            target = null;
        }
        if (LayerKey != null) LayerKey.Unlink(this);
        GC.SuppressFinalize(this);
    }

    private void OnTargetDestroyed(Entity entity)
    {
        OnDestroyed();
    }

    public override AABox2 Shape
    {
        get
        {
            var pos = target.Origin;
            if (Behavior != null)
            {
                // Speed is used as the side length, which gives a square box placed at the
                // target's origin.
                var side = Behavior.Speed;
                return new AABox2(pos.X, pos.Y, side, side);
            }
            return new AABox2(pos.X, pos.Y);
        }
    }

    public override AffineTransform Transform
    {
        get { return target.Transform; }
        set
        {
            throw new ApplicationException();
        }
    }

    public override Vector2 Origin
    {
        get { return target.Origin; }
        set
        {
            throw new ApplicationException();
        }
    }

    public override Vector2 Velocity
    {
        get { return target.Velocity; }
    }
}

}
