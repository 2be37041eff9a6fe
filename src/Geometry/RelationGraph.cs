/*
 * Keeps an undirected graph as a set of edge objects plus an adjacency map that files each edge
 * under both endpoints, so lookups work from either side. AddEdge links both directions before
 * recording the edge and raising Added. RemoveEdge, RemoveNode, TryRemoveEdge and Clear undo those
 * links, drop any node left with no neighbors, and raise Removed for each edge. Because empty
 * entries are pruned, Nodes and HasNode see only nodes that currently have at least one edge.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>Undirected abstract graph.</summary>
    public sealed class RelationGraph<T>
    {
        public RelationGraph()
        {
        }

        private Action<Edge<T>> removed;

        private Action<Edge<T>> added;

        /// <summary>
        /// Holds each registered edge once; Edges and Count read from it, while every lookup by
        /// node goes through adjacency.
        /// </summary>
        private readonly ItemSet<Edge<T>>
            edges = new ItemSet<Edge<T>>();

        /// <summary>
        /// Maps a node to each neighbor and the connecting edge; a self-loop on node a occupies the
        /// single entry a to a.
        /// </summary>
        private readonly Dictionary<T, Dictionary<T, Edge<T>>> adjacency
             = new Dictionary<T, Dictionary<T, Edge<T>>>();

        /// <summary>All edges in this graph.</summary>
        public IEnumerable<Edge<T>> Edges
             => this.edges;

        /// <summary>Number of the edges.</summary>
        public int Count =>
            this.edges.Count();

        /// <summary>All nodes which have edges.</summary>
        public IEnumerable<T> Nodes
             => this.adjacency.Keys;

        /// <summary>The destinations of edges from the specified node.</summary>
        public IEnumerable<T> GetNeighbors(T node)
        {
            // Throws KeyNotFoundException for a node with no edges, because such nodes are pruned,
            // so check HasNode first; the returned view is live and reflects later changes.
            Dictionary<T, Edge<T>> neighbors = this.adjacency[
                node];
            return neighbors.Keys;
        }

        /// <summary>The edges from the specified node.</summary>
        public IEnumerable<Edge<T>> GetEdgesFrom(T node)
        {
            Dictionary<T, Edge<T>> neighbors = this.adjacency[
                node];
            return neighbors.Values;
        }

        /// <summary>Returns true if the specified edge exists.</summary>
        public bool HasEdge(T source, T target)
        {
            Dictionary<T, Edge<T>> neighbors;
            // Symmetric: since AddEdge files the edge under both ends, HasEdge(a, b) and
            // HasEdge(b, a) agree.
            return
                this.adjacency.TryGetValue(
                    source,
                    out neighbors) &&
                neighbors.ContainsKey(
                    target);
        }

        /// <summary>Returns true if there is at least one edge to or from the specified node.</summary>
        public bool HasNode(T node) =>
            this.adjacency.ContainsKey(
                node);

        /// <summary>Raised when an edge is removed.</summary>
        public event Action<Edge<T>> Removed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.removed += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.removed -= value;
            }
        }

        /// <summary>Raised when an edge is added.</summary>
        public event Action<Edge<T>> Added
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.added += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.added -= value;
            }
        }

        /// <summary>Adds an edge that was not registered yet to the graph.</summary>
        public Edge<T> AddEdge(T source, T target)
        {
            // A new Edge is created on every call; if the pair is already linked, its adjacency
            // entries are overwritten with this one.
            var edge = new Edge<T>(
                source,
                target);
            this.AddEdge(
                edge);
            return edge;
        }

        /// <summary>Adds an edge that was not registered yet to the graph.</summary>
        public void AddEdge(Edge<T> edge)
        {
            // Both directions are linked before the set update and the Added event, so handlers
            // already find the edge through HasEdge and GetNeighbors.
            this.Link(
                edge.Source,
                edge.Target,
                edge);
            this.Link(
                edge.Target,
                edge.Source,
                edge);
            this.edges.Add(
                edge);

            if (this.added != null)
            {
                this.added(
                    edge);
            }
        }

        private void Link(T from, T to, Edge<T> edge)
        {
            Dictionary<T, Edge<T>> neighbors;
            if (!this.adjacency.TryGetValue(
                    from,
                    out neighbors))
            {
                // Neighbor maps are created lazily, when the first edge touches the node.
                neighbors = new Dictionary<T, Edge<T>>();
                this.adjacency[
                    from] = neighbors;
            }

            neighbors[
                to] =
                edge;
        }

        /// <summary>Removes an edge from the graph.</summary>
        public void RemoveEdge(Edge<T> edge)
        {
            // The edge must be present: Unlink indexes adjacency directly and throws
            // KeyNotFoundException for an endpoint that has no entry.
            this.Unlink(
                edge.Source,
                edge.Target);
            // For a self-loop the first Unlink already removed the only entry, and possibly the
            // node itself, so the second call is skipped.
            if (!EqualityComparer<T>.Default.Equals(
                    edge.Source,
                    edge.Target))
            {
                this.Unlink(
                    edge.Target,
                    edge.Source);
            }

            this.edges.Remove(
                edge);

            if (this.removed != null)
            {
                this.removed(
                    edge);
            }
        }

        private void Unlink(T from, T to)
        {
            Dictionary<T, Edge<T>> neighbors =
                this.adjacency[
                    from];
            neighbors.Remove(
                to);

            // Pruning empty maps keeps Nodes and HasNode limited to nodes that still have edges.
            if (0 == neighbors.Count)
            {
                this.adjacency.Remove(
                    from);
            }
        }

        /// <summary>Removes all edges from or to the specified node.</summary>
        public void RemoveNode(T node)
        {
            Dictionary<T, Edge<T>> neighbors;
            if (this.adjacency.TryGetValue(
                    node,
                    out neighbors))
            {
                // Copied to an array because each RemoveEdge changes this neighbor map, and
                // enumerating a Dictionary while it changes throws.
                Edge<T>[] nodeEdges =
                    neighbors.Values.ToArray();

                foreach (Edge<T> edge in nodeEdges)
                {
                    this.RemoveEdge(
                        edge);
                }
            }
        }

        /// <summary>Removes all edges.</summary>
        public void Clear()
        {
            foreach (
                KeyValuePair<T, Dictionary<T, Edge<T>>> entry in
                this.adjacency)
            {
                entry.Value.Clear();
            }

            this.adjacency.Clear();

            // Removed is raised for each edge after adjacency is emptied but before the edge set
            // is cleared, so handlers still find the edge in Edges while HasEdge already returns
            // false; with no subscribers the loop is skipped.
            if (this.removed != null)
            {
                using (IEnumerator<Edge<T>> enumerator =
                    this.edges.EnumerateKeys())
                {
                    while (enumerator.MoveNext())
                    {
                        Edge<T> edge = enumerator.Current;
                        this.removed(
                            edge);
                    }
                }
            }

            this.edges.Clear();
        }

        /// <summary>Removes the edge between the two nodes, if there is one.</summary>
        public bool TryRemoveEdge(T source, T target)
        {
            Dictionary<T, Edge<T>> neighbors;
            Edge<T> edge;
            if (!this.adjacency.TryGetValue(
                    source,
                    out neighbors) ||
                !neighbors.TryGetValue(
                    target,
                    out edge))
            {
                return false;
            }

            // Example with edge a to b: a's map loses b here and b's map loses a below, and each
            // map that becomes empty takes its node out of adjacency.
            neighbors.Remove(
                target);

            // a self-loop's node is looked up again below as the target, and dropped there
            if (0 == neighbors.Count &&
                !EqualityComparer<T>.Default.Equals(
                    source,
                    target))
            {
                this.adjacency.Remove(
                    source);
            }

            // Relies on the reverse entry, which AddEdge creates for every linked pair.
            neighbors =
                this.adjacency[
                    target];
            neighbors.Remove(
                source);

            if (0 == neighbors.Count)
            {
                this.adjacency.Remove(
                    target);
            }

            this.edges.Remove(
                edge);

            if (this.removed != null)
            {
                this.removed(
                    edge);
            }

            return true;
        }
    }
}
