/*
 * Shows a row of six card sprites that fade in one after another from the middle outward, bob up
 * and down, and fade out together when hidden. Show only switches updating and drawing on. Hide
 * starts a single fade-out clock, and Update keeps drawing until that clock passes the fade-out
 * curve's timeline, then clears its flags and calls HideCompleted. Each card has its own clock in
 * timesTop that starts negative, so a card stays invisible until its clock crosses zero.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame {
    public class CardsComponent : Tut_Component {

        /// <summary>
        /// Parallel arrays: timesTop[i] is the millisecond clock for cardsTop[i], and it drives
        /// both that card's fade-in colour and its vertical bob.
        /// </summary>
        Sprite[] cardsTop;
        float[] timesTop;

        /// <summary>
        /// Base Y for every card, 40% down the screen by GetPixelCoord; the bob in Update moves
        /// each card up to 10 pixels either side of it.
        /// </summary>
        float defaultY;

        /// <summary>
        /// shouldShowCards gates both Update and Draw; isFadingOut is only acted on while
        /// shouldShowCards is true.
        /// </summary>
        bool isFadingOut;
        bool shouldShowCards;

        float fadeOutTime;

        ColorCurve fadeInCurve;
        ColorCurve fadeOutCurve;

        public CardsComponent(TutorialManager2 screen) : base(screen) {

            shouldShowCards = false;
            isFadingOut = false;

            int numCards = 6;
            cardsTop = new Sprite[numCards];
            timesTop = new float[numCards];

            defaultY = World.WorldProperties.GetPixelCoord(0.5f, 0.4f).Y;
            for (int i = 0; i < numCards; i++) {
                // Trace for six cards: i = 0..5 gives -1500, -1000, -500, 0, 500 and 1000 here,
                // and the positive values are negated to -500 and -1000.
                float time = (-500) * ((numCards / 2) - i);
                if (time > 0.0f) {
                    time *= -1;
                }
                cardsTop[i] = new Sprite();
                cardsTop[i].Texture = CardSelector.GetTexture();
                cardsTop[i].SourceRectangle = CardSelector.GetSourceRect(i % 4, i);
                cardsTop[i].Origin = new Vector2(cardsTop[i].SourceRectangle.Value.Width / 2, cardsTop[i].SourceRectangle.Value.Height / 2);
                // X starts at 15% of the screen width and steps by the card width plus 26 pixels,
                // so the cards sit left to right in index order.
                cardsTop[i].Coords = new Vector2(World.WorldProperties.GetPixelCoord(0.15f, 0.0f).X + (cardsTop[i].SourceRectangle.Value.Width+26) * i, defaultY);
                cardsTop[i].Scale = new Vector2(1.0f);
                // Starting fully transparent keeps a card invisible until its clock is positive,
                // because Update only sets the colour after that.
                cardsTop[i].Color = Color.TransparentWhite;
                
                timesTop[i] = time;
                int index = i % 3;
                // Cards 3 to 5 copy the delays of cards 2, 1 and 0, giving final delays of -1500,
                // -1000, -500, -500, -1000 and -1500: the two middle cards appear after 500 ms and
                // the outer pair last, after 1500 ms.
                if (i > 2) {
                    timesTop[i] = timesTop[(numCards / 2) - (index + 1)];
                }
            }
            
            fadeInCurve = new ColorCurve();
            fadeInCurve.AddColorKey(Color.TransparentWhite, 0.0f);
            // A card reaches full white 750 ms after its clock crosses zero; the fade-out below
            // takes 1750 ms.
            fadeInCurve.AddColorKey(Color.White, 750.0f);

            fadeOutCurve = new ColorCurve();
            fadeOutCurve.AddColorKey(Color.White, 0.0f);
            fadeOutCurve.AddColorKey(Color.TransparentWhite, 1750.0f);
        }

        public override void Show() {

            shouldShowCards = true;

            base.Show();
        }

        public override void Hide() {

            // The cards are not hidden here; Update keeps drawing them while they fade and reports
            // completion afterwards.
            isFadingOut = true;

            base.Hide();
        }

        public override void Update(GameTime gameTime) {
            //Slowly rise up the cards
            if (shouldShowCards) {
                // ElapsedGameTime.Milliseconds is the whole-millisecond part of the frame time, so
                // each frame adds an integer amount.
                if (isFadingOut)
                    fadeOutTime += gameTime.ElapsedGameTime.Milliseconds;

                for (int i = 0; i < cardsTop.Length; i++) {
                    float elapsedMs = gameTime.ElapsedGameTime.Milliseconds;

                    timesTop[i] += elapsedMs;

                    // A card whose clock is still below zero keeps its current colour, so a card
                    // hidden before its delay ends stays transparent through the fade-out.
                    if (timesTop[i] > 0.0f) {
                        if (isFadingOut == false)
                            cardsTop[i].Color = fadeInCurve.GetColor(timesTop[i]);
                        else {
                            // fadeOutTime is a single field shared by all cards, and it grows once
                            // per frame.
                            cardsTop[i].Color = fadeOutCurve.GetColor(fadeOutTime);
                        }
                    }
                    cardsTop[i].Update(gameTime);
                    // Only Y changes: sin(t / 1000) * 10 bobs each card up to 10 pixels with a
                    // period of about 6.3 seconds, and cards that share a clock (0 and 5, 1 and 4,
                    // 2 and 3) move together.
                    cardsTop[i].Coords = new Vector2(cardsTop[i].Coords.X, (float)Math.Sin(timesTop[i] / 1000.0f) * 10.0f + defaultY);
                }
                // Once the fade clock passes the curve's timeline, drawing stops and the fade
                // state is reset so a later Hide starts a fresh fade-out; the per-card clocks in
                // timesTop are not reset.
                if (isFadingOut && fadeOutTime >= fadeOutCurve.Timeline) {
                    shouldShowCards = false;
                    isFadingOut = false;
                    fadeOutTime = 0.0f;
                    HideCompleted();
                }
            }
        }

        public override void Draw(GameTime gameTime) {
            if (shouldShowCards) {
                for (int i = 0; i < cardsTop.Length; i++) {
                    cardsTop[i].Draw(gameTime);
                }
            }
        }
    }
}
