/*
 * Draws a volume bar made of a minus symbol, ten blocks and a plus symbol, with a level from 0 to
 * 10 that GetVolume reports as 0–100. IncrementVolume and DecrementVolume change the level through
 * SetVolume's clamp and start a glow ripple. Update then drives each block's glow colour and scale
 * from two curves, with each block lagging the previous one by 15 ms. Draw shows filled blocks
 * opaque and the rest at alpha 125, and draws the glows on top only while the ripple runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class VolumeControl : PBComponent
    {
        /// <summary>
        /// Count of filled blocks, and also the bound of the Draw loops; SetVolume keeps it within
        /// 0–10, while the constructor takes the default as given.
        /// </summary>
        int volumeLevel;

        Sprite minusSymbol, plusSymbol;
        Sprite[] volumeBlocks, glowBlocks;

        /// <summary>
        /// Per-block start offsets for the ripple: 0, -15, … -135 ms.
        /// </summary>
        float[] glowTimes;
        ColorCurve fadeInGlow;
        PBCurve glowScaleCurve;

        /// <summary>
        /// True while the ripple runs; it gates both the curve updates and the glow drawing.
        /// </summary>
        bool isReleaseActive;
        float totalTime;

        public int GetVolume
        {
            // Level 7 reports 70.
            get { return volumeLevel * 10; }
        }
     
        public VolumeControl(int defaultVolumeLevel, Vector2 startLocation)
            : base()
        {
            var menuSymbols = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("MenuSymbolSpriteSheet");

            volumeLevel = defaultVolumeLevel;

            minusSymbol = new Sprite();
            minusSymbol.Texture = menuSymbols.Texture;
            minusSymbol.SourceRectangle = menuSymbols.SourceRectangle("Minus");
            minusSymbol.Origin = menuSymbols.GetSize("Minus") / 2f;
            minusSymbol.Coords = startLocation;

            isReleaseActive = false;

            volumeBlocks = new Sprite[10];
            glowBlocks = new Sprite[10];
            glowTimes = new float[10];

            // The first block starts one minus-symbol width to the right, and each later block
            // adds one block width.
            Vector2 currPos = startLocation + new Vector2(minusSymbol.SourceRectangle.Value.Width, 0);

            for (int i = 0; i < 10; i++)
            {
                volumeBlocks[i] = new Sprite();
                volumeBlocks[i].Texture = menuSymbols.Texture;
                volumeBlocks[i].SourceRectangle = menuSymbols.SourceRectangle("VolumeNibbit");
                volumeBlocks[i].Origin = menuSymbols.GetSize("VolumeNibbit") / 2f;
                volumeBlocks[i].Coords = currPos;

                glowBlocks[i] = new Sprite();
                glowBlocks[i].Color = Color.TransparentWhite;
                glowBlocks[i].Texture = menuSymbols.Texture;
                glowBlocks[i].SourceRectangle = menuSymbols.SourceRectangle("VolumeNibbitGlow");
                glowBlocks[i].Origin = menuSymbols.GetSize("VolumeNibbitGlow") / 2f;
                glowBlocks[i].Coords = currPos;

                // Block i reaches curve time 0 when totalTime = 15 × i, so block 9 starts 135 ms
                // after block 0.
                glowTimes[i] = i * -15;

                currPos.X += volumeBlocks[i].SourceRectangle.Value.Width;
            }

            currPos.X += 10f;

            plusSymbol = new Sprite();
            plusSymbol.Texture = menuSymbols.Texture;
            plusSymbol.SourceRectangle = menuSymbols.SourceRectangle("Plus");
            plusSymbol.Origin = menuSymbols.GetSize("Plus") / 2f;
            plusSymbol.Coords = currPos;

            // The glow fades in over 0–50, holds white until 100 and fades out by 150, while
            // glowScaleCurve grows it from 1 to 1.15 over the same span.
            fadeInGlow = new ColorCurve();
            fadeInGlow.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, 0f);
            fadeInGlow.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.White, 50f);
            fadeInGlow.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.White, 100f);
            fadeInGlow.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, 150f);

            glowScaleCurve = new PBCurve();
            glowScaleCurve.AddKey(new CurveKey(0, 1f));
            glowScaleCurve.AddKey(new CurveKey(150f, 1.15f));

        }

        public void IncrementVolume()
        {
            // Increments first and then clamps: at level 10 the level stays 10, but the ripple
            // still restarts.
            volumeLevel++;
            SetVolume(volumeLevel);
            ResetGlows();
        }

        public void DecrementVolume()
        {
            volumeLevel--;
            SetVolume(volumeLevel);
            ResetGlows();
        }

        private void ResetGlows()
        {
            // Restarts the ripple from time 0 and clears any glow left mid-animation.
            isReleaseActive = true;
            totalTime = 0f;

            for (int i = 0; i < glowBlocks.Length; i++)
            {
                glowBlocks[i].Scale = Vector2.One;
                glowBlocks[i].Color = Color.TransparentWhite;
           }
        }

        public void SetVolume(int volumeLevel)
        {
            this.volumeLevel =(int) MathHelper.Clamp((float)volumeLevel, 0, 10);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (isReleaseActive)
            {
                // Adds the Milliseconds component of the frame time.
                totalTime += gameTime.ElapsedGameTime.Milliseconds;

                for (int i = 0; i < glowBlocks.Length; i++)
                {
                    // Example: at totalTime 60, block 2 has t = 30, partway through the fade-in,
                    // while block 5 has t = -15 and has not reached the first key yet.
                    float t = totalTime + glowTimes[i];
                    glowBlocks[i].Color = fadeInGlow.GetColor(t);
                    glowBlocks[i].Scale = new Vector2(glowScaleCurve.Evaluate(t));
                }

                // Stops after ten times the colour curve's Timeline; block 9 reaches the end of
                // its 150-unit curve at totalTime 285.
                if (totalTime > 10 * fadeInGlow.Timeline)
                    isReleaseActive = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            minusSymbol.Draw(gameTime);

            for (int i = 0; i < volumeLevel; i++)
            {
                volumeBlocks[i].Color = Microsoft.Xna.Framework.Graphics.Color.White;
                volumeBlocks[i].Draw(gameTime);
            }

            // Unfilled blocks are drawn at alpha 125, so the full ten-block range stays visible.
            for (int i = volumeLevel; i < 10; i++)
            {
                volumeBlocks[i].Color = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.White, (byte)125);
                volumeBlocks[i].Draw(gameTime);
            }

            if (isReleaseActive)
            {
                // Glows are drawn only over filled blocks.
                for (int i = 0; i < volumeLevel; i++)
                    glowBlocks[i].Draw(gameTime);
            }

            plusSymbol.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
