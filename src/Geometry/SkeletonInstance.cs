/*
 * Holds per-instance pose state over a shared SkeletonResource. The provided bone matrices and the
 * visibility flags start as the resource's BindPoses and BoneEnabled arrays, and each is copied
 * only when SetBoneTransform or SetBoneEnabled first changes it. UpdateBounds computes world bone
 * matrices from a root transform and merges each attached model's sphere into Bounds. Render and
 * GetLocatorTransform read those computed matrices, so UpdateBounds must run before them.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Daldevio.Engine.Resources;
using Daldevio.Engine.Visuals3D;

namespace Geometry
{
	/// <summary>
	/// Provides the bone transforms for a SngnedAnimation Instance.
	/// </summary>
	public sealed class SkeletonInstance : IPositionable
	{
		[ContentSerializer]
		internal SkeletonResource Resource;


		Matrix[] calculatedBoneMatrices;

		Matrix[] providedBoneMatrices;

		bool[] boneVisibility;


		public BoundingSphere Bounds;


		public SkeletonInstance(SkeletonResource resource)
		{
			Resource = resource;

			// Each instance owns its own computed matrices, one per bone.
			calculatedBoneMatrices = new Matrix[resource.BoneCount];

			// This shares the resource's array, and SetBoneTransform copies it before the first
			// write.
			providedBoneMatrices = resource.Skeleton.BindPoses;

			// A null value means every bone is visible: RenderInstances then draws all assets, and
			// SetBoneEnabled treats it as all true.
			boneVisibility = resource.Skeleton.BoneEnabled;
		}

		/// <summary>
		/// Calculates the bone matrices from the bone transforms stored in providedBoneMatrices.
		/// A bone matrix recursively sums all the transforms from its parent bone's transform in up the hierarchy to the root
		/// </summary>
		public void UpdateBounds(ref Matrix rootTransform)
		{
			Resource.ComputeBoneMatrices(providedBoneMatrices, calculatedBoneMatrices, ref rootTransform);
			
			// bounding sphere
			bool hasBounds = false;
			// Only assets with a model index of 0 or more contribute. If none do, Bounds keeps its
			// previous value.
			for (int i = 0; i < Resource.BoneAssets.Length; ++i)
			{
				int assetIndex = Resource.BoneAssets[i].ModelIndex;
				if (assetIndex >= 0)
				{
					InstancedModel instancedModel = Resource.Models[assetIndex];

					// center bounding sphere
					
					Vector3 localCenter;
					Vector3.Transform(ref instancedModel.Bounds.Center, ref calculatedBoneMatrices[Resource.BoneAssets[i].BoneIndex], out localCenter);

					// radius bounding sphere
					float radiusMax = instancedModel.Bounds.Radius;
					Vector3 localRadius = new Vector3(radiusMax, radiusMax, radiusMax);

					Vector3 worldRadius;
					// The radius vector (r, r, r) is transformed as a normal, which ignores
					// translation. With unit scale and no rotation its length is r times the
					// square root of 3, so r = 2 gives about 3.46.
					Vector3.TransformNormal(ref localRadius, ref calculatedBoneMatrices[Resource.BoneAssets[i].BoneIndex], out worldRadius);

					// bounding sphere
					if (!hasBounds)
					{
						// The first contributing sphere seeds Bounds, and later ones are merged
						// into it.
						Bounds = new BoundingSphere(localCenter, worldRadius.Length());
						hasBounds = true;
					}
					else
						Bounds = BoundingSphere.CreateMerged(Bounds,
							new BoundingSphere(localCenter, worldRadius.Length()));
				}
			}
		}

		public void ApplyTransform(GraphicsHost host, ref Matrix rootTransform)
		{
			throw new ApplicationException();
		}
		
		public void Render(GraphicsHost host)
		{
			Resource.RenderInstances(host, boneVisibility, calculatedBoneMatrices);
		}
		
		public BoundedNode CreateNode(ref Matrix rootTransform)
		{
			// A fresh instance on the same resource is created, so the node starts from the bind
			// poses rather than this instance's pose.
			return new ObservableBounds(new SkeletonInstance(Resource), ref rootTransform, true);
		}
		
		public void LoadContent(GraphicsDevice graphicsDevice)
		{
			throw new ApplicationException();
		}
		
		internal void SetBoneTransform(int index, ref Matrix matrix)
		{
			// Copy on Write
			if (providedBoneMatrices == Resource.Skeleton.BindPoses)
			{
				// The copy is taken so that writes never reach the BindPoses array shared by every
				// instance of the resource.
				providedBoneMatrices = new Matrix[Resource.Skeleton.BindPoses.Length];
				for (int i = 0; i < providedBoneMatrices.Length; ++i)
					providedBoneMatrices[i] = Resource.Skeleton.BindPoses[i];
			}

			providedBoneMatrices[index] = matrix;
		}


		internal void SetBoneEnabled(int index, bool visibility)
		{
			// Copy on Write
			if (boneVisibility == Resource.Skeleton.BoneEnabled)
			{
				// A null shared array means all bones are enabled. Enabling is then a no-op, while
				// disabling allocates an all-true array sized to the bone count.
				if (boneVisibility == null)
				{
					if (visibility)
						return;
					else
					{
						boneVisibility = new bool[Resource.Skeleton.Bones.Length];
						for (int i = 0; i < boneVisibility.Length; ++i)
							boneVisibility[i] = true;
					}
				}
				else
				{
					// No copy is made when the shared flag already has the requested value.
					if (Resource.Skeleton.BoneEnabled[index] == visibility)
						return;
					else
					{
						boneVisibility = new bool[Resource.Skeleton.BoneEnabled.Length];
						for (int i = 0; i < boneVisibility.Length; ++i)
							boneVisibility[i] = Resource.Skeleton.BoneEnabled[i];
					}
				}
			}

			boneVisibility[index] = visibility;
		}


		// joint animation helper
		
		internal void ApplyBoolChannel(BoolChannelResource channel, float time)
		{
			// Time is truncated and wrapped by the key count. For example, a time of 7.9 with 3
			// keys gives 7 % 3 = 1.
			int index = ((int)time) % channel.KeyList.Length;
			this.SetBoneEnabled(channel.BoneIndex, channel.KeyList[index]);
		}
		

		// locator helper
		public void GetLocatorTransform(ref Locator locator, out Matrix locatorMatrix)
		{
			// The locator's local transform is applied in the computed frame of the bone that
			// locator.Id indexes.
			Matrix.Multiply(ref locator.Transform, ref calculatedBoneMatrices[locator.Id], out locatorMatrix);
		}
	}
}
