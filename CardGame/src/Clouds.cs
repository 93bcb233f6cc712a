/*
 * Renders three layers of cloud particles into an off-screen render target at a throttled rate,
 * then blends that texture over the scene stretched to the full desired resolution, twice, the
 * second copy flipped vertically. An additive sparkle layer is drawn straight to the screen
 * beneath the clouds. Update advances every particle system, pulls them toward the hand's
 * coordinates while the hand is visible, and eases cloud colour and scale toward targets stored by
 * the Set methods. The constructor registers PreResolve with PreResolver, and PreResolve fills
 * cloudResult. Draw does nothing until PreResolve has produced that texture, and the component
 * starts hidden and disabled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    public class Clouds : PBComponent
    {
        private ColorAdjust colorAdjust;

        private BackgroundScreen backgroundScreen;

        /// <summary>
        /// The three cloud layers share the same colour and scale easing but differ in texture,
        /// rotation settings and start alpha; sparkles is a separate additive layer that is never
        /// rendered into the target.
        /// </summary>
        private DynamicParticleSystem cloudSystem1,
                                      cloudSystem2,
                                      cloudSystem3,
                                      sparkles;

        /// <summary>
        /// Off-screen surface the cloud layers are rendered into by PreResolve; its size is the
        /// desired resolution divided by downSampleAmt, and Draw stretches it back up to
        /// upScaleRect.
        /// </summary>
        private RenderTarget2D target;

        private Vector2 origin;

        private Point screenSize;

        /// <summary>
        /// Texture taken from target after the latest PreResolve pass; it stays null until the
        /// first pass, and Draw skips everything while it is null.
        /// </summary>
        private Texture2D cloudResult;

        private Rectangle upScaleRect;

        private float downSampleAmt;

        /// <summary>
        /// Current colour of each layer as 0..1 channels, eased toward desiredCloudColor on each
        /// Update and pushed into the matching particle system.
        /// </summary>
        private Vector4 cloud1Color,
                        cloud2Color,
                        cloud3Color;

        private Vector4 desiredCloudColor;

        private Vector2 desiredScale,
                        desiredSpeed;

        /// <summary>
        /// Scratch buffer filled by spring.CalculateForce; only element 0 is read.
        /// </summary>
        private Vector2[] springForces;

        private Vector3[] springForces3;

        private Spring spring;

        /// <summary>
        /// Maximum number of render passes per second; PreResolve waits for 1000 / UpdateFrequency
        /// units of gameTime.ms() between passes.
        /// </summary>
        public int UpdateFrequency { get; set; }

        /// <summary>
        /// Time accumulated since the last render pass, in the units of gameTime.ms().
        /// </summary>
        private float currentTime;

        private ParticleParameters cloud;

        public float DownSampleAmt
        {
            get{ return downSampleAmt; }
            set 
            {
                // Zero is ignored because it would divide the resolution by zero, and an unchanged
                // value skips rebuilding the target; a 1280x720 desired resolution with an amount
                // of 2 gives a 640x360 target.
                if( value != 0f && value != downSampleAmt )
                {
                    downSampleAmt = value;

                    // The old target is released before being replaced so its graphics memory is
                    // not held.
                    target.Dispose();

                    target = new RenderTarget2D(Game.GraphicsDevice, (int)(WorldProperties.DesiredResolution.X / downSampleAmt ), (int)(WorldProperties.DesiredResolution.Y / downSampleAmt), 1, SurfaceFormat.Color);
                }
            }
        }

        public float cloudSystemAlpha;

        public float CloudSystemVisibility
        {
            get { return cloudSystemAlpha; }
            set 
            { 
                // Clamped to 0..255, scaled to 0..1 and passed as the alpha of each layer's colour,
                // keeping its RGB.
                cloudSystemAlpha = MathHelper.Clamp(value, 0f, 255f);

                cloudSystem1.Color = new Color(cloudSystem1.Color, cloudSystemAlpha / 255f);

                cloudSystem2.Color = new Color(cloudSystem2.Color, cloudSystemAlpha / 255f);

                cloudSystem3.Color = new Color(cloudSystem3.Color, cloudSystemAlpha / 255f);
            }
        }

        public bool CanDrawSparkles;

        /// <summary>
        /// Builds the render target, the three cloud layers and the sparkle layer, and registers
        /// PreResolve; nothing updates or renders until Enabled and Visible are set to true.
        /// </summary>
        public Clouds(BackgroundScreen screen)
        {
            downSampleAmt = 1f;

            CanDrawSparkles = true;

            this.UpdateFrequency = 30;

            colorAdjust = (ColorAdjust)Game.Services.GetService(typeof(ColorAdjust));
            
            Game game = PBComponent.Game;

            this.desiredCloudColor = Color.White.ToVector4();
            
            this.desiredScale = Vector2.One;

            this.backgroundScreen = screen;
            
            this.Visible = false;
            
            this.Enabled = false;

            this.desiredSpeed = Vector2.Zero;

            this.screenSize = WorldProperties.DesiredResolution.ToPoint();

            this.upScaleRect = new Rectangle(0, 0, (int)WorldProperties.DesiredResolution.X, (int)WorldProperties.DesiredResolution.Y);

            this.target = new RenderTarget2D(game.GraphicsDevice, (int)(WorldProperties.DesiredResolution.X / downSampleAmt), (int)(WorldProperties.DesiredResolution.Y / downSampleAmt), 1, SurfaceFormat.Color);

            this.origin = new Vector2();

            this.origin.X = this.target.Width / 2;
            
            this.origin.Y = this.target.Height / 2;

            Rectangle particleBounds = new Rectangle();
            
            particleBounds.X = 0;
            
            particleBounds.Width = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            
            // The cloud emitters are confined to the bottom quarter of the back buffer: with a
            // height of 720, Y is 540 and the height is 180.
            particleBounds.Y = (int)(game.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.75f);
            
            particleBounds.Height = game.GraphicsDevice.PresentationParameters.BackBufferHeight - particleBounds.Y;

            // All three layers are white and differ only in alpha (145, 120 and 95 out of 255), so
            // each later layer starts fainter.
            this.cloud1Color = new Color(Color.White, (byte)145).ToVector4();

            this.cloud2Color = new Color(Color.White, (byte)120).ToVector4();

            this.cloud3Color = new Color(Color.White, (byte)95).ToVector4();

            SpriteSheet sheet = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            cloud = new ParticleParameters()
                {
                    startScale = new Vector2(0.55f),

                    endScale = new Vector2(0.75f),

                    lifeTime = 3500,

                    lifetimeVariance = 275,

                    rotationAmt = +0.2f,

                    rotationVariance = -0.3f,

                    Blending = ParticleParameters.BlendType.AlphaBlend,

                    Texture = game.Content.Load<Texture2D>("Clouds/Clouds1"),

                    speed = 0.1f,

                    speedVariance = 0.3f,

                    acceleration = new Vector2(0, 0),

                    startColor = new Color(this.cloud1Color),

                    endColor = Color.TransparentWhite
                };

            cloudSystem1 = new DynamicParticleSystem(200, new Vector2(particleBounds.X, particleBounds.Y), 0, 360, 100, ref cloud, DynamicParticleSystem.Priority.High);

            cloudSystem1.SetParticleBounds(particleBounds);

            cloudSystem1.RenderMethod = DynamicParticleSystem.RenderTechnique.BatchDraw;

            cloudSystem1.SaveState = false;

            cloudSystem1.UseCameraAsWorldMatrix = false;

            ParticleParameters cloud2 = new ParticleParameters()
                {
                    startScale = new Vector2(0.55f),

                    endScale = new Vector2(0.75f),

                    lifeTime = 3500,

                    lifetimeVariance = 275,

                    rotationAmt = -0.2f,

                    rotationVariance = 0.5f,

                    Blending = ParticleParameters.BlendType.AlphaBlend,

                    Texture = game.Content.Load<Texture2D>("Clouds/Clouds2"),

                    speed = 0.1f,

                    speedVariance = 0.3f,

                    acceleration = new Vector2(0, 0),

                    startColor = new Color(this.cloud2Color),

                    endColor = Color.TransparentWhite
                };

            cloudSystem2 = new DynamicParticleSystem(150, new Vector2(particleBounds.X, particleBounds.Y), 0, 360, 100, ref cloud2, DynamicParticleSystem.Priority.High);

            cloudSystem2.SetParticleBounds(particleBounds);

            cloudSystem2.RenderMethod = DynamicParticleSystem.RenderTechnique.BatchDraw;

            cloudSystem2.SaveState = false;

            cloudSystem2.UseCameraAsWorldMatrix = false;

            ParticleParameters cloud3 = new ParticleParameters()
                {
                    startScale = new Vector2(0.55f),

                    endScale = new Vector2(0.75f),

                    lifeTime = 3500,

                    lifetimeVariance = 275,

                    rotationAmt = -0.1f,

                    rotationVariance = 0.3f,

                    Blending = ParticleParameters.BlendType.AlphaBlend,

                    Texture = game.Content.Load<Texture2D>("Clouds/Clouds3"),

                    speed = 0.1f,

                    speedVariance = 0.3f,

                    acceleration = new Vector2(0, 0),

                    startColor = new Color(this.cloud3Color),

                    endColor = Color.TransparentWhite
                };

            cloudSystem3 = new DynamicParticleSystem(100, new Vector2(particleBounds.X, particleBounds.Y), 0, 360, 100, ref cloud3, DynamicParticleSystem.Priority.High);

            cloudSystem3.SetParticleBounds(particleBounds);

            cloudSystem3.RenderMethod = DynamicParticleSystem.RenderTechnique.BatchDraw;

            cloudSystem3.SaveState = false;

            cloudSystem3.UseCameraAsWorldMatrix = false;

            // Sparkles may move anywhere on the back buffer, unlike the clouds' bottom band.
            Rectangle sparklesBounds = new Rectangle();

            sparklesBounds.X = 0;

            sparklesBounds.Y = 0;

            sparklesBounds.Width = game.GraphicsDevice.PresentationParameters.BackBufferWidth;

            sparklesBounds.Height = game.GraphicsDevice.PresentationParameters.BackBufferHeight;

            SpriteSheet particleSheet = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            // Additive blending makes overlapping sparkles brighten each other instead of covering
            // one another; the texture is one named region of the sprite sheet.
            ParticleParameters sparkle = new ParticleParameters()
            {
                startScale = new Vector2(0.55f),

                endScale = new Vector2(0.75f),

                lifeTime = 3500,

                lifetimeVariance = 275,

                rotationAmt = -0.1f,

                rotationVariance = 0.3f,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = particleSheet.Texture,

                useAsSpriteSheet = true,

                SourceRectangle = particleSheet["SmallSparkleParticle"],

                speed = 0.1f,

                speedVariance = 0.3f,

                acceleration = new Vector2(0, 0),

                startColor = new Color(Color.White, (byte)175),

                endColor = Color.TransparentWhite
            };

            sparkles = new DynamicParticleSystem(750, new Vector2(particleBounds.X, particleBounds.Y), 0, 360, 100, ref sparkle, DynamicParticleSystem.Priority.High);

            sparkles.SetParticleBounds(sparklesBounds);

            sparkles.SaveState = false;

            sparkles.UseCameraAsWorldMatrix = false;

            // PreResolve is called through PreResolver rather than from this component's Draw.
            PreResolver.AddMethod(PreResolve);

            this.springForces = new Vector2[2];

            this.springForces3 = new Vector3[2];
            
            this.spring = new Spring(0f, 0.45f);
        }

        /// <summary>
        /// The cloud Set methods only store targets, which Update eases the live values toward over
        /// several frames; the sparkle setters apply at once.
        /// </summary>
        public void SetCloudColor( Color color )
        {
            this.desiredCloudColor = color.ToVector4();            
        }

        public void SetScale( Vector2 scale )
        {
            this.desiredScale = scale;
        }

        public void SetSpeed( Vector2 speed )
        {
            this.desiredSpeed = speed;
        }

        public void SetSparkleColor( Color color )
        {
            this.sparkles.Color = color;
        }

        public void SetSparkleScale( Vector2 scale )
        {
            this.sparkles.Scale = scale;
        }

        /// <summary>
        /// Moves each channel of cloudColor toward the matching desired channel by the X component
        /// of the spring force times time, then caps each channel at 1, the top of the float range
        /// Color accepts; only the upper bound is capped.
        /// </summary>
        private void CalculateCloudColor(float time, ref Vector4 cloudColor, ref Vector4 desiredCloudColor)
        {
            cloudColor.X += spring.CalculateForce(cloudColor.X, desiredCloudColor.X).X * time;

            cloudColor.Y += spring.CalculateForce(cloudColor.Y, desiredCloudColor.Y).X * time;

            cloudColor.Z += spring.CalculateForce(cloudColor.Z, desiredCloudColor.Z).X * time;

            cloudColor.W += spring.CalculateForce(cloudColor.W, desiredCloudColor.W).X * time;

            if (cloudColor.X > 1f)
            {
                cloudColor.X = 1f;
            }
            if (cloudColor.Y > 1f)
            {
                cloudColor.Y = 1f;
            }
            if (cloudColor.Z > 1f)
            {
                cloudColor.Z = 1f;
            }
            if (cloudColor.W > 1f)
            {
                cloudColor.W = 1f;
            }
        }

        /// <summary>
        /// time is gameTime.ms() divided by 1000; all three layers ease toward one desired colour
        /// from different start alphas, so their differences shrink as they settle.
        /// </summary>
        private void UpdateCloudColor( GameTime gameTime )
        {
            float time = gameTime.ms() / 1000f;

            CalculateCloudColor(time, ref cloud1Color, ref desiredCloudColor);

            CalculateCloudColor(time, ref cloud2Color, ref desiredCloudColor);

            CalculateCloudColor(time, ref cloud3Color, ref desiredCloudColor);

            cloudSystem1.Color = new Color(cloud1Color);

            cloudSystem2.Color = new Color(cloud2Color);

            cloudSystem3.Color = new Color(cloud3Color);
        }

        /// <summary>
        /// The increment is computed from layer 1's scale alone and added to all three, so the
        /// layers move together and keep any offset between them; the spring force is divided by
        /// gameTime.ms().
        /// </summary>
        private void UpdateCloudScale( GameTime gameTime )
        {
            spring.CalculateForce(cloudSystem1.Scale, desiredScale, ref springForces);

            Vector2 force = springForces[0] / gameTime.ms();

            cloudSystem1.Scale += force;

            cloudSystem2.Scale += force;

            cloudSystem3.Scale += force;
        }

        private void UpdateCloudSpeed(GameTime gameTime)
        {
            spring.CalculateForce(cloudSystem1.Speed, desiredSpeed, ref springForces);

            Vector2 force = springForces[0] / gameTime.ms();

            cloudSystem1.Speed += force;

            cloudSystem2.Speed += force;

            cloudSystem3.Speed += force;
        }

        /// <summary>
        /// Particle systems advance first, then this frame's hand attractors are added, then colour
        /// and scale are eased; nothing runs while disabled.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!this.Enabled)
            {
                return;
            }

            cloudSystem1.Update( gameTime );

            cloudSystem2.Update( gameTime );

            cloudSystem3.Update( gameTime );

            sparkles.Update(gameTime);

            // While the hand is visible every layer is pulled toward its coordinates: sparkles
            // with a fixed 25, clouds with the hand's current gravity value.
            if (backgroundScreen.GetHand.Visible)
            {
                float gravity = backgroundScreen.GetHand.GetGravity();

                sparkles.AddAttractor( backgroundScreen.GetHand.Coords, 500f, 25f );

                cloudSystem1.AddAttractor(backgroundScreen.GetHand.Coords, 500f, gravity);

                cloudSystem2.AddAttractor(backgroundScreen.GetHand.Coords, 500f, gravity);

                cloudSystem3.AddAttractor(backgroundScreen.GetHand.Coords, 500f, gravity);
            }

            UpdateCloudColor(gameTime);

            UpdateCloudScale(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Renders the cloud layers into target only while visible and at most UpdateFrequency
        /// times per second; with the default of 30, a pass runs once currentTime reaches about
        /// 33.3. An UpdateFrequency of 0 makes the threshold infinite, so no pass ever runs.
        /// </summary>
        public void PreResolve(GameTime gameTime)
        {
            if (!this.Visible)
            {
                return;
            }

            currentTime += gameTime.ms();

            if (currentTime < 1000f / this.UpdateFrequency)
            {
                return;
            }

            // Reset to zero rather than reduced by the threshold, so any overshoot is dropped.
            currentTime = 0f;

            this.Set3D();

            PBComponent.Game.GraphicsDevice.SetRenderTarget(0, this.target);
            // Cleared to transparent black so areas without clouds leave the scene unchanged when
            // the result is blended over it.
            this.target.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentBlack, 0f, 0);
            
            cloudSystem1.Draw( gameTime );

            cloudSystem2.Draw( gameTime );

            cloudSystem3.Draw( gameTime );

            // The back buffer is restored before GetTexture, since in XNA a render target's
            // texture is read after the target has been unset.
            PBComponent.Game.GraphicsDevice.SetRenderTarget(0, null);
        
            this.cloudResult = this.target.GetTexture();

            this.Unset3D();
        }

        /// <summary>
        /// Draws sparkles first so the cloud texture lies over them, then blends the latest cloud
        /// texture over the scene twice.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!this.Visible)
            {
                return;
            }

            if (this.cloudResult == null)
            {
                return;
            }

            if (CanDrawSparkles)
            {
               sparkles.Draw(gameTime);
            }

            // Immediate sort mode makes the render states set after Begin apply to the following
            // Draw calls.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, Camera.GetResolutionIndependentScale());

            PBComponent.Game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            
            // One / InverseSourceAlpha adds the source colour unscaled and darkens the destination
            // by the source alpha.
            PBComponent.Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;

            PBComponent.Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // The target, which is smaller when downsampled, is stretched to upScaleRect, the full
            // desired resolution.
            spriteBatch.Draw(this.cloudResult, this.upScaleRect, Color.White);

            // The second copy is mirrored top to bottom, so clouds near the bottom of the target
            // also appear near the top.
            spriteBatch.Draw
                (
                    this.cloudResult,

                    this.upScaleRect,

                    null,

                    Color.White,

                    0f,

                    Vector2.Zero,

                    SpriteEffects.FlipVertically,

                    1f
                );

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
