/*
 * Holds one particle's per-instance state as a mutable value type: XNA vectors, a tint colour,
 * float parameters and a lifecycle stage.
 */
namespace App.Beams
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    
    
    /// <summary>
    /// As a struct, a local copy taken from an array does not write back, so elements must be
    /// changed through the array index.
    /// </summary>
    public struct ParticleData
    {
        
        public Vector3 Position;
        
        public Vector3 Velocity;
        
        public Color Tint;
        
        public float Lifetime;
        
        public ParticleStage Stage;
        
        public float Scale;
        
        public float Rotation;
        
        public float Drag;
        
        public float Gravity;
        
        public float Spin;
        
        public float Brightness;
        
        public float Damping;
        
        public float Radius;
        
        /// <summary>
        /// Inactive is the first member, so a default-initialized ParticleData starts Inactive.
        /// </summary>
        public enum ParticleStage
        {
            
            Inactive,
            
            Active,
            
            Fading,
            
            Dead,
        }
    }
}
