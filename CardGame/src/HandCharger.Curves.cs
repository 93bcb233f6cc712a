/*
 * Builds one four-channel generic script that scales and colours the spirit orb, its centre and
 * two sparkles together. Each tick the player evaluates each channel and converts its float array
 * into a Vector2 or Color. The centre reuses the orb colour and the second sparkle reuses the
 * first's, so four channels drive six properties. Constant looping holds the end values past
 * 15500, and those are all zero scale or zero alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    partial class HandCharger
    {
        /// <summary>
        /// The orb script starts 3000 ms after Show: orb, centre and sparkles swell in over 2500 ms,
        /// hold while the flames gather, and fade out by 15500 ms, as the flames are ejected.
        /// </summary>
        private void SetUpCurves()
        {
            // Each binding names a channel and the components its key arrays carry, split on ','.
            // So "Orb Color" keys are red, green, blue and alpha, in that order.
            GenericScript script = new GenericScript(new CurveBinding[]
                {
                    new CurveBinding("Orb Scale", "X,Y", ','),
                    new CurveBinding("Orb Color", "Red,Green,Blue,Alpha", ','),
                    new CurveBinding("Centre Scale", "X,Y", ','),
                    new CurveBinding("Sparkle Color", "Red,Green,Blue,Alpha", ',')
                }, CurveLoopType.Constant);

            script.AddKey("Orb Scale", new float[] { 0f, 0f }, 0f);
            script.AddKey("Orb Scale", new float[] { 1f, 1f }, 2500f);
            // Between 2500 and 13000 the orb keeps growing slowly, from 1 to 1.25, rather than
            // holding still.
            script.AddKey("Orb Scale", new float[] { 1.25f, 1.25f }, 13000f);
            script.AddKey("Orb Scale", new float[] { 0f, 0f }, 15500f);

            script.AddKey("Orb Color", new float[] { 1f, 1f, 1f, 0f }, 0f);
            // Colour components run from 0 to 1. Only alpha changes, so the orb stays white while
            // it fades.
            script.AddKey("Orb Color", new float[] { 1f, 1f, 1f, 1f }, 2500f);
            script.AddKey("Orb Color", new float[] { 1f, 1f, 1f, 1f }, 13000f);
            script.AddKey("Orb Color", new float[] { 1f, 1f, 1f, 0f }, 15500f);

            script.AddKey("Centre Scale", new float[] { 0f, 0f }, 0f);
            script.AddKey("Centre Scale", new float[] { 2f, 2f }, 2500f);
            // The centre runs at twice the orb's scale and then at 3 against 1.25, so it stays
            // larger than the orb.
            script.AddKey("Centre Scale", new float[] { 3f, 3f }, 13000f);
            script.AddKey("Centre Scale", new float[] { 0f, 0f }, 15500f);

            script.AddKey("Sparkle Color", new float[] { 1f, 1f, 1f, 0f }, 0f);
            // The sparkles peak at 0.75 alpha, a little fainter than the orb.
            script.AddKey("Sparkle Color", new float[] { 1f, 1f, 1f, 0.75f }, 2500f);
            script.AddKey("Sparkle Color", new float[] { 1f, 1f, 1f, 0.75f }, 13000f);
            script.AddKey("Sparkle Color", new float[] { 1f, 1f, 1f, 0f }, 15500f);

            orbPlayer = new GenericScriptPlayer(script);
            orbPlayer.EvaluateAction = () =>
                {
                    spiritOrb.Scale = orbPlayer.Evaluate<Vector2>("Orb Scale", Converters.ConvertToVector2);
                    spiritOrb.Color = orbPlayer.Evaluate<Color>("Orb Color", Converters.ConvertToColor);
                    spiritCenter.Scale = orbPlayer.Evaluate<Vector2>("Centre Scale", Converters.ConvertToVector2);
                    spiritCenter.Color = spiritOrb.Color;
                    // sparkles needs at least two entries, and the orb, centre and sparkles must
                    // all exist before the player is evaluated.
                    sparkles[0].Color = orbPlayer.Evaluate<Color>("Sparkle Color", Converters.ConvertToColor);
                    sparkles[1].Color = sparkles[0].Color;
                };
            orbPlayer.ScriptCompletedEvent += () =>
                {
                    // Show adds it back through the schedule.
                    orbPlayer.RemoveFromWorld();
                };
        }
    }
}
