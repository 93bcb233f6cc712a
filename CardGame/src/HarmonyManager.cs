/*
 * Drives the game's mood from element harmony by cross-fading game and horror music, scheduling
 * thunder and growl sounds, and tinting the screen's color. Update runs each frame: it springs the
 * current music, dread and saturation values toward targets, then derives new targets from the
 * average element harmony and the weakest element's charge. The thunder and growl timers start
 * detached and are attached by Update only when harmony is low or an element is broken. Each timer
 * callback re-arms itself with a fresh random delay, or detaches itself once its condition no
 * longer holds. IncrementUnbalance plays a brightness and contrast flash and a camera script.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CardGame
{
    public class HarmonyManager : PBComponent
    {
	    SoundManager sound;
        BackgroundScreen backgroundScreen;

        ColorAdjust colorAdjust;

        /// <summary>
        /// Plays the flash curve built in SetUpCurves; it stays paused until IncrementUnbalance
        /// starts it.
        /// </summary>
        PBCurvePlayer contrastIntensity; 

        ElementManager elementManager;
        Random rand;

        Timer thunderTimer;
        Timer growlTimer;
        Timer killHorrerMusic;

        /// <summary>
        /// Targets in the 0 to 100 range that musicVolume and dreadVolume are sprung toward each
        /// frame.
        /// </summary>
        float desiredMusicVolume;
        float desiredDreadVolume;

        float musicVolume;
        float dreadVolume;

        float saturation;
        float desiredSaturation;

        Spring volumeSpring; 


        public HarmonyManager(ElementManager elementManager)
        {
	        sound = SoundManager.GetSoundManager();

            this.colorAdjust = (ColorAdjust) Game.Services.GetService(typeof(ColorAdjust));
            this.backgroundScreen = (BackgroundScreen) Game.Services.GetService(typeof(BackgroundScreen));
            SetUpCurves();

            this.elementManager = elementManager;
            this.rand = new Random();

            // Created with a random first delay, then detached at once, so no thunder plays until
            // Update attaches the timer.
            thunderTimer = new Timer(rand.Next(15000, 25000), PlayThunder);
            thunderTimer.RemoveFromWorld();

            growlTimer = new Timer(rand.Next(15000, 40000), PlayGrowl);
            growlTimer.RemoveFromWorld();

            // Stops every horror music instance immediately, then detaches itself so it does not
            // fire again.
            killHorrerMusic = new Timer(6000, delegate()
				{
					sound.StopAllInstancesOf("Horror Music", AudioStopOptions.Immediate);

					killHorrerMusic.RemoveFromWorld();
				});

            killHorrerMusic.RemoveFromWorld();

            volumeSpring = new Spring(0, 1.75f);

            this.saturation = 1;
            this.desiredSaturation = 1;
        }

        private void PlayThunder()
        {
	        float averageHarmony = elementManager.CalculateAverageElementHarmony();

	        // Detaches itself when harmony has recovered above the thunder threshold; Update
	        // re-attaches it once average harmony falls into (0, 0.32].
	        if (averageHarmony > 0.32f || elementManager.Harmony.Equals(0))
	        {
		        thunderTimer.RemoveFromWorld();
				return;
	        }

	        // Outside normal play, such as when paused, it waits another full period without
	        // making a sound.
	        if (elementManager.GameScreen.GetGameState != GameScreen.GameState.Playing)
	        {
		        thunderTimer.Reset();
				return;
	        }

	        sound.PlaySound("Thunder");

	        // Picks a new delay between 15000 and 24999 for the next thunderclap.
	        thunderTimer.TimeLimit = rand.Next(15000, 25000);
			thunderTimer.Reset();
        }

		private void PlayGrowl()
		{
			int brokenElementCount = elementManager.GetBrokenElementCount();
			float harmony = elementManager.Harmony;

			// Stops growling once nothing is broken or harmony has reached zero; Update
			// re-attaches the timer when an element breaks again.
			if (brokenElementCount < 1 || harmony == 0)
			{
				growlTimer.RemoveFromWorld();
				return;
			}

			if (brokenElementCount == 0)
			{
				growlTimer.Reset();
				return;
			}

			Cue c = sound.PlaySound("Growl");
			c.SetVariable("Volume", 70);

			growlTimer.TimeLimit = rand.Next(15000, 40000);
			growlTimer.Reset();
		}

        private void SetUpCurves()
        {
            // Keys 0, 325 and 650 make brightness rise from 1 to 10.5 and fall back to 1.
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1));
            curve.AddKey(new CurveKey(325, 10.5f));
            curve.AddKey(new CurveKey(650, 1));

            this.contrastIntensity = new PBCurvePlayer(curve);
            this.contrastIntensity.Pause();
            // When the flash ends, the color adjustment goes back to its defaults.
            contrastIntensity.ScriptCompletedEvent += delegate()
                {
                    this.colorAdjust.ResetToDefaults();
                };
        }

        public void DecrementUnbalance()
        {
            backgroundScreen.DecrementUnbalance();
        }

        public void IncrementUnbalance()
        {
            backgroundScreen.IncrementUnbalance();
            contrastIntensity.Reset();
            contrastIntensity.Play();

            CameraScripts.PlayHarmonyLostScript();
        }

        public void SetUnbalance(int harmony)
        {
            backgroundScreen.SetUnbalance(harmony);


        }

        public override void Update(GameTime gameTime)
        {
            // In the tutorial nothing is smoothed, retargeted or updated, including the base
            // component.
            if (elementManager.GameScreen.GetGameState == GameScreen.GameState.Tutorial)
            {
                return;
            }

            // Moves each smoothed value toward its target by the spring force scaled by
            // gameTime.ms(), so the volumes and saturation drift rather than jump.
            musicVolume += volumeSpring.CalculateForce(musicVolume, desiredMusicVolume).X / gameTime.ms();
            dreadVolume += volumeSpring.CalculateForce(dreadVolume, desiredDreadVolume).X / gameTime.ms();

            saturation += volumeSpring.CalculateForce(saturation, desiredSaturation).X / gameTime.ms();

            float averageElementHarmony = elementManager.CalculateAverageElementHarmony();
            float weakestCharge = elementManager.FindWeakestElement().Charge / 100;
            // Weights the weakest element at 70 percent. For example, average 0.5 and charge 20
            // give 0.5 + 0.7 * (0.2 - 0.5) = 0.29.
            float finalMetric = MathHelper.Lerp(averageElementHarmony, weakestCharge, 0.7f);

            contrastIntensity.Update(gameTime);

            if(!contrastIntensity.IsPaused)
            {
                // During the flash, contrast is the reciprocal of brightness, so their product,
                // used as saturation, stays 1; at the 10.5 peak, contrast is about 0.095.
                colorAdjust.BrightnessIntensity = contrastIntensity.Evaluate();
                colorAdjust.ContrastIntensity = 1f / colorAdjust.BrightnessIntensity;
                colorAdjust.SaturationIntensity = colorAdjust.BrightnessIntensity * colorAdjust.ContrastIntensity;
            }
            else
            {
				// Saturation falls only below an average of 0.40. At 0.2, hLoss is 0.5 and the
				// target is 0.575; at 0.40 or above it stays 1.
				float hLoss = 1 - (averageElementHarmony / 0.40f);

				if (hLoss < 0) hLoss = 0;

				desiredSaturation = MathHelper.Lerp(1, 0.15f, hLoss);

				colorAdjust.SaturationIntensity = saturation;

				float clampedBalance = MathHelper.Clamp(finalMetric * 100, 15, 35);
			   
				// Maps the clamped range 15 to 35 onto 0 to 100 and inverts it. A metric of 0.29
				// gives 29, then 70, so dread is 30 and music is 70.
				desiredDreadVolume = (clampedBalance - 15) * 5;
				desiredDreadVolume = (float)Math.Floor(MathHelper.Clamp(desiredDreadVolume, 0, 100));
				desiredDreadVolume = 100 - desiredDreadVolume;
				desiredMusicVolume = 100 - desiredDreadVolume;

				if (desiredDreadVolume > 0 && averageElementHarmony > 0 && !sound.IsPlaying("Horror Music"))
				{
					// Starts silent so the sprung dreadVolume fades it in.
					Cue c = sound.PlaySound("Horror Music");
					c.SetVariable("Volume", 0);
				}

				if (averageElementHarmony <= 0.32f && averageElementHarmony > 0 && !this.thunderTimer.IsInWorld)
				{
					this.thunderTimer.AddToLevel();
				}

				if (elementManager.GetBrokenElementCount() >= 1 && !this.growlTimer.IsInWorld)
				{
					this.growlTimer.AddToLevel();
				}

				// Stops with the authored fade once the metric reaches 35 or more.
				if (desiredDreadVolume == 0)
				{
					sound.StopSound("Horror Music", AudioStopOptions.AsAuthored);
				}

				Cue instance = sound.FindCue("Game Music");

				if (instance != null)
				{
					instance.SetVariable("Volume", musicVolume);
				}

				instance = sound.FindCue("Horror Music");

				if (instance != null)
				{
					instance.SetVariable("Volume", dreadVolume);
				}
            }

            backgroundScreen.LerpUnbalance(finalMetric);

            base.Update(gameTime);
        }
    }
}
