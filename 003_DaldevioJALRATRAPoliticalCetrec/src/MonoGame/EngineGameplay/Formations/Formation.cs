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
        public delegate void FormationHandler( Formation formation );

        private UnitCallback _onAgentRemoved;
        private AffineTransform _centerSquare;

        private event FormationHandler _onRearranged;

        private event FormationHandler _onActivated;

        private event FormationHandler _onDeactivated;


        private LayoutStrategy _model;
        private int _modelIndex;
        private bool _resolving;
        private Dictionary<Binding,AffineTransform> _squareOffsets = new Dictionary<Binding,AffineTransform>();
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
            var validate = new { model = arrangement };
            if ( _model == validate.model )
                return;

            _modelIndex = _modelChoices.FindIndex( t => t.Equals( validate.model ) );
            _model = validate.model;
            UpdateOffsets();
        }

        public int GetArrangementIndex()
        {
            return _modelIndex;
        }

        public void SetArrangementIndex( int index )
        {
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
            return _centerSquare;
        }

        public void SetLeader( AffineTransform leader )
        {
            _centerSquare = leader;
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
            var newHeading = newPoint - _centerSquare.GetTranslation();
            if ( newHeading == Vector2.Zero )
                return;
            newHeading.Normalize();
            _centerSquare.M11 = newHeading.X;
            _centerSquare.M12 = newHeading.Y;
            _centerSquare.M21 = -newHeading.Y;
            _centerSquare.M22 = newHeading.X;
            UpdateOffsets();
        }

        public int GetAgentCount()
        {
            return _squareOffsets.Count;
        }

        public IEnumerable<KeyValuePair<Binding,AffineTransform>> GetAgentOffsets()
        {
            return _squareOffsets;
        }

        public IEnumerable<Binding> GetAgents()
        {
            return _squareOffsets.Keys;
        }

        public AffineTransform GetOffset( Binding agent )
        {
            return _squareOffsets[ agent ];
        }

        public void AddArrangement( LayoutStrategy arrangement )
        {
            _modelChoices.Add( arrangement );
            if ( _model == null )
                SetArrangement( arrangement );
            return;
        }

        public void Disband()
        {
            Deactivate();
        }

        public bool IsActive()
        {
            return _resolving;
        }

        public void ReplaceAgents( IEnumerable<Binding> agents, AffineTransform leader )
        {
            _centerSquare = leader;
            _squareOffsets.Clear();
            AddAgents( agents );
        }

        public void Deactivate()
        {
            if ( _resolving )
            {
                GlobalEvents.RemoveDisposed( _onAgentRemoved );
                GlobalEvents.RemoveResized( _onAgentRemoved );
                _resolving = false;
                if ( _onDeactivated != null )
                    _onDeactivated( this );
            }
            _squareOffsets.Clear();
            return;
        }

        private void _Activate()
        {
            if ( !_resolving )
            {
                GlobalEvents.AddResized( _onAgentRemoved );
                GlobalEvents.AddDisposed( _onAgentRemoved );
                _resolving = true;
                if ( _onActivated != null )
                    _onActivated( this );
            }
        }

        private void _OnAgentRemoved( Binding agent )
        {
            if ( _squareOffsets.ContainsKey( agent ) )
            {
                _squareOffsets.Remove( agent );
                UpdateOffsets();
            }
        }

        public void AddAgents( IEnumerable<Binding> agents )
        {
            Binding agent;
            foreach ( var item in agents )
            {
                agent = item;
                if ( agent.IsActive() )
                    _squareOffsets[ agent ] = ((Entity)agent.AsAttachable).Transform;
            }
            if ( _squareOffsets.Count > 0 )
                _Activate();
            UpdateOffsets();
        }

        public AffineTransform GetAgentOffset( Binding agent )
        {
            return _squareOffsets[ agent ];
        }

        private void UpdateOffsets()
        {
            if ( _model == null )
                return;
            _model.Layout( _centerSquare,_squareOffsets );
            if ( _onRearranged != null )
                _onRearranged( this );
        }
    }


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
            _duration = new TickInterval( ticks );
        }

        public TickInterval GetDuration()
        {
            return _duration;
        }
    }
}
