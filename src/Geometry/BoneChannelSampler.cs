/*
 * Evaluates one animation channel for a bone at a given time and leaves the result in
 * ResultMatrix. Rotation is multiplied onto the original matrix, translation then overwrites the
 * translation row, and scaling is multiplied in front last.
 */
using Microsoft.Xna.Framework;
using Daldevio.Engine.Resources;

namespace Geometry
{
	//used to time animation channels
	public sealed class BoneChannelSampler
	{
		/// <summary>
		/// Final combined matrix
		/// </summary>
		public Matrix ResultMatrix;
		
		/// <summary>
		/// last time code
		/// </summary>
		public float lastTime = float.NaN;
		
		public BoneChannelSampler()
		{
		}

		public void Sample( BoneChannelResource channel, ref Matrix originalMatrix, float time )
		{
			// A repeated time keeps the previous ResultMatrix, even for another channel; NaN never
			// compares equal, so the first call always samples.
			if ( lastTime == time )
			{
				return;
			}
			lastTime = time;
			
			if ( channel.Rotation != null )
			{
				// The cast binds before %, so time 7.8 with 5 keys gives frame 7 % 5 = 2.
				int frame = (int)time%channel.Rotation.Length; 
				Matrix rotation;
				Matrix.CreateFromQuaternion( ref channel.Rotation[frame], out rotation );
				Matrix.Multiply( ref originalMatrix, ref rotation, out ResultMatrix );
			}
			else
			{
				ResultMatrix = originalMatrix;
			}

			//is there an offset present?
			if ( channel.Translation != null )
			{
				int frame = (int)time%channel.Translation.Length; 
				ResultMatrix.Translation = channel.Translation[frame];
			}
			
			if ( channel.Scaling != null )
			{
				int frame = (int)time%channel.Scaling.Length; 
				Matrix scale;
				Matrix temp = ResultMatrix;
				Matrix.CreateScale(ref channel.Scaling[frame],out scale );
				Matrix.Multiply(ref scale,ref temp,out ResultMatrix );
			}
		}
	}
}
