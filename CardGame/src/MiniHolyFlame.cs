/*
 * Draws a flame effect that starts 1000 units from the screen centre, travels straight toward it
 * and stops there. Two particle systems, a purple alpha-blended base and white additive sparkles,
 * are grouped so that moving, freezing and updating act on both at once, while a sprite sits at
 * the same position. A script player fades the sprite and the particle alpha in over 1500 ms, then
 * stretches and fades the sprite out by 2700 ms. When the flame arrives, the group freezes and a
 * timer later hides it. Show must be called to start the effect, and the three Draw methods let
 * the caller layer base particles, sparkles and centre separately.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IntermediateStructs;
using PixelBurst_Core;
using System.Xml.Serialization;

namespace CardGame
{
    class MiniHolyFlame : PBComponent
    {
        protected DynamicParticleSystem baseFlameSystem, sparkleSystem;
        protected ParticleSystemGroup systemGroup;

        protected Sprite centre;

        protected GenericScriptPlayer genericScriptPlayer;

        /// <summary>
        /// Unit vector from the start point toward the screen centre, set in Show; Update uses it
        /// both to move and to detect passing the centre.
        /// </summary>
        protected Vector2 direction;

        protected static Random random = new Random();
        /// <summary>
        /// Units per second. Covering the 1000-unit start distance takes 1000 / 400 = 2.5 s, which
        /// is where the script's 2500 ms hold ends.
        /// </summary>
        protected static float Speed = 400f;

        public ParticleParameters BaseParticleParams { get { return basePP; } }
        protected ParticleParameters basePP;

        public ParticleParameters SparkleParticleParams { get { return sparkleParticle; } }
        protected ParticleParameters sparkleParticle;

        protected Timer removeTimer;

        /// <summary>
        /// The setter pushes the position to the sprite and to both particle systems through the
        /// group, so all three always stay together.
        /// </summary>
        public override Vector2 Coords
        {
            get
            {
                return base.Coords;
            }
            set
            {
                base.Coords = value;
                centre.Coords = value;
                systemGroup.Coords = value;
            }
        }

        public MiniHolyFlame()
        {
            // The effect stays hidden and inert until Show enables it.
            Visible = false;
            Enabled = false;

            #region Base Particle Construction
            basePP = new ParticleParameters();
            basePP.Texture = Game.Content.Load<Texture2D>("Game//SmallSparkleParticle");
            basePP.startColor = Color.Purple;
            basePP.endColor = new Color(Color.Purple, (byte)0);
            basePP.startScale = new Vector2(3.150f);
            basePP.endScale = new Vector2(7.250f);
            basePP.scaleVariance = new Vector2(0.15f);
            basePP.lifeTime = 750f;
            basePP.speed = 0.0f;
            basePP.speedVariance = 1f;
            basePP.startPosVariance = new Vector2(40);
            basePP.rotationAmt = 5f;
            basePP.rotationVariance = 2f;
            basePP.acceleration = new Vector2(0);
            basePP.Blending = ParticleParameters.BlendType.AlphaBlend;

            // This replaces the zero acceleration set above, so particles drift toward negative Y,
            // which is up in screen coordinates.
            basePP.acceleration = new Vector2(0f, -10f);

            baseFlameSystem = new DynamicParticleSystem(300, Vector2.Zero, 80f, 100f, 5000f, ref basePP, DynamicParticleSystem.Priority.High);
            baseFlameSystem.IsInfinite = true;
            // A lower DrawOrder places the base flame beneath the sparkles, which use 1.
            baseFlameSystem.DrawOrder = 0;
            baseFlameSystem.AutoSetRenderStates = false;
            #endregion

            #region Sparkle Particle Construction
            sparkleParticle = new ParticleParameters();
            sparkleParticle.startScale = new Vector2(2.15f);
            sparkleParticle.scaleVariance = new Vector2(3.25f);
            sparkleParticle.endScale = Vector2.Zero;
            sparkleParticle.lifeTime = 550f;
            sparkleParticle.lifetimeVariance = 0.0f;
            sparkleParticle.rotationAmt = 3f;
            sparkleParticle.rotationVariance = 10f;
            sparkleParticle.Blending = ParticleParameters.BlendType.Additive;
            sparkleParticle.Texture = Game.Content.Load<Texture2D>("Game//SmallSparkleParticle");
            sparkleParticle.startColor = new Color(Color.White, (byte)255);
            sparkleParticle.endColor = new Color(Color.White, (byte)0);

            sparkleParticle.acceleration = new Vector2(0f, -10f);

            sparkleSystem = new DynamicParticleSystem(375, Vector2.Zero, 80f, 100f, 0f, ref sparkleParticle, DynamicParticleSystem.Priority.High);
            sparkleSystem.IsInfinite = true;
            sparkleSystem.DrawOrder = 1;
            sparkleSystem.AutoSetRenderStates = false;
            #endregion

            #region Particle System Group
            // Grouping lets Coords, Freeze, Unfreeze and Update reach both systems through one
            // call.
            this.systemGroup = new ParticleSystemGroup();
            this.systemGroup.AddSystem(baseFlameSystem);
            this.systemGroup.AddSystem(sparkleSystem);
            #endregion

            #region Center Background
            SpriteSheetRuntime.SpriteSheet explosionSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");

            centre = new Sprite();
            centre.Texture = explosionSheet.Texture;
            centre.SourceRectangle = explosionSheet["TutorialBackgroundParticle"];
            centre.CenterSourceRectOrigin();
            centre.Scale = new Vector2(0.75f);
            #endregion

             #region Remove Timer
            // Hide is passed as the callback. The timer is taken out of the world straight away,
            // so it only runs once Update adds it back on arrival.
            removeTimer = new Timer(1500, Hide, 1);
            removeTimer.RemoveFromWorld();
            #endregion

            #region Set Up Curves
            SetUpCurves();
            #endregion
        }

        private void SetUpCurves()
        {
            // There are three named channels, each split into comma-separated components that
            // match the float arrays in the keys below.
            GenericScript script = new GenericScript(new CurveBinding[] 
                {
                    new CurveBinding("Centre Scale", "X,Y", ','),
                    new CurveBinding("Centre Color", "Red,Green,Blue,Alpha", ','), 
                    new CurveBinding("System Color", "Red,Green,Blue,Alpha", ',')                      
                }, CurveLoopType.Linear);

            // The scale grows from 0 to 0.75 over 1500 ms and holds until 2500 ms. In the last 200
            // ms X widens to 1.75 while Y collapses to 0.
            script.AddKey("Centre Scale", new float[] { 0f, 0f }, 0f);
            script.AddKey("Centre Scale", new float[] { 0.75f, 0.75f }, 1500f);
            script.AddKey("Centre Scale", new float[] { 0.75f, 0.75f }, 2500f);
            script.AddKey("Centre Scale", new float[] { 1.75f, 0f }, 2700f);

            script.AddKey("Centre Color", new float[] { 1f, 1f, 1f, 0f }, 0f);
            script.AddKey("Centre Color", new float[] { 1f, 1f, 1f, 1f }, 1500f);
            script.AddKey("Centre Color", new float[] { 1f, 1f, 1f, 1f }, 2500f);
            script.AddKey("Centre Color", new float[] { 1f, 1f, 1f, 0f }, 2700f);

            // The particle alpha fades in over 1500 ms and then stays opaque to the end, unlike
            // the centre colour.
            script.AddKey("System Color", new float[] { 1f, 1f, 1f, 0f }, 0f);
            script.AddKey("System Color", new float[] { 1f, 1f, 1f, 1f }, 1500f);
            script.AddKey("System Color", new float[] { 1f, 1f, 1f, 1f }, 2700f);

            genericScriptPlayer = new GenericScriptPlayer(script);
            genericScriptPlayer.EvaluateAction = () =>
                {
                    centre.Scale = genericScriptPlayer.Evaluate<Vector2>("Centre Scale", (floats) => { return Converters.ConvertToVector2(floats); });
                    centre.Color = genericScriptPlayer.Evaluate<Color>("Centre Color", (floats) => { return Converters.ConvertToColor(floats); });
                    // Only the curve's alpha is used; the RGB is kept from the current colour,
                    // which Show sets to white. The base flame then copies the sparkle colour, so
                    // both always share one alpha.
                    sparkleSystem.Color = new Color(sparkleSystem.Color, genericScriptPlayer.Evaluate<Color>("System Color", (floats) => { return Converters.ConvertToColor(floats); }).A);
                    baseFlameSystem.Color = sparkleSystem.Color;
                };
            // Once the script ends, the player leaves the world so it stops evaluating; Show adds
            // it back.
            genericScriptPlayer.ScriptCompletedEvent += delegate
                {
                    genericScriptPlayer.RemoveFromWorld();
                };
        }

        public void Show(float timeOffset)
        {
            Visible = true;
            Enabled = true;

            Vector2 v = new Vector2();

            // The offset is treated as an angle in radians, and (sin, -cos) puts 0 straight up.
            // For example, 0 gives (0, -1), so the start is 1000 units above the centre, and π/2
            // gives (1, 0), to the right.
            v.X = (float)Math.Sin(timeOffset);
            v.Y = (float)(-Math.Cos(timeOffset));            

            v.Normalize();

            Coords = WorldProperties.ScreenCenter + v * 1000f;
            // The flame starts on a circle around the centre, so this vector always points back at
            // the centre.
            direction = WorldProperties.ScreenCenter - Coords;
            direction.Normalize();

            // Everything starts transparent so nothing shows at full alpha before the script's
            // first evaluation.
            centre.Color = Color.TransparentWhite;
            sparkleSystem.Color = Color.TransparentWhite;
            baseFlameSystem.Color = Color.TransparentWhite;

            // Resetting before Play restarts the curves from 0 ms on every Show.
            genericScriptPlayer.Reset();
            genericScriptPlayer.Play();
            genericScriptPlayer.AddToWorld();

            // A previous arrival leaves the group frozen, so it must be unfrozen to emit again.
            systemGroup.Unfreeze();
        }

        public void Hide()
        {
            // The timer calls Hide, which resets the timer and takes it out of the world so that a
            // later arrival starts a fresh countdown.
            removeTimer.Reset();
            removeTimer.RemoveFromWorld();

            Visible = false;
            Enabled = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            float dt = (float)gameTime.ms() / 1000f;

            Vector2 oldCoords = Coords;

            Coords = Coords + Speed * dt * direction;

            // The dot product turns negative once the step has carried the flame past the centre.
            // The position is then restored, so the flame stops just before the centre instead of
            // overshooting.
            Vector2 retreatDiff = WorldProperties.ScreenCenter - Coords;
            if (Vector2.Dot(direction, retreatDiff) < 0)
            {
                Coords = oldCoords;

                // Once frozen, later frames skip this block, so the freeze and the timer start
                // happen only once per arrival.
                if (!sparkleSystem.IsFrozen)
                {
                    systemGroup.Freeze();

                    removeTimer.Reset();
                    removeTimer.Resume();
                    removeTimer.AddToWorld();
                }
            }

            systemGroup.Update(gameTime);
        }

        /// <summary>
        /// When hidden, each Draw method does nothing, so the caller can call all three every frame
        /// in any layering order.
        /// </summary>
        public void DrawBaseParticles(GameTime gameTime)
        {
            if (!Visible)
                return;

            baseFlameSystem.Draw(gameTime);
        }

        public void DrawSparkleParticles(GameTime gameTime)
        {
            if (!Visible)
                return;

            sparkleSystem.Draw(gameTime);
        }

        public void DrawCenter(GameTime gameTime)
        {
            if (!Visible)
                return;

            centre.Draw(gameTime);
        }
    }
}
