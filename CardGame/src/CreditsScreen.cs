/*
 * Builds a scrolling credits screen. The constructor loads fonts and attribution text, pads the
 * attribution entries, and adds every credit and gap to a CreditSequence in reading order. Show
 * turns on the blur overlay, resets the sequence, adds the screen to level 0 and raises the
 * background clouds' down-sample amount; Hide turns the overlay off, removes the screen and
 * restores the amount. Input stays off until a timer fires after each Show; then A, B or Back on
 * player one, or the end of the sequence, switches to the options screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    public class CreditsScreen : PBComponent, IMainMenu
    {
        InputManager input;
        CreditSequence creditSequence;
        /// <summary>
        /// False from Show until enableInputTimer fires, and set false again when leaving, so later
        /// presses during the switch are ignored.
        /// </summary>
        bool IsInputEnabled;
        Timer enableInputTimer;
        DesatDarkenAndBlur desatBlur;
        public CreditsScreen() : base(){ 
            IsLayerIndependent = true;
            // Update order is set equal to draw order, both 5000.
            DrawOrder = 5000;
            UpdateOrder = DrawOrder;

            input = InputManager.GetInputManager();

            SpriteFont headerFont = GameFonts.GetFont("Credits_HeaderFont");
            SpriteFont subHeaderFont = GameFonts.GetFont("Credits_SubHeaderFont");
            SpriteFont regularFont = GameFonts.GetFont("Credits_RegularFont");
            SpriteFont smallFont = GameFonts.GetFont("Credits_SmallFont");

            //Load the output for the attribution list
            string[] oggLicMusic = Game.Content.Load<string[]>("AttributionList//Attribution");
            // The whole text file becomes a single multi-line credit further down (license).
            string kevAttList = StorageManager.LoadFromTitle("Content/AttributionList/Kev_Attribution.txt");

            int biggestLength = 0;
            //Get the biggest length
            foreach (string s in oggLicMusic)
            {
                // Measures the distance between consecutive newline characters. For "ab\ncde\n"
                // the newline at 2 gives 2 - 0 = 2 and the one at 6 gives 6 - 2 = 4, so every line
                // after the first also counts its leading newline; text after the last newline is
                // not measured, and an entry with no newline adds nothing.
                int index = -1;
                int lastIndex = 0;
                do
                {
                    index = s.IndexOf('\n', index + 1);
                    if (index > -1)
                        biggestLength = Math.Max(index - lastIndex, biggestLength);
                    lastIndex = index;
                } while (index > -1);
            }

            // Each entry gains an extra trailing line of biggestLength + 55 spaces; if no entry
            // contains a newline, that line is 55 spaces.
            string padding = new string(' ', biggestLength+55); //Add some padding to this

            padding = padding.Insert(0, "\n");

            //Add the padding to each one
            for (int i = 0; i < oggLicMusic.Length; i++)
            {
                oggLicMusic[i] += padding;
            }

            Color color = Color.White;
            //Create the Credits objects
            Text didgeryTitle = new Text("Didgery", headerFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text by = new Text("by", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text authorCredit = new Text("Jordan Avery", subHeaderFont, Vector2.Zero, Vector2.One, 0.0f, color);

            Text copyRight = new Text("(c)2010", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text email = new Text("E-Mail: contact@brightfern.example", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text twitter = new Text("Twitter: BrightfernGames", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text website = new Text("Blog: blog.brightfern.example", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text gameSite = new Text("Web: brightfern.example", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);

            Text provided = new Text("Brightfern Logo Provided By", headerFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text logoArtistCred = new Text("Sam Rivers", subHeaderFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text logoArtistLink = new Text("http://www.samrivers.example", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);

            Text soundsFrom = new Text("Sounds Provided By", headerFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text soundSnap = new Text("SoundSnap (www.soundsnap.com)", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text and = new Text("&", subHeaderFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text freesound = new Text("These awesome sound artists from freesound.org:", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);

            Text oggResource = new Text("(CC) Music Licensed From:", headerFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text kevin = new Text("Kevin MacLeod (incompetech.com)", subHeaderFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text license = new Text(kevAttList, regularFont, Vector2.Zero, Vector2.One, 0.0f, color);

            Text specialThanks = new Text("Special Thanks", headerFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text God = new Text("God", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text parents = new Text("Parents", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text microsoft = new Text("Microsoft, for opening their doors to indie devs", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text players = new Text("And you baby! You!!!", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);
            Text thankYou = new Text("Thank you so much for playing!", regularFont, Vector2.Zero, Vector2.One, 0.0f, color);

            //Add it to the sequence
            creditSequence = new CreditSequence();
            // Padding is set to zero, and the gaps between sections are added explicitly with
            // InsertSpace.
            creditSequence.Padding = new Vector2(0.0f, 0.0f);
            creditSequence.ScrollSpeed = 105.0f;

            creditSequence.AddCredit(didgeryTitle);
            creditSequence.AddCredit(by);
            creditSequence.AddCredit(authorCredit);
            creditSequence.AddCredit(copyRight);
            // A 25-unit vertical gap separates the title block from the contact lines.
            creditSequence.InsertSpace(new Vector2(0.0f, 25.0f));
            creditSequence.AddCredit(email);
            creditSequence.AddCredit(twitter);
            creditSequence.AddCredit(website);
            creditSequence.AddCredit(gameSite);
            {
                Vector2 breakSpace = new Vector2(0.0f, 100.0f);
                creditSequence.InsertSpace(breakSpace);
                creditSequence.AddCredit(provided);
                creditSequence.AddCredit(logoArtistCred);
                creditSequence.AddCredit(logoArtistLink);

                creditSequence.InsertSpace(breakSpace);
                creditSequence.AddCredit(soundsFrom);
                creditSequence.AddCredit(soundSnap);
                creditSequence.AddCredit(and);
                creditSequence.AddCredit(freesound);

                // Each padded attribution entry becomes its own credit in the small font, placed
                // after the sound headers and before the music licence section.
                oggLicMusic.ToList().ForEach
                    (delegate(string str) { creditSequence.AddCredit(new Text(str, smallFont, Vector2.Zero, Vector2.One, 0.0f, color)); }
                );

                creditSequence.InsertSpace(breakSpace);
                creditSequence.AddCredit(oggResource);
                creditSequence.AddCredit(kevin);
                creditSequence.AddCredit(license);

                creditSequence.InsertSpace(breakSpace);
                creditSequence.AddCredit(specialThanks);
                creditSequence.AddCredit(God);
                creditSequence.AddCredit(parents);
                creditSequence.AddCredit(microsoft);
                creditSequence.AddCredit(players);
                creditSequence.AddCredit(thankYou);
            }

            // Reaching the end of the sequence leaves the screen the same way a button press does,
            // including turning input off.
            creditSequence.CreditCompletedEvent += delegate()
            {
                MenuManager.SwitchScreen(typeof(OptionsScreen));
                IsInputEnabled = false;
            };

            //Input disabled timer
            enableInputTimer = new Timer(500.0f, delegate() { IsInputEnabled = true; }, 1);
            enableInputTimer.Pause();

            desatBlur = new DesatDarkenAndBlur(235);

        }
        public void Show() {
            desatBlur.Show();

            // Input is switched off before the timer restarts, so presses in the first 500 of the
            // timer's delay do nothing.
            IsInputEnabled = false;
            enableInputTimer.Reset();
            enableInputTimer.Resume();

            // The sequence is reset so that each Show starts it again.
            creditSequence.Reset();

            AddToLevel(0, 0);

            BackgroundScreen backScreen = (Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen);
            // The background service is looked up by type on each call; if it is not registered,
            // the as-cast yields null and this line throws. Hide sets the amount back to 1.
            backScreen.GetClouds.DownSampleAmt = 4.0f;

        }
        public void Hide() {
            desatBlur.Hide();

            RemoveFromWorld();

            BackgroundScreen backScreen = (Game.Services.GetService(typeof(BackgroundScreen)) as BackgroundScreen);
            backScreen.GetClouds.DownSampleAmt = 1.0f;

        }
        public override void Update(GameTime gameTime) {
            creditSequence.Update(gameTime);
            if (IsInputEnabled) {
                // Only player one's controller is read, and any one of the three buttons leaves.
                if (input.ButtonClicked(Buttons.A, PlayerIndex.One) || input.ButtonClicked(Buttons.B, PlayerIndex.One) || input.ButtonClicked(Buttons.Back, PlayerIndex.One)) {
                    MenuManager.SwitchScreen(typeof(OptionsScreen));
                    // Clearing the flag stops later frames from calling SwitchScreen again while
                    // the switch is under way.
                    IsInputEnabled = false;
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime) {
            // The credits are drawn before base.Draw runs.
            creditSequence.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
