/*
 * A particle record. FromPositions builds one particle per position with a shared size and leaves
 * Color at its zero default.
 */
using Microsoft.Xna.Framework;
namespace Geometry {
	public struct ParticleData {
		public float Size;
		public Vector3 Position;
		public Vector3 Color;
		public static ParticleData[] FromPositions(Vector3[] positions,float size){
			ParticleData[] particles=new ParticleData[positions.Length];
			for(int i=0;i<positions.Length;i++){
				particles [i].Size=size;
				particles [i].Position=positions [i];
			}
			return particles;
		}
	}
}
