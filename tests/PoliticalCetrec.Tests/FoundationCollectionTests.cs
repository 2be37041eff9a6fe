/*
 * Checks the foundation containers and events. These include slot pools that tell items their
 * slot, an unordered pair allocator, id-keyed named events, include/exclude bit filters, a
 * priority queue of deferred callbacks, observable and two-way dictionaries, ids and a property
 * dump, set operators, a two-way relation graph, and handler events of zero to three arguments. A
 * second class checks worker threads, worker groups and a read/write lock, using Volatile and
 * Interlocked for the counters shared with those threads. Each check builds its own instances and
 * logs callbacks into local lists, comparing them with the expected order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Geometry;
using Xunit;

namespace PoliticalCetrec.Tests
{
    /// <summary>Job 6 of issue 3: collections, pools and events.</summary>
    public class FoundationCollectionTests
    {
        [Fact]
        public void PoolsHandOutRecycleAndTellItemsTheirSlots()
        {
            // Pool with capacity 4.
            var pool = new ObjectPool2<PoolItem>(4);
            var a = new PoolItem();
            var b = new PoolItem();
            ushort slotA = pool.Add(a);
            ushort slotB = pool.Add(b);
            // The pool writes the slot it chose into the item, so GetCategory reads back the index
            // Add returned.
            Assert.Equal(slotA, a.GetCategory());
            Assert.Same(b, pool.Get(slotB));
            Assert.Equal(2, pool.AllocatedCount);

            pool.Remove(a);
            // After removal the item's slot reads 65535, which is ushort.MaxValue, and the pool's
            // entry for the old slot is null.
            Assert.Equal(65535, a.GetCategory());
            Assert.Null(pool.items[slotA]);
            Assert.Equal(1, pool.AllocatedCount);
            // With a gone, b's slot moves to the front of SlotIndices, so the live slots stay
            // packed at the start.
            Assert.Equal(slotB, pool.SlotIndices[0]); // the dense index keeps the live slots first
            // The freed slot is the next one handed out.
            Assert.Equal(slotA, pool.Add(new PoolItem()));

            var values = new ValuePool<int>(2);
            int seven = 7;
            // Value pools take the value by ref and Get returns the stored value.
            ushort v = values.Add(ref seven);
            Assert.Equal(7, values.Get(v));

            var store = new ClassSlotStore<string>(2);
            ushort s = store.Add("x");
            // Releasing nulls the entry and drops the count from 1 to 0.
            store.Release(s);
            Assert.Null(store.items[s]);
            Assert.Equal(0, store.AllocatedCount);

            var structs = new StructSlotStore<int>(2);
            int nine = 9;
            Assert.Equal(9, structs.Get(structs.Add(ref nine)));

            // Works like ObjectPool2: the item learns its slot on Add and gets 65535 back on
            // Remove.
            var items = new SlotItemStore<PoolItem>(2);
            var c = new PoolItem();
            ushort slotC = items.Add(c);
            Assert.Equal(slotC, c.GetCategory());
            items.Remove(c);
            Assert.Equal(65535, c.GetCategory());
            Assert.Equal(0, items.AllocatedCount);

            var indices = new IndexPool(4);
            Assert.Equal(4u, indices.Available);
            indices.Acquire(); indices.Acquire(); indices.Acquire();
            // Three acquisitions from 4 leave 1.
            Assert.Equal(1u, indices.Available);
        }

        [Fact]
        public void IdAllocatorKeepsUnorderedPairsAndReportsThem()
        {
            var pairs = new IdAllocator<FoundationCollectionTests>();
            var allocated = new List<string>();
            var released = new List<string>();
            // One handler for each allocation and one for each release. Both receive the two
            // members of the pair.
            pairs.Subscribe((x, y) => allocated.Add(x + "-" + y));
            pairs.AddReleased((x, y) => released.Add(x + "-" + y));

            pairs.Allocate(1, 2);
            // Stored in the order given: the log shows "3-1", not "1-3".
            pairs.Allocate(3, 1);
            ushort last = pairs.Allocate(2, 3);
            Assert.Equal(3, pairs.GetCount());
            // Lookup ignores order, so (2, 1) finds the pair allocated as (1, 2).
            Assert.True(pairs.IsAllocated(2, 1));
            Assert.True(pairs.IsAllocated(1, 3));
            Assert.False(pairs.IsAllocated(4, 1));
            // The one-argument form asks whether 3 appears in any live pair.
            Assert.True(pairs.IsAllocated(3));
            Assert.Equal(new[] { "1-2", "3-1", "2-3" }, allocated);
            // Slot0 holds the first argument of Allocate(2, 3).
            Assert.Equal(2, pairs.GetEntry(last).Slot0);

            // Releasing by the id Allocate returned removes only that pair.
            pairs.Release(last);
            Assert.False(pairs.IsAllocated(3, 2));
            Assert.True(pairs.IsAllocated(3, 1));

            pairs.ReleaseAll();
            Assert.Equal(0, pairs.GetCount());
            Assert.False(pairs.IsAllocated(1));
            // Three releases in all: one from Release(last), then two from ReleaseAll for the
            // pairs left.
            Assert.Equal(3, released.Count);
            Assert.Contains("1-2", released);
        }

        [Fact]
        public void NamedEventsReachTheirHandlersByIdAndRejectClashes()
        {
            var registry = new NamedEventRegistry<int>();
            var collection = new NamedEventCollection<int>();
            // The collection dispatches Raise by id through the registries added to it.
            collection.Add(registry);
            var hello = new NamedEvent<int>(5);
            object seen = null;
            hello.Handlers += (sender, e) => seen = sender;
            registry.Add(hello);

            collection.Raise(5, "me", EventArgs.Empty);
            Assert.Equal("me", seen);
            // No event has id 6, so the call reaches no handler and does not throw.
            collection.Raise(6, "other", EventArgs.Empty);
            Assert.Equal("me", seen);

            Assert.Throws<ArgumentException>(() => registry.Add(new NamedEvent<int>(5)));
            // A new event that shares id 5 is not the registered instance, so Remove throws, just
            // as it does for an event already removed.
            Assert.Throws<ArgumentException>(() => registry.Remove(new NamedEvent<int>(5)));
            registry.Remove(hello);
            Assert.Throws<ArgumentException>(() => registry.Remove(hello));
            Assert.Throws<ArgumentException>(() => collection.Remove(new NamedEventRegistry<int>()));

            var actions = new NamedActionCollection<int, string, object>();
            foreach (var (group, id) in new[] { ("move", 1), ("fire", 2), ("move", 3) })
                actions.AddAction(new NamedAction<int, string, object>(group, id));
            // Groups appear in order of first use, with their ids in insertion order: "move" gets
            // 1 and 3, "fire" gets 2.
            Assert.Equal(new[] { "move 1 3", "fire 2" }, actions.Groups.Select(g => g.Key + " " + string.Join(" ", g.Value.Select(a => a.Value.Key))));
        }

        [Fact]
        public void FiltersMatchIncludedAndRejectExcludedBits()
        {
            // Include holds bits 0 and 1, and Exclude holds bit 2.
            var rule = new FilterRule<int> { Include = new IncludeMask<int>(0b011), Exclude = new ExcludeMask<int>(0b100) };
            Assert.True(rule.Matches(new BitMask<int>(0b010)));
            // 0b110 has the included bit 1 but also the excluded bit 2, so it fails.
            Assert.False(rule.Matches(new BitMask<int>(0b110)));
            // 0b1000 has no bit of the include mask and fails.
            Assert.False(rule.Matches(new BitMask<int>(0b1000)));

            var player = new FilterSet<int>(0b01, 0b10, 0);
            var enemy = new FilterSet<int>(0b10, 0b01, 0);
            var ghost = new FilterSet<int>(0b10, 0b01, 0b01);
            Assert.True(player.IsCompatibleWith(enemy));
            // ghost differs from enemy only in its third mask, 0b01, which equals player's first
            // mask. That alone makes ghost incompatible with player.
            Assert.False(player.IsCompatibleWith(ghost));
        }

        [Fact]
        public void DeferredActionsRunByPriorityOnce()
        {
            var queue = new DeferredActionQueue(2);
            var order = new List<int>();
            DeferredActionQueue.Callback dropped = () => order.Add(99);
            queue.Enqueue(1, () => order.Add(1));
            // Priority 0 runs before priority 1 even though it was queued later.
            queue.Enqueue(0, () => order.Add(0));
            queue.Enqueue(1, dropped);
            // Removing by priority and delegate drops the queued callback, so 99 never appears.
            queue.Remove(1, dropped);

            queue.RunAll();
            // The first RunAll empties the queue, so the second adds nothing.
            queue.RunAll();
            Assert.Equal(new[] { 0, 1 }, order);
        }

        [Fact]
        public void DictionariesReportChangesAndMapBothWays()
        {
            var dict = new ObservableDictionary<string, int>();
            var log = new List<string>();
            dict.AddItemChangedHandler((k, v) => log.Add("set " + k + v));
            dict.AddItemRemovingHandler((k, v) => log.Add("drop " + k + v));
            dict.AddItem("a", 1);
            dict["a"] = 2;
            dict.RemoveItem("a");
            dict.AddItem("b", 3);
            dict.ClearAll();
            // Overwriting "a" reports the old value removed ("drop a1") before the new one is set
            // ("set a2"). ClearAll reports every remaining entry.
            Assert.Equal(new[] { "set a1", "drop a1", "set a2", "drop a2", "set b3", "drop b3" }, log);
            Assert.Equal(0, dict.GetCount());

            var names = new BiDictionary<int, string>();
            names[1] = "one";
            // The indexer accepts either side as the key and records both directions.
            names["two"] = 2;
            Assert.Equal("two", names[2]);
            Assert.Equal(1, names["one"]);
            // "one" already belongs to key 1, so binding it to 3 is rejected.
            Assert.Throws<ArgumentException>(() => names[3] = "one");
            // Removing by the second value also removes its first key.
            names.RemoveSecond("one");
            Assert.False(names.Contains(1));
            Assert.False(names.ContainsSecond("one"));
            names[2] = "deux"; // a key set anew drops its old value's way back
            Assert.False(names.ContainsSecond("two"));
            // Rebinding "deux" to 7 drops key 2, its former partner.
            names["deux"] = 7;
            Assert.False(names.Contains(2));
        }

        [Fact]
        public void IdsAreUniqueAndEmptyIdsRefuseUse()
        {
            var first = Id<FoundationCollectionTests>.Create();
            var second = Id<FoundationCollectionTests>.Create();
            Assert.NotEqual(first, second);
            // Ids created later compare greater.
            Assert.True(first.CompareTo(second) < 0);
            Assert.True(first.HasValue);
            Assert.False(Id<FoundationCollectionTests>.Empty.HasValue);
            Assert.Throws<InvalidOperationException>(() => Id<FoundationCollectionTests>.Empty.ThrowIfEmpty());

            // Each property is written as separator, name, = and value. A null value shows as
            // "(null)", and a getter that throws shows as "(error)" instead of failing the dump.
            string dump = PropertyDumper.DumpProperties(new Dumped(), "|");
            Assert.Contains("|Name=box", dump);
            Assert.Contains("|Missing=(null)", dump);
            Assert.Contains("|Broken=(error)", dump);
        }

        [Fact]
        public void ItemSetsCombineAndCompareAsSets()
        {
            var a = new ItemSet<int>(new[] { 1, 2, 3 });
            var b = new ItemSet<int>(new[] { 2, 3, 4 });
            // + is union, - difference, * intersection and ^ symmetric difference. Order is not
            // kept, hence the sorting.
            Assert.Equal(new[] { 1, 2, 3, 4 }, (a + b).OrderBy(x => x));
            Assert.Equal(new[] { 1 }, (a - b).ToArray());
            Assert.Equal(new[] { 2, 3 }, (a * b).OrderBy(x => x));
            Assert.Equal(new[] { 1, 4 }, (a ^ b).OrderBy(x => x));
            // {2, 3} is a proper subset of {1, 2, 3}.
            Assert.True(a * b < a);
            Assert.True(a <= new ItemSet<int>(a));
            Assert.False(a < a);
            // Neither {1, 2, 3} nor {2, 3, 4} contains the other, so > is false.
            Assert.False(a > b);
            Assert.True(a.Equals(new ItemSet<int>(new[] { 3, 2, 1 })));
            // IntersectWith changes a in place, to {2, 3}.
            a.IntersectWith(b);
            Assert.Equal(2, a.Count);
        }

        [Fact]
        public void RelationGraphLinksBothWaysAndReportsRemovals()
        {
            var graph = new RelationGraph<int>();
            var removed = new List<string>();
            graph.Removed += e => removed.Add(e.Source + "-" + e.Target);
            graph.AddEdge(1, 2);
            graph.AddEdge(2, 3);
            graph.AddEdge(4, 5);
            // Edges are found from either end.
            Assert.True(graph.HasEdge(2, 1));
            Assert.Equal(new[] { 1, 3 }, graph.GetNeighbors(2).OrderBy(x => x));
            Assert.Equal(3, graph.Count);

            // Removing node 2 removes both its edges and raises Removed for each. Node 1 had no
            // other edge, so it goes too.
            graph.RemoveNode(2);
            Assert.Equal(new[] { "1-2", "2-3" }, removed.OrderBy(x => x));
            Assert.False(graph.HasNode(1));
            // Reversed ends still find the edge, but only once.
            Assert.True(graph.TryRemoveEdge(5, 4));
            Assert.False(graph.TryRemoveEdge(5, 4));
            graph.AddEdge(6, 7);
            graph.Clear();
            Assert.Equal(0, graph.Count);
            // 2 from RemoveNode, 1 from 5-4 and 1 from 6-7, which Clear reports, gives 4.
            Assert.Equal(4, removed.Count);

            graph.RemoveEdge(graph.AddEdge(8, 8));
            graph.AddEdge(9, 9);
            Assert.True(graph.TryRemoveEdge(9, 9));
            Assert.False(graph.HasNode(8) || graph.HasNode(9));
            // The two self-loops each raise Removed once (4 + 2 = 6) and leave no node behind.
            Assert.Equal(6, removed.Count);
        }

        [Fact]
        public void HandlerEventsCallEachHandlerOnceUntilRemoved()
        {
            int calls = 0;
            var none = new ParameterlessEvent();
            Action count = () => calls++;
            none.AddHandler(count);
            // Adding the same delegate twice still leads to one call per Raise.
            none.AddHandler(count);
            none.Raise();
            none.RemoveHandler(count);
            none.Raise();

            var one = new OneArgEvent<int>();
            one.AddHandler(x => calls += x);
            one.Raise(10);
            var two = new TwoArgEvent<int, int>();
            two.RemoveHandler((x, y) => calls = 0);
            two.AddHandler((x, y) => calls += x * y);
            two.Raise(10, 10);
            var three = new ThreeArgEvent<int, int, int>();
            Action<int, int, int> add = (x, y, z) => calls += x + y + z;
            three.AddHandler(add);
            three.Raise(1000, 0, 0);
            three.RemoveHandler(add);
            three.RemoveHandler(add);
            three.Raise(1000, 0, 0);
            // 1 from the first Raise, +10, +100 (10 × 10) and +1000 gives 1111. Removing an absent
            // or already removed handler is a no-op, and the last Raise adds nothing.
            Assert.Equal(1111, calls);
        }

        /// <summary>
        /// Gives the dump one plain, one null and one throwing property.
        /// </summary>
        private sealed class Dumped
        {
            public string Name { get { return "box"; } }
            public string Missing { get { return null; } }
            public string Broken { get { throw new InvalidOperationException("no"); } }
        }
    }

    /// <summary>Job 8 of issue 3: worker threads and locks.</summary>
    public class FoundationThreadTests
    {
        [Fact]
        public void WorkerThreadRunsQueuedWorkUntilStopped()
        {
            var container = new TaskContainer();
            int runs = 0;
            bool stop = false;
            object tag = "tag";
            object seenTag = null;
            // The body runs on the worker thread. args.Tag() returns the tag passed here, and
            // WaitForWork blocks until QueueWork is called.
            WorkerThread worker = container.AddTask("test", args =>
            {
                seenTag = args.Tag();
                while (true)
                {
                    args.Source().WaitForWork();
                    // Checked after each wake, so the wake that follows setting stop ends the loop
                    // without counting a run.
                    if (Volatile.Read(ref stop))
                        break;
                    Interlocked.Increment(ref runs);
                }
            }, tag, 0, Priority.High);

            // Each WaitDone returns once the worker is idle again, so every QueueWork adds exactly
            // one run.
            worker.WaitDone();
            worker.QueueWork();
            worker.WaitDone();
            worker.QueueWork();
            worker.WaitDone();
            Assert.Equal(2, Volatile.Read(ref runs));
            Assert.Same(tag, seenTag);
            Assert.False(container.IsComplete);

            // stop is set before AbortAll, so the worker blocked in WaitForWork leaves the loop
            // once woken and runs stays 2.
            Volatile.Write(ref stop, true);
            container.AbortAll();
            container.WaitAllStopped();
            Assert.True(container.IsComplete);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void WorkerGroupGivesEachThreadOneFlagAndDrains()
        {
            var container = new TaskContainer();
            int flagsSeen = 0;
            int runs = 0;
            bool stop = false;
            WorkerThreadGroup group = null;
            group = container.AddWorkerGroup(2, "group", args =>
            {
                // Sums the threads' Index values. Two threads each holding one set bit of the mask
                // 0b1010 give 2 + 8 = 0b1010.
                Interlocked.Add(ref flagsSeen, args.Index());
                while (true)
                {
                    args.Source().SignalThread(args.Slot());
                    if (Volatile.Read(ref stop))
                        break;
                    Interlocked.Increment(ref runs);
                }
            }, null, 0, 0b1010);

            // The first drain waits for both threads to signal before any work. SignalAll then
            // gives each thread one pass, making runs 2.
            group.DrainWorkers();
            group.SignalAll();
            group.DrainWorkers();
            Assert.Equal(2, Volatile.Read(ref runs));
            Assert.Equal(0b1010, Volatile.Read(ref flagsSeen));

            Volatile.Write(ref stop, true);
            group.Abort();
            group.WaitStop();
            Assert.True(group.IsStopped);
        }

        [Fact]
        public void StateLockKeepsReadersOutWhileWriting()
        {
            var state = new StateLock();
            bool read = false;
            Thread reader;
            // The reader thread must block in ReadScope while this WriteScope is held. The 100 ms
            // sleep gives it time to get there, so read is still false.
            using (new WriteScope(state))
            {
                reader = new Thread(() => { using (new ReadScope(state)) Volatile.Write(ref read, true); });
                reader.Start();
                Thread.Sleep(100);
                Assert.False(Volatile.Read(ref read));
            }
            // Disposing the write scope lets the reader through. The 2000 ms timeout keeps a stuck
            // reader from hanging the test.
            Assert.True(reader.Join(2000));
            Assert.True(read);
        }
    }
}
