using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// Where a rigid body is and how it moves: its transform, its linear velocity per step,
    /// and its spin per step (radians about an axis in the body's frame).
    /// </summary>
    public struct Pose
    {
        public Matrix Transform;
        public Vector3 Velocity;
        public Vector3 RotationAxis;
        public float RotationAngle;

        public void Damp(float damping, float friction)
        {
            // Scales once per call: a damping of 0.9 over two steps leaves 0.81 of the velocity.
            Velocity *= damping;
            RotationAngle *= friction;
        }

        public void Integrate()
        {
            // Normalizing a zero axis would give NaN, so a zero axis or angle skips the rotation.
            if (RotationAngle != 0 && RotationAxis != Vector3.Zero)
            {
                // The rotation is multiplied in first, so it turns the body about its own frame
                // rather than the world's.
                Transform = Matrix.CreateFromAxisAngle(Vector3.Normalize(RotationAxis), RotationAngle) * Transform;
            }
            Transform.Translation += Velocity;
        }
    }
}
