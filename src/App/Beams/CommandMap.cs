/*
 * Keeps leaves ordered by a numeric priority for visiting, and keeps a lock-guarded set of ushort
 * indices that render items report through GetIndex. It wraps a camera host: it builds a
 * SpatialIndex from the host's view and answers sphere-visibility tests through that view.
 * Invalidate passes the spatial index to the host, counts the call toward a per-second frame rate
 * and raises Changed.
 */
#region References
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Geometry;
using Microsoft.Xna.Framework;
#endregion
namespace App.Beams {
    public sealed class CommandMap {
        /// <summary>
        /// Set by each constructor call, so it holds the most recently built map.
        /// </summary>
        private static CommandMap _this;
        private SpatialIndex _Spatial;
        private OrbitCamera _Host;
        private ItemSet<ushort> _Keys = new ItemSet<ushort>();
        /// <summary>
        /// SortKey makes entries with equal priority distinct keys, so SortedList.Add does not
        /// reject them as duplicates.
        /// </summary>
        private SortedList<SortKey, Leaf> _Entries = new SortedList<SortKey, Leaf>();
        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private int _Frames, _FrameRate;

        public CommandMap (OrbitCamera host) {
            _this = this;
            _Spatial = new SpatialIndex(host.View);
            _Host = host;
        }

        public SpatialIndex Spatial {
            get {
                return _Spatial;
            }
        }

        public OrbitCamera Host {
            get {
                return _Host;
            }
        }

        public int Count {
            get {
                return _Entries.Count;
            }
        }

        public void AddEntry (Leaf item, double priority) {
            SortKey key = new SortKey(priority);
            _Entries.Add(key, item);
        }

        public void RemoveEntry (Leaf item) {
            // IndexOfValue searches linearly; a leaf that is not present gives -1, and RemoveAt
            // then throws ArgumentOutOfRangeException.
            int index = _Entries.IndexOfValue(item);
            _Entries.RemoveAt(index);
        }

        public bool Contains (IRenderItem item) {
            ushort index = item.GetIndex();
            lock (_Keys) {
                return _Keys.Contains (index);
            }
        }

        public void AddKey (IRenderItem item) {
            ushort index = item.GetIndex();
            lock (_Keys) {
                _Keys.Add (index);
            }
        }

        public void RemoveKey (IRenderItem item) {
            ushort index = item.GetIndex();
            lock (_Keys) {
                _Keys.Remove(index);
            }
        }

        /// <summary>
        /// A copy is taken under the lock, so callers can enumerate it without holding the lock.
        /// </summary>
        public IEnumerable<ushort> Keys { get { lock (_Keys) { return _Keys.ToArray(); } } }

        public bool Intersects (ref BoundingSphere sphere) {
            return _Host.View.IsSphereVisible(ref sphere);
        }

        public event CanvasCallback Changed;

        public void Invalidate () {
            _Host.OnSizeChanged(_Spatial);
            _Frames++;
            // After at least a second, the count becomes the frame rate and counting restarts: 60
            // calls within 1.004 s give a rate of 60.
            if (_Clock.ElapsedMilliseconds >= 1000) { _FrameRate = _Frames; _Frames = 0; _Clock.Restart(); }
            if (Changed != null)
                Changed(this);
        }

        /// <summary>Frames invalidated in the last whole second.</summary>
        public int GetFrameRate () {
            return _FrameRate;
        }

        public void Accept (IVisitor visitor) {
            // Values come in ascending priority order, so lower priorities are visited first, and
            // Finish runs once after all of them.
            IList<Leaf> entries = _Entries.Values;
            for (int i = 0; i < entries.Count; i++) {
                entries[i].Visit(visitor);
            }
            visitor.Finish();
        }

        private sealed class SortKey : IComparable<SortKey> {
            private readonly double _Priority;
            private readonly Id<SortKey> _Tiebreak = Id<SortKey>.Create();

            public SortKey (double priority) {
                _Priority = priority;
            }

            public int CompareTo (SortKey other) {
                if (ReferenceEquals(other, this))
                    return 0;
                if (_Priority < other._Priority)
                    return -1;
                if (_Priority > other._Priority)
                    return 1;
                // Equal priorities fall back to comparing the ids, so only the same instance
                // compares as 0.
                return _Tiebreak.CompareTo(other._Tiebreak);
            }
        }
    }
}
