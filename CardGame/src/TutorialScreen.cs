/*
 * One tutorial page, made of an optional text box and a list of Tut_Components built from an
 * intermediate struct. Show adds the page to the world and shows the text box and each component.
 * CanAdvance allows leaving once the text effect has finished and no component holds a lock. Hide
 * hides them all and starts killTimer, which keeps checking until everything is invisible and then
 * disables and removes the page.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class TutorialScreen : PBComponent
    {
        public static readonly SpriteFont FONT = GameFonts.GetFont("LesserConcern_Medium");

        private Tut_TextBox2 textBox;

        private List<Tut_Component> components;
        private bool isPreparingToHide;
        private Timer killTimer;

        public TutorialScreen()
            : base()
        {
            components = new List<Tut_Component>();
            // killTimer stays out of the world until Hide adds it back.
            killTimer = new Timer(1250, new Timer.Action(KillScreen), -1);
            killTimer.RemoveFromWorld();

            textBox = null;
        }

        /// <summary>
        /// Converts a struct object to a Tutorial_Screen object.
        /// </summary>
        /// <param name="screen"></param>
        /// <returns></returns>
        public static TutorialScreen ConvertIntoScreen(IntermediateStructs.Struct_Intermediate_Tutorial_Screen screen)
        {
            TutorialScreen tScreen = new TutorialScreen();

            // The literal text "null" marks a page without a text box; the component list stops at
            // the first "NONE", in any case, and later entries are ignored.
            if (screen.Text != "null")
            {
                tScreen.SetDisplayText(screen.Text, screen.BoxPos, screen.BoxSize);
            }

            foreach (string component in screen.Components)
            {
                if (component.ToUpper() == "NONE") { break; }

                tScreen.AddComponent(TutorialComponentMapper.GetMapping(component));
            }

            return tScreen;
        }

        public void AddComponent(Tut_Component component)
        {
            components.Add(component);
        }

        /// <summary>
        /// Sets this screen to contain text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pos"></param>
        /// <param name="width"></param>
        public void SetDisplayText(string text, Vector2 pos, int width)
        {
            // Calculate how many characters can actually fit in the provided width.
            float singleCharWidth = FONT.MeasureChar(' ').X;
            // Example with a space 10 wide and width 300: maxChars is 30, so 45 characters give
            // 1.5 rows and a height of twice the space height times 1.5. At one row or fewer, the
            // width shrinks to the text plus five spaces and the height to 1.25 lines.
            float maxChars = width / singleCharWidth;
            float numOfRows = text.Length / maxChars;


            // Override the width if there isn't enough to span more than a row.
            if (numOfRows <= 1)
            {
                width = (int)(FONT.MeasureString(text).X + singleCharWidth * 5);
                numOfRows = 1;
            }

            // Calculate how tall the bounding box should be.
            float height;

            if (numOfRows != 1)
            {
                height = FONT.MeasureChar(' ').Y * 2 * numOfRows;
            }
            else
            {
                height = FONT.MeasureChar(' ').Y * 1.25f;
            }

            // Create the text block.
            Point dimensions = new Point(width, (int)height);
            textBox = new Tut_TextBox2(pos, dimensions, text, FONT);

        }

        private bool HasComponentRequestedHold()
        {
            foreach (Tut_Component t in components)
            {
                if (t.IsLockRequested) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Returns true if this screen can be exited.
        /// </summary>
        /// <returns></returns>
        public virtual bool CanAdvance()
        {
            // Without a text box, only component locks can hold the page.
            if (textBox != null) { return textBox.IsEffectFinished() && !HasComponentRequestedHold(); }

            return !HasComponentRequestedHold();
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;
            // Cleared so a later Hide is not ignored.
            isPreparingToHide = false;

            if (textBox != null) { textBox.Show(); }

            AddToWorld();

            foreach (Tut_Component t in components)
            {
                t.Show();
            }

            System.Console.WriteLine("Show called");
        }

        public void Hide()
        {
            // Repeated Hide calls while waiting neither hide the children again nor restart
            // killTimer.
            if (!isPreparingToHide)
            {
                isPreparingToHide = true;

                if (textBox != null) { textBox.Hide(); }

                foreach (Tut_Component t in components)
                {
                    t.Hide();
                }

                killTimer.Reset();
                killTimer.Resume();
                killTimer.AddToLevel(0, 0);
            }

            System.Console.WriteLine("Hide called");
        }

        private void KillScreen()
        {
            // The timer restarts on every tick. The page is torn down only when the text box is
            // missing or invisible and every component is invisible; otherwise the check runs
            // again on the next tick.
            killTimer.Reset();

            if (textBox == null || !textBox.Visible)
            {
                if (AreComponentsHidden())
                {
                    Visible = false;
                    Enabled = false;
                    RemoveFromWorld();

                    killTimer.Pause();
                    killTimer.RemoveFromWorld();

                }
            }
        }

        private bool AreComponentsHidden()
        {
            foreach (Tut_Component t in components)
            {
                if (t.Visible) { return false; }
            }

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            // A disabled page updates nothing; components update before the text box.
            if (!Enabled) { return; }
            int ms = gameTime.ms();

            foreach (Tut_Component t in components)
            {
                t.Update(gameTime);
            }

            if(textBox != null) { textBox.Update(gameTime); }
        }

        public override void Draw(GameTime gameTime)
        {
            // The text box is drawn after the components.
            if (!Visible) { return; }

            foreach (Tut_Component t in components)
            {
                t.Draw(gameTime);
            }

            if (textBox != null) { textBox.Draw(gameTime); }

        }


    }
}
