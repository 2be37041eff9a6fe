using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    // <summary>
    // A* pathfinder.
    // </summary>
    public sealed class PathSearch<TKey, TNode>
    {
        // cost functions
        public delegate Coordinate CostFunction(Coordinate Costs, TNode CurrentState, TNode NewState);

        /// <summary>
        /// States whose keys are equal under the constructor's comparer count as the same search
        /// node.
        /// </summary>
        public delegate TKey KeySelector(TNode Entry);

        public delegate IEnumerable<TNode> NeighborSelector(TNode Entry);

        public delegate bool GoalTest(TNode Entry);

        // open nodes, sorted by total cost
        private SortedList<SearchNode, TKey> open;
        // every created node
        private Dictionary<SearchNode, TKey> nodeKeys;
        // start and expanded nodes by key
        private Dictionary<TKey, SearchNode> nodesByKey;

        // result list
        private List<TNode> resultList;

        // functions abbreviations
        private KeySelector convertToKey;
        private NeighborSelector getEdges;
        private CostFunction getNodeCostFunc;
        private GoalTest isDest;

        // found path?
        private bool pathFound;
        // last node
        private SearchNode lastNode;

        public PathSearch(KeySelector keySelector, NeighborSelector neighborSelector,
                          CostFunction costFunction, GoalTest goalTest,
                          IEqualityComparer<TKey> comparer)
        {
            // initialize dictionaries and some when values as set by user
            open = new SortedList<SearchNode, TKey>(new SearchNodeComparer());
            // SearchNode does not override Equals, so this map is keyed by node identity: each
            // generated node is its own entry.
            nodeKeys = new Dictionary<SearchNode, TKey>(new SearchNodeEqualityComparer());
            nodesByKey = new Dictionary<TKey, SearchNode>(comparer);
            this.convertToKey = keySelector;
            this.getEdges = neighborSelector;
            this.getNodeCostFunc = costFunction;
            this.isDest = goalTest;
            this.pathFound = false;
        }

        // get result path (linked list of entries)
        public List<TNode> GetPath() {
            return this.resultList;
        }

        /// <summary>
        /// Returns the live map, which the next Seed clears.
        /// </summary>
        public Dictionary<SearchNode, TKey> GetNodeKeys() {
            return this.nodeKeys;
        }

        // is path found?
        public bool IsFound() {
            return this.pathFound;
        }

        // start path finding from the given entry with the given start cost
        public bool Seed(TNode start, int iterations_count, float startCost) {
            // Reset everything so one instance can run several searches in turn.
            this.pathFound = false;
            this.lastNode = null;
            this.open.Clear();
            this.nodeKeys.Clear();
            this.nodesByKey.Clear();
            Coordinate costs = default(Coordinate);
            // The start cost goes in Y; the other components keep their default values.
            costs.Y = startCost;
            var first = new SearchNode(start, costs);
            TKey key = this.convertToKey(start);
            // The start node is the only one placed in all three maps before expansion.
            this.open.Add(first, key);
            this.nodeKeys.Add(first, key);
            this.nodesByKey.Add(key, first);
            return this.Expand(iterations_count);
        }

        // continue finding path using iterations_count as the maximum number of iterations
        public bool Expand(int iterations_count) {
            // GetPath returns null from here until FindPath runs.
            this.resultList = null;
            // A count of zero or less expands nothing and returns false.
            while ((iterations_count--) > 0) // check max iterations
            {
                // get first element (with the least cost)
                var it = this.open.GetEnumerator();

                // An empty open list means every reachable state was expanded without reaching the
                // goal.
                if (!it.MoveNext())
                    return false; // terminate

                // SortedList enumerates in comparer order, so the first node has the lowest Sum.
                SearchNode current = it.Current.Key;
                // Remembered so FindPath can build a path even when Expand stops early.
                this.lastNode = current;

                // remove first element
                if (!this.open.Remove(it.Current.Key))
                    return false; // terminate

                // found dest?
                if (this.isDest(current.GetState()))
                {
                    this.pathFound = true;
                    this.lastNode = current;
                    return this.pathFound; // terminate
                }

                // get this entry edges
                var edges = this.getEdges(current.GetState());

                // mark as closed (this entry has been removed from the sorted list)
                current.SetClosed(true);
                // Recording the expanded node under its key makes later neighbors with that key
                // get skipped.
                this.nodesByKey[this.nodeKeys[current]] = current;

                foreach (var entry in edges)
                {
                    var key = this.convertToKey(entry);

                    // skip states already expanded
                    SearchNode seen;
                    // A key seen but not yet expanded is not skipped, so the open list may hold
                    // several nodes for one key at different costs.
                    if (this.nodesByKey.TryGetValue(key, out seen) && seen.IsClosed())
                        continue;

                    var costs = this.getNodeCostFunc(current.GetCost(), current.GetState(), entry);

                    // The parent link is what FindPath follows back to the start.
                    var new_entry = new SearchNode(entry, current, costs);

                    // Every generated node is recorded here, including those never queued.
                    this.nodeKeys.Add(new_entry, key);

                    // check if no need to add to ordered list
                    if (costs.Enabled)
                        continue;

                    // add sorted (by total cost to reach the destination)
                    this.open.Add(new_entry, key);
                }

                it.Dispose();
            }

            // The iteration budget ran out; calling Expand again continues from the current open
            // list.
            return false; // unknown state
        }

        // fill resultList from node (path entry)
        private void FindPath(SearchNode node) {
            // create list
            this.resultList = new List<TNode>();
            // fill list
            while (node != null) {
                // Inserting at the front reverses the parent chain, so the list runs from start to
                // end.
                this.resultList.Insert(0, node.GetState());
                node = node.GetParent();
            }
        }

        // return found path as a linked list of entries
        public List<TNode> FindPath() {
            // Null until Seed has taken at least one node.
            if (this.lastNode == null)
                return null; // we should have a path

            // If the last node taken is flagged Enabled, the cheapest open node is used as the
            // path end instead; an empty open list gives null.
            while (this.lastNode.GetCost().Enabled)
            {
                // get first element (with the least cost)
                var it = this.open.GetEnumerator();

                if (!it.MoveNext())
                    return null;

                this.lastNode = it.Current.Key;
            }
            // When no goal was reached this still returns the chain to the last node taken, so
            // check IsFound first.
            this.FindPath(lastNode);

            return this.resultList;
        }

        // helper, compares two estimation costs
        private sealed class SearchNodeComparer :
            System.Collections.Generic.IComparer<SearchNode> {
            public int Compare(SearchNode first,
                               SearchNode second) {
                var costs = first.GetCost();

                // Lower Sum sorts first.
                if (costs.Sum >
                    second.GetCost().Sum)
                    return 1;
                if (costs.Sum < second.GetCost().Sum)
                    return -1;

                // SortedList throws on a duplicate key, so distinct nodes with equal Sum are told
                // apart by hash code.
                if (first
                    .Equals(second))
                    return 0; // if values are equals then return equals else exception will thrown
                return first.GetHashCode() < second.GetHashCode() ? -1 : 1;
            }
        }

        // helper, compares two path entries
        private sealed class SearchNodeEqualityComparer :
            System.Collections.Generic.IEqualityComparer<SearchNode> {
            public bool Equals(SearchNode first,
                               SearchNode second) {
                return first
                   .Equals(second);
            }

            public int GetHashCode(SearchNode node) {
                return node.GetHashCode();
            }
        }

        // path entry container
        public sealed class SearchNode {
            // costs
            private Coordinate cost;
            // parent path entry
            private SearchNode parent;
            // entry
            private TNode state;

            // is entry closed ?
            private bool closed;

            /// <summary>
            /// The start node uses the other constructor and has no parent; closed starts false.
            /// </summary>
            public SearchNode(TNode state,
                              SearchNode parent,
                              Coordinate cost) {
                this.cost = cost;
                this.state = state;
                this.parent = parent;
            }

            public SearchNode(TNode state,
                              Coordinate cost) {
                this.state = state;
                this.cost = cost;
                this.parent = null;
            }

            public Coordinate GetCost() {
                return this.cost;
            }

            public void SetCost(Coordinate costs) {
                this.cost = costs;
            }

            // get parent entry
            public SearchNode GetParent() {
                return this.parent;
            }

            public void SetParent(SearchNode value) {
                this.parent = value;
            }

            // get this entry
            public TNode GetState() {
                return this.state;
            }

            public void SetState(TNode value) {
                this.state = value;
            }

            // is this entry closed ?
            public bool IsClosed() {
                return this.closed;
            }

            public void SetClosed(bool isClosed) {
                this.closed = isClosed;
            }
        }
    }
}
