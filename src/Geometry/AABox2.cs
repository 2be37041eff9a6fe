/*
 * Axis-aligned 2D box stored as center and half-size, with Top as the smaller y, plus a holder for
 * a shared default box. Edge getters come from Center and Extents, and the containment and overlap
 * tests compare those edges. The edge setters keep the opposite edge, which is what lets
 * ClampPoint grow a box toward a point. FromMinMax builds boxes from corner pairs, including the
 * pieces returned by the split methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Geometry
{
	/// <summary>
	///	AABoxを基準としたシンプルな当たり判定 
	/// </summary>
	public sealed class Box2Defaults
	{
		static AABox2 defaultBox;
		
		Box2Defaults() {
			defaultBox.Extents = new Vector2( 0.5f, 0.5f );
		}

		/// <summary>
		/// Creating this instance during static initialization runs the private constructor, which
		/// gives Default extents of 0.5, a 1 by 1 box at the origin; without it the extents stay
		/// zero.
		/// </summary>
		static Box2Defaults instance =
			new Box2Defaults();

		/// <summary>
		/// AABox2 is a struct, so callers get a copy and can't change the shared default.
		/// </summary>
		public static AABox2 Default {
			get { return defaultBox; }
		}
	}


	public struct AABox2
	{
		// ボックスの重心
		public		Vector2		Center;
		/// ボックスの半径
		public		Vector2		Extents;
		
		public		AABox2( float x, float y )
		{
			Center = new Vector2( x, y );
			Extents = new Vector2( 0, 0 );
		}
		
		/// <summary>
		/// Extents are half-sizes: AABox2(0, 0, 2) spans -2..2 on each axis and is 4 wide.
		/// </summary>
		public		AABox2( float x, float y, float s )
		{
			Center = new Vector2( x, y );
			Extents = new Vector2( s, s );
		}
		
		public		AABox2( float x, float y, float sx, float sy )
		{
			Center = new Vector2( x, y );
			Extents = new Vector2( sx, sy );
		}
		
		public		AABox2( Vector2 xy )
		{
			Center = xy;
			Extents = new Vector2( 0, 0 );
		}
		
		public		AABox2( BoundingCircle circle )
		{
			Center = circle.center;
			Extents = new Vector2( circle.radius, circle.radius );
		}

		public override string ToString()
		{
			return "AABox2 { Center=" + Center.X + "," + Center.Y
				+ " Extents=" + Extents.X + "," + Extents.Y
				+ "}";
		}

		/// <summary>
		/// Setting Width or Height keeps Center fixed and resizes both sides equally.
		/// </summary>
		public		float	Width {
			get { return Extents.X*2; }
			set { Extents.X= value/2; }
		}
		public		float	Height {
			get { return Extents.Y*2; }
			set { Extents.Y= value/2; }
		}

		public		float	Left {
			get { return Center.X-Extents.X; }
			// Keeps the current left edge and makes value the right edge: for box -1..1, Left = 3
			// gives hw 2, Center 1, Extents 2, so -1..3. Extents stay non-negative only if value
			// is at or past the current left.
			set
			{
				var min= Left;
				var hw= ( value-min )/2;
				Center.X= value-hw;
				Extents.X= hw;
			}
		}
		public		float	Right {
			get { return Center.X+Extents.X; }
			// Keeps the current right edge and makes value the left edge: for box -1..1, Right =
			// -3 gives hw 2, Center -1, Extents 2, so -3..1.
			set
			{
				var max= Right;
				var hw= ( max-value )/2;
				Center.X= max-hw;
				Extents.X= hw;
			}
		}

		public		float	Top {
			get { return Center.Y-Extents.Y; }
			// Same as the Left setter on the y axis: the current top stays and value becomes the
			// bottom.
			set
			{
				var min= Top;
				var hw= ( value-min )/2;
				Center.Y= value-hw;
				Extents.Y= hw;
			}
		}
		public		float	Bottom {
			get { return Center.Y+Extents.Y; }
			set
			{
				var max= Bottom;
				var hw= ( max-value )/2;
				Center.Y= max-hw;
				Extents.Y= hw;
			}
		}
		
		public static AABox2 FromCenterAndUniformExtents( Vector2 center, float extent )
		{
			var ret = new AABox2();
			ret.Center = center;
			ret.Extents = new Vector2( extent, extent );
			return ret;
		}

		public static AABox2 FromCenterAndExtents( Vector2 center, Vector2 extents )
		{
			var ret = new AABox2();
			ret.Center = center;
			ret.Extents = extents;
			return ret;
		}
		
		/// <summary>
		/// The half-size is made absolute, so corners can come in any order: (4,1) and (0,3) give
		/// Center (2,2), Extents (2,1).
		/// </summary>
		public static AABox2 FromMinMax( Vector2 LT, Vector2 RB )
		{
			var size = RB - LT;
			var half = size*0.5f;
			
			var ret = new AABox2();
			
			ret.Extents = new Vector2( half.X < 0 ?-half.X :half.X
				,half.Y < 0 ?-half.Y :half.Y );
			ret.Center = new Vector2( (LT.X+RB.X)*0.5f,(LT.Y+RB.Y)*0.5f ); 
			return ret;
		}
		
		public		bool	Contains( AABox2 other )
		{
			return Left <= other.Left 
				&& Right >= other.Right
				&& Bottom >= other.Bottom
				&& Top <= other.Top;
		}

		public		bool	Contains( Vector2 point )
		{
			return Left <= point.X 
				&& Right >= point.X
				&& Bottom >= point.Y
				&& Top <= point.Y;
		}
		
		/// <summary>
		/// The circle must fit entirely: in a box spanning 0..10, a radius of 2 allows centers only
		/// in 2..8.
		/// </summary>
		public		bool	ContainsWithMargin( BoundingCircle circle )
		{
			return Left + circle.radius <= circle.center.X
				&& Right - circle.radius >= circle.center.X
				&& Bottom - circle.radius >= circle.center.Y
				&& Top + circle.radius <= circle.center.Y;
		}

		public		bool	ContainsCircle( float px, float py, float r )
		{
			return Left + r <= px
				&& Right - r >= px
				&& Bottom - r >= py
				&& Top + r <= py;
		}

		public		bool	Overlaps( ref AABox2 other )
		{
			// Strict comparisons, so boxes that only share an edge don't count as overlapping;
			// other is only read.
			if( Left < other.Right && Right > other.Left
			   && Top < other.Bottom && Bottom > other.Top
			   )
			{
				return true;
			}
			return false;
		}
		
		public		bool	OverlapsWithMargin( ref AABox2 other, double margin )
		{
			// Widens other by margin on every side before the strict test, comparing in double; a
			// negative margin shrinks it.
			if( Left < other.Right+margin && Right > other.Left-margin
				&& Top <  other.Bottom+margin && Bottom > other.Top-margin
				)
			{
				return true;
			}
			return false;
		}

		public		void	ResetExtents()
		{
			Extents.X = Extents.Y = 0;
		}
		
		public		bool	HasZeroExtents()
		{
			return Extents.X == 0 && Extents.Y == 0;
		}

		// ボックスを包含するようにサイズ変更します。
		public		void	ClampPoint( float x, float y )
		{
			// Uses the opposite setter so the far edge stays put: for box 0..10, x = -4 sets Right
			// and gives -4..10, and x = 12 sets Left and gives 0..12. A point already inside
			// changes nothing.
			if ( x<Left ) {
				Right = x;
			} else if ( x > Right ) {
				Left = x;
			}
			if ( y < Top ) {
				Bottom = y;
			} else if ( y > Bottom ) {
				Top = y;
			}
		}
		
		// Return A Box divide into four by given center.
		public		AABox2[] SplitIntoQuadrants( Vector2 center )
		{
			var min = Left;
			var max = Right;
			var bottom = Bottom;
			var top = Top;
			// Returns [0] left-top, [1] right-top, [2] left-bottom and [3] right-bottom, where top
			// means smaller y.
			var dst = new AABox2[ 4 ];
			dst[0] = AABox2.FromMinMax( new Vector2( min, center.Y ), new Vector2( center.X, top ) );
			dst[1] = AABox2.FromMinMax( new Vector2( center.X, center.Y ), new Vector2( max, top ) );
			dst[2] = AABox2.FromMinMax( new Vector2( min, bottom ), new Vector2( center.X, center.Y ) );
			dst[3] = AABox2.FromMinMax( new Vector2( center.X, bottom ), new Vector2( max, center.Y ) );
			
			return dst;
		}
		
		public		AABox2[] SplitVertically( float x )
		{
			var min = Left;
			var max = Right;
			var bottom = Bottom;
			var top = Top;
			var dst = new AABox2[ 2 ];
			dst[0] = AABox2.FromMinMax( new Vector2( min, bottom ), new Vector2( x, top ) );
			dst[1] = AABox2.FromMinMax( new Vector2( x, bottom ), new Vector2( max, top ) );
			return dst;
		}
		
		public		AABox2[] SplitHorizontally( float y )
		{
			var min = Left;
			var max = Right;
			var bottom = Bottom;
			var top = Top;
			var dst = new AABox2[ 2 ];
			// [0] runs from y to Top and [1] from Bottom to y.
			dst[0] = AABox2.FromMinMax( new Vector2( min, y ), new Vector2( max, top ) );
			dst[1] = AABox2.FromMinMax( new Vector2( min, bottom ), new Vector2( max, y ) );
			return dst;
		}
#region アクセサ
		public Vector2 BottomLeft
		{
			get { return new Vector2( Left, Bottom ); }
		}
		
		public Vector2 TopLeft
		{
			get { return new Vector2( Left, Top ); }
		}
		
		public Vector2	BottomRight
		{
			get { return new Vector2( Right, Bottom ); }
		}
		
		public Vector2	TopRight
		{
			get { return new Vector2( Right, Top ); }
		}
		
		/// <summary>
		/// The four segments from here trace bottom-left, bottom-right, top-right, top-left and
		/// back; each start plus delta lands on the next corner.
		/// </summary>
		public Segment BottomEdgeFromLeft
		{
			get { return Segment.FromStartDelta( new Vector2( Left, Bottom ), new Vector2( Extents.X*2, 0 ) ); }
		}
		
		public Segment RightEdgeFromBottom
		{
			get { return Segment.FromStartDelta( new Vector2( Right, Bottom ), new Vector2( 0, -Extents.Y*2 ) ); }
		}
		
		public Segment TopEdgeFromRight
		{
			get { return Segment.FromStartDelta( new Vector2( Right, Top ), new Vector2( -Extents.X*2, 0 ) ); }
		}
		
		public Segment LeftEdgeFromTop
		{
			get { return Segment.FromStartDelta( new Vector2( Left, Top ), new Vector2( 0, Extents.Y*2 ) ); }
		}
		
		/// <summary>
		/// These four trace the same outline the other way around, for example from bottom-right to
		/// bottom-left.
		/// </summary>
		public Segment BottomEdgeFromRight
		{
			get { return Segment.FromStartDelta( new Vector2( Right, Bottom ), new Vector2( -Extents.X*2, 0 ) ); }
		}
		
		public Segment RightEdgeFromTop
		{
			get { return Segment.FromStartDelta( new Vector2( Right, Top ), new Vector2( 0, Extents.Y*2 ) ); }
		}
		
		public Segment TopEdgeFromLeft
		{
			get { return Segment.FromStartDelta( new Vector2( Left, Top ), new Vector2( Extents.X*2, 0 ) ); }
		}
		
		public Segment LeftEdgeFromBottom
		{
			get { return Segment.FromStartDelta( new Vector2( Left, Bottom ), new Vector2( 0, -Extents.Y*2 ) ); }
		}
		
#endregion
		
		public static bool operator == ( AABox2 a ,  AABox2 b ) {
			// Exact float equality on both vectors, with no tolerance.
			return a.Center == b.Center && a.Extents == b.Extents;
		}

		public static bool operator != ( AABox2 a ,  AABox2 b ) {
			return a.Center != b.Center || a.Extents != b.Extents;
		}

	}
}
