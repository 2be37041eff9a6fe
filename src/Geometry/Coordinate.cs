/*
 * A mutable 2D float point with an enabled flag. Both equality paths compare only X and Y, so
 * coordinates that differ only in Enabled are equal.
 */
namespace Geometry {
	public struct Coordinate {
		private float x;
		private float y;
		private bool enabled;
		/// <summary>
		/// Returns false for null and for a boxed value of any other type.
		/// </summary>
		public override bool Equals(object obj){
			if(obj==null||obj.GetType()!=typeof (Coordinate)){
				return false;
			}
			Coordinate other=(Coordinate)obj;
			if(this.x==other.x){
				return this.y==other.y;
			}
			return false;
		}
		public static bool operator ==(Coordinate a,Coordinate b){
			if(a.x==b.x){
				return a.y==b.y;
			}
			return false;
		}
		public static bool operator !=(Coordinate a,Coordinate b){
			return a.x!=b.x || a.y!=b.y;
		}
		public float X{
			get{
				return this.x;
			}
			set{
				this.x=value;
			}
		}
		public float Y{
			get{
				return this.y;
			}
			set{
				this.y=value;
			}
		}
		/// <summary>
		/// Adds the two components, so (2,3) gives 5.
		/// </summary>
		public float Sum{
			get{
				return this.x+this.y;
			}
		}
		public bool Enabled{
			get{
				return this.enabled;
			}
			set{
				this.enabled=value;
			}
		}
	}
}
