/*
 * Plays a timed full-screen explosion effect centred on the screen. Show resets the sprites and
 * starts a set of curve players and an event scheduler, whose callbacks at fixed offsets burst
 * sparkles, hide the god rays, release the expanding shockwave and then destroy the board's cards.
 * Update advances a shared clock that spins the orbs and star glows and, once release is set,
 * grows the shockwave and refraction sprites. Small handler methods copy curve values into sprite
 * colours and scales, bloom, colour-adjust and camera-jitter settings, and remove finished
 * players. The component stays hidden and disabled until Show is called, and the shockwave colour
 * player's trigger hides it again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    partial class HolyFlameExplosion : PBComponent
    {
        #region Static Fields

        /// <summary>
        /// Growth of the shockwave scale per second of elapsed time; at 12, half a second after
        /// release the shockwave scale reaches 6.
        /// </summary>
        static readonly float shockwaveSpreadSpeed = 12;

        #endregion
        #region Fields

        GameScreen gameScreen;
        SoundManager sound;
        Bloom bloom;
        Refract refractShader;
        ColorAdjust colorAdjust;

        Sprite refract, shockwave;
        Sprite starGlow1, starGlow2;
        Sprite brightOrb, spiritOrb1, spiritOrb2;
        GodRay[] godRays;
        
        /// <summary>
        /// Accumulated scale of the shockwave; Show resets it to zero and it only grows while
        /// release is true.
        /// </summary>
        float shockwaveRadius;

        /// <summary>
        /// Centre of the desired resolution; every sprite, the sparkle burst, the sparkle bounds
        /// and the attractor are placed here.
        /// </summary>
        Vector2 shockwaveCenter;

        /// <summary>
        /// release gates shockwave growth in UpdateShockwave; areGodRaysVisible gates god-ray
        /// update and draw, is set by Show, and is cleared by ReleaseShockwave and Hide.
        /// </summary>
        bool release, areGodRaysVisible;
        
        /// <summary>
        /// Seconds since Show, used to drive orb and star-glow rotation.
        /// </summary>
        float currentTime;

        #region PBCurve and Player Objects

        ColorCurvePlayer shockwaveColorPlayer,
                        spiritOrbColorPlayer,
                        brightDotColorPlayer,
                        starGlowColorPlayer;

        PBCurvePlayer spiritOrbScalePlayer,
                       brightDotScalePlayer,
                       starGlowScalePlayer,

                       jitterIntensityPlayer, contrastIntensityPlayer,
                       bloomIntensityPlayer,
                       redAdjustIntensityPlayer,
                       controllerRumbleCurve;

        /// <summary>
        /// Runs the timed sequence of the explosion; its callbacks fire at increasing offsets once
        /// Show resets it and adds it to the world.
        /// </summary>
        EventSchedular releaseExplosionsSchedular;

        #endregion

        #region Daughter Systems

        /// <summary>
        /// Burst from the centre at the first scheduled step.
        /// </summary>
        DynamicParticleSystem sparkleSystem;

        #endregion

        #endregion

        #region Constructor(s)

        public HolyFlameExplosion(GameScreen gameScreen)
            : base()
        {
            // Starts hidden and disabled so Update and Draw return at once until Show is called.
            base.Visible = false;
            base.Enabled = false;

            // The `as` casts give null if a service is absent or of another type.
            refractShader = PBComponent.Game.Services.GetService(typeof(Refract)) as Refract;
            bloom = PBComponent.Game.Services.GetService(typeof(Bloom)) as Bloom;
            colorAdjust = PBComponent.Game.Services.GetService(typeof(ColorAdjust)) as ColorAdjust;
            this.gameScreen = gameScreen;
            sound = SoundManager.GetSoundManager();
            shockwaveCenter = World.WorldProperties.DesiredResolution * 0.5f;

            SpriteSheet set = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
            refract = new Sprite();
            refract.Texture = set.Texture;
            refract.SourceRectangle = set["ShockWaveExplosionRefract"];
            // Centring the origin makes scaling and rotation pivot on the sprite's middle, so a
            // growing shockwave spreads evenly out from shockwaveCenter.
            refract.CenterSourceRectOrigin();
            refract.Coords = shockwaveCenter;
            shockwave = new Sprite();
            shockwave.Texture = set.Texture;
            shockwave.SourceRectangle = set["ShockWaveExplosion"];
            shockwave.CenterSourceRectOrigin();
            shockwave.Coords = shockwaveCenter;

            brightOrb = new Sprite();
            brightOrb.Texture = set.Texture;
            brightOrb.SourceRectangle = set["BrightDotParticle"];
            brightOrb.CenterSourceRectOrigin();
            brightOrb.Coords = shockwaveCenter;

            starGlow1 = new Sprite();
            starGlow1.Texture = set.Texture;
            starGlow1.SourceRectangle = set["LargeSparkleParticle"];
            starGlow1.CenterSourceRectOrigin();
            starGlow1.Coords = shockwaveCenter;
            // Pairs with starGlow1; UpdatePreExplosion keeps its rotation the negative of the
            // first, so the two spin in opposite directions.
            starGlow2 = starGlow1.Clone() as Sprite;

            SpriteSheet gameSet = PBComponent.Game.Content.Load<SpriteSheet>("GameSpriteSheet");

            spiritOrb1 = new Sprite();
            spiritOrb1.Texture = gameSet.Texture;
            spiritOrb1.SourceRectangle = gameSet["SpiritOrbFaded"];
            spiritOrb1.CenterSourceRectOrigin();
            spiritOrb1.Coords = shockwaveCenter;
            // Pairs with spiritOrb1 in the same mirrored way; colour and scale handlers copy the
            // first orb's values onto it.
            spiritOrb2 = spiritOrb1.Clone() as Sprite;

            // Ten god rays; Show shows each around brightOrb, and the 2000 step hides them all.
            godRays = new GodRay[10];
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i] = new GodRay();
            }

            // Curve players must exist before Show, which resets, plays and adds each of them.
            SetUpCurves();

            // Sequence: at 800 the sparkle burst, at 2000 god rays hidden, at 2675 shockwave
            // released, at 2750 cards destroyed, at 5500 the scheduler resets itself and leaves
            // the world. Because of this order the shockwave has already begun growing when the
            // cards are destroyed.
            releaseExplosionsSchedular = new EventSchedular();
            releaseExplosionsSchedular.Schedule(() =>
            {
                // Reset comes before Burst so each run starts the sparkle system afresh, then its
                // full ParticleCount is burst at the centre.
                sparkleSystem.Reset();
                sparkleSystem.Burst(shockwaveCenter, sparkleSystem.ParticleCount);
                sparkleSystem.AddToWorld();
            }, 800);
            releaseExplosionsSchedular.Schedule(() =>
                {

                    for (int i = 0; i < godRays.Length; i++)
                    {
                        godRays[i].Hide();
                    }
                }, 2000);
            releaseExplosionsSchedular.Schedule(() =>
            {
                ReleaseShockwave();
            }, 2675);
            releaseExplosionsSchedular.Schedule(() =>
                {
                    DestroyCards();
                }, 2750);
            releaseExplosionsSchedular.Schedule(() =>
            {
                releaseExplosionsSchedular.Reset();
                releaseExplosionsSchedular.RemoveFromWorld();
            }, 5500);
            // Kept out of the world until Show adds it back, so the schedule does not start
            // counting at construction.
            releaseExplosionsSchedular.RemoveFromWorld();

            // Particles start and end at zero scale and fade from transparent white to orange-red
            // under additive blending, drawn from the BrightDotParticle region of the explosion
            // sheet.
            ParticleParameters pp = new ParticleParameters();
            pp.startScale = Vector2.Zero;
            pp.scaleVariance = new Vector2(1);
            pp.endScale = Vector2.Zero;
            pp.lifeTime = 1500;
            pp.lifetimeVariance = 500;
            pp.rotationAmt = 2;
            pp.rotationVariance = 1;
            pp.Blending = ParticleParameters.BlendType.Additive;
            pp.Texture = set.Texture;
            pp.useAsSpriteSheet = true;
            pp.SourceRectangle = set["BrightDotParticle"];
            pp.startColor = Color.TransparentWhite;
            pp.endColor = Color.OrangeRed;

            sparkleSystem = new DynamicParticleSystem(425, Vector2.Zero,
                            0, 360, 0, ref pp,
                            DynamicParticleSystem.Priority.BurstHighPriorityLowPerformanceCost);
            sparkleSystem.IsInfinite = false;
            sparkleSystem.DrawOrder = 1;
            // Sparkles are bounded to a 600-unit square centred on shockwaveCenter, 300 to each
            // side, and the attractor pulls them back toward the centre.
            sparkleSystem.SetParticleBounds(new Rectangle((int)shockwaveCenter.X - 300,
                                                         (int)shockwaveCenter.Y - 300,
                                                         600, 600));
            sparkleSystem.AddAttractor(shockwaveCenter, 1280, 80);
        }

        #endregion

        #region Card Destruction Code

        /// <summary>
        /// Raises the chain multiplier by 16, then visits every board cell row by row. Empty cells
        /// and SpecialCards are skipped. Any other card explodes unless it is a ParchmentCard that
        /// is still readable, and only non-parchment cards add their raw value to the element
        /// manager. Dropping cards and exploding the chain each run once, after every cell has been
        /// visited.
        /// </summary>
        void DestroyCards()
        {
            gameScreen.GetElementManager.IncreaseChainMultiplier(
                16f
                );
            Point p = new Point();
            for (int row = 0; row < GameBoard.BOARD_ROWS; row++)
            {
                p.Y = row;
                for (int col = 0; col < GameBoard.BOARD_COLUMNS; col++)
                {
                    p.X = col;
                    Card card = gameScreen.GetGameBoard.GetCard(ref p);
                    if (card is SpecialCard)
                        continue;
                    if (card != null)
                    {
                        // Parchment cards explode only when IsUnreadable; readable ones are left
                        // on the board.
                        if (!(card is ParchmentCard) || (card as ParchmentCard).IsUnreadable)
                        {
                            card.HolyFlameExplode();

                            // Exploded parchment cards add no raw value.
                            if (!(card is ParchmentCard))
                            {
                                gameScreen.GetElementManager.AddRawValue(card);
                            }
                        }
                    }
                }
            }
            gameScreen.GetGameBoard.DropCards();
            gameScreen.GetChainManager.ExplodeChain();
        }

        #endregion

        #region Show, Hide and Release

        /// <summary>
        /// Restarts the effect from the beginning. The clock, radius and release flag are cleared,
        /// orbs and glows are made transparent, and the orbs, shockwave and refraction get zero
        /// scale, so nothing shows until the curves drive them. Each pre-explosion player is reset,
        /// played and added to the world. The shockwave colour player is not started here;
        /// ReleaseShockwave starts it.
        /// </summary>
        public void Show()
        {
            base.Visible = true;
            base.Enabled = true;
            release = false;
            currentTime = 0;
            shockwaveRadius = 0;
            starGlow1.Color = Color.TransparentWhite;
            starGlow2.Color = Color.TransparentWhite;
            spiritOrb1.Color = Color.TransparentWhite;
            spiritOrb2.Color = Color.TransparentWhite;
            brightOrb.Color = Color.TransparentWhite;
            spiritOrb1.Scale = Vector2.Zero;
            spiritOrb2.Scale = Vector2.Zero;
            brightOrb.Scale = Vector2.Zero;
            shockwave.Scale = Vector2.Zero;
            refract.Scale = Vector2.Zero;

            spiritOrbColorPlayer.Reset();
            spiritOrbColorPlayer.Play();
            spiritOrbColorPlayer.AddToWorld();

            spiritOrbScalePlayer.Reset();
            spiritOrbScalePlayer.Play();
            spiritOrbScalePlayer.AddToWorld();

            brightDotColorPlayer.Reset();
            brightDotColorPlayer.Play();
            brightDotColorPlayer.AddToWorld();

            brightDotScalePlayer.Reset();
            brightDotScalePlayer.Play();
            brightDotScalePlayer.AddToWorld();

            jitterIntensityPlayer.Reset();
            jitterIntensityPlayer.Play();
            jitterIntensityPlayer.AddToWorld();

            contrastIntensityPlayer.Reset();
            contrastIntensityPlayer.Play();
            contrastIntensityPlayer.AddToWorld();

            bloomIntensityPlayer.Reset();
            bloomIntensityPlayer.Play();
            bloomIntensityPlayer.AddToWorld();

            starGlowScalePlayer.Reset();
            starGlowScalePlayer.Play();
            starGlowScalePlayer.AddToWorld();

            starGlowColorPlayer.Reset();
            starGlowColorPlayer.Play();
            starGlowColorPlayer.AddToWorld();

            redAdjustIntensityPlayer.Reset();
            redAdjustIntensityPlayer.Play();
            redAdjustIntensityPlayer.AddToWorld();

            areGodRaysVisible = true;
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Show(brightOrb);
            }

            // Re-arms the scheduler and adds it back to the world; it removes itself again at its
            // 5500 step.
            releaseExplosionsSchedular.Reset();
            releaseExplosionsSchedular.IsPaused = false;
            releaseExplosionsSchedular.AddToWorld();

            bloom.Visible = true;
            // Bloom starts with zero extract intensity; bloomintensity later feeds the curve value
            // into it, and the bloom player's trigger turns bloom off.
            bloom.ExtractIntensity = 0.0f;
            bloom.BloomIntensity = 1.0f;

            CameraScripts.JitterCamera();
            controllerRumbleCurve.Reset();
            controllerRumbleCurve.Play();
            // Controller rumble for player one follows the same curve player that was just
            // restarted.
            InputManager.GetInputManager().SetVibration(PlayerIndex.One, controllerRumbleCurve);
        }

        /// <summary>
        /// Starts the shockwave phase: UpdateShockwave begins growing it, god rays stop updating
        /// and drawing, and the shockwave colour curve starts. That curve's trigger later hides the
        /// whole component.
        /// </summary>
        void ReleaseShockwave()
        {
            release = true;
            areGodRaysVisible = false;

            shockwaveColorPlayer.Reset();
            shockwaveColorPlayer.Play();
            shockwaveColorPlayer.AddToWorld();
        }

        /// <summary>
        /// Only hides and disables; players and the scheduler are left as they are.
        /// </summary>
        void Hide()
        {
            base.Visible = false;
            base.Enabled = false;
            areGodRaysVisible = false;
        }

        #endregion

        #region Update Subroutiine

        void UpdateShockwave(GameTime gameTime)
        {
            // Before release, the shockwave and refraction stay at the zero scale set by Show.
            if (release)
            {
                // Frame time divided by 1000; a frame value of 16 gives 0.016, adding 0.192 to the
                // radius at speed 12.
                float time = gameTime.ms() / 1000f;
                shockwaveRadius += time * shockwaveSpreadSpeed;
                shockwave.Scale = new Vector2(shockwaveRadius);
                // The refraction sprite is kept 0.55 larger than the shockwave, e.g. radius 3
                // gives refraction scale 3.55.
                refract.Scale = new Vector2(shockwaveRadius + .55f);

                shockwave.Update(gameTime);
                refract.Update(gameTime);
            }
        }

        void UpdatePreExplosion(GameTime gameTime)
        {
            if (areGodRaysVisible)
            {
                for (int i = 0; i < godRays.Length; i++)
                {
                    godRays[i].Update(gameTime);
                }
            }
            // spiritOrb2 copies the negated rotation so the pair turns in mirror image.
            spiritOrb1.Rotate(currentTime * 50);
            spiritOrb2.Rotation = -spiritOrb1.Rotation;

            // Star glows use 150 against the orbs' 50, so their rotation amount grows three times
            // as fast.
            starGlow1.Rotate(currentTime * 150.0f);
            starGlow2.Rotation = -starGlow1.Rotation;
        }

        #endregion
        #region Update, Draw, and Helpers

        public override void Update(GameTime gameTime)
        {
            // A disabled component skips everything, including the clock.
            if (!base.Enabled)
                return;
            // The clock advances before the sub-updates so rotations use this frame's time.
            currentTime += gameTime.ms() / 1000f;
            UpdateShockwave(gameTime);
            UpdatePreExplosion(gameTime);
        }

        /// <summary>
        /// Layers, back to front: god rays, star glows, a smaller additive copy of the star glows,
        /// then the spirit orbs and the bright orb.
        /// </summary>
        void DrawPreExplosion(GameTime gameTime)
        {
            if (areGodRaysVisible)
            {
                for (int i = 0; i < godRays.Length; i++)
                {
                    godRays[i].Draw(gameTime);
                }
            }

            this.starGlow1.Draw(gameTime);
            this.starGlow2.Draw(gameTime);

            Set3D();
            // The second star-glow pass runs in its own additive sprite batch.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            // Dividing changes the stored Scale, so the reduced size stays until something sets
            // Scale again.
            this.starGlow1.Scale /= 1.5f;
            this.starGlow2.Scale /= 1.5f;

            this.starGlow1.Draw(gameTime);
            this.starGlow2.Draw(gameTime);

            spriteBatch.End();
            Unset3D();

            spiritOrb1.Draw(gameTime);
            spiritOrb2.Draw(gameTime);
            brightOrb.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!base.Visible)
                return;
            DrawPreExplosion(gameTime);
            // The shockwave is drawn last so it sits over everything drawn before it.
            shockwave.Draw(gameTime);
        }

        #endregion

        #region Setup Curves

        /// <summary>
        /// Same sparkle burst as the 800 scheduled step.
        /// </summary>
        void spiritOrbTrigger()
        {
            sparkleSystem.Reset();
            sparkleSystem.Burst(shockwaveCenter, sparkleSystem.ParticleCount);
            sparkleSystem.AddToWorld();
        }

        /// <summary>
        /// Hides every god ray, as the 2000 scheduled step does.
        /// </summary>
        void godrays()
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Hide();
            }
        }
        void shockwaveTrigger()
        {
            ReleaseShockwave();
        }
        void destroyCards()
        {
            DestroyCards();
        }

        /// <summary>
        /// Same as the final scheduled step: the scheduler resets and leaves the world.
        /// </summary>
        void eventschedular()
        {
            releaseExplosionsSchedular.Reset();
            releaseExplosionsSchedular.RemoveFromWorld();
        }

        /// <summary>
        /// Shockwave and refraction take the same colour from the shockwave colour curve.
        /// </summary>
        void shockwave_and_refract()
        {
            shockwave.Color = shockwaveColorPlayer.GetColor();
            refract.Color = shockwaveColorPlayer.GetColor();
        }
        /// <summary>
        /// Ends the effect: the shockwave colour player leaves the world, and the component is
        /// hidden and disabled.
        /// </summary>
        void shockwaveColorPlayer_Trigger()
        {
            shockwaveColorPlayer.RemoveFromWorld();
            Hide();
        }
        /// <summary>
        /// The second orb copies the first's colour so the pair stays matched.
        /// </summary>
        void spiritorb1_and_2()
        {
            spiritOrb1.Color = spiritOrbColorPlayer.GetColor();
            spiritOrb2.Color = spiritOrb1.Color;
        }
        /// <summary>
        /// Removes the player from the world when its trigger fires; the other _Trigger handlers
        /// below do the same for their own players.
        /// </summary>
        void spiritOrbColorPlayer_Trigger()
        {
            spiritOrbColorPlayer.RemoveFromWorld();
        }

        void brightorb()
        {
            brightOrb.Color = brightDotColorPlayer.GetColor();
        }
        void brightDotColorPlayer_Trigger()
        {
            brightDotColorPlayer.RemoveFromWorld();
        }

        void starglow1_and2()
        {
            starGlow1.Color = starGlowColorPlayer.GetColor();
            starGlow2.Color = starGlow1.Color;
        }

        /// <summary>
        /// The curve value is used for both axes, giving uniform scale, and the second orb copies
        /// it.
        /// </summary>
        void spiritOrb1_and2()
        {
            spiritOrb1.Scale = new Vector2(spiritOrbScalePlayer.Evaluate());
            spiritOrb2.Scale = spiritOrb1.Scale;
        }

        void spiritOrbScalePlayer_Trigger()
        {
            spiritOrbScalePlayer.RemoveFromWorld();
        }

        void brightOrbScale()
        {
            brightOrb.Scale = new Vector2(brightDotScalePlayer.Evaluate());
        }

        void brightDotScalePlayer_Trigger()
        {
            brightDotScalePlayer.RemoveFromWorld();
        }

        void jitterintensity()
        {
            CameraScripts.JitterIntensity = jitterIntensityPlayer.Evaluate();
        }
        /// <summary>
        /// Jitter is zeroed and stopped before PlayLv3Script, so the follow-on camera script starts
        /// from a still camera.
        /// </summary>
        void jitterIntensityPlayer_Trigger()
        {
            CameraScripts.JitterIntensity = 0.0f;
            CameraScripts.StopJitter();
            jitterIntensityPlayer.RemoveFromWorld();
            CameraScripts.PlayLv3Script();
        }

        void contrastintensity()
        {
            colorAdjust.ContrastIntensity = contrastIntensityPlayer.Evaluate();
        }
        void contrastIntensityPlayer_Trigger()
        {
            contrastIntensityPlayer.RemoveFromWorld();
        }

        void bloomintensity()
        {
            bloom.ExtractIntensity = bloomIntensityPlayer.Evaluate();
        }
        /// <summary>
        /// Bloom stays off after this; Show turns it back on.
        /// </summary>
        void bloomIntensityPlayer_Trigger()
        {
            bloomIntensityPlayer.RemoveFromWorld();
            bloom.Visible = false;
        }

        void starGlow1_and_2()
        {
            starGlow1.Scale = new Vector2(starGlowScalePlayer.Evaluate());
            starGlow2.Scale = starGlow1.Scale;
        }

        /// <summary>
        /// One curve value drives blue and green while red is left untouched, so lowering it shifts
        /// the picture toward red.
        /// </summary>
        void redAdjustIntensity()
        {
            float val = redAdjustIntensityPlayer.Evaluate();
            colorAdjust.BlueIntensity = val;
            colorAdjust.GreenIntensity = val;
        }
        #endregion
    }
}
