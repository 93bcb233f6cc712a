/*
 * Lets the player pick one character, either an underscore or A to Z, shown in black over a card
 * sprite. While selected, Update reads up and down on player one's pad, stepping through the
 * characters, cycling among four card backgrounds and telling the shared Selector about each step.
 * Show fades and scales the card in, and Hide starts a fade-out whose completion removes the
 * component. UpdateGraphics applies whichever fade is playing to the active card and letter. Draw
 * renders only the active card and the current character.
 */
using PixelBurst_Core;
using SpriteSheetRuntime;
using System;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class SelectCharButton : PBComponent, ISelectable
    {
        /// <summary>
        /// Raised from Selected without a null check, so a handler must be subscribed before the
        /// button can be selected.
        /// </summary>
        public delegate void CharSelected();
        public event CharSelected CharSelectedEvent;

        InputManager input;
        SoundManager sound;

        bool isSelected;
        SpriteFont font;
        string[] chars;
        int currentChar;
        /// <summary>
        /// The current choice as a one-character string, "_" at the first entry.
        /// </summary>
        public string GetChar { get { return chars[currentChar]; } }

        Vector2 coords;
        /// <summary>
        /// Setting Coords moves the drawn letter only; the card sprites keep the position given to
        /// the constructor.
        /// </summary>
        public override Vector2 Coords
        {
            get { return coords; }
            set { coords = value; }
        }
        Sprite[] cards;
        /// <summary>
        /// Which of the four cards is drawn. It steps with the character but wraps every four, so
        /// it does not identify the character.
        /// </summary>
        int cardIndex;

        /// <summary>
        /// Gates auto-repeat while a direction is held.
        /// </summary>
        Timer inputTimer;

        Selector selector;

        Color textColor;
        Vector2 textScale;

        PBCurve scaleCurveIn,
                scaleCurveOut;

        ColorCurvePlayer fadeIn,
                         fadeOut;

        public SelectCharButton(Vector2 coords, Selector selector)
        {
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            spriteBatch = (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));

            this.coords = coords;
            font = GameFonts.GetFont("Echelon_XLarge");

            this.selector = selector;

            // Splitting on single spaces yields 27 entries, "_" and then A to Z after
            // upper-casing, which leaves "_" as it is.
            string chars = "_ a b c d e f g h i j k l m n o p q r s t u v w x y z";
            chars = chars.ToUpper(CultureInfo.InvariantCulture);
            
            this.chars = chars.Split(' ');

            currentChar = 0;
            
            Texture2D tex = Game.Content.Load<Texture2D>("Cards/CharCard_Sheet");
            SpriteSheet charSheet = new SpriteSheet(tex, new Vector2(150, 217));

            cards = new Sprite[4];

            cards[0] = new Sprite();
            cards[0].Texture = tex;
            // Puts the origin near the centre of a 150 × 217 sheet cell, so the card and the
            // centred letter share one anchor.
            cards[0].Origin = new Vector2(75, 108);
            cards[0].Coords = coords;
            cards[0].Color = Color.TransparentWhite;
            cards[0].SourceRectangle = charSheet.GetCell(0).cellBounds;

            // The other cards are clones, so they share texture, origin and position and differ
            // only in colour and sheet cell.
            cards[1] = cards[0].Clone() as Sprite;
            cards[1].Color = Color.White;
            cards[1].SourceRectangle = charSheet.GetCell(1).cellBounds;

            cards[2] = cards[1].Clone() as Sprite;
            cards[2].SourceRectangle = charSheet.GetCell(2).cellBounds;

            cards[3] = cards[1].Clone() as Sprite;
            cards[3].SourceRectangle = charSheet.GetCell(3).cellBounds;

            cardIndex = 0;

            inputTimer = new Timer(100f);

            SetUpCurves();


            this.IsLayerIndependent = true;

            DrawOrder = 1250;
        }

        void SetUpCurves()
        {
            ColorCurve temp = new ColorCurve();
            temp.AddColorKey(Color.TransparentWhite, 0f);
            temp.AddColorKey(Color.White, 250f);
            fadeIn = new ColorCurvePlayer(temp);
            fadeIn.Pause();

            temp = new ColorCurve();
            temp.AddColorKey(Color.White, 0f);
            temp.AddColorKey(Color.TransparentWhite, 250f);
            fadeOut = new ColorCurvePlayer(temp);
            fadeOut.Pause();
            // The button is removed from the world only when the fade-out finishes, not when Hide
            // is called.
            fadeOut.ScriptCompletedEvent += HideButton;

            scaleCurveIn = new PBCurve();
            // The card grows from 85% to full size over 250 ms when shown, and from full size to
            // 120% over 250 ms when hidden, alongside the fades.
            scaleCurveIn.AddKey(new CurveKey(0f, .85f));
            scaleCurveIn.AddKey(new CurveKey(250f, 1f));

            scaleCurveOut = new PBCurve();
            scaleCurveOut.AddKey(new CurveKey(0f, 1f));
            scaleCurveOut.AddKey(new CurveKey(250f, 1.2f));
        }

        public void Show()
        {
            cards[0].Color = Color.TransparentWhite;
            cards[1].Color = Color.White;
            cards[2].Color = Color.White;
            cards[3].Color = Color.White;

            cards[0].Scale = new Vector2(.85f);
            cards[1].Scale = Vector2.One;
            cards[2].Scale = Vector2.One;
            cards[3].Scale = Vector2.One;

            fadeIn.Reset();
            fadeIn.Play();

            textColor = Color.TransparentBlack;
            cardIndex = 0;
            currentChar = 0;
            // Restarts on the first card, transparent, so UpdateGraphics fades it in from nothing.
            cards[cardIndex].Color = Color.TransparentWhite;

            AddToLevel();
            
        }

        public void Hide()
        {
            fadeOut.Reset();
            fadeOut.Play();
        }

        void HideButton() { RemoveFromWorld(); }

        public override void Update(GameTime gameTime)
        {
            UpdateGraphics(gameTime);

            if (isSelected)
            {
                if (DownPressed())
                {
                    // Steps past the end are refused with a sound and clamped back: at Z (index
                    // 26) a press goes to 27, plays CharCantMove and returns to 26.
                    currentChar++;
                    if (currentChar < chars.Length)
                    {
                        cardIndex++;
                        cardIndex %= 4;
                        sound.PlaySound("ButtonSelect_ByCSM");
                        selector.PressDown();
                    }
                    else
                    {
                        sound.PlaySound("CharCantMove");
                    }

                    currentChar = (int)MathHelper.Clamp(currentChar, 0, chars.Length - 1);
                }
                if (UpPressed())
                {
                    currentChar--;
                    // Moving up from "_" reaches -1, plays the refusal sound and is clamped to 0;
                    // otherwise the card index wraps from 0 to 3.
                    if (currentChar > -1)
                    {
                        cardIndex--;
                        cardIndex = cardIndex < 0 ? 3 : cardIndex;
                        sound.PlaySound("ButtonSelect_ByCSM");
                        selector.PressUp();
                    }
                    else
                    {
                        sound.PlaySound("CharCantMove");
                    }

                    currentChar = (int)MathHelper.Clamp(currentChar, 0, chars.Length - 1);
                }
            }

            // Only the visible card is updated.
            cards[cardIndex].Update(gameTime);
            base.Update(gameTime);
        }

        void UpdateGraphics(GameTime gameTime)
        {
            fadeIn.Update(gameTime);
            fadeOut.Update(gameTime);

            if (!fadeIn.IsPaused)
            {
                cards[cardIndex].Color = fadeIn.GetColor();
                textColor = new Color(Color.Black, fadeIn.GetAlpha());
                cards[cardIndex].Scale = new Vector2(scaleCurveIn.Evaluate(fadeIn.TimelinePos));
                textScale = cards[cardIndex].Scale;
            }
            // Checked after fadeIn, so if both fades are running, the fade-out's colour and scale
            // win.
            if (!fadeOut.IsPaused)
            {
                cards[cardIndex].Color = fadeOut.GetColor();
                textColor = new Color(Color.Black, fadeOut.GetAlpha());
                cards[cardIndex].Scale = new Vector2(scaleCurveOut.Evaluate(fadeOut.TimelinePos));
                textScale = cards[cardIndex].Scale;
            }
        }

        bool DownPressed()
        {
            if (input.ButtonClicked(Buttons.DPadDown, PlayerIndex.One))
                return true;
            if (input.ButtonClicked(Buttons.LeftThumbstickDown, PlayerIndex.One))
                return true;

            // A press registers at once. Once held for more than 250 ms, it repeats each time
            // inputTimer rings, and resetting the timer spaces the repeats by its 100 ms period.
            if (input.ButtonHeldDuration(Buttons.LeftThumbstickDown, PlayerIndex.One) > 250f && inputTimer.IsRinging)
            {
                inputTimer.Reset();
                return true;
            }
            if (input.ButtonHeldDuration(Buttons.DPadDown, PlayerIndex.One) > 250f && inputTimer.IsRinging)
            {
                inputTimer.Reset();
                return true;
            }

            return false;
        }
        bool UpPressed()
        {
            if (input.ButtonClicked(Buttons.DPadUp, PlayerIndex.One))
                return true;
            if (input.ButtonClicked(Buttons.LeftThumbstickUp, PlayerIndex.One))
                return true;

            if (input.ButtonHeldDuration(Buttons.LeftThumbstickUp, PlayerIndex.One) > 250f && inputTimer.IsRinging)
            {
                inputTimer.Reset();
                return true;
            }
            if (input.ButtonHeldDuration(Buttons.DPadUp, PlayerIndex.One) > 250f && inputTimer.IsRinging)
            {
                inputTimer.Reset();
                return true;
            }

            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws inside its own Begin/End pair, bracketed by Set3D and Unset3D.
            Set3D();
            spriteBatch.Begin();

            cards[cardIndex].Draw(gameTime);
            // The letter is centred on coords by using half its measured size as the origin, and
            // it is drawn at the same scale as the card.
            spriteBatch.DrawString(font, chars[currentChar], coords, textColor, 0, font.MeasureString(chars[currentChar]) / 2f, textScale, SpriteEffects.None, 1f);

            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }

        #region ISelectable Members

        public bool IsSelected 
        {
            get { return isSelected; }
            set { isSelected = value; }
        }
        public void Selected() 
        { 
            sound.PlaySound("CharSelectorMove"); 
            isSelected = true;
            CharSelectedEvent();
        }

        public void Deselected()
        {
            isSelected = false;
        }
        /// <summary>
        /// Clicking does nothing; the choice changes only through up and down input while the
        /// button is selected.
        /// </summary>
        public void Clicked()
        {
        }
        #endregion
    }
}
