/*
 * Shows a card the player has just unlocked: it spins and fades in, particles play behind it, a
 * title bounces on a spring, and a text box explains the card with a panel that can be toggled
 * open. When shown locked, the same screen instead offers a purchase, with Start opening the
 * marketplace and B closing. The constructor and SetUpScripts build every sprite, text, particle
 * system and curve player once. Show resets and starts them each time, and Update then runs input,
 * animation and state checks. Closing runs FullHide and Hide, whose fade-out raises
 * ScreenHiddenEvent, and the cleanUp timer later removes the component.
 */
using System;
using System.Linq;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace CardGame
{
    /// <summary>
    /// Component that draws above layered content at DrawOrder 350 and is added to level 0 by Show,
    /// so one instance can be shown again after it has been removed.
    /// </summary>
    public class UnlockedCardScreen : PBComponent 
    {
        /// <summary>
        /// Takes no arguments; listeners only learn that the closing fade has ended.
        /// </summary>
        public delegate void ScreenHidden();

        /// <summary>
        /// Raised through HideScreen when the 2000 ms fadeOutPlayer completes, which is 3000 ms
        /// before the cleanUp timer takes the component out of the world.
        /// </summary>
        public event ScreenHidden ScreenHiddenEvent;


        /// <summary>
        /// Used only by UpdateStates, which passes its deck and total harmony to
        /// UnlockedCardManager.UnlockCards after a purchase.
        /// </summary>
        GameScreen gameScreen;
        InputManager input;
        SoundManager sound;

        /// <summary>
        /// Gates all of UpdateInput. Show clears it, the spin-in's completion sets it, and FullHide
        /// clears it again, so no button acts during the 1725 ms entrance or the exit.
        /// </summary>
        bool IsInputEnabled;

        //Time until the UnlockedCardScreen will completely remove itself from the world
        Timer cleanUp;

        /// <summary>
        /// True when Show was called with a block. It selects the purchase prompt, the B button and
        /// the Purchase label, and UpdateStates clears it once trial mode ends.
        /// </summary>
        bool isLocked;
        /// <summary>
        /// Set only when a panel fade actually starts, so it matches the panel that is fading in or
        /// already shown.
        /// </summary>
        bool isDescriptionShowing;

        #region Holder of the 3 Texts
        /// <summary>
        /// Panel behind the description picture; its alpha also drives the crossfade between the
        /// Details and Back labels.
        /// </summary>
        Sprite descriptionHolder;

        //"Details" Text
        Sprite detailsText;
        //Back Text
        Sprite backText;
        //Purchase Text
        Sprite purchase;
        #endregion

        #region Fading Code for the Description Holder
        /// <summary>
        /// Added to the level only while running and removed by its own completion handler, so
        /// IsInWorld means a panel fade is still in progress.
        /// </summary>
        ColorCurvePlayer fadeInDescriptionHolder;
        ColorCurvePlayer fadeOutDescriptionHolder;
        #endregion

        #region The Description Sprites
        /// <summary>
        /// Points at one of the six sprites below, chosen by SetDescription; it is drawn and
        /// updated every frame, so it must be set before the first Update.
        /// </summary>
        Sprite currentDescriptionSprite;
        Sprite jesterDescriptionSprite;
        Sprite bridgeDescriptionSprite;
        Sprite imposterDescriptionSprite;
        Sprite guardianDescriptionSprite;
        Sprite twinDescriptionSprite;
        Sprite portalDescriptionSprite;
        #endregion

        #region Miscellaneous Graphic Logic
        //The unlocked card sprite
        Sprite unlockedCardSprite;
        /// <summary>
        /// Fades the card from transparent to white over 1725 ms, the same length as the spin.
        /// </summary>
        ColorCurvePlayer fadeInPlayer;
        /// <summary>
        /// Spins the card one full turn while growing it from scale 0 to 1 over 1725 ms; its
        /// completion enables input and starts the idle pulse.
        /// </summary>
        MotionScriptPlayer motionScriptPlayer;
        /// <summary>
        /// Pulses the card's scale 1 to 0.95 and back to 1 over 3000 ms. It starts at 1, so taking
        /// over from the spin's final scale of 1 causes no jump.
        /// </summary>
        PBCurvePlayer idleScalePlayer;
        
        //Whir particles
        DynamicParticleSystem whirlSystem;

        //Static Particles
        DynamicParticleSystem staticSparkleSystem;

        //Unlocked Text
        Sprite unlockedText;
        /// <summary>
        /// Output buffer for spring.CalculateForce; only element 0 is read.
        /// </summary>
        Vector2[] springForces;
        Vector2 desiredScale;
        /// <summary>
        /// Gains each frame's spring force and is added to unlockedText.Scale, so it acts as the
        /// scale's velocity; Show and the constructor zero it.
        /// </summary>
        Vector2 acceleration;
        HarmonicSpring spring;
        /// <summary>
        /// Fades the title from transparent black to black over 600 ms.
        /// </summary>
        ColorCurvePlayer unlockedTextFadeIn;
        /// <summary>
        /// Fades the card, text box, buttons, title and Details label from white to transparent
        /// over 2000 ms when the screen closes.
        /// </summary>
        ColorCurvePlayer fadeOutPlayer;
        #endregion

        #region Description Text Logic
        //All Of the Descriptions
        DescriptionText currentDescription;
        /// <summary>
        /// All seven texts are laid out in the same textBounds rectangle inside textBox.
        /// </summary>
        DescriptionText jesterDescription;
        DescriptionText bridgeDescription;
        DescriptionText imposterDescription;
        DescriptionText guardianDescription;
        DescriptionText twinDescription;
        DescriptionText portalDescription;
        DescriptionText mustBuyBeforeUnlockDescription;

        //Description Strings
        string jesterDescriptionStr;
        string bridgeDescriptionStr;
        string imposterDescriptionStr;
        string guardianDescriptionStr;
        string twinDescriptionStr;
        string portalDescriptionStr;
        string mustBuyBeforeUnlockStr;
        #endregion

        //The Text Box Sprite for all
        Sprite textBox;

        //Button Sprites and text
        Sprite aButton;
        /// <summary>
        /// Its texture is swapped between the Y and B buttons as the screen moves between unlocked
        /// and locked modes.
        /// </summary>
        Sprite yButton;

        /// <summary>
        /// Loads every asset up front; Show only reassigns textures, source rectangles and colors,
        /// so repeated showings load nothing new except the button and label textures.
        /// </summary>
        public UnlockedCardScreen(GameScreen gameScreen)
        {
            this.gameScreen = gameScreen;
            IsLayerIndependent = true;
            DrawOrder = 350;
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();
            // Stays off until motionScriptPlayer completes after Show.
            IsInputEnabled = false;

            // Gets its texture and source rectangle in Show.
            unlockedCardSprite = new Sprite();

            descriptionHolder = new Sprite();
            descriptionHolder.LoadTexture("Menu/Instructions Screen/DescriptionHolder");
            descriptionHolder.CenterOrigin();
            // Lifted 35 pixels, the same offset given to the description sprites, so the panel and
            // picture overlap.
            descriptionHolder.Coords = World.WorldProperties.DesiredResolution * 0.5f - new Vector2(0, 35);


            unlockedText = new Sprite();
            unlockedText.LoadTexture("Menu/Card Unlocked Screen/CardUnlockedText");
            // Integer division, so for an odd width the origin lands half a pixel left of the true
            // centre.
            unlockedText.Origin = new Vector2(unlockedText.Texture.Width / 2, unlockedText.Texture.Height / 2);
            unlockedText.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.2f);
            // Kept invisible until unlockedTextFadeIn writes its color.
            unlockedText.Color = Color.TransparentWhite;
            // Starts below desiredScale of 1, so the spring in UpdateCurves has a gap to pull it
            // across on every showing.
            unlockedText.Scale = new Vector2(.85f);


            desiredScale = Vector2.One;


            #region Description Sprite Loading

            jesterDescriptionSprite = new Sprite();
            jesterDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Jester");
            jesterDescriptionSprite.CenterOrigin();
            jesterDescriptionSprite.Coords = World.WorldProperties.ScreenCenter - new Vector2(0, 35);

            // Each clone copies the jester sprite's origin and coordinates before its own texture
            // is loaded.
            bridgeDescriptionSprite = (Sprite)jesterDescriptionSprite.Clone();
            bridgeDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Bridge");

            imposterDescriptionSprite = (Sprite)jesterDescriptionSprite.Clone();
            imposterDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Imposter");

            guardianDescriptionSprite = (Sprite)jesterDescriptionSprite.Clone();
            guardianDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Guardian");

            twinDescriptionSprite = (Sprite)jesterDescriptionSprite.Clone();
            twinDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Twin");

            portalDescriptionSprite = (Sprite)jesterDescriptionSprite.Clone();
            portalDescriptionSprite.LoadTexture("Menu/Card Unlocked Screen/HowTo_Portal");

            #endregion

            textBox = new Sprite();
            textBox.LoadTexture("Menu/Card Unlocked Screen/UnlockedTextBox");
            textBox.Origin = new Vector2(textBox.Texture.Width / 2, textBox.Texture.Height / 2);
            // Centred at half the width and 0.8 of the height as given to GetPixelCoord.
            textBox.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.8f);

            #region Description Text Logic
            jesterDescriptionStr = " Jester: Trickery! Deception! \n Those are the best words that define a Jester, for it can role play as any card of any suite, given that it's the last card in a chain.";
            bridgeDescriptionStr = " Bridge: Closing Gaps. \n Use this agnostic card to bridge the gap between two cards. The card after the Bridge must be the same suite and have a face value no greater than the card prior the Bridge.";
            imposterDescriptionStr = " Imposter: A Master Imitator. \n This faux card can imitate any card of any suite. The card following the Imposter must have a face value no greater than the card proceeding the Imposter.";
            guardianDescriptionStr = " Guardian: A Sacred Healer. \n This angelic card has been graced with a healing touch. Play this card to mend the wounds of a broken element, or temporally protect it from the wiles of the evil dieties.";
            twinDescriptionStr = "Twin: A Multifaceted Entity. \n It is prophesied that this card was crafted in ancient times by the Didgery's own hand. The facets of this card enable its use up to twice in a single chain.";
            portalDescriptionStr = "Portal: A pair of pathways. \n The portal transcends all pillars of movement, allowing you to instantly leap from one location to another. Both portals must be present before they can be used.";
            mustBuyBeforeUnlockStr = "Uh oh... \n Looks like you gotta buy the game in order to unlock the next card. Purchase Didgery?";

            // Copies the box rectangle field by field and then insets it for the text.
            Rectangle textBounds = new Rectangle(textBox.RectangleCoords.X, textBox.RectangleCoords.Y, textBox.RectangleCoords.Width, textBox.RectangleCoords.Height);
            // Subtracts origin minus 25, which subtracts the origin and adds 25. With an origin X
            // of 200, X falls by 175, a 25-pixel left margin from the box's left edge.
            textBounds.X -= (int)textBox.Origin.X - 25;
            textBounds.Y -= (int)textBox.Origin.Y - 15;
            // Trims 95 pixels off the width, which leaves room on the right for the button and
            // label sprites.
            textBounds.Width -= 95;
            textBounds.Height -= 20;

            // Rectangle is a value type, so each DescriptionText receives its own copy of
            // textBounds.
            jesterDescription = new DescriptionText(jesterDescriptionStr, textBounds);
            bridgeDescription = new DescriptionText(bridgeDescriptionStr, textBounds);
            imposterDescription = new DescriptionText(imposterDescriptionStr, textBounds);
            guardianDescription = new DescriptionText(guardianDescriptionStr, textBounds);
            twinDescription = new DescriptionText(twinDescriptionStr, textBounds);
            portalDescription = new DescriptionText(portalDescriptionStr, textBounds);
            mustBuyBeforeUnlockDescription = new DescriptionText(mustBuyBeforeUnlockStr, textBounds);



            #endregion


            aButton = new Sprite();
            aButton.LoadTexture("Controller Images/xboxControllerButtonA");
            aButton.Origin = new Vector2(aButton.Texture.Width / 2, aButton.Texture.Height / 2);
            aButton.Scale = new Vector2(0.45f);
            // Coords plus the half-size origin is the box's lower-right corner; the button sits 20
            // pixels in on both axes.
            aButton.Coords = textBox.Coords + textBox.Origin - new Vector2(20);


            yButton = new Sprite();
            yButton.LoadTexture("Controller Images/xboxControllerButtonY");
            yButton.Origin = new Vector2(aButton.Texture.Width / 2, aButton.Texture.Height / 2);
            yButton.Scale = new Vector2(0.45f);
            // Upper-right corner of the box: X plus half the width, Y minus half the height, then
            // 20 pixels left and 20 down.
            yButton.Coords = textBox.Coords + new Vector2(textBox.Origin.X, -textBox.Origin.Y) + new Vector2(-20, 20);

            detailsText = new Sprite();
            detailsText.LoadTexture("Menu/Card Unlocked Screen/Details");
            detailsText.CenterOrigin();
            // From the upper-right corner, 45 pixels left and 48 down; subtracting (45, -48) adds
            // 48 to Y.
            detailsText.Coords = textBox.Coords + new Vector2(textBox.Origin.X, -textBox.Origin.Y) - new Vector2(45, -48);

            // Shares the Details label's position, so the two crossfade in place when the panel
            // toggles.
            backText = (Sprite)detailsText.Clone();
            backText.LoadTexture("Menu/Card Unlocked Screen/Back");
            backText.CenterOrigin();
            
            purchase = new Sprite();
            purchase.LoadTexture("Menu/Card Unlocked Screen/Purchase");
            purchase.CenterOrigin();
            // Placed 85 pixels below the Details label; drawn only while locked.
            purchase.Coords = detailsText.Coords + new Vector2(0, 85);


            springForces = new Vector2[2];
            spring = new HarmonicSpring();
            spring.SpringLength = 0;
            spring.SpringStiffness = 0.35f;
            // Rest length 0 with stiffness 0.35 and mass 25; CalculateForce is given the title
            // scale and desiredScale as the two ends.
            spring.mass = 25;


            //---------------------------------------------
            // Particle Engine Specific
            // and the Magic Begins...
            SpriteSheet particleSpriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            // Short-lived faint dots, starting at alpha 25 and living 800 ms give or take 200,
            // blended additively.
            ParticleParameters whirlParam = new ParticleParameters()
            {
                startScale = new Vector2(.7f),
                scaleVariance = new Vector2(.25f),
                endScale = Vector2.One,

                lifeTime = 800,
                lifetimeVariance = 200,

                rotationAmt = 3,
                rotationVariance = 3,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = particleSpriteSheet.Texture,

                useAsSpriteSheet = true,
                SourceRectangle = particleSpriteSheet["BrightDotParticle2"],

                speed = 1,

                startColor = new Color(Color.White, 25),
                endColor = Color.TransparentWhite
            };


            whirlSystem = new DynamicParticleSystem(2650, Vector2.Zero, 0, 360, 0, ref whirlParam, DynamicParticleSystem.Priority.AboveData);
            // Emits without end; Show unfreezes it and Hide freezes it rather than recreating it.
            whirlSystem.IsInfinite = true;
            // A 200 by 200 square centred on the screen, shared by both particle systems.
            Rectangle bounds = new Rectangle();
            bounds.X = (int)(World.WorldProperties.ScreenCenter.X - 100);
            bounds.Y = (int)(World.WorldProperties.ScreenCenter.Y - 100);
            bounds.Width = 200;
            bounds.Height = 200;
            whirlSystem.SetParticleBounds(bounds);




            // Brighter, slower dots that live about 3000 ms and are pushed by an acceleration of
            // (0, 5), which in screen coordinates points down.
            ParticleParameters sparkleParam = new ParticleParameters()
            {
                startScale = new Vector2(1),
                scaleVariance = new Vector2(.2f),
                endScale = Vector2.One,

                lifeTime = 3000,
                lifetimeVariance = 200,

                rotationAmt = .5f,
                rotationVariance = 1,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = particleSpriteSheet.Texture,

                useAsSpriteSheet = true,
                SourceRectangle = particleSpriteSheet["BrightDotParticle"],

                speed = .5f,
                speedVariance = 1.5f,

                acceleration = new Vector2(0, 5),

                startColor = new Color(Color.White, 255),
                endColor = Color.TransparentWhite
            };


            staticSparkleSystem = new DynamicParticleSystem(2125, Vector2.Zero, 0, 360, 0, ref sparkleParam, DynamicParticleSystem.Priority.AboveData);
            staticSparkleSystem.IsInfinite = true;
            staticSparkleSystem.SetParticleBounds(bounds);
            // Zeroed before the first Show so the title starts at rest.
            acceleration = Vector2.Zero;

            //---------------------------------------------


            cleanUp = new Timer(5000, new Timer.Action(CleanUp), 1);
            // Kept paused until Hide resumes it, so the removal countdown runs only while the
            // screen closes; Show resets and pauses it again.
            cleanUp.Pause();
            // Builds every curve player paused; Show, Hide and input start them later.
            SetUpScripts();
        }

        /// <summary>
        /// Creates the animation players and the handlers that tie them together. Only the two
        /// panel players are added to the level, and only while they run; UpdateCurves advances the
        /// rest by hand.
        /// </summary>
        private void SetUpScripts()
        {
            ColorCurve colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentWhite, 0);
            colorCurve.AddColorKey(Color.White, 1725);

            fadeInPlayer = new ColorCurvePlayer(colorCurve);
            fadeInPlayer.Pause();

            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentBlack, 0);
            colorCurve.AddColorKey(Color.Black, 600);

            unlockedTextFadeIn = new ColorCurvePlayer(colorCurve);
            unlockedTextFadeIn.Pause();



            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.White, 0);
            colorCurve.AddColorKey(Color.TransparentWhite, 2000);

            fadeOutPlayer = new ColorCurvePlayer(colorCurve);
            fadeOutPlayer.Pause();

            // Links the end of the closing fade to ScreenHiddenEvent.
            fadeOutPlayer.ScriptCompletedEvent += delegate()
            {
                HideScreen();
            };


            colorCurve = new ColorCurve(); 
            colorCurve.AddColorKey(Color.TransparentWhite, 0);
            colorCurve.AddColorKey(Color.White, 1500);

            fadeInDescriptionHolder = new ColorCurvePlayer(colorCurve);
            // Runs on each evaluation. The panel, picture and Back label take the curve's alpha,
            // and Details takes the inverse, so at a holder alpha of 200, Back is 200 and Details
            // is 55.
            fadeInDescriptionHolder.EvaluateAction = delegate()
            {
                descriptionHolder.Color = fadeInDescriptionHolder.GetColor();
                currentDescriptionSprite.Color = descriptionHolder.Color;
                // new Color(color, alpha) keeps the RGB and replaces only the alpha, so Back stays
                // black while it fades.
                backText.Color = new Color(backText.Color, descriptionHolder.Color.A);
                detailsText.Color = new Color(detailsText.Color, (byte)(255 - descriptionHolder.Color.A));
                Console.WriteLine(detailsText.Color.A.ToString());
            };

            // Removing itself clears IsInWorld, which is what lets UpdateInput accept the next Y
            // press.
            fadeInDescriptionHolder.ScriptCompletedEvent += delegate()
            {
                fadeInDescriptionHolder.RemoveFromWorld();
            };


            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.White, 0);
            colorCurve.AddColorKey(Color.TransparentWhite, 1500);

            fadeOutDescriptionHolder = new ColorCurvePlayer(colorCurve);
            fadeOutDescriptionHolder.EvaluateAction = delegate()
            {
                descriptionHolder.Color = fadeOutDescriptionHolder.GetColor();
                // Reads the same curve value as the holder, so picture and panel fade together.
                currentDescriptionSprite.Color = fadeOutDescriptionHolder.GetColor();
                backText.Color = new Color(backText.Color, descriptionHolder.Color.A);
                // Details comes back up as the panel goes out, the reverse of the fade-in.
                detailsText.Color = new Color(detailsText.Color, (byte)(255 - descriptionHolder.Color.A));
            };

            fadeOutDescriptionHolder.ScriptCompletedEvent += delegate()
            {
                fadeOutDescriptionHolder.RemoveFromWorld();
            };


            MotionScript motionScript = new MotionScript();
            motionScript.AddKey(0, Vector2.Zero, 0, Vector2.Zero);
            // One full turn, 2π radians, and growth from zero to full size between 0 and 1725 ms.
            motionScript.AddKey(1725, Vector2.Zero, MathHelper.TwoPi, Vector2.One);

            motionScriptPlayer = new MotionScriptPlayer(motionScript);
            motionScriptPlayer.Pause();

            // Copies the final pose so the card keeps it after the player stops writing, then
            // hands scale over to the idle pulse.
            motionScriptPlayer.ScriptCompletedEvent += delegate()
            {
                IsInputEnabled = true;
                unlockedCardSprite.Scale = motionScriptPlayer.GetScale();
                unlockedCardSprite.Rotation = motionScriptPlayer.GetRotation();

                idleScalePlayer.Reset();
                idleScalePlayer.Play();
            };

            PBCurve c = new PBCurve();
            c.AddKey(new CurveKey(0, 1));
            c.AddKey(new CurveKey(1500, .95f));
            c.AddKey(new CurveKey(3000, 1));

            idleScalePlayer = new PBCurvePlayer(c);
            idleScalePlayer.PlayCount = -1;
            idleScalePlayer.Pause();

            
        }

        /// <summary>
        /// Resets every animation and color and adds the component to the level. Passing true shows
        /// the purchase prompt; passing false shows the most recently unlocked card and its
        /// description.
        /// </summary>
        public void Show(bool showWithBlock)
        {
            isLocked = showWithBlock;

            sound.PlaySound("Unlock Card");
            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            motionScriptPlayer.Reset();
            motionScriptPlayer.Play();
            idleScalePlayer.Reset();
            // Paused here and started only by the spin's completion, so the two never fight over
            // the card's scale.
            idleScalePlayer.Pause();

            IsInputEnabled = false;

            // Stays null in the locked case, where no card is looked up.
            Card.CardSuite? mostRecentUnlocked = null;

            cleanUp.Reset();
            // Stops a countdown left running by an earlier Hide, so a screen shown again is not
            // removed mid-display.
            cleanUp.Pause();


            unlockedCardSprite.Texture = CardSelector.GetTexture();
            

            if (showWithBlock == false)
            {
                // The card whose picture and description will be shown.
                mostRecentUnlocked = UnlockedCardManager.GetMostRecentlyUnlockedCard();
                unlockedCardSprite.SourceRectangle = CardSelector.GetSourceRect((int)mostRecentUnlocked, 0);
                unlockedCardSprite.Origin = new Vector2(unlockedCardSprite.SourceRectangle.Value.Width / 2, unlockedCardSprite.SourceRectangle.Value.Height / 2);
                unlockedCardSprite.Coords = World.WorldProperties.ScreenCenter;
                unlockedCardSprite.Scale = new Vector2(.65f);
                unlockedCardSprite.Color = Color.TransparentWhite;

                // Reloaded because locked mode and UpdateStates swap these textures.
                yButton.LoadTexture("Controller Images/xboxControllerButtonY");
                detailsText.LoadTexture("Menu/Card Unlocked Screen/Details");
                detailsText.CenterOrigin();
            }
            else
            {
                // Locked mode shows the picture at fixed source index 70 rather than an unlocked
                // card.
                unlockedCardSprite.SourceRectangle = CardSelector.GetSourceRect(70, 0);
                unlockedCardSprite.Origin = new Vector2(unlockedCardSprite.SourceRectangle.Value.Width / 2, unlockedCardSprite.SourceRectangle.Value.Height / 2);
                unlockedCardSprite.Coords = World.WorldProperties.ScreenCenter;
                unlockedCardSprite.Scale = new Vector2(.65f);
                unlockedCardSprite.Color = Color.TransparentWhite;

                // B and No replace Y and Details, matching the B handling in UpdateInput.
                yButton.LoadTexture("Controller Images/xboxControllerButtonB");
                detailsText.LoadTexture("Menu/Card Unlocked Screen/No");
                detailsText.CenterOrigin();

            }


            acceleration = Vector2.Zero;
            // Both panel fades are stopped and the panel closed, since a previous showing may have
            // ended with it open or mid-fade.
            fadeInDescriptionHolder.Reset();
            fadeInDescriptionHolder.Pause();
            fadeOutDescriptionHolder.Reset();
            fadeOutDescriptionHolder.Pause();
            isDescriptionShowing = false;
            descriptionHolder.Color = Color.TransparentWhite;
            // The closing fade left these transparent, so full colors are restored here.
            textBox.Color = Color.White;
            aButton.Color = Color.White;
            yButton.Color = Color.White;
            // Start of the crossfade: Details visible in black, Back hidden.
            detailsText.Color = Color.Black;
            backText.Color = Color.TransparentBlack;
            unlockedText.Color = Color.TransparentWhite;
            unlockedText.Scale = new Vector2(.85f);

            unlockedTextFadeIn.Reset();
            unlockedTextFadeIn.Play();

            // Restarts the systems that Hide froze.
            whirlSystem.UnFreeze();
            staticSparkleSystem.UnFreeze();

            // Must run before the next line, since currentDescriptionSprite is only assigned by
            // SetDescription.
            SetDescription(showWithBlock, mostRecentUnlocked);
            currentDescriptionSprite.Color = Color.TransparentWhite;
            currentDescription.Show();


            // Entering the level is what makes Update and Draw run.
            AddToLevel(0, 0);
        }

        /// <summary>
        /// Picks the text and picture pair. Locked mode gets the purchase text, and unlocked mode
        /// maps the suite to its pair.
        /// </summary>
        private void SetDescription(bool showWithBlock, Card.CardSuite? mostRecentUnlocked)
        {
            if (showWithBlock == false)
            {
                switch (mostRecentUnlocked)
                {
                    
                    case Card.CardSuite.Jester:
                        currentDescription = jesterDescription;
                        currentDescriptionSprite = jesterDescriptionSprite;
                        break;
                    case Card.CardSuite.Bridge:
                        currentDescription = bridgeDescription;
                        currentDescriptionSprite = bridgeDescriptionSprite;
                        break;
                    case Card.CardSuite.Imposter:
                        currentDescription = imposterDescription;
                        currentDescriptionSprite = imposterDescriptionSprite;
                        break;
                    case Card.CardSuite.Guardian:
                        currentDescription = guardianDescription;
                        currentDescriptionSprite = guardianDescriptionSprite;
                        break;
                    case Card.CardSuite.Twin:
                        currentDescription = twinDescription;
                        currentDescriptionSprite = twinDescriptionSprite;
                        break;
                    case Card.CardSuite.Portal:
                        currentDescription = portalDescription;
                        currentDescriptionSprite = portalDescriptionSprite;
                        break;
                    // Any other suite leaves the previous selection in place.
                    default:
                        break;
                }
            }
            else
            {
                currentDescription = mustBuyBeforeUnlockDescription;
                // The panel only fades in on Y, which is ignored while locked, so this borrowed
                // sprite stays transparent behind the purchase text.
                currentDescriptionSprite = jesterDescriptionSprite;
            }

            
        }

        /// <summary>
        /// Starts the exit: freezes particles, hides the text, begins the 2000 ms fade and starts
        /// the cleanUp countdown.
        /// </summary>
        private void Hide()
        {
            whirlSystem.FreezeSystem();
            staticSparkleSystem.FreezeSystem();
            currentDescription.Hide();

            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();

            cleanUp.Reset();
            cleanUp.Resume();

        }

        /// <summary>
        /// Called from the fade-out completion handler.
        /// </summary>
        private void HideScreen()
        {
            ScreenHiddenEvent();
        }

        /// <summary>
        /// Timer action; takes the component out of the world once the cleanUp delay elapses after
        /// Hide.
        /// </summary>
        private void CleanUp()
        {
            RemoveFromWorld();
        }

        /// <summary>
        /// Advances the five hand-driven players, then lets each one that is running write its
        /// values. Later blocks win where two touch the same property, so the fade-out overrides
        /// the fade-in on the card and the idle pulse overrides the spin's scale.
        /// </summary>
        private void UpdateCurves(GameTime gameTime)
        {
            fadeInPlayer.Update(gameTime);
            motionScriptPlayer.Update(gameTime);
            unlockedTextFadeIn.Update(gameTime);
            idleScalePlayer.Update(gameTime);
            fadeOutPlayer.Update(gameTime);

            if (!fadeInPlayer.IsPaused)
            {
                unlockedCardSprite.Color = fadeInPlayer.GetColor();
            }

            if (!motionScriptPlayer.IsPaused)
            {
                unlockedCardSprite.Rotation = motionScriptPlayer.GetRotation();
                unlockedCardSprite.Scale = motionScriptPlayer.GetScale();
            }

            if (!idleScalePlayer.IsPaused)
            {
                unlockedCardSprite.Scale = new Vector2(idleScalePlayer.Evaluate());
            }

            if (!unlockedTextFadeIn.IsPaused)
            {
                unlockedText.Color = unlockedTextFadeIn.GetColor();
            }

            if (!fadeOutPlayer.IsPaused)
            {
                // One color drives every element of the screen except the panel, picture and Back
                // label, which the panel players handle.
                Color c = fadeOutPlayer.GetColor();
                unlockedCardSprite.Color = c;
                textBox.Color = c;
                aButton.Color = c;
                yButton.Color = c;
                unlockedText.Color = c;
                // Sets Details to the white fade color. In unlocked mode it was black, so it turns
                // white as it fades.
                detailsText.Color = c;
            }


            // Force pulling the title scale toward 1, with springForces[0] as the result used
            // here.
            spring.CalculateForce(unlockedText.Scale, desiredScale, 0, ref springForces);
            // Divides by the frame's elapsed milliseconds, so a 16 ms frame adds one sixteenth of
            // the force; the summed value is then added straight to the scale.
            acceleration += springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;
            unlockedText.Scale += acceleration;



            // Particles advance here rather than through the level.
            whirlSystem.Update(gameTime);
            staticSparkleSystem.Update(gameTime);
        }

        /// <summary>
        /// Closes from either mode. It adds input lockout, a sound and closing the description
        /// panel on top of Hide.
        /// </summary>
        private void FullHide()
        {
            Hide();
            IsInputEnabled = false;
            sound.PlaySound("TutorialButton");

            // Stops an unfinished panel fade-in so it cannot fight the fade-out below.
            fadeInDescriptionHolder.RemoveFromWorld();

            if (isDescriptionShowing)
            {
                // Skips the restart if a fade-out is already running, so it does not jump back to
                // full alpha.
                if (!fadeOutDescriptionHolder.IsInWorld)
                {
                    fadeOutDescriptionHolder.Reset();
                    fadeOutDescriptionHolder.Play();
                    fadeOutDescriptionHolder.AddToLevel(0, 0);
                }
            }
            

        }

        /// <summary>
        /// Reads controller one only while input is enabled. Start closes or purchases, Y toggles
        /// the panel, and B closes the locked prompt.
        /// </summary>
        private void UpdateInput()
        {
            if (IsInputEnabled)
            {
                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One))
                {
                    if (isLocked == false)
                    {
                        FullHide();
                    }
                    else
                    {
                        bool hasGamerProfile = false;
                        // Maps logical player one to the controller index that the signed-in gamer
                        // list uses.
                        PlayerIndex playerIndex = InputManager.GetInputManager().RetrievePlayerIndexMapping(PlayerIndex.One);

                        SignedInGamerCollection signedInGamers = Gamer.SignedInGamers;
                        // Sets the flag if any signed-in gamer on that controller is signed in to
                        // Live; later gamers cannot clear it.
                        foreach (SignedInGamer gamer in signedInGamers)
                        {
                            if (gamer.PlayerIndex == playerIndex && gamer.IsSignedInToLive)
                            {
                                hasGamerProfile = true;
                            }
                        }

                       
                        if (hasGamerProfile)
                        {
                            GamerProfileInfo.ShowMarketPlace();
                        }
                        else
                        {
                            // With no such profile, a status message is shown instead of the
                            // marketplace.
                            StatusMessageManager.Show(StatusMessageManager.Notifications.PurchaseDisabled);
                        }
                    }
                }

                // Ignored while locked and while either panel fade is in the world, so presses
                // during a 1500 ms fade do nothing.
                if (input.ButtonClicked(Buttons.Y, PlayerIndex.One) && isLocked == false)
                {
                    if (isDescriptionShowing == false)
                    {
                        if (!fadeOutDescriptionHolder.IsInWorld && !fadeInDescriptionHolder.IsInWorld)
                        {
                            fadeOutDescriptionHolder.RemoveFromWorld();
                            fadeInDescriptionHolder.Reset();
                            fadeInDescriptionHolder.Play();
                            fadeInDescriptionHolder.AddToLevel(0, 0);
                            isDescriptionShowing = true;
                        }
                    }
                    else
                    {
                        if (!fadeOutDescriptionHolder.IsInWorld && !fadeInDescriptionHolder.IsInWorld)
                        {
                            fadeInDescriptionHolder.RemoveFromWorld();
                            fadeOutDescriptionHolder.Reset();
                            fadeOutDescriptionHolder.Play();
                            fadeOutDescriptionHolder.AddToLevel(0, 0);
                            isDescriptionShowing = false;
                        }
                    }
                }

                // B is only acted on in locked mode; in unlocked mode the B texture is not shown.
                if (isLocked == true && input.ButtonClicked(Buttons.B, PlayerIndex.One))
                {
                    FullHide();
                }
            }
        }

        /// <summary>
        /// Checked on every Update. Once a locked screen finds trial mode gone, it unlocks cards
        /// and turns itself into the normal unlocked-card screen without replaying the entrance.
        /// </summary>
        private void UpdateStates()
        {
            if (isLocked == true && !TrialManager.IsTrialMode())
            {
                isLocked = false;
                // Unlocking happens here, so GetMostRecentlyUnlockedCard below returns the card
                // just unlocked.
                UnlockedCardManager.UnlockCards(gameScreen.GetDeck, gameScreen.GetTotalHarmony);

                unlockedCardSprite.Texture = CardSelector.GetTexture();
                Card.CardSuite? mostRecentUnlocked = UnlockedCardManager.GetMostRecentlyUnlockedCard();
                unlockedCardSprite.SourceRectangle = CardSelector.GetSourceRect((int)mostRecentUnlocked, 0);
                unlockedCardSprite.Origin = new Vector2(unlockedCardSprite.SourceRectangle.Value.Width / 2, unlockedCardSprite.SourceRectangle.Value.Height / 2);
                unlockedCardSprite.Coords = World.WorldProperties.ScreenCenter;
                unlockedCardSprite.Scale = new Vector2(.65f);
                // Set straight to white because the fade-in has already played.
                unlockedCardSprite.Color = Color.White;
                detailsText.LoadTexture("Menu/Card Unlocked Screen/Details");
                detailsText.CenterOrigin();
                yButton.LoadTexture("Controller Images/xboxControllerButtonY");

                SetDescription(false, mostRecentUnlocked);
                // The new picture starts hidden, so Y can fade the panel in from zero.
                currentDescriptionSprite.Color = Color.TransparentWhite;
            }
        }
        /// <summary>
        /// Input runs first, so a press changes state before this frame's animation. UpdateStates
        /// runs last, so a purchase switch applies after the curves have written.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateInput();
            UpdateCurves(gameTime);
            UpdateStates();

            unlockedCardSprite.Update(gameTime);
            // Drawn each frame, so these references must be set by Show before the first Update.
            currentDescription.Update(gameTime);
            descriptionHolder.Update(gameTime);
            currentDescriptionSprite.Update(gameTime);
           

            base.Update(gameTime);
        }

        /// <summary>
        /// Particles draw inside Set3D and Unset3D, then the sprites draw in order with later ones
        /// on top: the picture over its panel, text over the box and Back over Details.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Set3D();

            whirlSystem.Draw(gameTime);
            staticSparkleSystem.Draw(gameTime);

            Unset3D();

            unlockedCardSprite.Draw(gameTime);
            descriptionHolder.Draw(gameTime);
            currentDescriptionSprite.Draw(gameTime);
            unlockedText.Draw(gameTime);
            textBox.Draw(gameTime);
            aButton.Draw(gameTime);
            yButton.Draw(gameTime);
            currentDescription.Draw(gameTime);
            detailsText.Draw(gameTime);
            backText.Draw(gameTime);

            // The Purchase label appears only in locked mode.
            if (isLocked)
            {
                purchase.Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
