using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// A pause effect to eb placed in the upper level
    /// Applies a Gaussian Blur and Desaturization effect to the game to workas a pause effect
    /// </summary>
    public partial class DesatAndBlur : PBComponent
    {
        private GaussianBlur blur;
        private ColorAdjust colorAdjust;

        private PBCurvePlayer colorAdjustCurveIn;
        private PBCurvePlayer colorAdjustCurveOut;

        private PBCurvePlayer strengthenBlurPlayer;
        private PBCurvePlayer weakenBlurPlayer;

        //----------------------------------------

        public DesatAndBlur() : base()
        {
            blur = new GaussianBlur(); // use guaussian blur and add it to the posteffects
            // Shared service, so saturation changes here affect every user of the same
            // ColorAdjust.
            colorAdjust = (ColorAdjust)Game.Services.GetService(typeof(ColorAdjust)); // to saturate

            this.SetUpCurves();
        }// end of constructor

        //------------------------------

        internal virtual void EffectCompleted()
        {

        }//end 

        //------------------------------

        public virtual void Show()
        {
            World.PostProcessEffects.AddEffect(blur);
            // Stops a fade-out still running from an earlier Hide so two curves never write
            // saturation at once.
            colorAdjustCurveOut.RemoveFromWorld();

            colorAdjustCurveIn.Reset();
            colorAdjustCurveIn.Play();
            // Reset before Play so a repeated Show restarts the fade from the beginning.
            colorAdjustCurveIn.AddToLevel(0, 0);
        }// end of show

        //-------------------------------

        public virtual void Hide()
        {
            colorAdjustCurveIn.RemoveFromWorld();

            colorAdjustCurveOut.Reset();
            colorAdjustCurveOut.Play();
            colorAdjustCurveOut.AddToLevel(0, 0);

            // Removed by name, so the name must match the blur effect's registered name or it
            // stays on screen.
            World.PostProcessEffects.RemoveEffect("GaussianBlur");
        }// end of hide

        //------------------------------

        private void UpdateSaturationIn()
        {
            colorAdjust.SaturationIntensity = colorAdjustCurveIn.Evaluate();
        }// end of update saturation in

        //-------------------------------

        private void SaturationInCompleted()
        {
            colorAdjustCurveIn.RemoveFromWorld();
        }// end of saturation in completed

        //------------------------------

        private void UpdateSaturationOut()
        {
            colorAdjust.SaturationIntensity = colorAdjustCurveOut.Evaluate();
        }// end 

        //-------------------------------

        private void SaturationOutCompleted()
        {
            colorAdjustCurveOut.RemoveFromWorld();
            // Subclasses hook here; it fires only once the saturation fade-out has fully finished.
            EffectCompleted();
        }// end of saturation out completed

        //------------------------------

        private void UpdateStrengthenBlur()
        {
            blur.SetBlurIntensity(strengthenBlurPlayer.Evaluate());
        }// end of update strengthen blur

        //------------------------------

        private void UpdateWeakenBlur()
        {
            blur.SetBlurIntensity(weakenBlurPlayer.Evaluate());
        }// end of update weaken blur

        //------------------------------

        private void WeakenBlurCompleted()
        {
            // Also removed in Hide; calling it a second time relies on removing an absent effect
            // being harmless.
            World.PostProcessEffects.RemoveEffect("GaussianBlur");
            weakenBlurPlayer.RemoveFromWorld();
            RemoveFromWorld();
            
        }// end
    }// end of class
}
