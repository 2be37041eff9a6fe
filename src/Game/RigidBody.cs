using System;
using Geometry;
using Microsoft.Xna.Framework;

namespace Game
{
	/// <summary>A point on the ground plane (X, Y), with the size (Extent) and facing (DirX, DirY) of what stands there.</summary>
	public struct IVector2Source
	{
		public float X;
		public float Y;
		public Vector2 Extent;
		public float DirX;
		public float DirY;

		/// <summary>
		/// Facing starts along +X (1, 0) with no extent, which matches an identity frame.
		/// </summary>
		public IVector2Source(float x, float y)
		{
			X = x;
			Y = y;
			Extent = Vector2.Zero;
			DirX = 1f;
			DirY = 0f;
		}

		public Vector2 Center
		{
			get { return new Vector2(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public Vector2 GetPosition()
		{
			return new Vector2(X, Y);
		}
	}

	/// <summary>The state of a 2D rigid body: its slot (position, size, facing), motion and world frame.</summary>
	public struct Body
	{
		public IVector2Source Slot;
		public Vector2 Velocity;
		public float Angle;
		public float AngularVelocity;
		/// <summary>The body on the XZ plane of the scene: facing in (M11, M13), position in (M41, M43).</summary>
		public Matrix Frame;

		/// <summary>
		/// Frame starts as identity, so its facing (M11, M13) = (1, 0) agrees with the slot's
		/// default facing. Only the position is written into it.
		/// </summary>
		public Body(Vector2 position, Vector2 size)
		{
			Slot = new IVector2Source(position.X, position.Y);
			Slot.Extent = size;
			Velocity = Vector2.Zero;
			Angle = 0f;
			AngularVelocity = 0f;
			Frame = Matrix.Identity;
			Frame.M41 = position.X;
			Frame.M43 = position.Y;
		}

		public IVector2Source GetSlot()
		{
			return Slot;
		}

		public Vector2 GetPosition()
		{
			return Slot.Center;
		}

		public Vector2 GetFacing()
		{
			return new Vector2(Slot.DirX, Slot.DirY);
		}
	}

	/// <summary>What a body is made of: its mass and the power of its engine.</summary>
	public struct Sprite
	{
		public float Mass;
		public float Power;

		public Sprite(float mass, float power)
		{
			Mass = mass;
			Power = power;
		}
	}

	/// <summary>The collision shape of a body: a circle.</summary>
	public sealed class DefaultFilter
	{
		public float Radius;

		public DefaultFilter()
		{
		}
	}

	/// <summary>
	/// A 2D rigid body that is a collision entity. Forces (in the body's own frame: X forward), torques and impulses
	/// add up between steps; each <see cref="Step"/> integrates them into velocity and position, damps the motion
	/// and lays the body on its frame.
	/// </summary>
	public abstract class IRenderer : Entity
	{
		/// <summary>Below this speed a body is at rest.</summary>
		public const float RestSpeed = 1e-4f;

		/// <summary>
		/// This is a struct, so GetBody returns a copy. Changes to that copy reach the body only
		/// through SetBody.
		/// </summary>
		protected Body bodyState;
		private DefaultFilter physicsBody = new DefaultFilter();
		private readonly float mass;
		private readonly float power;
		private Vector2 force;
		private Vector2 impulse;
		private float torque;
		private PhysicalCallback triggers;

		/// <summary>Factor kept of the angular velocity each step.</summary>
		public float AngularDamping = 1f;
		/// <summary>Factor kept of the velocity each step.</summary>
		public float VelocityDamping = 1f;

		protected IRenderer(Sprite sprite)
		{
			mass = sprite.Mass;
			power = sprite.Power;
			bodyState = new Body(Vector2.Zero, Vector2.Zero);
		}

		/// <summary>Handlers told when the body is moved from outside its step.</summary>
		public void AddTriggerHandler(PhysicalCallback handler)
		{
			triggers += handler;
		}

		public DefaultFilter GetPhysicsBody()
		{
			return physicsBody;
		}

		public void SetPhysicsBody(DefaultFilter value)
		{
			physicsBody = value;
		}

		public Body GetBody()
		{
			return bodyState;
		}

		/// <summary>
		/// Replaces the whole state, Frame included. The frame is not rebuilt from the slot here.
		/// </summary>
		public void SetBody(Body value)
		{
			bodyState = value;
		}

		public float GetMass()
		{
			return mass;
		}

		public float GetPower()
		{
			return power;
		}

		/// <summary>Adds a force given in the body's frame, at a point of the body's frame (which turns it).</summary>
		public void ApplyForce(Vector2 localForce, Vector2 point)
		{
			force += localForce;
			// Torque is the 2D cross product of lever and force, both in the body's frame. A force
			// applied at point zero adds no torque.
			torque += Vector2Helpers.Cross(point, localForce);
		}

		public void ApplyTorque(float value)
		{
			torque += value;
		}

		/// <summary>Adds an impulse given in the world's frame.</summary>
		public void ApplyImpulse(Vector2 value)
		{
			impulse += value;
		}

		/// <summary>Adds the velocity change asked by the steering input.</summary>
		public void ApplyInput(Vector2 velocity)
		{
			// Scaled by mass so that Step's division by mass gives back the asked change. With
			// mass 2, an input of (1, 0) stores (2, 0), which later adds (1, 0) to velocity.
			impulse += velocity * mass;
		}

		/// <summary>Moves the body, and tells its trigger handlers.</summary>
		public void Translate(Vector2 offset)
		{
			// Velocity is left unchanged. The frame is laid before the handlers run, so they see
			// the new position.
			bodyState.Slot.Center = bodyState.Slot.Center + offset;
			LayOnFrame();
			if (triggers != null)
			{
				triggers(this);
			}
		}

		/// <summary>Takes position and facing from the body's frame.</summary>
		public void UpdateBounds()
		{
			Matrix frame = bodyState.Frame;
			bodyState.Slot.Center = new Vector2(frame.M41, frame.M43);
			// Reverses LayOnFrame. Facing is rebuilt from the angle, so it comes out unit length
			// even if the frame's axis was scaled.
			bodyState.Angle = (float)Math.Atan2(frame.M13, frame.M11);
			bodyState.Slot.DirX = (float)Math.Cos(bodyState.Angle);
			bodyState.Slot.DirY = (float)Math.Sin(bodyState.Angle);
		}

		/// <summary>One tick: integrates the forces, torque and impulses, damps, and moves the body.</summary>
		public void Step()
		{
			// Converts the local force to world space: X runs along facing, and Y runs along the
			// side, which is facing turned a quarter turn. With facing (0, 1), force (1, 0)
			// becomes (0, 1) and force (0, 1) becomes (-1, 0).
			Vector2 facing = bodyState.GetFacing();
			Vector2 side = new Vector2(-facing.Y, facing.X);
			Vector2 worldForce = facing * force.X + side * force.Y;

			// Damping comes before this step's input, so new forces and impulses are added
			// undamped. A factor of 1 keeps all motion.
			bodyState.Velocity *= VelocityDamping;
			bodyState.AngularVelocity *= AngularDamping;
			// Mass must not be zero, or velocity becomes infinite or NaN. Torque is also divided
			// by mass; there is no separate inertia.
			bodyState.Velocity += (worldForce + impulse) / mass;
			bodyState.AngularVelocity += torque / mass;
			// Compared squared to skip the square root: 1e-4 squared is 1e-8.
			if (bodyState.Velocity.LengthSquared() < RestSpeed * RestSpeed)
			{
				bodyState.Velocity = Vector2.Zero;
			}
			if (Math.Abs(bodyState.AngularVelocity) < RestSpeed)
			{
				bodyState.AngularVelocity = 0f;
			}

			// Velocity is a distance per step; no time step scales it.
			bodyState.Slot.Center = bodyState.Slot.Center + bodyState.Velocity;
			bodyState.Angle += bodyState.AngularVelocity;
			// Facing is rebuilt from the angle each step, so it stays unit length.
			bodyState.Slot.DirX = (float)Math.Cos(bodyState.Angle);
			bodyState.Slot.DirY = (float)Math.Sin(bodyState.Angle);
			LayOnFrame();

			// Input lasts one step only and must be applied again before each Step.
			force = Vector2.Zero;
			impulse = Vector2.Zero;
			torque = 0f;
		}

		private void LayOnFrame()
		{
			// Writes a rotation about the scene's Y axis. Other frame entries are left untouched.
			bodyState.Frame.M11 = bodyState.Slot.DirX;
			bodyState.Frame.M13 = bodyState.Slot.DirY;
			bodyState.Frame.M31 = -bodyState.Slot.DirY;
			bodyState.Frame.M33 = bodyState.Slot.DirX;
			bodyState.Frame.M41 = bodyState.Slot.X;
			bodyState.Frame.M43 = bodyState.Slot.Y;
		}

		public override Vector2 Origin
		{
			get { return bodyState.GetPosition(); }
			// Goes through Translate, so trigger handlers fire.
			set { Translate(value - bodyState.GetPosition()); }
		}

		public override Vector2 Velocity
		{
			get { return bodyState.Velocity; }
		}

		public override AABox2 Shape
		{
			get { return new AABox2(bodyState.Slot.X, bodyState.Slot.Y, physicsBody.Radius); }
		}

		public override AffineTransform Transform
		{
			get { return new AffineTransform(bodyState.Slot.DirX, bodyState.Slot.DirY, -bodyState.Slot.DirY, bodyState.Slot.DirX, bodyState.Slot.X, bodyState.Slot.Y); }
			set
			{
				bodyState.Slot.Center = value.GetTranslation();
				// Facing is taken from the angle of (M11, M12) and rebuilt unit length from it.
				bodyState.Angle = (float)Math.Atan2(value.M12, value.M11);
				bodyState.Slot.DirX = (float)Math.Cos(bodyState.Angle);
				bodyState.Slot.DirY = (float)Math.Sin(bodyState.Angle);
				LayOnFrame();
			}
		}
	}
}
