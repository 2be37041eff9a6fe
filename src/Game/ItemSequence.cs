/*
 * Keeps an ordered queue of TargetSource items for one Binding and moves it forward. The front
 * item is the one subscribed with triggeredHandler. When it triggers, OnItemTriggered drops it, or
 * moves it to the back if it has work remaining, and passes the subscription to the new front. The
 * owner binding is tracked through entity created and disposed events, and a release empties the
 * queue. List changes happen under the items lock, and most front-changed, deactivated and
 * triggered notifications go to per-instance and static global handlers after that lock is
 * released.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game;

namespace Game {

  public sealed class ItemSequence {
    /// <summary>
    /// Set by OnCreated and set to null by OnDisposed; global handlers receive this value, so after
    /// disposal they get null.
    /// </summary>
    private Binding owner;
    /// <summary>
    /// Created once in the constructor, handed to whichever item is at the front through
    /// AddTriggered, and taken back with RemoveTriggered.
    /// </summary>
    private OrderHandler triggeredHandler;
    private OrderHandler frontChanged;
    /// <summary>
    /// Static, so it is shared by every sequence; this is why handlers receive the owning binding
    /// as the first argument.
    /// </summary>
    private static System.Action<Binding, TargetSource> globalFrontChanged;
    private OrderHandler itemDeactivated;
    private static System.Action<Binding, TargetSource> globalItemDeactivated;
    private OrderHandler itemTriggered;
    private static System.Action<Binding, TargetSource> globalItemTriggered;
    /// <summary>
    /// The first node is the active item; the list is also the lock object returned by SyncRoot.
    /// </summary>
    private readonly LinkedList<TargetSource> items = new LinkedList<TargetSource>();

    /// <summary>
    /// Ties the sequence to the entity's lifecycle: created supplies the owner, disposed clears it,
    /// and released empties the queue.
    /// </summary>
    public ItemSequence(EntityEvents events) {
      triggeredHandler = new OrderHandler(OnItemTriggered);
      events.AddReleasedListener(new UnitCallback(OnReleased));
      events.AddDisposedListener(new UnitCallback(OnDisposed));
      events.AddCreatedListener(new UnitCallback(OnCreated));
    }

    // Returns the binding this sequence is attached to.
    public Binding Owner() {
      return owner;
    }

    /// <summary>
    /// Returns the live list, not a copy; iterate under SyncRoot or use CopyTo if other threads may
    /// change it.
    /// </summary>
    public IEnumerable<TargetSource> Items() {
      return items;
    }

    // Returns the front item (or null if there are no items).
    public TargetSource First() {
      if (items.Count > 0) {
        return items.First.Value;
      }
      return null;
    }

    /// <summary>
    /// Returns the item right after the front, or null when fewer than two items exist; SeekingItem
    /// reads it when it builds its steering.
    /// </summary>
    public TargetSource Second() {
      if (items.Count > 1) {
        return items.First.Next.Value;
      }
      return null;
    }

    /// <summary>
    /// ProxyItem locks on this same object, so item reads and queue changes are serialized
    /// together.
    /// </summary>
    public object SyncRoot() {
      return items;
    }

    public void CopyTo(ICollection<TargetSource> target) {
      lock (SyncRoot()) {
        foreach (TargetSource item in items) {
          target.Add(item);
        }
      }
    }

    /// <summary>
    /// Synchronizes on this instance, separately from the list lock; the static add and remove
    /// methods synchronize on the type instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddFrontChanged(OrderHandler handler) {
      frontChanged += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveFrontChanged(OrderHandler handler) {
      frontChanged -= handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void AddGlobalFrontChanged(System.Action<Binding, TargetSource> handler) {
      globalFrontChanged += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void RemoveGlobalFrontChanged(System.Action<Binding, TargetSource> handler) {
      globalFrontChanged -= handler;
    }

    /// <summary>
    /// Notifies the item itself first, then the instance handlers, then the global ones.
    /// </summary>
    private void RaiseFrontChanged(TargetSource item) {
      item.RaiseChanged();
      if (frontChanged != null)
        frontChanged(item);
      if (globalFrontChanged != null)
        globalFrontChanged(owner, item);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddItemDeactivated(OrderHandler handler) {
      itemDeactivated += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveItemDeactivated(OrderHandler handler) {
      itemDeactivated -= handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void AddGlobalItemDeactivated(System.Action<Binding, TargetSource> handler) {
      globalItemDeactivated += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void RemoveGlobalItemDeactivated(System.Action<Binding, TargetSource> handler) {
      globalItemDeactivated -= handler;
    }

    private void RaiseItemDeactivated(TargetSource item) {
      item.RaiseDeactivated();
      if (itemDeactivated != null)
        itemDeactivated(item);
      if (globalItemDeactivated != null)
        globalItemDeactivated(owner, item);
    }

    private void OnCreated(Binding binding) {
      owner = binding;
    }

    private void OnDisposed(Binding binding) {
      owner = null;
    }

    private void OnReleased(Binding binding) {
      Clear();
    }

    // Adds an item at the end.
    public void Append(TargetSource item) {
      bool isOnly = false;
      lock (SyncRoot()) {
        items.AddLast(item);
        item.SetOwner(this);
        // Only an item that lands in an empty list becomes front here; later appends wait behind
        // it without a subscription.
        isOnly = items.Count == 1;
      }
      if (isOnly) {
        item.AddTriggered(triggeredHandler);
        RaiseFrontChanged(item);
      }
    }

    // Adds the pending items of a queue, either in front or at the end.
    public void AppendRange(CommandQueue queue) {
      List<TargetSource> pending; bool clear, toFront;
      // When clear is set, the queue is emptied first, which deactivates the old front, and then
      // the pending items are placed.
      queue.TakePending(out pending, out clear, out toFront);
      if (clear)
        Clear();
      if (toFront) {
        if (pending.Count > 0) {
          lock (SyncRoot()) {
            // The old front loses its subscription and is deactivated before the new items go
            // ahead of it, since only the front listens.
            if (First() != null) {
              First().RemoveTriggered(triggeredHandler);
              RaiseItemDeactivated(First());
            }
            // Inserts in reverse with AddFirst so pending keeps its order: pending [X, Y] onto [A]
            // gives [Y, A], then [X, Y, A], with X as the new front.
            for (int i = pending.Count - 1; i >= 0; i--) {
              items.AddFirst(pending[i]);
              pending[i].SetOwner(this);
            }
          }
          TargetSource front = pending[0];
          front.AddTriggered(triggeredHandler);
          RaiseFrontChanged(front);
        }
      } else {
        // Appended one at a time; only the first one becomes front, and only if the list was
        // empty.
        for (int i = 0; i < pending.Count; i++) {
          Append(pending[i]);
        }
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddItemTriggered(OrderHandler handler) {
      itemTriggered += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveItemTriggered(OrderHandler handler) {
      itemTriggered -= handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void AddGlobalItemTriggered(System.Action<Binding, TargetSource> handler) {
      globalItemTriggered += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void RemoveGlobalItemTriggered(System.Action<Binding, TargetSource> handler) {
      globalItemTriggered -= handler;
    }

    /// <summary>
    /// Runs when the subscribed front reports a trigger. Example: with [A, B, C], A triggers and
    /// A.HasRemaining() is true, giving [B, C, A] with next B; if it is false, the result is [B,
    /// C].
    /// </summary>
    private void OnItemTriggered(TargetSource item) {
      TargetSource next = null;
      lock (SyncRoot()) {
        items.Remove(item);
        if (item.HasRemaining()) {
          items.AddLast(item);
        }
        if (items.Count > 0) {
          next = items.First.Value;
        }
      }
      // The handler leaves the triggered item before the notifications and joins next only after
      // them, so a lone item with work remaining is subscribed again.
      item.RemoveTriggered(triggeredHandler);
      if (itemTriggered != null)
        itemTriggered(item);
      if (globalItemTriggered != null)
        globalItemTriggered(owner, item);
      if (next != null) {
        next.AddTriggered(triggeredHandler);
        RaiseFrontChanged(next);
      }
    }

    // Removes an item.
    public void Remove(TargetSource item) {
      bool wasFront;
      lock (SyncRoot()) {
        // Only the front holds the subscription, so only the front needs deactivation and a
        // successor; other items are just unlinked.
        wasFront = items.First != null && item == items.First.Value;
        items.Remove(item);
      }
      if (wasFront) {
        item.RemoveTriggered(triggeredHandler);
        RaiseItemDeactivated(item);
        item.OnRefreshed();
        if (items.First != null) {
          items.First.Value.AddTriggered(triggeredHandler);
          RaiseFrontChanged(items.First.Value);
        }
      }
      // Runs for every removed item, front or not, after any refresh.
      item.SetOwner(null);
    }

    // Removes all items.
    public void Clear() {
      List<TargetSource> removed;
      int i;
      lock (SyncRoot()) {
        // Snapshots the list under the lock so the refresh and owner reset run without holding it;
        // only removed[0], the former front, held the subscription and is deactivated.
        removed = new List<TargetSource>(items);
        items.Clear();
      }
      if (removed.Count > 0) {
        removed[0].RemoveTriggered(triggeredHandler);
        RaiseItemDeactivated(removed[0]);
      }
      for (i = 0; i < removed.Count; i++) {
        removed[i].OnRefreshed();
        removed[i].SetOwner(null);
      }
    }

    public void CollectTargets(ICollection<Binding> targets) {
      lock (SyncRoot()) {
        foreach (TargetSource item in items) {
          // ProxyItem takes this same lock again inside; the lock allows re-entry on the same
          // thread.
          item.CollectTargets(targets);
        }
      }
    }

    /// <summary>
    /// Does nothing when the queue is empty.
    /// </summary>
    public void ActivateFirst() {
      TargetSource front = First();
      if (front == null)
        return;
      front.Activate();
    }
  }
}
