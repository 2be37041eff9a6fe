using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Geometry;

namespace Daldevio.Engine.Resources
{
	public sealed class Skeleton
	{
		[ContentSerializer]
		public Bone[] Bones;
		
		public Matrix[] BindPoses;
		
		public Locator[] Locators;
		
		public bool[] BoneEnabled;

		[ContentSerializer]
		int rootBoneIndex;

		/// <summary>
		/// Instantiates a skeleton.
		/// </summary>
		public Skeleton()
		{
		}

		/// <summary>
		/// Each bone's matrix is its provided local matrix times the result already computed for
		/// the bone at Bone.Index. In XNA's row-vector order this applies the local matrix first.
		/// Bones[0] is the root and takes rootTransform. Any other bone must refer to an earlier
		/// slot, because later slots still hold stale values when they are read. Both arrays need
		/// at least Bones.Length entries.
		/// </summary>
		public void ComputeBoneMatrices(Matrix[] providedBoneMatrices, Matrix[] calculatedBoneMatrices, ref Matrix rootTransform)
		{
			/*
 * 				boneTransform[i] = bonelocalTransform[i] * (bonelocalTransform[parentIndex[i]] * (... (bonelocalTransform[0] * rootTransform)))
 * 				boneTransform[i] = bonelocalTransform[i] * boneTransform[parentIndex[i]]
 * 				boneTransform[i] = bonelocalTransform[i] * bonelocalTransform[parentIndex[i]] * ... * bonelocalTransform[0] * rootTransform;
 * 			*/

			// Update Root Bone
			Matrix.Multiply(ref providedBoneMatrices[0], ref rootTransform, out calculatedBoneMatrices[0]);

			// Update Other Bone
			for (int i = 1; i < Bones.Length; ++i)
			{
				Bone bone = Bones[i];
				
				// The slot read here must already have been written in this call.
				Matrix.Multiply(ref providedBoneMatrices[i], ref calculatedBoneMatrices[bone.Index], out calculatedBoneMatrices[i]);
			}
		}
	}


	/// <summary>
	/// Attaches a model to a bone of the skeleton
	/// </summary>
	internal sealed class BoneAsset
	{
		public int ModelIndex;

		/// <summary>
		/// Index to the bone to look up in the SkeletonAnimation's CurrentPose collection
		/// </summary>
		public int BoneIndex;
	}
	

	/// <summary>
	/// The low-level skinned animation model used by the content pipeline instead of the XNA standard Model
	/// </summary>
	public sealed class SkeletonResource : IBoundsSource
	{
		[ContentSerializer]
		public Skeleton Skeleton;

		[ContentSerializer]
		internal BoneAsset[] BoneAssets;
		
		[ContentSerializer]
		internal Visuals3D.InstancedModel[] Models;


		/// <summary>
		/// Gets the number of bones the skeleton has. 
		/// </summary>
		public int BoneCount{ get { return Skeleton.Bones.Length; } }
		

		public void ComputeBoneMatrices(Matrix[] providedBoneMatrices, Matrix[] calculatedBoneMatrices, ref Matrix rootTransform)
		{
			Skeleton.ComputeBoneMatrices(providedBoneMatrices, calculatedBoneMatrices, ref rootTransform);
		}


		// model draw calls

		public void RenderInstances(GraphicsHost host, bool[] visibility, Matrix[] calculatedBoneMatrices)
		{
			// Visibility is indexed by bone, not by asset, so hiding a bone hides every model
			// attached to it. A null array draws them all.
			if (visibility != null)
			{
				for (int i = 0; i < BoneAssets.Length; ++i)
				{
					if (visibility[BoneAssets[i].BoneIndex] == false)
						continue;

					int modelIndex = BoneAssets[i].ModelIndex;
					// A negative ModelIndex marks an asset with no model to draw.
					if (modelIndex >= 0)
						Models[modelIndex].AddInstance(host, ref calculatedBoneMatrices[BoneAssets[i].BoneIndex]);
				}
			}
			else
			{
				for (int i = 0; i < BoneAssets.Length; ++i)
				{
					int modelIndex = BoneAssets[i].ModelIndex;
					if (modelIndex >= 0)
						Models[modelIndex].AddInstance(host, ref calculatedBoneMatrices[BoneAssets[i].BoneIndex]);
				}
			}
		}


		/// <summary>
		/// Must run before RenderInstances, which draws through the buffers this creates.
		/// </summary>
		public void Initialize(GraphicsDevice graphicsDevice)
		{
			for (int i = 0; i < Models.Length; ++i)
				Models[i].Initialize(graphicsDevice);
		}


		public BoundedNode CreateBounds(ref Matrix rootTransform)
		{
			return new ObservableBounds(new SkeletonInstance(this), ref rootTransform, true);
		}

		/// <summary>
		/// Throws ArgumentException when no locator matches. The out value is set only on a match,
		/// and the first match wins.
		/// </summary>
		public void TryLocate(string name, out Locator locator)
		{
			for (int i = 0; i < Skeleton.Locators.Length; ++i)
			{
				if (Skeleton.Locators[i].Name.CompareTo(name) == 0)
				{
					locator = Skeleton.Locators[i];
					return;
				}
			}

			throw new ArgumentException("Locator '" + name + "' not found");
		}
	}
}
