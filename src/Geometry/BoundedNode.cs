/*
 * Abstract base for scene nodes that hold a bounding sphere, a transform, an active flag and a
 * parent positionable. Subclasses implement Update and refresh their state through SetTransform
 * and SetBounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
	public abstract class BoundedNode
	{
		public const float MinTolerance = 0f;

		public const float Tolerance = 0.1f;

		protected BoundingSphere bounds;

		protected Matrix transform;

		bool isActive;

		public bool Visible;

		IPositionable parent;

		public abstract void Update(ref Matrix rootTransform);

		protected BoundedNode(IPositionable parent, ref Matrix transform, bool isActive)
		{
			this.parent = parent;
			this.transform = transform;
			this.isActive = isActive;
		}

		public BoundingSphere Bounds { get { return bounds; } }

		public void MultiplyTransform(ref Matrix matrix, out Matrix result)
		{
			// The given matrix is applied first and the node's stored transform second, following
			// XNA's row-vector order.
			Matrix.Multiply(ref matrix, ref transform, out result);
		}

		protected void SetTransform(ref Matrix matrix)
		{
			// The stored transform is kept when MatrixUtil.AlmostEquals reports the new matrix as
			// matching it within Tolerance.
			if (MatrixUtil.AlmostEquals(ref matrix, ref transform, 0f, Tolerance))
				return;

			transform = matrix;
		}

		public bool IsActive { get { return isActive; } }

		protected void SetBounds(Matrix matrix, float radius)
		{
			// The center is the matrix's translation row (M41 to M43). The radius is the length of
			// the vector that MatrixHelper.TransformAlongZ derives from the matrix and radius.
			bounds.Center = new Vector3(matrix.M41, matrix.M42, matrix.M43);

			Vector3 axis;
			MatrixHelper.TransformAlongZ(matrix, radius, out axis);
			bounds.Radius = axis.Length();
		}

		public virtual float GetScale() { return 0f; }

		public IPositionable Parent { get { return parent; } }

		public Model GetModel { get { return null; } }

		public virtual void Render(GraphicsHost host)
		{
		}
	}
}
