/*
 * Holds tuning values for a particle effect as public mutable fields, most with defaults; nothing
 * in the class checks ranges or that each Min is at most its Max.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Beams
{
    public sealed class ParticleSettings
    {
        #region Texture
        /// <summary>
        /// Asset name of the particle image.
        /// </summary>
        public string TextureName;
        #endregion

        #region Motion
        /// <summary>
        /// The Min/Max pairs and Gravity have no initializer, so they start at 0.
        /// </summary>
        public float MinScale;

        public float MaxScale;

        public float MinSpeed;

        public float MaxSpeed;

        public float MinRotation;

        public float MaxRotation;

        public float Gravity;
        #endregion

        #region Timing
        /// <summary>
        /// The count, lifetime, opacity and scale defaults give 100 particles that live one second
        /// at full opacity and unit scale.
        /// </summary>
        public int MaxParticles = 100;

        public TimeSpan Lifetime = TimeSpan.FromSeconds(1);
        #endregion

        #region Appearance
        public float Opacity = 1f;

        public Vector3 Velocity = Vector3.Zero;

        public float Scale = 1f;

        public Color StartColor = Color.White;

        public Color EndColor = Color.White;
        #endregion

        #region Ranges
        public float FadeInTime = 100f;

        public float FadeOutTime = 100f;

        public float MinSize = 100f;

        public float MaxSize = 100f;

        public int EmitRate = 100;

        /// <summary>
        /// SourceAlpha with InverseSourceAlpha is standard alpha blending: result = source * alpha
        /// + destination * (1 - alpha).
        /// </summary>
        public Blend SourceBlend = Blend.SourceAlpha;

        public Blend DestinationBlend = Blend.InverseSourceAlpha;
        #endregion
    }
}
