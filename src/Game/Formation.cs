/*
 * Keeps a group of agents arranged around a leader transform. Agents join through AddAgents or
 * ReplaceAgents, and the current LayoutStrategy places them relative to the leader. Changes to the
 * leader, the heading, the strategy or the agent set made through these methods, or through a
 * removal notice, end in UpdateOffsets, which reruns the layout and raises the rearranged event.
 * Strategies are kept in a list and can be chosen by object or by index. Once AddAgents leaves
 * agents in the group, the formation listens for global releasing and disposed notices, and
 * Deactivate stops listening and empties the group.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Geometry;

namespace Game
{
    public sealed class PathFinder
    {
        public PathFinder()
        {
        }

        public Path FindPath( EntityEvents events ) => null;
    }

    public sealed class Path
    {
    }

    public sealed class Formation
    {
        /// <summary>
        /// Signature shared by the rearranged, activated and deactivated events; each passes the
        /// formation that raised it.
        /// </summary>
        public delegate void FormationHandler( Formation formation );

        /// <summary>
        /// One delegate instance serves both global subscriptions and is kept in a field, so
        /// Deactivate can remove exactly the delegate that _Activate added.
        /// </summary>
        private UnitCallback _onAgentRemoved;
        /// <summary>
        /// Centre handed to Layout; its translation is also the origin FaceTowards measures the new
        /// heading from.
        /// </summary>
        private AffineTransform _leader;

        private event FormationHandler _onRearranged;

        private event FormationHandler _onActivated;

        private event FormationHandler _onDeactivated;


        private LayoutStrategy _model;
        /// <summary>
        /// Position of _model in _modelChoices, or -1 when SetArrangement receives a strategy that
        /// was never registered, since FindIndex finds no match.
        /// </summary>
        private int _modelIndex;
        private bool _active;
        /// <summary>
        /// Maps each agent to its transform, seeded from the agent's collider transform and passed
        /// to the strategy on every layout.
        /// </summary>
        private Dictionary<Binding,AffineTransform> _agentOffsets = new Dictionary<Binding,AffineTransform>();
        private readonly List<LayoutStrategy> _modelChoices = new List<LayoutStrategy>();

        public Formation()
        {
            _onAgentRemoved = new UnitCallback( _OnAgentRemoved );
            _modelIndex = 0;
            _model = null;
        }

        public void AddRearrangedHandler( FormationHandler handler )
        {
            _onRearranged += handler;
        }

        public void RemoveRearrangedHandler( FormationHandler handler )
        {
            _onRearranged -= handler;
        }

        public void AddActivatedHandler( FormationHandler handler )
        {
            _onActivated += handler;
        }

        public void RemoveActivatedHandler( FormationHandler handler )
        {
            _onActivated -= handler;
        }

        public void AddDeactivatedHandler( FormationHandler handler )
        {
            _onDeactivated += handler;
        }

        public void RemoveDeactivatedHandler( FormationHandler handler )
        {
            _onDeactivated -= handler;
        }

        public LayoutStrategy GetArrangement()
        {
            return _model;
        }

        public void SetArrangement( LayoutStrategy arrangement )
        {
            // if we want to explicitly set a new model, first validate that the given
            // model is not the same as the current model. if it is, just exit the method
            // that way we only act on setting of a model that is actually a change.
            if ( _model == arrangement )
                return;

            // FindIndex matches with Equals, so an equal but distinct registered strategy still
            // yields its index.
            _modelIndex = _modelChoices.FindIndex( t => t.Equals( arrangement ) );
            _model = arrangement;
            UpdateOffsets();
        }

        public int GetArrangementIndex()
        {
            return _modelIndex;
        }

        public void SetArrangementIndex( int index )
        {
            // Re-selecting the current index causes no relayout and no rearranged event.
            if ( _modelIndex == index ) return;
            _modelIndex = index;
            Guard.Require( _modelIndex < _modelChoices.Count );
            _model = _modelChoices[ _modelIndex ];
            UpdateOffsets();
        }

        public int GetArrangementCount()
        {
            return _modelChoices.Count;
        }

        public AffineTransform GetLeader()
        {
            return _leader;
        }

        public void SetLeader( AffineTransform leader )
        {
            _leader = leader;
            UpdateOffsets();
        }

        public void FaceTowards( Vector2 newPoint )
        {
            // we want to calculate the rotation to arbitrarily point the formation using
            // a standard rotation matrix. if we let b = heading - currentpos 
            // then normalize b, then construct a rotation matrix:
            //          |cos    -sin|
            //      R = |            |
            //          |sin     cos|
            // we will rotate the center pos to point in the direction of heading
            var newHeading = newPoint - _leader.GetTranslation();
            // Normalizing a zero-length heading would divide by zero, so a target at the leader's
            // own position leaves the facing unchanged.
            if ( newHeading == Vector2.Zero )
                return;
            newHeading.Normalize();
            // The unit heading fills the rotation block; for example, a target straight along +Y
            // gives (0,1), so M11=0, M12=1, M21=-1, M22=0.
            _leader.M11 = newHeading.X;
            _leader.M12 = newHeading.Y;
            _leader.M21 = -newHeading.Y;
            _leader.M22 = newHeading.X;
            UpdateOffsets();
        }

        public int GetAgentCount()
        {
            return _agentOffsets.Count;
        }

        public IEnumerable<KeyValuePair<Binding,AffineTransform>> GetAgentOffsets()
        {
            // Returns the dictionary itself, not a copy, so callers see later layouts and
            // removals.
            return _agentOffsets;
        }

        public IEnumerable<Binding> GetAgents()
        {
            return _agentOffsets.Keys;
        }

        /// <summary>
        /// Like GetAgentOffset, the indexer throws KeyNotFoundException for an agent that is not in
        /// the formation.
        /// </summary>
        public AffineTransform GetOffset( Binding agent )
        {
            return _agentOffsets[ agent ];
        }

        public void AddArrangement( LayoutStrategy arrangement )
        {
            _modelChoices.Add( arrangement );
            // The first strategy registered becomes current, which also sets the index to 0 and
            // runs a layout.
            if ( _model == null )
                SetArrangement( arrangement );
        }

        public void Disband()
        {
            // Disbanding is the same as deactivating: it unsubscribes and drops every agent.
            Deactivate();
        }

        public bool IsActive()
        {
            return _active;
        }

        public void ReplaceAgents( IEnumerable<Binding> agents, AffineTransform leader )
        {
            // The leader is set without a layout here because AddAgents ends with one for the new
            // agent set.
            _leader = leader;
            _agentOffsets.Clear();
            AddAgents( agents );
        }

        public void Deactivate()
        {
            // The guard keeps the unsubscribe and the deactivated event to a single call per
            // activation.
            if ( _active )
            {
                GlobalEvents.RemoveDisposed( _onAgentRemoved );
                GlobalEvents.RemoveReleasing( _onAgentRemoved );
                _active = false;
                if ( _onDeactivated != null )
                    _onDeactivated( this );
            }
            // The group is emptied even if the formation was never active, without a relayout or
            // rearranged event.
            _agentOffsets.Clear();
        }

        private void _Activate()
        {
            // Skipping when already active prevents a second subscription of the same callback to
            // each global event.
            if ( !_active )
            {
                GlobalEvents.AddReleasing( _onAgentRemoved );
                GlobalEvents.AddDisposed( _onAgentRemoved );
                _active = true;
                if ( _onActivated != null )
                    _onActivated( this );
            }
        }

        private void _OnAgentRemoved( Binding agent )
        {
            // Notices for agents outside this formation are ignored and cause no relayout.
            if ( _agentOffsets.ContainsKey( agent ) )
            {
                _agentOffsets.Remove( agent );
                UpdateOffsets();
            }
        }

        public void AddAgents( IEnumerable<Binding> agents )
        {
            foreach ( var agent in agents )
            {
                // Inactive agents are skipped; the indexer assignment overwrites a repeated agent
                // instead of throwing.
                if ( agent.IsActive() )
                    _agentOffsets[ agent ] = agent.Collider.Transform;
            }
            // The count includes agents added earlier, so any non-empty group activates, even when
            // this call adds none.
            if ( _agentOffsets.Count > 0 )
                _Activate();
            UpdateOffsets();
        }

        public AffineTransform GetAgentOffset( Binding agent )
        {
            return _agentOffsets[ agent ];
        }

        private void UpdateOffsets()
        {
            // Until a strategy exists, nothing is laid out and no rearranged event is raised.
            if ( _model == null )
                return;
            // The strategy gets the whole dictionary; rearranged handlers run only after it
            // returns.
            _model.Layout( _leader,_agentOffsets );
            if ( _onRearranged != null )
                _onRearranged( this );
        }
    }


    /// <summary>
    /// Carries a mission's title, description and difficulty; ToString shows only the title.
    /// </summary>
    public sealed class MissionAttribute : Attribute
    {
        public readonly string Title;
        public readonly string Description;
        public readonly Difficulty MissionType;

        public MissionAttribute( string title, string description, Difficulty missionType )
        {
            Title = title;
            Description = description;
            MissionType = missionType;
        }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// Pairs a display name with a Type; ToString returns the name.
    /// </summary>
    public sealed class NamedType
    {
        public readonly string Name;
        public readonly Type Type;

        public NamedType( string name, Type type )
        {
            Name = name;
            Type = type;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class TimedObject
    {
        private TickInterval _duration;

        public string[] tags;

        protected TimedObject( long ticks )
        {
            // The duration is built from the raw tick count given to the constructor.
            _duration = new TickInterval( ticks );
        }

        public TickInterval GetDuration()
        {
            return _duration;
        }
    }
}
