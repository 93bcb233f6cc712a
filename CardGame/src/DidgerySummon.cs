/*
 * Plays a timed summon cutscene: Show hides the background and noise, raises bloom, and starts a
 * bloom curve, a camera script and an event scheduler in level 1. Each frame, Update drives the
 * scripted camera, the cloud renderer, the orbiting holy flames and the hand. Meanwhile the
 * scheduler fires cues that bring in the hand, the charger, both flames, the shockwave and the
 * ejection. The last cue, EndSummon, tears the effects down, returns the world to level 0 and
 * calls Hide. Hide restores the bloom values saved in Show and the background, then invokes the
 * callback given to Show.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame {
    public class DidgerySummon : PBComponent {

        /// <summary>
        /// Kept in a field so each Evaluate call in UpdateCamera reuses one delegate, instead of
        /// converting the method group to a new delegate every frame.
        /// </summary>
        private Converter<float[], Vector3> convertToVec;
        private Camera3D camera;

        private CloudRenderer cloudRenderer;
        private BackgroundScreen backgroundScreen;

        private Hand hand;
        private HandCharger handCharger;

        private EventSchedular schedular;

        /// <summary>
        /// Index 0 is brought in by the 26000 cue and index 1 by the 30200 cue; both are ejected by
        /// the same cue.
        /// </summary>
        private HolyFlame[] holyFlames;

        private Noise noise;

        private Bloom bloom;
        private ColorAdjust colorAdjust;
       
        //restore levels
        private float restoreBloomIntensity ;
        private float restoreBloomExtract ;
        private float restoreBloomBlurAmt ;
        private float restoreBloomContrastIntensity ;

        private PBCurvePlayer bloomIntensityPlayerShow;
        private GenericScriptPlayer cameraScript;

        /// <summary>
        /// Set in Show and invoked at the end of Hide without a null check, so Show must run before
        /// Hide.
        /// </summary>
        private Action summonFinishedMethod;

        public DidgerySummon(GameScreen gameScreen) {

            convertToVec = ConvertToVec3;

            camera = new Camera3D(MathHelper.Pi / 4, 0.5f, 2000);
            SpringCameraHandler handler = new SpringCameraHandler();
            handler.PositionSpring.SpringStiffness = 0.15f;
            // UpdateCamera only writes DesiredTransform, so easing toward it is left to this
            // spring handler, whose position spring gets stiffness 0.15.
            camera.CameraUpdater = handler;
            // The start pose must be set before SetUpCurves, because every camera key is built
            // from CurrentTransform at that moment: position (-1000, 295, 0), turned -90 degrees
            // about Y.
            Vector3 camPos = new Vector3(-1000, 295, 0);
            camera.SetCamPosImmediate(ref camPos);
            camera.SetRotationImmediate(new Vector3(0, MathHelper.ToRadians(-90), 0));

            // An effect that is missing or of another type leaves its field null through the as
            // cast; bloom and noise are null-checked before every use.
            noise = World.PostProcessEffects.GetEffect("Noise") as Noise;
            bloom = World.PostProcessEffects.GetEffect("Bloom") as Bloom;
            colorAdjust = World.PostProcessEffects.GetEffect("ColorAdjust") as ColorAdjust;

            cloudRenderer = new CloudRenderer(camera);

            hand = new Hand();
            hand.WorldMatrix = Matrix.CreateTranslation(new Vector3(1000, -10, 100));
            
            handCharger = new HandCharger();

            SetUpCurves();

            holyFlames = new HolyFlame[2];
            for (int i = 0; i < holyFlames.Length; i++) {
                holyFlames[i] = new HolyFlame(gameScreen.GetExplosionManager);
                holyFlames[i].RotationSpeed = 1800;
            }

            // Cue times in milliseconds after Show. EndSummon must stay last, because it tears down and
            // calls Hide.
            schedular = new EventSchedular();
            schedular.Schedule(ShowHand, 8225);
            schedular.Schedule(ShowHandCharger, 16000);
            schedular.Schedule(ShowFirstHolyFlame, 26000);
            schedular.Schedule(ShowSecondHolyFlame, 30200);
            schedular.Schedule(ReleaseShockwave, 34000);
            schedular.Schedule(EjectHolyFlames, 34500);
            schedular.Schedule(EndSummon, 39000);
        }

        private float zoom = 1;
        private Vector3 translation = Vector3.Zero;
        private Vector3 previousRotation = Vector3.One;

        /// <summary>
        /// Expects at least three values, in X, Y, Z order, as produced by the "X, Y, Z" bindings
        /// in SetUpCurves.
        /// </summary>
        private Vector3 ConvertToVec3(float[] dta) {
            return new Vector3(dta[0], dta[1], dta[2]);
        }

        private void SetUpCurves() {

            // Bloom intensity over the cutscene: ramps from 0 to 1 by 1500, settles at 0.45 by
            // 4500, pulses to 0.85 at 12500, holds 0.45 from 14000 to 33000, then climbs back to 1
            // at 37000, around the shockwave and ejection cues.
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0)); 
            curve.AddKey(new CurveKey(1500, 1f)); 
            curve.AddKey(new CurveKey(4500, 0.45f)); 
            curve.AddKey(new CurveKey(9000, 0.45f));
            curve.AddKey(new CurveKey(12500, 0.85f));
            curve.AddKey(new CurveKey(14000, 0.45f));
            curve.AddKey(new CurveKey(33000, 0.45f));
            curve.AddKey(new CurveKey(37000, 1f));
            bloomIntensityPlayerShow = new PBCurvePlayer(curve);
            // Writes the evaluated value into bloom on each evaluation; with a null bloom the
            // curve still plays but changes nothing.
            bloomIntensityPlayerShow.EvaluateAction = () => {
                if (bloom != null) {
                    bloom.BloomIntensity = bloomIntensityPlayerShow.Evaluate();
                }
            };
            // The player removes itself once finished; Show resets it and adds it to level 1
            // again.
            bloomIntensityPlayerShow.ScriptCompletedEvent += () => {
                bloomIntensityPlayerShow.RemoveFromWorld();
            };

           
            GenericScript cameraScriptRef = new GenericScript(new CurveBinding[] { new CurveBinding("Translation", "X, Y, Z", ','), new CurveBinding("Rotation", "X, Y, Z", ',') }, CurveLoopType.Cycle);
            // Degrees-to-radians factor, so the rotation keys sway 3 degrees in yaw and 2 degrees
            // in roll around the start rotation.
            float degToRad = 0.017453292f;
            // Rotation keys: start pose at 0, yaw -3 and roll +2 degrees at 5000, yaw +3 and roll
            // -2 degrees at 15000, back to the start pose at 20000.
            cameraScriptRef.AddKey("Rotation", new float[] {camera.CurrentTransform.rotation.X,
                                                            camera.CurrentTransform.rotation.Y,
                                                            camera.CurrentTransform.rotation.Z}, 0);
            cameraScriptRef.AddKey("Rotation", new float[] {camera.CurrentTransform.rotation.X,
                                                            camera.CurrentTransform.rotation.Y - (degToRad * 3),
                                                            camera.CurrentTransform.rotation.Z + (degToRad * 2)}, 5 * 1000);
            cameraScriptRef.AddKey("Rotation", new float[] {camera.CurrentTransform.rotation.X,
                                                            camera.CurrentTransform.rotation.Y + (degToRad * 3),
                                                            camera.CurrentTransform.rotation.Z - (degToRad * 2)}, 15 * 1000);
            cameraScriptRef.AddKey("Rotation", new float[] {camera.CurrentTransform.rotation.X,
                                                            camera.CurrentTransform.rotation.Y,
                                                             camera.CurrentTransform.rotation.Z}, 20 * 1000);
            // Only X moves: from the start X of -1000 it holds until 1350, slides to -500 by
            // 15000, holds until 34000, then swings to -1500 by 38000, past the start on the other
            // side.
            cameraScriptRef.AddKey("Translation", new float[] {camera.CurrentTransform.position.X,
                                                                camera.CurrentTransform.position.Y,
                                                                camera.CurrentTransform.position.Z}, 0);
            cameraScriptRef.AddKey("Translation", new float[] {camera.CurrentTransform.position.X,
                                                                camera.CurrentTransform.position.Y,
                                                                camera.CurrentTransform.position.Z}, 1.35f * 1000);
            cameraScriptRef.AddKey("Translation", new float[] {camera.CurrentTransform.position.X+500,
                                                                camera.CurrentTransform.position.Y,
                                                                camera.CurrentTransform.position.Z}, 15 * 1000);
            cameraScriptRef.AddKey("Translation", new float[] {camera.CurrentTransform.position.X+500,
                                                                camera.CurrentTransform.position.Y,
                                                                camera.CurrentTransform.position.Z}, 34 * 1000);

            cameraScriptRef.AddKey("Translation", new float[] {camera.CurrentTransform.position.X-500,
                                                                camera.CurrentTransform.position.Y,
                                                                camera.CurrentTransform.position.Z}, 38 * 1000);
            // Translation gets its own loop type, in place of the Cycle type passed for the whole
            // script.
            cameraScriptRef.SetLoopType("Translation", CurveLoopType.Linear);
            cameraScript = new GenericScriptPlayer(cameraScriptRef);
            // Show resets and plays the script again, so each summon restarts the camera path from
            // time 0.
            cameraScript.PlayCount = 1;
            cameraScript.Play();
        }

        /// <summary>
        /// GameServices must hold a BackgroundScreen and a PreResolver, because both lookups are
        /// dereferenced without a null check.
        /// </summary>
        public void Show(Action summonFinishedMethod) {
            // for if extraneous call made
            Visible = true;
            Enabled = true;
            this.summonFinishedMethod = summonFinishedMethod;

            // Radii restart at 0 and 1 on each Show; UpdateHolyFlames grows them toward 300, so a
            // rerun does not resume from the capped radius.
            holyFlames[0].RotationRadius = 0;
            holyFlames[1].RotationRadius = 1;

            //bloom
            if (bloom != null) {
                // Captured before the overrides below, so Hide can write them back.
                restoreBloomIntensity = bloom.BloomIntensity;
                restoreBloomExtract = bloom.ExtractIntensity;
                restoreBloomBlurAmt = bloom.GaussianBlur.BlurIntensity;
                restoreBloomContrastIntensity = bloom.ColorAdjust.ContrastIntensity;

                bloom.Visible = true;
                bloom.GaussianBlur.SetDwnSmpAmt(10);
                bloom.ExtractIntensity = 1;
                bloom.BloomIntensity = 0.75f;
                bloom.ColorAdjust.ContrastIntensity = 10;
            }
            if (noise != null) {
                noise.Visible = false;
            }
            //--
            backgroundScreen = Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen;
            // The background and its clouds are switched off for the summon; Hide switches them
            // back on, with cloud visibility 100.
            backgroundScreen.GetClouds.CloudSystemVisibility = 0;
            backgroundScreen.GetClouds.Visible = false;
            backgroundScreen.GetClouds.Enabled = false;
            backgroundScreen.Visible = false;
            backgroundScreen.Enabled = false;


            // Reset before Play, so a repeated Show starts the bloom curve from 0 again.
            bloomIntensityPlayerShow.Reset();
            bloomIntensityPlayerShow.Play();
            // Bloom curve, scheduler and pre-resolver are placed in level 1, the level the cues
            // run in. EndSummon switches the world back to level 0 before Hide.
            bloomIntensityPlayerShow.AddToLevel(1, 0);

            // Reset rewinds the cues, so every Show replays the full timeline; EndSummon pauses
            // the scheduler and removes it again.
            schedular.Reset();
            schedular.IsPaused = false;
            schedular.AddToLevel(1, 0);

            cameraScript.Reset();
            cameraScript.Play();

            cloudRenderer.Show();

            // The pre-resolver moves into level 1 with the summon; Hide moves it back to level 0.
            PreResolver preResolver = Game.Services.GetService(typeof(PreResolver)) as PreResolver;
            preResolver.AddToLevel(1, 0);
        }

        public void Hide() {
            // for if extraneous call made
            Visible = false;
            Enabled = false;

            PreResolver preResolver = Game.Services.GetService(typeof(PreResolver)) as PreResolver;
            preResolver.AddToLevel(0, 0);

            // Hide undoes everything Show changed before calling the callback, so the callback
            // sees the restored state.
            hand.HideDidgeySummonHand();

            // bloom
            if (bloom != null) {
                bloom.Visible = false;
                bloom.BloomIntensity = restoreBloomIntensity;
                bloom.ExtractIntensity = restoreBloomExtract;
                bloom.ColorAdjust.ContrastIntensity = restoreBloomContrastIntensity;
            }
            if (noise != null) {
                noise.Visible = true;
            }
            // --

            backgroundScreen = Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen;
            backgroundScreen.GetClouds.CloudSystemVisibility = 100;
            backgroundScreen.GetClouds.Visible = true;
            backgroundScreen.GetClouds.Enabled = true;
            backgroundScreen.Visible = true;
            backgroundScreen.Enabled = true;

            // Runs last, after the effects and background have been restored.
            summonFinishedMethod();
        }

        /// <summary>
        /// W or stick-up and S or stick-down both lower zoom by 0.01 per second held; W translates
        /// Z by zoom and S by its negation. A and D yaw by +25 and -25 degrees per second.
        /// </summary>
        private void HandlePlayerCameraUpdate(GameTime gameTime) {
            // dolly the camera
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.LeftThumbstickUp) ||
                Keyboard.GetState().IsKeyDown(Keys.W)) {
                zoom -= 0.01f * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                camera.TranslateZ(zoom);
            }
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.LeftThumbstickDown) ||
                       Keyboard.GetState().IsKeyDown(Keys.S)) {
                zoom -= 0.01f * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                camera.TranslateZ(-zoom);
            }
            // pans the camera
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.LeftThumbstickLeft) ||
                Keyboard.GetState().IsKeyDown(Keys.A)) {
                float val = 25 * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                camera.RotateY(MathHelper.ToRadians(val)); ;
            }
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.LeftThumbstickRight) ||
                       Keyboard.GetState().IsKeyDown(Keys.D)) {
                float val = -25 * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                camera.RotateY(MathHelper.ToRadians(val)); ;
            }
        }

        /// <summary>
        /// Writes the script's rotation and translation into DesiredTransform, keeping its other
        /// properties, rather than moving the camera directly.
        /// </summary>
        private void UpdateCamera(GameTime gameTime) {
            gameTime.ms();
            cameraScript.Update(gameTime);
            Camera3D.TransformProperties desired = camera.DesiredTransform;
            desired.rotation = cameraScript.Evaluate("Rotation", convertToVec); 
            desired.position = cameraScript.Evaluate("Translation", convertToVec); 
            camera.DesiredTransform = desired;
        }

        public override void Update(GameTime gameTime) {
            // The camera target updates before the cloud renderer, which was built with this
            // camera.
            UpdateCamera(gameTime);
            cloudRenderer.Update(gameTime);
            UpdateHolyFlames(gameTime);
            hand.Update(gameTime);
        }

        private void UpdateHolyFlames(GameTime gameTime) {

            // Frame time in seconds; for example, a 16 ms frame grows a radius by 75 × 0.016 = 1.2
            // units.
            float elapsedTime = gameTime.ms() / 1000f;
            float rotationRadiusChange = 75;

            for (int i = 0; i < holyFlames.Length; i++) {
                if (holyFlames[i].Visible) {
                    // Capped at 300. Growing from 0 takes 4 s, so the first flame, shown at 26000,
                    // caps near 30000. The second, shown at 30200, caps near 34200, just before
                    // the 34500 ejection.
                    if (holyFlames[i].RotationRadius >= 300) {
                        holyFlames[i].RotationRadius = 300;
                    } else {
                        // The orbit centre follows the screen centre only while the radius grows;
                        // once capped, the flame keeps the last centre it was given.
                        holyFlames[i].RotationBase = World.WorldProperties.ScreenCenter;
                        holyFlames[i].RotationRadius += rotationRadiusChange * elapsedTime;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime) {
            // Only the cloud renderer draws from here; the hand, charger and flames are added to
            // the world or to level 1 instead.
            cloudRenderer.Draw(gameTime);
        }

        #region Schedule methods

        private void ShowHand() {
            // The charger is given 1000 and the hand 998, so the charger sits after the hand in
            // both update and draw order.
            hand.DrawOrder = 998;
            hand.UpdateOrder = 998;
            // The hand gets the summon camera, not the world camera.
            hand.ShowHandAsDidgerySummon(camera);
            hand.AddToLevel(1, 0);
        }

        private void ShowHandCharger() {
            handCharger.DrawOrder = 1000;
            handCharger.UpdateOrder = 1000;
            handCharger.Show();
            handCharger.AddToLevel(1, 0);
        }

        private void ShowFirstHolyFlame() {
            holyFlames[0].Show();
            // Flames are added to the world directly, unlike the hand and charger, which go into
            // level 1.
            holyFlames[0].AddToWorld();
        }

        private void ShowSecondHolyFlame() {
            holyFlames[1].Show();
            holyFlames[1].AddToWorld();
        }

        private void ReleaseShockwave() {
            cloudRenderer.GetCloudManager.ReleaseShockwave();
        }

        private void EjectHolyFlames() {
            // Both flames are ejected together, 500 ms after the shockwave cue.
            holyFlames[0].Eject();
            holyFlames[1].Eject();
        }

        private void EndSummon() {
            holyFlames[0].Hide();
            holyFlames[1].Hide();

            // The hand is removed here; Hide then calls HideDidgeySummonHand on it.
            hand.RemoveFromWorld();

            // Forces a full garbage collection between tearing down the effects and returning to
            // level 0.
            GC.Collect();

            World.GetWorld.CurrentLevel = 0;
            // Reset and paused before removal, so its timeline stays at zero until the next Show
            // unpauses it.
            schedular.Reset();
            schedular.IsPaused = true;
            schedular.RemoveFromWorld();

            Hide();
        }
        #endregion
    }
}
