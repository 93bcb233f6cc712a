/*
 * Runs a scrollable chapter-selection grid: the constructor builds one ReaderPreview per
 * story-line entry, laid out ten per row, plus a back-button sprite and caption that fade in and
 * out. Show only starts a 500 ms timer whose action calls FullShow, which resets selection and
 * layout, shows the previews and adds the component to the level. Each Update reads gamepad input,
 * moves the selection and shifts every preview's target the opposite way, so the selected chapter
 * takes the screen spot the previous one held. A opens an unlocked chapter and pauses input until
 * StoryLineManager calls back; Back fades the UI out, then switches to OptionsScreen and removes
 * this component.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;

namespace CardGame
{
    public class BookShelf : PBComponent, IMainMenu
    {
        InputManager input = InputManager.GetInputManager();
        SoundManager sound = SoundManager.GetSoundManager();
        /// <summary>
        /// One preview per chapter, where the index is the chapter number minus one; the grid is
        /// row-major and ten columns wide, so row = index / 10 and column = index % 10.
        /// </summary>
        ReaderPreview[] readers;

        /// <summary>
        /// Index of the selected preview; each move in HandleInput is checked so that it stays
        /// inside readers and inside its own row or column.
        /// </summary>
        int activeReader;
        /// <summary>
        /// While true, HandleInput returns at once; it is set when a chapter is opened or Back is
        /// pressed, and cleared by EnableBookShelf or FullShow.
        /// </summary>
        bool isPaused;

        /// <summary>
        /// Auto-repeat gate for held directions; it is removed from the world so it advances only
        /// through HandleInput's explicit Update call, and every accepted direction press resets
        /// it.
        /// </summary>
        Timer moveTimer;

        /// <summary>
        /// Milliseconds a direction must be held before auto-repeat can fire; after that, one extra
        /// move happens each time moveTimer rings.
        /// </summary>
        float slideTime = 450f;

        /// <summary>
        /// Horizontal spacing between columns, and also the distance all previews shift on a left
        /// or right move; READER_OFFSET_Y plays the same role for rows.
        /// </summary>
        static readonly float READER_OFFSET_X = 621f;
        static readonly float READER_OFFSET_Y = 275f;

        Sprite backButton;
        Text returnText;

        Timer showBooksTimer;

        PBCurvePlayer fadeInPlayer;
        PBCurvePlayer fadeOutPlayer;

        public BookShelf()
            : base()
        {
            DrawOrder = 1500;
            UpdateOrder = 1500;

            IntermediateStructs.Struct_Intermediate_Story_Line_Parchment[]
                intermedData = StoryLineManager.GetIntermediateDta;

            // Sized from the story-line data, so the chapter count drives the grid size.
            readers = new ReaderPreview[intermedData.Length];

            // Labels are 1-based: index 0 is shown as Chapter 1.
            for (int i = 0; i < readers.Length; i++)
                readers[i] = new ReaderPreview("Chapter " + (i + 1), intermedData[i].Title, i);           

            ResetReaderPositions();

            backButton = new Sprite();
            backButton.Texture = Game.Content.Load<Texture2D>("Controller Images/xboxControllerBack");
            backButton.Origin = new Vector2(backButton.Texture.Width / 2, backButton.Texture.Height / 2);
            backButton.Coords = World.WorldProperties.DesiredResolution * new Vector2(0.80f, 0.88f);
            backButton.Scale = new Vector2(0.55f);
            // Starts fully transparent; only the fade players change its alpha.
            backButton.Color = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

            returnText =
                new Text("Return",
                          GameFonts.GetFont("Lindsey_Medium"),
                          World.WorldProperties.DesiredResolution * new Vector2(0.855f, 0.89f),
                          Vector2.One,
                          0f,
                          Microsoft.Xna.Framework.Graphics.Color.TransparentBlack);
            returnText.CenterOrigin();

            moveTimer = new Timer(750f);
            moveTimer.RemoveFromWorld();

            // One-shot delay behind Show: after 500 ms it calls FullShow, then resets and removes
            // itself so the next Show can add it again.
            showBooksTimer = new Timer(500f, new Timer.Action(() =>
            {
                FullShow();

                showBooksTimer.Reset();
                showBooksTimer.RemoveFromWorld();
            }), 1);
            showBooksTimer.RemoveFromWorld();

            // Alpha ramps from 0 at key 0 to 1 at key 1000 for the fade-in.
            PBCurve c = new PBCurve();
            c.AddKey(0f, 0f);
            c.AddKey(1000f, 1f);

            fadeInPlayer = new PBCurvePlayer(c);
            fadeInPlayer.EvaluateAction = () =>
            {
                float val = fadeInPlayer.Evaluate();

                // Keeps the existing RGB and takes the curve value as alpha, so only transparency
                // changes.
                returnText.Color = new Color(returnText.Color, val);
                backButton.Color = new Color(backButton.Color, val);
            };
            fadeInPlayer.ScriptCompletedEvent += () =>
            {
                fadeInPlayer.RemoveFromWorld();
            };

            PBCurve c2 = new PBCurve();
            c2.AddKey(0f, 1f);
            c2.AddKey(1250f, 0f);

            fadeOutPlayer = new PBCurvePlayer(c2);
            fadeOutPlayer.EvaluateAction = () =>
            {
                float a = fadeOutPlayer.Evaluate();

                returnText.Color = new Color(returnText.Color, a);
                backButton.Color = new Color(backButton.Color, a);
            };
            // The screen switch waits for the fade-out to finish; only then are the player and the
            // shelf itself removed from the world.
            fadeOutPlayer.ScriptCompletedEvent += () =>
            {
                MenuManager.SwitchScreen(typeof(OptionsScreen));
                fadeOutPlayer.RemoveFromWorld();
                this.RemoveFromWorld();
            };
        }

        /// <summary>
        /// Lays previews out row by row from the screen centre, each also taking that point as its
        /// DesiredPos, which cancels any earlier MoveBy offsets. Example: reader 0 sits at the
        /// centre, reader 9 is 9 × 621 px to its right, and reader 10 wraps back to the centre X,
        /// 275 px lower.
        /// </summary>
        private void ResetReaderPositions()
        {
            Vector2 currPos = World.WorldProperties.DesiredResolution / 2;

            for (int i = 0; i < readers.Length; i++)
            {
                readers[i].SetCoords(ref currPos);

                readers[i].DesiredPos = currPos;

                currPos += new Vector2(READER_OFFSET_X, 0f);

                if ((i + 1) % 10 == 0)
                {
                    currPos.X = World.WorldProperties.ScreenCenter.X;
                    currPos.Y = currPos.Y + READER_OFFSET_Y;
                }
            }
        }

        /// <summary>
        /// Shows nothing yet: it restarts showBooksTimer, whose action runs FullShow 500 ms later.
        /// </summary>
        public void Show()
        {
            showBooksTimer.Reset();
            showBooksTimer.Resume();
            showBooksTimer.AddToLevel();
        }

        private void FullShow()
        {
            isPaused = false;

            activeReader = 0;

            foreach (ReaderPreview r in readers)
                r.Show();

            // Restores the unshifted layout to match activeReader being reset to 0 above;
            // otherwise offsets left from the previous visit would put the grid out of step with
            // the selection.
            ResetReaderPositions();

            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            fadeInPlayer.AddToLevel();

            Select(0);

            AddToLevel();
        }

        public void Hide()
        {

        }

        /// <summary>
        /// Hides the previews and starts the fade-out; the fade-in player is removed first so the
        /// two curves never write the alpha in the same frame.
        /// </summary>
        private void FadeOut()
        {
            foreach (ReaderPreview r in readers)
                r.Hide();

            fadeInPlayer.RemoveFromWorld();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            fadeOutPlayer.AddToLevel();
        }

        /// <summary>
        /// Only DesiredPos changes here; Coords are not touched.
        /// </summary>
        public void MoveBy(Vector2 amt)
        {
            foreach (ReaderPreview r in readers)
            {
                r.DesiredPos = r.DesiredPos + amt;
            }
        }

        /// <summary>
        /// Handed to StoryLineManager.HideEvent when a chapter opens, so input resumes once that
        /// callback fires.
        /// </summary>
        private void EnableBookShelf()
        {
            isPaused = false;
        }

        /// <summary>
        /// Clears the highlight on every preview, then marks only the given one.
        /// </summary>
        private void Select(int index)
        {
            foreach (ReaderPreview r in readers)
                r.SetAsUnselected();

            readers[index].SetAsSelected();
        }

        /// <summary>
        /// Each direction block fires on a fresh click, or, because &amp;&amp; binds tighter than
        /// ||, on a hold longer than slideTime while moveTimer is ringing. A held direction
        /// therefore moves once on the click, and again each time the 750 ms timer, reset by the
        /// previous move, rings.
        /// </summary>
        private void HandleInput(GameTime gameTime)
        {
            if (isPaused)
                return;

            moveTimer.Update(gameTime);

            // RIGHT
            if (input.ButtonClicked(Buttons.DPadRight, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.DPadRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging ||
                input.ButtonClicked(Buttons.LeftThumbstickRight, PlayerIndex.One) || 
                input.ButtonHeldDuration(Buttons.LeftThumbstickRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging)
            {
                moveTimer.Reset();
                // Stops at the last column and at the end of a short final row: from 9, 9 % 10 + 1
                // = 10 fails the first check; with 25 chapters, from 24, 24 + 1 = 25 fails the
                // length check.
                if (activeReader % 10 + 1 < 10 && activeReader + 1 < readers.Length)
                {
                    activeReader++;

                    Select(activeReader);

                    // Shifting everything one column left keeps the newly selected preview at the
                    // spot the old one held.
                    MoveBy(-new Vector2(READER_OFFSET_X, 0f));
                }
            }

            // LEFT
            if (input.ButtonClicked(Buttons.DPadLeft, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.DPadLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging ||
                input.ButtonClicked(Buttons.LeftThumbstickLeft, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.LeftThumbstickLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging)
            {
                moveTimer.Reset();
                // Column 0 cannot move left: from 10, 10 % 10 - 1 = -1 fails.
                if (activeReader % 10 - 1 >= 0)
                {
                    activeReader--;

                    Select(activeReader);

                    MoveBy(new Vector2(READER_OFFSET_X, 0f));
                }
            }

            // UP
            if (input.ButtonClicked(Buttons.DPadUp, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.DPadUp, PlayerIndex.One) > slideTime && moveTimer.IsRinging ||
                input.ButtonClicked(Buttons.LeftThumbstickUp, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.LeftThumbstickUp, PlayerIndex.One) > slideTime && moveTimer.IsRinging)
            {
                moveTimer.Reset();
                // The first row cannot move up: from 3, 3 - 10 = -7 fails.
                if (activeReader - 10 >= 0)
                {
                    activeReader -= 10;

                    Select(activeReader);

                    MoveBy(new Vector2(0f, READER_OFFSET_Y));
                }
            }

            // DOWN
            if (input.ButtonClicked(Buttons.DPadDown, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.DPadDown, PlayerIndex.One) > slideTime && moveTimer.IsRinging ||
                input.ButtonClicked(Buttons.LeftThumbstickDown, PlayerIndex.One) ||
                input.ButtonHeldDuration(Buttons.LeftThumbstickDown, PlayerIndex.One) > slideTime && moveTimer.IsRinging)
            {
                moveTimer.Reset();
                // No move into a missing row: with 25 chapters, 17 + 10 = 27 is out of range, so
                // the selection stays at 17.
                if (activeReader + 10 < readers.Length)
                {
                    activeReader += 10;

                    Select(activeReader);

                    MoveBy(new Vector2(0f, -READER_OFFSET_Y));
                }
            }

            // Only chapters up to StoryLineManager.GetMaxUnlockedScreen can be opened. Input stays
            // paused until the parchment's HideEvent calls EnableBookShelf, which is why the
            // callback is assigned before ReadParchment.
            if (input.ButtonClicked(Buttons.A, PlayerIndex.One) && activeReader <= StoryLineManager.GetMaxUnlockedScreen)
            {
                isPaused = true;

                StoryLineManager.HideEvent = EnableBookShelf;
                StoryLineManager.ReadParchment(activeReader);

                var backgroundScreen = Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen;

                // Raised to 4 while a chapter is open; the Back branch sets it back to 1.
                backgroundScreen.GetClouds.DownSampleAmt = 4f;
            }
            // Pauses input so no further moves or selections happen during the fade; the screen
            // switch itself happens in fadeOutPlayer's completion handler.
            if (input.ButtonClicked(Buttons.Back, PlayerIndex.One))
            {
                isPaused = true;

                FadeOut();

                var backgroundScreen = Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen;

                backgroundScreen.GetClouds.DownSampleAmt = 1f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Input runs first, so a move made this frame has already changed the previews'
            // targets before they update.
            HandleInput(gameTime);

            foreach (ReaderPreview r in readers)
                r.Update(gameTime);

        }

        public override void Draw(GameTime gameTime)
        {
            foreach (ReaderPreview r in readers)
            {
                // Previews more than 300 px off the left, right or top are skipped. Because index
                // order is row order and rows step downward, the first preview more than 300 px
                // below the screen ends the loop, since every later one is on the same row or
                // lower.
                if (r.Coords.X < -300f || r.Coords.X > World.WorldProperties.ScreenWidth + 300 ||
                    r.Coords.Y < -300f)
                    continue;

                if (r.Coords.Y > World.WorldProperties.ScreenHeight + 300)
                    break;

                r.Draw(gameTime);
            }

            backButton.Draw(gameTime);
            returnText.Draw(gameTime);
        }
    }
}
