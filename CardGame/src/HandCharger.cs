/*
 * Plays a timed charging effect at the screen center. The parts are 75 small flames released one
 * after another at shrinking intervals, an orb with a bright center dot, two counter-rotating
 * sparkles, and two particle systems grouped so they can be frozen and unfrozen together. Show
 * resets the release counter and the sprite colors, then restarts an event scheduler that drives
 * the sequence. The scheduler starts the flame timer at once, restarts the orb player at 3000, and
 * runs the particle group only between 9500 and 15000. Update advances the flames, particles and
 * sprite spin, and Draw layers everything in passes that switch 3D state on and off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{    
    partial class HandCharger : PBComponent
    {
        // Variables
        private static readonly float DefaultFlameReleaseDelay = 200f;
        private Sprite[] sparkles;
        private Sprite spiritOrb, spiritCenter;
        private MiniHolyFlame[] smallFlames;
        private GenericScriptPlayer orbPlayer;
        private EventSchedular schedular;

        /// <summary>
        /// Fires once per flame; each firing shows the next flame and shortens its own limit, so
        /// releases come faster as the sequence goes on.
        /// </summary>
        private Timer releaseNextFlameTimer;
        /// <summary>
        /// Current wait between releases; Show puts it back to DefaultFlameReleaseDelay and each
        /// release takes 5 off it.
        /// </summary>
        private float nextFlameReleaseDelay;
        /// <summary>
        /// Index of the next flame in smallFlames to release, counting from 0 up to
        /// smallFlames.Length.
        /// </summary>
        private int flameIndex;

        // Flame Propulsion
        private DynamicParticleSystem flameSystem, glowSystem;
        private ParticleSystemGroup particleGroup;

        public HandCharger()
        {  
            // All 75 flames are built once here and reused each time Show runs.
            smallFlames = new MiniHolyFlame[75];
            for (int i = 0; i < smallFlames.Length; i++)
            {
                smallFlames[i] = new MiniHolyFlame();
            }

            // The scheduled actions read their fields only when they run, so they can be scheduled
            // before the timer and particle group are created below; the scheduler is not added to
            // a level until Show.
            schedular = new EventSchedular();
            schedular.Schedule(() =>
            {
                // At time 0 the flame timer restarts and joins level 1, so releases begin as soon
                // as Show starts the scheduler.
                releaseNextFlameTimer.Reset();
                releaseNextFlameTimer.Resume();
                releaseNextFlameTimer.AddToLevel(1, 0);
            }, 0);

            schedular.Schedule(() =>
            {
                // At 3000 the orb script player is restarted and added to level 1.
                orbPlayer.Reset();
                orbPlayer.Play();
                orbPlayer.AddToLevel(1, 0);
            }, 3000);

            // The particle propulsion runs only between 9500 and 15000; the group is frozen at
            // construction, so it stays still before then.
            schedular.Schedule(() => { particleGroup.Unfreeze(); }, 9500);
            schedular.Schedule(() => { particleGroup.Freeze(); }, 15000);

            // Timers
            releaseNextFlameTimer = new Timer(DefaultFlameReleaseDelay, () =>
            {
                // random.Next(10000) gives a value from 0 to 9999, so each flame gets its own
                // argument to Show.
                smallFlames[flameIndex].Show(random.Next(10000));
                flameIndex++;

                // After the 75th release the timer is paused and taken out of the world, which
                // ends the sequence.
                if (flameIndex == smallFlames.Length)
                {
                    releaseNextFlameTimer.Pause();
                    releaseNextFlameTimer.RemoveFromWorld();
                }

                // Each release cuts the wait by 5: starting from 200, the gap after the first
                // release becomes 195, after the second 190, and so on.
                nextFlameReleaseDelay = nextFlameReleaseDelay - 5.0f;
                releaseNextFlameTimer.TimeLimit = nextFlameReleaseDelay;
                releaseNextFlameTimer.Reset();
            }, -1);
            // The timer starts outside the world and joins level 1 only through the scheduler's
            // first action.
            releaseNextFlameTimer.RemoveFromWorld();

            // Particle propulsion
            SpriteSheet particleSpriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            // Flame particles are light cyan with additive blending, shrink from full size to
            // nothing and fade to transparent over a 1750 life, with start positions spread by 25
            // on each axis.
            ParticleParameters systemToCombineParticleParameters = new ParticleParameters();
            systemToCombineParticleParameters.useAsSpriteSheet = true;
            systemToCombineParticleParameters.Texture = particleSpriteSheet.Texture;
            systemToCombineParticleParameters.SourceRectangle = particleSpriteSheet["SpiritualFlame"];
            systemToCombineParticleParameters.lifeTime = 1750.0f;
            systemToCombineParticleParameters.startColor = Color.LightCyan;
            systemToCombineParticleParameters.endColor = Color.TransparentWhite;
            systemToCombineParticleParameters.startScale = Vector2.One;
            systemToCombineParticleParameters.endScale = Vector2.Zero;
            systemToCombineParticleParameters.rotationAmt = -4.0f;
            systemToCombineParticleParameters.rotationVariance = 4.0f;
            systemToCombineParticleParameters.speed = -2.0f;
            systemToCombineParticleParameters.startPosVariance = new Vector2(25.0f);
            systemToCombineParticleParameters.Blending = ParticleParameters.BlendType.Additive;
            // The flame system has 350 particles and draw and update order 0, one below the glow
            // system.
            flameSystem = new DynamicParticleSystem(350, WorldProperties.ScreenCenter, 90.0f, 110.0f, 0.0f,
                                                                    ref systemToCombineParticleParameters, DynamicParticleSystem.Priority.Highest);
            flameSystem.DrawOrder = 0;
            flameSystem.UpdateOrder = 0;

            // Glow particles are light blue with translucent blending, start at 5.75 scale and
            // shrink to zero over a 2150 life, longer than the flames; the system has 250
            // particles.
            ParticleParameters systemToCombineParticleParameters2 = new ParticleParameters();
            systemToCombineParticleParameters2.useAsSpriteSheet = true;
            systemToCombineParticleParameters2.Texture = particleSpriteSheet.Texture;
            systemToCombineParticleParameters2.SourceRectangle = particleSpriteSheet["SmallSparkleParticle"];
            systemToCombineParticleParameters2.lifeTime = 2150.0f;
            systemToCombineParticleParameters2.startColor = Color.LightBlue;
            systemToCombineParticleParameters2.endColor = Color.TransparentWhite;
            systemToCombineParticleParameters2.startScale = new Vector2(5.75f);
            systemToCombineParticleParameters2.endScale = new Vector2(0.0f);
            systemToCombineParticleParameters2.rotationAmt = -4.0f;
            systemToCombineParticleParameters2.rotationVariance = 4.0f;
            systemToCombineParticleParameters2.speed = -2.0f;
            systemToCombineParticleParameters2.startPosVariance = new Vector2(25.0f);
            systemToCombineParticleParameters2.Blending = ParticleParameters.BlendType.Translucent;
            glowSystem = new DynamicParticleSystem(250, WorldProperties.ScreenCenter, 90.0f, 110.0f, 0.0f,
                                                                                ref systemToCombineParticleParameters2, DynamicParticleSystem.Priority.Highest);
            glowSystem.DrawOrder = 1;
            glowSystem.UpdateOrder = 1;

            // Grouping lets the scheduler freeze and unfreeze both systems with one call.
            particleGroup = new ParticleSystemGroup();
            particleGroup.AddSystem(glowSystem);
            particleGroup.AddSystem(flameSystem);
            particleGroup.Coords = WorldProperties.ScreenCenter;
            particleGroup.Freeze();

            // Sparkles
            sparkles = new Sprite[2];
            sparkles[0] = new Sprite();
            sparkles[0].Texture = particleSpriteSheet.Texture;
            sparkles[0].SourceRectangle = particleSpriteSheet["LargeSparkleParticle"];
            sparkles[0].CenterSourceRectOrigin();
            sparkles[0].Coords = WorldProperties.ScreenCenter;
            // The second sparkle is cloned after setup, so it shares the first one's texture,
            // source rectangle, origin and position.
            sparkles[1] = sparkles[0].Clone() as Sprite;

            // Orb 
            SpriteSheet gameSpriteSheet = Game.Content.Load<SpriteSheet>("GameSpriteSheet");
            spiritOrb = new Sprite();
            spiritOrb.Texture = gameSpriteSheet.Texture;
            spiritOrb.SourceRectangle = gameSpriteSheet["SpiritOrbFaded"];
            spiritOrb.CenterSourceRectOrigin();
            spiritOrb.Coords = WorldProperties.ScreenCenter;

            spiritCenter = new Sprite();
            spiritCenter.Texture = particleSpriteSheet.Texture;
            spiritCenter.SourceRectangle = particleSpriteSheet["BrightDotParticle"];
            spiritCenter.CenterSourceRectOrigin();
            spiritCenter.Coords = WorldProperties.ScreenCenter;

            SetUpCurves();
        }

        public void Show()
        {
            // Resets release state, so a repeated Show releases from the first flame at the
            // default 200 gap.
            flameIndex = 0;
            nextFlameReleaseDelay = DefaultFlameReleaseDelay;

            // All four sprites start fully transparent each time the effect is shown.
            spiritCenter.Color = Color.TransparentWhite;
            spiritOrb.Color = Color.TransparentWhite;
            sparkles[0].Color = Color.TransparentWhite;
            sparkles[1].Color = Color.TransparentWhite;

            // Restarting the scheduler replays its four timed actions from zero.
            schedular.Reset();
            schedular.IsPaused = false;
            schedular.AddToLevel(1, 0);
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedTime = gameTime.ms();

            for (int i = 0; i < smallFlames.Length; i++)
            {
                smallFlames[i].Update(gameTime);
            }

            particleGroup.Update(gameTime);

            // Spin is scaled by frame time at 15 degrees per second, so a 16 ms frame adds 0.016 ×
            // 0.2618 ≈ 0.0042 radians; the second sparkle mirrors the first and turns the other
            // way.
            sparkles[0].Rotation += (elapsedTime / 1000.0f) * MathHelper.ToRadians(15);
            sparkles[1].Rotation = -sparkles[0].Rotation;

            // The center dot turns at 3 degrees per second, one fifth of the sparkle rate.
            spiritCenter.Rotation += (elapsedTime / 1000.0f) * MathHelper.ToRadians(3f);
        }

        public override void Draw(GameTime gameTime)
        {
            sparkles[0].Draw(gameTime);

            // The orb is drawn twice with its rotation negated in between, which gives two
            // mirrored copies; the stored rotation stays flipped afterward, so the two
            // orientations swap order each frame.
            spiritOrb.Draw(gameTime);

            spiritOrb.Rotation = -spiritOrb.Rotation;
            spiritOrb.Draw(gameTime);

            // The second sparkle and the center dot are drawn in their own additive batch inside a
            // 3D state pair that ends at Unset3D.
            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            sparkles[1].Draw(gameTime);

            spiritCenter.Draw(gameTime);
            
            spriteBatch.End();
            Unset3D();

            // Flame centers are drawn between the two 3D passes.
            for (int i = 0; i < smallFlames.Length; i++)
            {
                smallFlames[i].DrawCenter(gameTime);
            }

            Set3D();

            particleGroup.Draw(gameTime);

            {
                // Render states are set once from the first flame's base particle parameters
                // before the loop, so every flame's base particles draw under those settings; the
                // sparkle pass below works the same way.
                ParticleParameters parameters = smallFlames[0].BaseParticleParams;
                DynamicParticleSystem.SetSystemRenderStates(ref parameters);

                for (int i = 0; i < smallFlames.Length; i++)
                {
                    smallFlames[i].DrawBaseParticles(gameTime);
                }

                parameters = smallFlames[0].SparkleParticleParams;
                DynamicParticleSystem.SetSystemRenderStates(ref parameters);

                for (int i = 0; i < smallFlames.Length; i++)
                {
                    smallFlames[i].DrawSparkleParticles(gameTime);
                }

                // Closes the 3D state that was opened before the particle group was drawn.
                Unset3D();
            }
        }

        /// <summary>
        /// One generator is shared by all HandCharger instances for the flame release values.
        /// </summary>
        private static Random random = new Random();
    }
}
