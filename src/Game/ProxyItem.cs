/*
 * Base for queue items whose targets come from an ObservedTargetList. Reads and activation take
 * the owning sequence's list lock, so the item must belong to a sequence when they run. Activation
 * removes an inactive head target and reports triggered once the list is empty.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game;
using Geometry;

namespace Game {

  public abstract class ProxyItem : TargetSource {
    protected ObservedTargetList chain;

    protected ProxyItem(ObservedTargetList targets) {
      chain = targets;
    }

    public override void CollectTargets(ICollection<Binding> targets) {
      lock (Owner().SyncRoot()) {
        chain.CopyTo(targets);
      }
    }

    public override Binding FirstTarget() {
      lock (Owner().SyncRoot()) {
        if (chain.Count() > 0) {
          return chain.First();
        }
      }
      return null;
    }

    /// <summary>
    /// Compares squared distances from the sequence owner's entity origin; the strict less-than
    /// keeps the earlier of two equal candidates.
    /// </summary>
    public override Binding NearestTarget() {
      lock (Owner().SyncRoot()) {
        if (chain.Count() == 0) {
          return null;
        }
        Binding nearest = chain.First();
        var minDistance = double.PositiveInfinity;
        var origin = Owner().Owner().Entity.Origin;
        foreach (var candidate in chain) {
          var position = candidate.Entity.Origin;
          var distance = (position - origin).LengthSquared();
          if (distance >= minDistance) continue;
          nearest = candidate;
          minDistance = distance;
        }
        return nearest;
      }
    }

    /// <summary>
    /// An empty chain triggers the item; an active head is left in place, and an inactive head is
    /// removed without triggering on this call.
    /// </summary>
    protected override void OnActivate() {
      lock (Owner().SyncRoot()) {
        if (chain.Count() == 0) {
          RaiseTriggered();
          return;
        }
        var first = chain.First();
        if (first.IsActive()) return;
        chain.Remove(first);
      }
    }

    /// <summary>
    /// Empties the chain before the base refresh runs.
    /// </summary>
    internal override void OnRefreshed() {
      chain.Clear();
      base.OnRefreshed();
    }

    public void Enqueue(ObservedTargetList targets) {
      chain.Add(targets);
    }
  }
}
