/*
 * Announces a level number by dropping a row of cards from above the screen: four lettered cells
 * from a sprite sheet, then one playing card per digit. Show builds the row, and a timer releases
 * the cards one by one into gravity. Update fades each card in by its height and bounces it on the
 * screen's vertical centre until a second timer rings, then lets the row fall off the bottom. When
 * the last card of the row leaves the screen, Hide removes the component and calls the callback
 * given to Show. Cards, targets, bounce counts and shadows live in parallel pooled lists that only
 * grow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using SpriteSheetRuntime;
using System;
using System.Collections.Generic;

namespace CardGame
{
    public class GameLevelText : PBComponent
    {
        /// <summary>
        /// Source rectangles for the level's digits, one per digit; their count plus 4 is the
        /// number of pooled cards in use.
        /// </summary>
        List<Rectangle> numerials = new List<Rectangle>(2);
        List<Sprite> dropShadows;
        List<Physics> text;
        List<Vector2> desiredPos;

        SpriteSheet spriteSheet;
        Vector2 screenCenter;
        Timer releaseTimer;
        List<int> bounceCount;
        /// <summary>
        /// Pool index of the next card EnablePhysics will release.
        /// </summary>
        int indexOfNextPhysicsCard;
        Timer physicsEnableTimer;
        Action textCompletedMethod;

        public GameLevelText()
        {
            this.Visible = false;
            this.Enabled = false;
            this.DrawOrder = 100;
            this.UpdateOrder = 100;
            this.IsLayerIndependent = true;

            screenCenter = World.WorldProperties.DesiredResolution / 2f;
            spriteSheet = new SpriteSheet(Game.Content.Load<Texture2D>("Game/GameText2"),
                                          new Vector2(149f, 175f));

            text = new List<Physics>();
            dropShadows = new List<Sprite>();
            bounceCount = new List<int>();
            desiredPos = new List<Vector2>();

            // While this 3575 ms timer has not rung, cards reaching the centre line are caught and
            // bounced; after it rings they fall through.
            releaseTimer = new Timer(3575);
            releaseTimer.Pause();

            // Each 95 ms firing releases one more card, so the cards start falling one after
            // another.
            physicsEnableTimer = new Timer(95, EnablePhysics);
            physicsEnableTimer.Pause();
        }

        void EnablePhysics()
        {
            physicsEnableTimer.Reset();
            text[indexOfNextPhysicsCard].UsePhysics = true;
            indexOfNextPhysicsCard++;

            // Runs through every pooled card, including leftovers from a longer earlier level,
            // then stops and detaches itself; Show attaches it again.
            if (indexOfNextPhysicsCard > text.Count - 1)
            {
                physicsEnableTimer.Pause();
                physicsEnableTimer.RemoveFromWorld();
            }
        }


        public void Show(int level, Action textCompletedMethod)
        {
            this.Enabled = true;
            this.Visible = true;
            indexOfNextPhysicsCard = 0;
           
            GenerateText(level);

            physicsEnableTimer.Reset();
            physicsEnableTimer.Resume();
            physicsEnableTimer.AddToLevel();

            releaseTimer.Reset();
            releaseTimer.Resume();

            this.textCompletedMethod = textCompletedMethod;
            this.AddToLevel();
        }

        void CreateNumerals(string number)
        {
            numerials.Clear();

            for (int i = 0; i < number.Length; i++)
            {
                int suite = random.Next(4);
                // Digit characters map to card ranks by subtracting 1, so '1' becomes index 0,
                // while '0' gives -1 and is shown as the Jester card. For level 10 this yields
                // rank 0 of a random suit followed by a Jester.
                int num = int.Parse(number[i].ToString()) - 1;
                if (num >= 0)
                    numerials.Add(CardSelector.GetSourceRect(suite, num));
                else
                    numerials.Add(CardSelector.GetSpecialSourceRect(Card.CardSuite.Jester));
            }
        }

        void GenerateNewCard()
        {
            text.Add(new Physics());

            desiredPos.Add(Vector2.One);
            bounceCount.Add(0);

            Sprite dropShadow;
            dropShadow = new Sprite();
            dropShadow.LoadTexture("Cards//Card_DropShadow");
            dropShadow.CenterOrigin();
            dropShadows.Add(dropShadow);
        }

        void ApplyNumerals()
        {
            // Numeral cards take the pool slots after the four letter slots.
            int offset = 4;
            int localExtra = 0;

            for (int i = offset; i < offset + numerials.Count; i++)
            {
                text[i].Texture = CardSelector.GetTexture();
                text[i].SourceRectangle = numerials[localExtra];
                text[i].Scale = new Vector2(.65f);
                text[i].Rotate(random.Next(-25, 25));

                localExtra++;
            }
        }

        void ResetCards()
        {
            for (int i = 0; i < text.Count; i++)
            {
                // Each card keeps its laid-out X but is parked at Y -100, above the screen,
                // transparent and motionless until EnablePhysics releases it.
                text[i].Coords = new Vector2(text[i].Coords.X, -100);
                text[i].UsePhysics = false;
                text[i].Acceleration = new Vector2(0, 18.8f);
                text[i].CenterSourceRectOrigin();
                text[i].Color = Color.TransparentWhite;
                text[i].Velocity = Vector2.Zero;

                dropShadows[i].Coords = text[i].Coords;
                dropShadows[i].Color = Color.TransparentBlack;

                bounceCount[i] = 0;

            }
        }

        void FinalizeText(ref Vector2 textPos)
        {
            int i;
            for (i = 0; i < 4; i++)
            {
                text[i].Texture = spriteSheet.Texture;
                text[i].SourceRectangle = spriteSheet.Cells[i].cellBounds;
                text[i].Coords = textPos;
                
                // Every card comes to rest on the screen's vertical centre, directly below where
                // it starts.
                desiredPos[i] = new Vector2(textPos.X, screenCenter.Y);

                textPos.X += text[i].SourceRectangle.Value.Width;
            }
            // A 15 px gap separates the letters from the number.
            textPos.X += 15;

            int offset = 4;
            float extra = 25f;

            for (int j = offset; j < offset + numerials.Count; j++)
            {
                desiredPos[j] = new Vector2(textPos.X, screenCenter.Y);
                text[j].Coords = textPos;

                // Numeral spacing uses the scaled card width plus 25, so ApplyNumerals must have
                // set source rectangles and scale before this runs.
                textPos.X += text[j].SourceRectangle.Value.Width * text[j].Scale.X + extra;
            }

            ResetCards();
        }

        void GenerateText(int level)
        {
            string levelAsString = level.ToString();

            int textLength = levelAsString.Length + 4;
            // Centres the row as if every slot were one sheet cell wide: for level 12, textLength
            // is 6 and the row starts 6 × 149 / 2 = 447 px left of centre.
            Vector2 textPos = new Vector2(screenCenter.X - (textLength * spriteSheet.CellSize.X / 2f), -100);

            // The pool only grows; a shorter level reuses the first cards and leaves the rest
            // reset but unused.
            if (text.Count < textLength)
            {
                int amountNeeded = textLength - text.Count;

                for (int i = 0; i < amountNeeded; i++)
                {
                    GenerateNewCard();
                }
            }

            CreateNumerals(levelAsString);
            
            ApplyNumerals();
            FinalizeText(ref textPos);
        }

        public void Hide()
        {
            this.Enabled = false;
            this.Visible = false;
            releaseTimer.Reset();
            releaseTimer.Pause();
            this.RemoveFromWorld();

            if(textCompletedMethod != null)
                textCompletedMethod();
        }

        /// <summary>
        /// Shared by all instances for card suits and tilts.
        /// </summary>
        static Random random = new Random();

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < numerials.Count + 4; i++)
            {
                // Alpha follows the distance from the top edge, mirrored below the centre. With a
                // centre Y of 360, a card at Y 180 or 540 gets alpha 127, at 360 it is opaque, and
                // above Y 0 the clamp keeps it invisible.
                float deltaY = text[i].Coords.Y;
                if (text[i].Coords.Y > screenCenter.Y)
                    deltaY = screenCenter.Y - ((text[i].Coords.Y - screenCenter.Y));

                float colorLerp = (deltaY) / screenCenter.Y;

                float alphaValue = MathHelper.Lerp(0, 255, colorLerp);
                alphaValue = MathHelper.Clamp(alphaValue, 0, 255);

                text[i].Color = new Color(text[i].Color, (byte)alphaValue); 

                text[i].Update(gameTime);

                // Before release, a card past the centre is snapped to its resting point and
                // thrown back up with its vertical speed cut to 35%, so falling at 10 it rebounds
                // at -3.5. After five bounces it is pinned there with no motion. In every other
                // case gravity is reapplied, which is what lets pinned cards fall once the timer
                // rings.
                if (text[i].Coords.Y > screenCenter.Y && !releaseTimer.IsRinging)
                {
                    if (bounceCount[i] < 5)
                    {
                        text[i].Coords = desiredPos[i];
                        text[i].Velocity = new Vector2(-text[i].Velocity.X, -text[i].Velocity.Y * .35f);

                        bounceCount[i]++;
                    }
                    else
                    {
                        text[i].Acceleration = Vector2.Zero;
                        text[i].Velocity = Vector2.Zero;
                        text[i].Coords = desiredPos[i];
                    }
                }
                else
                    text[i].Acceleration = new Vector2(0, 18.8f);

                // Uses the last card in use for this level, not any leftover card from an
                // earlier, longer level.
                if (text[numerials.Count + 3].Coords.Y > screenCenter.Y * 2)
                {
                    // Until the release timer rings, the last card is snapped back every frame, so
                    // this check passes only once the row is falling out.
                    Hide();
                }

                if (i > 3)
                {
                    // Shadow i-4 follows numeral card i, slightly smaller, with the same rotation,
                    // position and fade.
                    dropShadows[i - 4].Scale = text[i].Scale - new Vector2(.02f);
                    dropShadows[i - 4].Rotation = text[i].Rotation;
                    dropShadows[i - 4].Coords = text[i].Coords;
                    dropShadows[i - 4].Color = text[i].Color;
                }
            }


            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // All shadows are drawn before any card, so no shadow overlaps a card.
            for (int i = 0; i < numerials.Count + 4; i++)
            {
                dropShadows[i].Draw(gameTime);
            }

            for (int i = 0; i < numerials.Count + 4; i++)
            {
                text[i].Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
