/*
 * Treats an array of particles as one rigid body: UpdateMassProperties derives mass, center of
 * mass and moment of inertia from particle Size and Position. ApplyForce and ApplyForceAt turn a
 * force into a change of the Pose's velocity and, for an off-center point, its rotation axis and
 * angle. Each force method has a form that returns a new Pose and a form that updates the stored
 * one.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class Rope
    {
        private Pose pose;
        private Vector3 centerOfMass;
        private float momentOfInertia;
        private float mass;
        private ParticleData[] particles;
        private float friction = 0.9f;
        private float damping = 0.99f;

        public Rope(ParticleData[] particles)
        {
            pose.Transform = Matrix.Identity;
            this.particles = particles;
            UpdateMassProperties();
        }
        public Rope(Vector3[] points, float r)
        {
            pose.Transform = Matrix.Identity;
            particles = ParticleData.FromPositions(points, r);
            UpdateMassProperties();
        }

        public Pose Pose
        {
            get { return pose; }
            set { pose = value; }
        }
        public Matrix Transform
        {
            get { return pose.Transform; }
            set { pose.Transform = value; }
        }
        public float Mass
        {
            get { return mass; }
        }

        /// <summary>
        /// Mass, center and inertia are cached, so this must run again after particles move or
        /// change Size.
        /// </summary>
        public void UpdateMassProperties()
        {
            centerOfMass = Vector3.Zero;
            mass = 0;

            for (int i = 0; i < particles.Length; i++)
            {
                mass += particles[i].Size;
                centerOfMass += particles[i].Position * particles[i].Size;
            }

            // Weighted mean: sizes 1 and 3 at x=0 and x=4 give mass 4 and center x=3.
            centerOfMass /= mass;

            for (int i = 0; i < particles.Length; i++)
            {
                // Color is reused to hold each particle's offset from the center of mass, which
                // the inertia loop below reads.
                particles[i].Color = 
                    particles[i].Position - centerOfMass;
            }

            momentOfInertia = 0;
            for (int i = 0; i < particles.Length; i++)
            {
                Vector3 origin = Vector3.Zero;
                // Inertia sums Size times squared offset; in the example above the offsets are -3
                // and 1, giving 1*9 + 3*1 = 12.
                momentOfInertia += VectorHelper.DistanceSquared(ref particles[i].Color, ref origin) * particles[i].Size;
            }
        }
        public void ApplyForce(Vector3 force)
        {
            pose = ApplyForce(force, pose);
        }
        public Pose ApplyForce(Vector3 force, Pose current)
        {
            if (VectorHelper.IsZero(ref force))
            {
                return current;
            }
            Pose updated = current;
            float length = force.Length();
            force.Normalize();

            // Normalizing and then scaling by length over mass gives the same vector as force /
            // mass.
            force *= length / mass;

            updated.Velocity = updated.Velocity + force;
            return updated;
        }
        public void ApplyForceAt(Vector3 force, Vector3 point)
        {
            pose = ApplyForceAt(force, point, pose);
        }
        public Pose ApplyForceAt(Vector3 force, Vector3 point, Pose current)
        {
            if (VectorHelper.IsZero(ref force))
            {
                return current;
            }
            Pose updated = current;
            // Lever arm from the center of mass; the cross product r × force gives the rotation
            // axis.
            Vector3 r = point - centerOfMass;

            Vector3 torque;
            Vector3.Cross(ref r, ref force, out torque);

            float torqueLengthSquared = torque.LengthSquared();
            if (torqueLengthSquared != 0.0f)
            {
                // Torque divided by inertia is used directly as the rotation angle, passed through
                // AngleMath2.ToDegrees before building the quaternion.
                Vector3 realAngularAcceleration = Vector3.Multiply(torque, 1 / momentOfInertia);                               
                float angle = realAngularAcceleration.Length();

                Quaternion quaternionRotation = AxisAngleConverter.FromAxisAngle(Vector3.Normalize(torque), AngleMath2.ToDegrees(angle));
                    
                // A zero stored angle means no rotation yet, so the new rotation is taken alone;
                // otherwise it is multiplied onto the current rotation.
                if (updated.RotationAngle != 0)
                {
                    Quaternion currentRotation = Quaternion.CreateFromAxisAngle(updated.RotationAxis, updated.RotationAngle);
                    Quaternion combined = Quaternion.Multiply(currentRotation, quaternionRotation);
                    AxisAngleConverter.ToAxisAngle(ref combined, out updated.RotationAxis, out updated.RotationAngle);
                }
                else
                {
                    AxisAngleConverter.ToAxisAngle(ref quaternionRotation, out updated.RotationAxis, out updated.RotationAngle);
                }
            }
                       
            float aMag = force.Length();
            
            if (aMag > 0.0f)
            {
                r.Normalize();
                force.Normalize();
                float dp;
                Vector3.Dot(ref r, ref force, out dp);
                {
                    // Only the force component along the lever arm moves the body: magnitude times
                    // cosine, so a force of 10 at 60 degrees to r gives 5.
                    aMag = aMag * dp; // cosine of the angle between
                }

                // The velocity change points along the lever arm, scaled by that component over
                // mass, then rotated by the pose transform without translation.
                r *= aMag / mass;
                
                Vector3 result;
                Vector3.TransformNormal(ref r, ref current.Transform, out result);
                updated.Velocity = updated.Velocity + result;
            }
            return updated;
        }
        public Vector3 Momentum
        {
            get
            {
                Vector3 momentum = pose.Velocity;
                momentum *= mass; 
                return momentum;
            }
            set
            {
                // The setter stores momentum divided by mass as velocity, the inverse of the
                // getter.
                value *= 1 / mass;

                pose.Velocity = value;
            }
        }
        public float AngularMomentum
        {
            get
            {
                // Angular momentum is the stored rotation angle times inertia, and the setter
                // divides it back out.
                return pose.RotationAngle * momentOfInertia;
            }
            set
            {
                pose.RotationAngle = value / momentOfInertia;
            }
        }

        public void Damp()
        {
            pose.Damp(damping, friction);
        }
        public void Integrate() { pose.Integrate(); }
    }
}
