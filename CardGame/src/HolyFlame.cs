/*
 * Animates a glowing orb built from flame and sparkle particles, layered orb sprites, ten god rays
 * and a second orb that a 2500 ms timer swells out and fades. After Show, the flame circles
 * RotationBase at RotationRadius. Once ShowAsExplosion or Eject gives it a direction, it moves in
 * a straight line at 1050 pixels per second. Show and Hide start and stop curve, color and motion
 * players, whose handlers (wired in SetUpCurves) write into the sprites and the particle group.
 * Two flames launched as an explosion pair watch how far they have travelled, hide together and
 * ask the ExplosionManager for one holy explosion.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;

using SpriteSheetRuntime;

namespace CardGame
{
    class HolyFlame : PBComponent
    {
        private DynamicParticleSystem baseFlameSystem;
        private DynamicParticleSystem sparkleSystem;

        /// <summary>
        /// Lets position, color, freezing and drawing be applied to both particle systems at once;
        /// its Coords is the point Update moves from.
        /// </summary>
        private ParticleSystemGroup systemGroup;

        /// <summary>
        /// Shares the linear 1000 ms curve with the two fade-in players; Update only advances it
        /// while the flame is rotating.
        /// </summary>
        private PBCurvePlayer movementCurve;
        
        /// <summary>
        /// A zero targetDirection means rotate around RotationBase; any other value means fly that
        /// way from startPosition.
        /// </summary>
        private Vector2 startPosition, targetDirection;

        /// <summary>
        /// Set only by ShowAsExplosion, and read only while IsExplosion is true.
        /// </summary>
        private HolyFlame partnerFlame;

        private ExplosionManager explosionManager;

        private GodRay[] godRays;
        private Sprite spiritOrb;
        private ColorCurvePlayer spiritOrbColorPlayer;
        private Sprite spiritOrbOuter1;
        private Sprite spiritOrbOuter2;

        private Sprite secondarySpiritOrb;
        /// <summary>
        /// Stays paused until Show resumes it; Hide pauses and detaches it again.
        /// </summary>
        private Timer releaseSecondaryOrb;
        private ColorCurvePlayer secondaryColorPlayer;
        private MotionScriptPlayer secondaryMotionPlayer;

        /// <summary>
        /// Hide starts these two together, and the fade's completion is what finally disables the
        /// component.
        /// </summary>
        private MotionScriptPlayer orbDismissPlayer;
        private ColorCurvePlayer fadeOutPlayer;

        private PBCurvePlayer particleFadeInPlayer;
        private PBCurvePlayer spiritOrbOuterFadeIn;

        public float RotationRadius { get; set; }
        /// <summary>
        /// Update divides elapsed milliseconds by a quarter of this value, so the default 4000
        /// advances the phase one radian per second, about 6.3 s per circle.
        /// </summary>
        public float RotationSpeed { get; set; }

        public Vector2 RotationBase { get; set; }

        /// <summary>
        /// True only from ShowAsExplosion until the next Show; it turns on the travel-distance
        /// check in Update.
        /// </summary>
        public bool IsExplosion { get; private set; }

        /// <summary>
        /// Set once an explosion flame has travelled its distance; it freezes the position and
        /// stops god-ray drawing while the fade-out plays.
        /// </summary>
        private bool pauseMovement;

        /// <summary>
        /// A squared distance, compared against the squared travel so no square root is needed.
        /// </summary>
        private float desiredMovementAmt;
        
        public HolyFlame( ExplosionManager explosionMgr )
        {
            // Nothing updates or draws until Show is called.
            Enabled = false;
            Visible = false;

            DrawOrder = 999;
            UpdateOrder = 999;

            explosionManager = explosionMgr;

            RotationSpeed = 4000;

            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>( "ExplosionParticleSpriteSheet" );

            ParticleParameters baseFlameParams = new ParticleParameters();

            baseFlameParams.useAsSpriteSheet = true;
            baseFlameParams.Texture = spriteSheet.Texture;
            baseFlameParams.SourceRectangle = spriteSheet[ "SpiritualFlame" ];
            baseFlameParams.startColor = Color.Cyan;
            baseFlameParams.endColor = Color.TransparentWhite;
            baseFlameParams.startScale = Vector2.One;
            baseFlameParams.endScale = Vector2.Zero;
            baseFlameParams.scaleVariance = new Vector2( .15f );
            baseFlameParams.lifeTime = 1500;
            baseFlameParams.speed = 0;
            baseFlameParams.speedVariance = 1f; // Speed Variance > 0
            baseFlameParams.startPosVariance = new Vector2( 40 );
            baseFlameParams.rotationAmt = 5f;
            baseFlameParams.rotationVariance = 2f;
            baseFlameParams.acceleration = new Vector2( 0, 0 );
            baseFlameParams.Blending = ParticleParameters.BlendType.Additive;

            baseFlameSystem = new DynamicParticleSystem( 500, Vector2.Zero, 80, 100, 5000, ref baseFlameParams, DynamicParticleSystem.Priority.High );
            baseFlameSystem.IsInfinite = true;
            baseFlameSystem.DrawOrder = 0;

            ParticleParameters sparkleParams = new ParticleParameters();

            sparkleParams.startScale = new Vector2( 5.75f );
            sparkleParams.scaleVariance = new Vector2( 5.5f );
            sparkleParams.endScale = Vector2.Zero;
            sparkleParams.lifeTime = 550;
            sparkleParams.lifetimeVariance = 0;
            sparkleParams.rotationAmt = 3;
            sparkleParams.rotationVariance = 10;
            sparkleParams.Blending = ParticleParameters.BlendType.ColorAdd;
            sparkleParams.Texture = spriteSheet.Texture;
            sparkleParams.useAsSpriteSheet = true;
            sparkleParams.SourceRectangle = spriteSheet[ "SmallSparkleParticle" ];
            sparkleParams.startColor = new Color( Color.LightBlue, 255 );
            sparkleParams.endColor = new Color( Color.WhiteSmoke, 0 );

            sparkleSystem = new DynamicParticleSystem( 425, Vector2.Zero, 80, 100, 0, ref sparkleParams, DynamicParticleSystem.Priority.High );
            sparkleSystem.IsInfinite = true;
            sparkleSystem.DrawOrder = 1;

            systemGroup = new ParticleSystemGroup();

            // Grouped so that SetColor, Freeze and Coords act on flame and sparkles together.
            systemGroup.AddSystem( baseFlameSystem );
            systemGroup.AddSystem( sparkleSystem );

            spriteSheet = Game.Content.Load<SpriteSheet>( "GameSpriteSheet" );

            spiritOrb = new Sprite();
            spiritOrb.Texture = spriteSheet.Texture;
            spiritOrb.SourceRectangle = spriteSheet[ "SpiritOrbFaded" ];
            spiritOrb.CenterSourceRectOrigin();

            secondarySpiritOrb = new Sprite();
            secondarySpiritOrb.Texture = spriteSheet.Texture;
            secondarySpiritOrb.SourceRectangle = spriteSheet[ "SpiritOrb" ];
            secondarySpiritOrb.CenterSourceRectOrigin();

            spiritOrbOuter1 = new Sprite();
            spiritOrbOuter1.Texture = spriteSheet.Texture;
            spiritOrbOuter1.SourceRectangle = spriteSheet[ "SpiritOrbOuter" ];
            spiritOrbOuter1.CenterSourceRectOrigin();

            // The clone has the same texture and origin but its own rotation, so the two rings can
            // counter-rotate in UpdateSpiritOrb.
            spiritOrbOuter2 = (Sprite)spiritOrbOuter1.Clone();

            godRays = new GodRay[10];
            for ( int i = 0; i < godRays.Length; ++i )
                godRays[i] = new GodRay();

            // Restarts the secondary orb's motion and color players from the beginning and reveals
            // the orb; their Completed handlers later hide and detach them.
            releaseSecondaryOrb = new Timer( 2500, new Timer.Action( () =>
            {
                secondaryMotionPlayer.Reset();
                secondaryMotionPlayer.Play();
                secondaryMotionPlayer.AddToWorld();

                secondaryColorPlayer.Reset();
                secondaryColorPlayer.Play();
                secondaryColorPlayer.AddToWorld();

                secondarySpiritOrb.Visible = true;
            } ), -1 );
            releaseSecondaryOrb.Pause();

            // A linear 0-to-1 curve over 1000 ms that three players share; used as a fade-in it
            // gives the alpha, for example 0.5 at 500 ms.
            PBCurve curve = new PBCurve();
            curve.AddKey( new CurveKey( 0, 0 ) );
            curve.AddKey( new CurveKey( 1000, 1 ) );
            movementCurve = new PBCurvePlayer( curve );
            movementCurve.PlayCount = -1;
            particleFadeInPlayer = new PBCurvePlayer( curve );
            particleFadeInPlayer.Pause();
            spiritOrbOuterFadeIn = new PBCurvePlayer( curve );
            spiritOrbOuterFadeIn.Pause();

            // A pulse played after the fade-in: white, light cyan at 750 ms, and white again at
            // 1500 ms.
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey( Color.White, 0 );
            cc.AddColorKey( Color.LightCyan, 750 );
            cc.AddColorKey( Color.White, 1500 );
            spiritOrbColorPlayer = new ColorCurvePlayer( cc );
            spiritOrbColorPlayer.Pause();

            // The secondary orb is fully opaque at 300 ms and transparent again by 2000 ms while
            // its motion script grows it.
            cc = new ColorCurve();
            cc.AddColorKey( Color.TransparentWhite, 0 );
            cc.AddColorKey( Color.White, 300 );
            cc.AddColorKey( Color.TransparentWhite, 2000 );
            secondaryColorPlayer = new ColorCurvePlayer( cc );
            secondaryColorPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey( Color.White, 0 );
            cc.AddColorKey( Color.TransparentWhite, 500 );
            fadeOutPlayer = new ColorCurvePlayer( cc );
            fadeOutPlayer.Pause();

            MotionScript script = new MotionScript();
            script.AddKey( 0, Vector2.Zero, 0, Vector2.Zero );
            // Over 2000 ms the secondary orb scales from 0 to 1.5 and turns 90 degrees; its
            // handler reads only scale and rotation.
            script.AddKey( 2000, Vector2.Zero, MathHelper.ToRadians( 90 ), new Vector2( 1.5f ) );
            secondaryMotionPlayer = new MotionScriptPlayer( script );
            secondaryMotionPlayer.Pause();

            script = new MotionScript();
            // Shrinks the core orb from its Show scale of 0.85 to zero in 500 ms, the same length
            // as fadeOutPlayer.
            script.AddKey( 0, Vector2.Zero, 0, new Vector2( .85f ) );
            script.AddKey( 500, Vector2.Zero, 0, Vector2.Zero );
            orbDismissPlayer = new MotionScriptPlayer( script );
            orbDismissPlayer.Pause();

            // Has to follow the creation of every player, because it subscribes to their events.
            SetUpCurves();

            // BoundingSphere is a struct, so it is copied, changed and assigned back.
            BoundingSphere sphere = BoundingSphere;

            sphere.Radius = 10;

            BoundingSphere = sphere;
        }

        public void Show()
        {
            Enabled = true;
            Visible = true;

            // A zero direction selects rotation mode in Update.
            targetDirection = Vector2.Zero;
            IsExplosion = false;
            pauseMovement = false;
            currentRotTime = 0;

            movementCurve.Reset();
            movementCurve.Play();
            systemGroup.Unfreeze();
            // Particles start invisible, and particleFadeInPlayer raises their alpha.
            systemGroup.SetColor( Color.TransparentWhite );

            // Detaches players a previous Hide may have left running, so they stop writing colors
            // and scales into the new showing.
            spiritOrbColorPlayer.RemoveFromWorld();
            secondaryColorPlayer.RemoveFromWorld();
            orbDismissPlayer.RemoveFromWorld();
            fadeOutPlayer.RemoveFromWorld();

            // Restores the scales that orbDismissPlayer shrank.
            spiritOrb.Scale = new Vector2( .85f );
            spiritOrbOuter1.Scale = new Vector2( 1.25f );
            spiritOrbOuter2.Scale = new Vector2( 1.25f );

            spiritOrb.Color = Color.TransparentWhite;
            spiritOrbOuter1.Color = Color.TransparentWhite;
            spiritOrbOuter2.Color = Color.TransparentWhite;

            spiritOrbOuterFadeIn.Reset();
            spiritOrbOuterFadeIn.Play();
            spiritOrbOuterFadeIn.AddToWorld();

            particleFadeInPlayer.Reset();
            particleFadeInPlayer.Play();
            particleFadeInPlayer.AddToWorld();
            
            // Each ray is shown against the particle group and then detached; this class updates
            // and draws the rays itself in UpdateSpiritOrb and DrawSpiritOrb.
            for ( int i = 0; i < godRays.Length; ++i )
            {
                godRays[i].Show( systemGroup );
                godRays[i].RemoveFromWorld();
            }

            // Restarts the 2500 ms countdown to the secondary orb.
            releaseSecondaryOrb.Reset();
            releaseSecondaryOrb.Resume();
            releaseSecondaryOrb.AddToWorld();
            secondarySpiritOrb.Visible = false;

            secondarySpiritOrb.Color = Color.TransparentWhite;
            secondarySpiritOrb.Scale = Vector2.Zero;
        }

        /// <summary>
        /// Shoot off in a certain direction.
        /// </summary>
        public void ShowAsExplosion( Vector2 startLocation, Vector2 direction, HolyFlame otherFlame )
        {
            // Show resets all state first, and the lines after it override that state for a
            // straight flight.
            Show();

            startPosition = startLocation;
            // The travel limit is the squared distance to the screen center; for example, starting
            // 300 px left of center gives 90000, so the flame hides after moving 300 px in any
            // direction.
            desiredMovementAmt = ( WorldProperties.ScreenCenter - startPosition ).LengthSquared();
            partnerFlame = otherFlame;
            IsExplosion = true;
            targetDirection = direction;

            SetSpiritOrbCoords( startLocation );

            // Explosion flames are fully visible at once, and the fade-in players are detached so
            // their handlers do not dim them again.
            systemGroup.SetColor( Color.White );
            spiritOrb.Color = Color.White;
            spiritOrbOuter1.Color = Color.White;
            spiritOrbOuter2.Color = Color.White;

            spiritOrbOuterFadeIn.RemoveFromWorld();
            particleFadeInPlayer.RemoveFromWorld();
        }

        public void Eject()
        {
            startPosition = Coords;
            // 2500 * 10000 is 25,000,000, the square of 5000 pixels; Update only compares against
            // it while IsExplosion is true.
            desiredMovementAmt = 2500 * 10000;

            float sin = (float)Math.Sin( currentRotTime );
            float cos = (float)Math.Cos( currentRotTime );

            // Update places the flame at (sin t, cos t) times the radius, and the derivative of
            // that is (cos t, -sin t), so the flame leaves along the direction it was already
            // moving; at t = 0 it sits at RotationBase plus (0, radius) and leaves along (1, 0).
            targetDirection = new Vector2( cos, -sin );
            // The vector already has length 1, so Normalize only removes rounding error.
            targetDirection.Normalize();

            pauseMovement = false;
        }

        /// <summary>
        /// Starts a 500 ms shrink and fade instead of hiding at once; the component stays enabled
        /// until fadeOutPlayer completes and calls FullHide.
        /// </summary>
        public void Hide()
        {
            systemGroup.Freeze();

            // Stops the timer so a hiding flame cannot release another secondary orb.
            releaseSecondaryOrb.Reset();
            releaseSecondaryOrb.Pause();
            releaseSecondaryOrb.RemoveFromWorld();

            spiritOrbColorPlayer.Reset();
            spiritOrbColorPlayer.Pause();
            spiritOrbColorPlayer.RemoveFromWorld();

            secondaryColorPlayer.Reset();
            secondaryColorPlayer.Pause();
            secondaryColorPlayer.RemoveFromWorld();

            orbDismissPlayer.Reset();
            orbDismissPlayer.Play();
            orbDismissPlayer.AddToWorld();

            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            fadeOutPlayer.AddToWorld();

            // The outer rings vanish at once; only the core orb and the particles fade.
            spiritOrbOuter1.Color = Color.TransparentWhite;
            spiritOrbOuter2.Color = Color.TransparentWhite;
        }

        private void FullHide()
        {
            Visible = false;
            Enabled = false;
        }

        /// <summary>
        /// Keeps every layer and the 10-unit bounding sphere centered on the same point.
        /// </summary>
        private void SetSpiritOrbCoords( Vector2 coords )
        {
            systemGroup.Coords = coords;
            spiritOrb.Coords = coords;
            secondarySpiritOrb.Coords = coords;
            spiritOrbOuter1.Coords = coords;
            spiritOrbOuter2.Coords = coords;

            BoundingSphere sphere = BoundingSphere;

            sphere.Center = new Vector3( coords, 0 );

            BoundingSphere = sphere;
        }

        private void UpdateSpiritOrb( GameTime gameTime )
        {
            for ( int i = 0; i < godRays.Length; ++i )
            {
                godRays[i].Update( gameTime );
            }

            SetSpiritOrbCoords( systemGroup.Coords );
            spiritOrb.Update( gameTime );

            // The first ring turns 2 degrees per second and the second mirrors it, so the two turn
            // in opposite directions.
            spiritOrbOuter1.Rotation += MathHelper.ToRadians( 2 ) * gameTime.ms() / 1000f;
            spiritOrbOuter2.Rotation = -spiritOrbOuter1.Rotation;
        }
        
        /// <summary>
        /// The phase angle in radians on the circular path; Show resets it and Eject reads it.
        /// </summary>
        private float currentRotTime;
        public override void Update( GameTime gameTime )
        {
            if ( !Enabled )
                return;

            if ( gameTime.ElapsedGameTime.Milliseconds == 0 )
                return;

            // Stays zero when a flying flame is paused, and every later use of it is skipped in
            // that case.
            Vector2 coords = new Vector2();

            // Rotating
            if ( targetDirection == Vector2.Zero )
            {
                movementCurve.Update( gameTime );

                // For example, a 16 ms frame with RotationSpeed 4000 adds 0.016 radians.
                currentRotTime += gameTime.ms() / ( RotationSpeed / 4f );

                float sin = (float)Math.Sin( currentRotTime );
                float cos = (float)Math.Cos( currentRotTime );

                coords.X = sin * RotationRadius + RotationBase.X;
                coords.Y = cos * RotationRadius + RotationBase.Y;
            }
                
            // Shooting somewhere
            else if ( !pauseMovement )
            {
                // At 1050 pixels per second, a 16 ms frame moves the flame 16.8 pixels.
                float speed = gameTime.ms() / 1000f * 1050;

                coords = systemGroup.Coords + speed * targetDirection;                
            }

            if ( !pauseMovement &&  IsExplosion )
            {
                float distSquared = ( coords - startPosition ).LengthSquared();

                if ( distSquared >= desiredMovementAmt )
                {
                    // Whichever flame of the pair arrives first hides both of them. The partner's
                    // pauseMovement is still false at that moment, so the explosion is released.
                    // When the partner arrives later, it finds this flame already paused and does
                    // not release it again.
                    Hide();
                    partnerFlame.Hide();

                    pauseMovement = true;

                    // When both HolyFlames hide, release the explosion only once.
                    if ( !partnerFlame.pauseMovement )
                        explosionManager.ReleaseHolyExplosion();
                }
            }

            // A paused flame keeps its last position, and its god rays and ring rotation stop.
            if ( !pauseMovement )
            {
                SetSpiritOrbCoords( coords );
                UpdateSpiritOrb( gameTime );
            }

            // The particle group updates every enabled frame, whether or not the flame is paused.
            systemGroup.Update( gameTime );

            base.Update( gameTime );
        }

        /// <summary>
        /// Public so that callers can draw this layer on its own; Draw uses it too.
        /// </summary>
        public void DrawSystemGroup( GameTime gameTime )
        {
            systemGroup.Draw( gameTime );
        }

        public void DrawSecondaryOrb( GameTime gameTime )
        {
            if ( secondarySpiritOrb.Visible )
            {
                secondarySpiritOrb.Draw( gameTime );
            }
        }

        private void DrawSpiritOrb( GameTime gameTime )
        {            
            // God rays are dropped once the flame is paused; the outer rings are drawn beneath the
            // core orb.
            if ( !pauseMovement )
            {
                for ( int i = 0; i < godRays.Length; ++i )
                    godRays[i].Draw( gameTime );
            }

            spiritOrbOuter1.Draw( gameTime );
            spiritOrbOuter2.Draw( gameTime );
            spiritOrb.Draw( gameTime );
        }

        /// <summary>
        /// Draws the orb layers first, then the particles, and the secondary orb last, on top.
        /// </summary>
        public override void Draw( GameTime gameTime )
        {
            if ( !Visible )
                return;

            DrawSpiritOrb( gameTime );

            DrawSystemGroup( gameTime );

            DrawSecondaryOrb( gameTime );

            base.Draw( gameTime );
        }

        void SetUpCurves()
        {
            // The 0-to-1 curve value becomes the alpha for both the particles and the core orb.
            particleFadeInPlayer.Evaluated += new PBCurvePlayer.EvaluatedEventHandler( () =>
            {
                float a = particleFadeInPlayer.Evaluate();

                systemGroup.SetColor( new Color( Color.White, a ) );
                spiritOrb.Color = new Color( Color.White, a );
            } );
            // Hands the core orb over to the light-cyan pulse and detaches itself.
            particleFadeInPlayer.Completed += new PBCurvePlayer.CompletedEventHandler( () =>
            {
                spiritOrbColorPlayer.Reset();
                spiritOrbColorPlayer.Play();
                spiritOrbColorPlayer.AddToWorld();

                particleFadeInPlayer.Reset();
                particleFadeInPlayer.RemoveFromWorld();
            } );

            // The outer rings fade in over the same 1000 ms as the particles.
            spiritOrbOuterFadeIn.Evaluated += new PBCurvePlayer.EvaluatedEventHandler( () =>
            {
                float a = spiritOrbOuterFadeIn.Evaluate();

                spiritOrbOuter1.Color = new Color( Color.White, a );
                spiritOrbOuter2.Color = new Color( Color.White, a );
            } );

            spiritOrbColorPlayer.Evaluated += new ColorCurvePlayer.EvaluatedEventHandler( () =>
            {
                spiritOrb.Color = spiritOrbColorPlayer.GetColor();
            } );
            spiritOrbColorPlayer.Completed += new ColorCurvePlayer.CompletedEventHandler( () =>
            {
                spiritOrbColorPlayer.RemoveFromWorld();
            } );

            secondaryColorPlayer.Evaluated += new ColorCurvePlayer.EvaluatedEventHandler( () =>
            {
                secondarySpiritOrb.Color = secondaryColorPlayer.GetColor();
            } );
            // The secondary orb is hidden again at the end of its 2000 ms color run.
            secondaryColorPlayer.Completed += new ColorCurvePlayer.CompletedEventHandler( () =>
            {
                secondarySpiritOrb.Visible = false;
                secondaryColorPlayer.RemoveFromWorld();
            } );

            // The particles follow the core orb's fading color, so both reach transparency at 500
            // ms.
            fadeOutPlayer.Evaluated += new ColorCurvePlayer.EvaluatedEventHandler( () =>
            {
                spiritOrb.Color = fadeOutPlayer.GetColor();
                systemGroup.SetColor( spiritOrb.Color );
            } );
            // The last step of Hide: the component stops updating and drawing.
            fadeOutPlayer.Completed += new ColorCurvePlayer.CompletedEventHandler( () =>
            {
                fadeOutPlayer.RemoveFromWorld();
                FullHide();
            } );

            secondaryMotionPlayer.Evaluated += new MotionScriptPlayer.EvaluatedEventHandler( () =>
            {
                secondarySpiritOrb.Scale = secondaryMotionPlayer.GetScale();
                secondarySpiritOrb.Rotation = secondaryMotionPlayer.GetRotation();
            } );
            secondaryMotionPlayer.Completed += new MotionScriptPlayer.CompletedEventHandler( () =>
            {
                secondaryMotionPlayer.RemoveFromWorld();
            } );

            // Applies the core orb's change in scale to the rings, so all three shrink in step;
            // for example, the core goes from 0.85 to 0 while each ring goes from 1.25 to 0.4.
            orbDismissPlayer.Evaluated += new MotionScriptPlayer.EvaluatedEventHandler( () =>
            {
                Vector2 startScale = spiritOrb.Scale;
                spiritOrb.Scale = orbDismissPlayer.GetScale();
                Vector2 dif = spiritOrb.Scale - startScale;
                spiritOrbOuter1.Scale += dif;
                spiritOrbOuter2.Scale += dif;
            } );
            orbDismissPlayer.Completed += new MotionScriptPlayer.CompletedEventHandler( () =>
            {
                orbDismissPlayer.RemoveFromWorld();
            } );
        }
    }
}
