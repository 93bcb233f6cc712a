// Stand-in for the game's engine (PixelBurst_Core), headless: 2-D particle systems. Particles are not simulated or drawn; a system keeps the state the game sets and reads.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    /// <summary>What one particle looks like over its life (times in ms).</summary>
    public struct ParticleParameters
    {
        public enum BlendType { AlphaBlend, Additive, AdditiveOnBlack, ColorAdd, LinearDodge, Sparkle, Translucent }

        public Vector2 startScale, endScale, scaleVariance, acceleration, startPosVariance;
        public float lifeTime, lifetimeVariance, rotationAmt, rotationVariance, speed, speedVariance;
        public Color startColor, endColor;
        public Texture2D Texture;
        public Rectangle SourceRectangle;
        public bool useAsSpriteSheet;
        public BlendType Blending;
    }

    /// <summary>
    /// A pool of maxParticles emitted between two angles (degrees). A finite system emits once per Burst; an infinite
    /// one streams. Freezing stops new emission.
    /// </summary>
    public class DynamicParticleSystem : PBComponent
    {
        public enum Priority { VeryLow, LOW, Normal, High, Highest, AboveData, AboveDepth, Last, Priority_6, DestroyFirstEmitLastCount, BurstHighPriorityLowPerformanceCost }
        public enum RenderTechnique { BatchDraw, DrawSystem, OuterEffect, Circular, Unified }

        struct Attractor
        {
            public Vector2 coords;
            public float particleRadius, magnitude;
        }

        ParticleParameters parameters;
        readonly float minAngle, maxAngle, emitTime;
        readonly Priority priority;
        readonly List<Attractor> attractors = new List<Attractor>();
        Rectangle? bounds;
        bool isDisposed;

        public DynamicParticleSystem(int maxParticles, Vector2 coords, float minAngle, float maxAngle, float emitTime, ref ParticleParameters parameters, Priority priority = Priority.Normal)
        {
            ParticleCount = maxParticles;
            Coords = coords;
            this.minAngle = minAngle;
            this.maxAngle = maxAngle;
            this.emitTime = emitTime;
            this.parameters = parameters;
            this.priority = priority;
            Color = Color.White;
        }

        public int ParticleCount { get; private set; }
        public bool IsInfinite { get; set; }
        public bool IsFrozen { get; private set; }
        public Color Color { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;
        public Vector2 Speed { get; set; } = Vector2.One;
        public float Rotation { get; set; }
        public bool SaveState { get; set; }
        public bool AutoSetRenderStates { get; set; } = true;
        public bool UseCameraAsWorldMatrix { get; set; } = true;
        public RenderTechnique RenderMethod { get; set; }

        public void Burst(Vector2 coords, int count) { }

        public void FreezeSystem() { IsFrozen = true; }
        public void UnFreeze() { IsFrozen = false; }
        public void SetParticleBounds(Rectangle bounds) { this.bounds = bounds; }

        public void AddAttractor(Vector2 coords, float particleRadius, float magnitude)
        {
            attractors.Add(new Attractor { coords = coords, particleRadius = particleRadius, magnitude = magnitude });
        }

        /// <summary>Restarts emission; bounds and attractors stay.</summary>
        public void Reset() { }

        public void Dispose()
        {
            attractors.Clear();
            isDisposed = true;
        }

        /// <summary>Sets the device's blending for particles of these parameters.</summary>
        public static void SetSystemRenderStates(ref ParticleParameters parameters)
        {
            RenderState state = Game.GraphicsDevice.RenderState;
            state.AlphaBlendEnable = true;
            state.SourceBlend = Blend.One;
            state.DestinationBlend = parameters.Blending == ParticleParameters.BlendType.AlphaBlend ? Blend.InverseSourceAlpha : Blend.One;
        }

        public override void Draw(GameTime gameTime)
        {
            if (AutoSetRenderStates)
                SetSystemRenderStates(ref parameters);
        }
    }

    public class ParticleSystemGroup : PBComponent
    {
        readonly List<DynamicParticleSystem> systems = new List<DynamicParticleSystem>();

        public override Vector2 Coords
        {
            get { return base.Coords; }
            set
            {
                base.Coords = value;
                foreach (DynamicParticleSystem s in systems) s.Coords = value;
            }
        }

        public void AddSystem(DynamicParticleSystem system) { systems.Add(system); }
        public void Freeze() { foreach (DynamicParticleSystem s in systems) s.FreezeSystem(); }
        public void Unfreeze() { foreach (DynamicParticleSystem s in systems) s.UnFreeze(); }
        public void SetColor(Color color) { foreach (DynamicParticleSystem s in systems) s.Color = color; }
        public void SetRenderMethod(DynamicParticleSystem.RenderTechnique technique) { foreach (DynamicParticleSystem s in systems) s.RenderMethod = technique; }

        public override void Update(GameTime gameTime)
        {
            foreach (DynamicParticleSystem s in systems) if (s.Enabled) s.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (DynamicParticleSystem s in systems) if (s.Visible) s.Draw(gameTime);
        }
    }
}
