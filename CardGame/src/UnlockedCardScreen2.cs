/*
 * Shows a full-screen reveal of a newly unlocked special card over a darkened, blurred background,
 * or a hidden card with purchase options when the unlock is blocked. Show sets the locked state,
 * card face and heading, starts the fade-in and glow players, particles and god rays, and adds the
 * component to the world. Input stays off until the card fade-in finishes, when SetMenus puts the
 * matching button pair into the menu. Each Update polls the buttons, eases the card scale toward
 * desiredScale with a spring, and watches for the game leaving trial mode so a locked screen can
 * turn into an unlocked one. Hide shrinks and fades the card, and a cleanup timer of 5000 then
 * removes the screen from the world.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using PixelBurst_Core;

namespace CardGame
{
    public partial class UnlockedCardScreen2 : PBComponent
    {
        /// <summary>
        /// The card starts at this scale on Show and is sent back to it by Hide.
        /// </summary>
        private static readonly float OUT_SCALE = 0.75f;
        /// <summary>
        /// The scale the card grows toward while it is presented.
        /// </summary>
        private static readonly float IN_SCALE = 1.0f;
        private GameScreen gameScreen;
        /// <summary>
        /// True when the screen shows the hidden card with Purchase and Return instead of the
        /// unlocked card with Details and Continue; Draw picks the button pair from it.
        /// </summary>
        public bool IsLocked { get; private set; }
        /// <summary>
        /// Gates only menu.Update. It is set false by Show, by Hide and while the parchment is
        /// open, and set true when the card fade-in finishes or the parchment closes.
        /// </summary>
        public bool IsInputEnabled { get; private set; }
        /// <summary>
        /// FadeOutFinished invokes this, so a handler must be assigned by then or the call throws
        /// NullReferenceException.
        /// </summary>
        public Action ScreenHiddenEvent;

        // displaying the cards
        InstructionViewer parchment;

        // text
        private Text topNotificationText;
        private TextEffect topNotification;

        // notification for locks
        private TextEffect mustPurchaseNotification;

        // ui
        private SoundManager sound = SoundManager.GetSoundManager();
        private InputManager input = InputManager.GetInputManager();
        private Sprite displayCard;
        private Sprite glow;
        private GodRay[] godRays;

        /// <summary>
        /// Indexed by card suite value minus 4, so the order must follow the suites from value 4
        /// upward: value 4 gives Jester and value 9 gives Portal.
        /// </summary>
        private string[] specialCards = { "Jester", "Bridge", "Imposter", "Guardian", "Twin", "Portal" };

        // desaturation effect
        DesatDarkenAndBlur darkenBlur;

        // clean up
        Timer cleanUp;

        // menu navigation
        Menu menu;
        UnlockedScreenButton purchaseButton;
        UnlockedScreenButton continueButton;
        UnlockedScreenButton returnButton;
        UnlockedScreenButton detailsButton;

        // particles
        DynamicParticleSystem whirlSystem;
        DynamicParticleSystem staticSparkleSystem;
        DynamicParticleSystem forwardSparkleSystem;

        // displaying the card
        ColorCurvePlayer glowColorPlayer;
        ColorCurvePlayer cardFadeInPlayer;
        ColorCurvePlayer fadeOutPlayer;
        PBCurvePlayer idleScalePlayer;

		// create a spring to have custom scale feel; invert to pop out the item
        Spring spring;
        /// <summary>
        /// currentScale is the scale the card is drawn at; desiredScale is the spring's target, set
        /// by Show, Hide and UpdateIdleScale.
        /// </summary>
        float currentScale;
        float desiredScale;
        
		// keep track of previous trial mode events to determine when to refresh the locked screen
		bool wasPreviouslyTrial;

		/***************************************************
		 * Constructor
		 **************************************************/
		/// <summary>
        /// Sets up the controls and draw properties for the cards 
        /// that the user has unlocked.
        /// </summary>
        public UnlockedCardScreen2(GameScreen gameScreen)
            : base()
        {
            // Update runs at the same order as Draw.
            DrawOrder = 350;
            UpdateOrder = DrawOrder;

            this.gameScreen = gameScreen;

            // The card is created and placed before SetUpParticles runs, because the particle
            // bounds are built from displayCard.Coords.
            displayCard = new Sprite();
            displayCard.Coords = WorldProperties.GetPixelCoord(0.5f, 0.4f);
            displayCard.LoadTexture(@"Cards//MasterSheet_Small2");

            darkenBlur = new DesatDarkenAndBlur(155);
            parchment = new InstructionViewer("InstructionsDta//Instructions_UnlockedScreens");
            parchment.CtrlDrawStatus = InstructionViewer.ControlDrawStatus.DrawBack;

            // Each of the 25 rays is shown around the card in Show and grows by the card's scale
            // change in UpdateScale.
            godRays = new GodRay[25];

            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i] = new GodRay();
            }

            glow = new Sprite();
            glow.LoadTexture(@"Game/ExplosionLv2CardBrighten");
            glow.CenterOrigin();
            
            // Removes the screen from the world when it runs out. It stays paused until Hide
            // resets and resumes it, and Show pauses it again.
            cleanUp = new Timer(5000f, () => { RemoveFromWorld(); }, 1);
            cleanUp.Pause();

            menu = new Menu();

            // locked
            Vector2 purchaseLocation = WorldProperties.DesiredResolution * 0.5f + new Vector2(0, 175);
            Vector2 returnLocation = WorldProperties.DesiredResolution * 0.5f + new Vector2(0, 275);

            // Purchase and Details share one position, and Return and Continue share another; only
            // the pair matching IsLocked is added to the menu and drawn, so they never overlap on
            // screen.
            purchaseButton = new UnlockedScreenButton(purchaseLocation, "Purchase");
            returnButton = new UnlockedScreenButton(returnLocation, "Return");

            // unlocked
            Vector2 detailsLocation = WorldProperties.DesiredResolution * 0.5f + new Vector2(0, 175);
            Vector2 continueLocation = WorldProperties.DesiredResolution * 0.5f + new Vector2(0, 275);

            detailsButton = new UnlockedScreenButton(detailsLocation, "Details");
            continueButton = new UnlockedScreenButton(continueLocation, "Continue");
            
            // Drives currentScale toward desiredScale in UpdateScale.
            spring = new Spring(0f, 1.75f);

			SetUpTextEffects();
			SetUpParticles();
			SetUpScripts();
        }
        #region Setup Methods
        private void SetUpTextEffects()
        {
            SpriteFont font = GameFonts.GetFont("PrimerPrint_Regular");

            // text and effects
            topNotificationText = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentWhite);
            // The string is still empty here; SetState calls CenterOrigin and recomputes Coords
            // once the real heading is set.
            topNotificationText.Coords = WorldProperties.GetPixelCoord(.5f, .15f) - topNotificationText.Origin;
            topNotificationText.BlendMode = SpriteBlendMode.Additive;

            // set up must purchase
            Text mustPurchase = new Text("Looks like you gotta buy the game in order to unlock the next card.", 
                font, Vector2.Zero, Vector2.One, 0, Color.TransparentWhite);
            mustPurchase.CenterOrigin();
            mustPurchase.Coords = WorldProperties.GetPixelCoord(.5f, .65f) - mustPurchase.Origin;
            mustPurchase.BlendMode = SpriteBlendMode.Additive;

            ColorCurve fadeIn = new ColorCurve();
            // Goes from transparent to white by 350 and holds white until 550.
            fadeIn.AddColorKey(Color.TransparentWhite, 0);
            fadeIn.AddColorKey(Color.White, 350);
            fadeIn.AddColorKey(new Color(Color.White, 255), 550.0f);

            ColorCurve fadeOut = new ColorCurve();
            // Goes back from white to transparent over 350.
            fadeOut.AddColorKey(Color.White, 0);
            fadeOut.AddColorKey(Color.TransparentWhite, 350);

            ColorCurve glowCurve = new ColorCurve();
            glowCurve.AddColorKey(new Color(Color.White, 255), 0);

            MotionScript scale = new MotionScript();
            // Each character grows from 0.85 to full size over 850.
            scale.AddKey(0, Vector2.Zero, 0, new Vector2(.85f));
            scale.AddKey(850, Vector2.Zero, 0, Vector2.One);

            MotionScript glowScale = new MotionScript();
            glowScale.AddKey(0, Vector2.Zero, 0, Vector2.One);

            float wiggleDistance = 1.0f;
            Vector2 wiggleScale = Vector2.One;
            // Shifts the text by 1 toward a different diagonal corner every 500 and returns it to
            // rest at 2500.
            MotionScript offScreenWiggle = new MotionScript();
            offScreenWiggle.AddKey(0f, Vector2.Zero, 0, wiggleScale);
            offScreenWiggle.AddKey(500, new Vector2(wiggleDistance, -wiggleDistance), 0f, wiggleScale);
            offScreenWiggle.AddKey(1000, new Vector2(-wiggleDistance, wiggleDistance), 0f, wiggleScale);
            offScreenWiggle.AddKey(1500, new Vector2(wiggleDistance, wiggleDistance), 0f, wiggleScale);
            offScreenWiggle.AddKey(2000, new Vector2(-wiggleDistance, -wiggleDistance), 0f, wiggleScale);
            offScreenWiggle.AddKey(2500, Vector2.Zero, 0f, wiggleScale);

            // Both notifications share the same colour curves and motion scripts, so they fade and
            // wiggle alike.
            topNotification = new TextEffect(topNotificationText, fadeIn, fadeOut, glowCurve, scale, glowScale, offScreenWiggle,
                TextEffect.SplitType.Char, 0, 25, 15);
            mustPurchaseNotification = new TextEffect(mustPurchase, fadeIn, fadeOut, glowCurve, scale, glowScale, offScreenWiggle,
               TextEffect.SplitType.Char, 0, 25, 15);
        }

        private void SetUpParticles()
        {
            // use the explosion sprite sheet to get the Texture
            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
            // set the parameters to give the explosion it's playful properties.
            ParticleParameters spark = new ParticleParameters()
            {
                startScale = new Vector2(.7f),
                scaleVariance = new Vector2(0.25f),
                endScale = Vector2.One,
                lifeTime = 800,
                lifetimeVariance = 200,
                rotationAmt = 3,
                rotationVariance = 3,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = spriteSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = spriteSheet["BrightDotParticle2"],

                speed = 1.0f,
                startColor = new Color(Color.White, 25),
                endColor = Color.TransparentWhite,
            };

            // set up a particle system
            whirlSystem = new DynamicParticleSystem(2650, Vector2.Zero, 0, 360, 0.0f, ref spark,
                DynamicParticleSystem.Priority.AboveDepth);
            // Infinite systems keep emitting until frozen; Show unfreezes all three and Hide
            // freezes the whirl and static ones.
            whirlSystem.IsInfinite = true;

            // A 200 by 200 square centred on the card, shared by all three systems. For example, a
            // card at (640, 288) gives a box from (540, 188) to (740, 388).
            Rectangle bounds = new Rectangle();
            bounds.X = (int)(displayCard.Coords.X - 100);
            bounds.Y = (int)(displayCard.Coords.Y - 100);
            bounds.Width = 200;
            bounds.Height = 200;
            whirlSystem.SetParticleBounds(bounds);

            ParticleParameters spark2 = new ParticleParameters()
            {
                startScale = new Vector2(1),
                scaleVariance = new Vector2(0.2f),
                endScale = Vector2.One,
                lifeTime = 3000,
                lifetimeVariance = 200,
                rotationAmt = 0.5f,
                rotationVariance = 1,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = spriteSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = spriteSheet["BrightDotParticle"],

                speed = 0.5f,
                speedVariance = 1.5f,
                acceleration = new Vector2(0, 5),
                startColor = new Color(Color.White, 255),
                endColor = Color.TransparentWhite,
            };

            // Uses the same bounds as the whirl; spark2 adds a Y acceleration of 5 and a longer
            // lifetime of 3000.
            staticSparkleSystem = new DynamicParticleSystem(2125, Vector2.Zero, 0, 360, 0.0f, ref spark2,
                    DynamicParticleSystem.Priority.AboveDepth);
            staticSparkleSystem.IsInfinite = true;
            staticSparkleSystem.SetParticleBounds(bounds);

            ParticleParameters spark3 = new ParticleParameters()
            {
                startScale = new Vector2(1),
                scaleVariance = new Vector2(0.2f),
                endScale = Vector2.One,
                lifeTime = 3000,
                lifetimeVariance = 200,
                rotationAmt = 0.5f,
                rotationVariance = 1,

                Blending = ParticleParameters.BlendType.Additive,

                Texture = spriteSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = spriteSheet["ShieldParticle"],

                speed = 0.5f,
                speedVariance = 1.5f,
                acceleration = new Vector2(0, 5),

                startColor = new Color(Color.White, 255),
                endColor = Color.TransparentWhite,

            };

            // Unfrozen in Show and frozen again in CardFadeInFinished, so it emits only while the
            // card fades in.
            forwardSparkleSystem = new DynamicParticleSystem(1125, Vector2.Zero, 0, 360, 0.0f, ref spark3,
                    DynamicParticleSystem.Priority.AboveDepth);
            forwardSparkleSystem.IsInfinite = true;
            forwardSparkleSystem.SetParticleBounds(bounds);
        }
        #endregion

        /***************************************************
         * Helper Methods
         **************************************************/
        #region Helper Methods
        private void SetMenus()
        {
            // set up grapgics and effects
            topNotification.Visible = true;
            // Runs after the card fade-in and again when a purchase unlocks the screen. SetState
            // clears the menu before each of these calls, so each call adds its buttons to an
            // empty list.
            topNotification.Show();

            // The unlocked branch also hides a purchase notice that was left visible from a locked
            // state.
            if (IsLocked == false)
            {
                // hide must purchase if visible
                if (mustPurchaseNotification.Visible == true)
                    mustPurchaseNotification.Hide();

                // was unlocked
                menu.AddItem(detailsButton);
                menu.AddItem(continueButton);

                detailsButton.Show();
                continueButton.Show();
            }
            else
            {
                mustPurchaseNotification.Visible = true;
                mustPurchaseNotification.Show();

                // user panel for purchasing or going back
                menu.AddItem(purchaseButton);
                menu.AddItem(returnButton);

                purchaseButton.Show();
                returnButton.Show();
            }
        }
        #endregion

        /***************************************************
         * Public Methods
         **************************************************/
        #region Public Methods
        public void Show( bool showWithBlock)
        {
            // deceiving them 'til the end
            IsLocked = showWithBlock;

            // take the trial state now, so only a purchase made while the screen is up unlocks again
            wasPreviouslyTrial = TrialManager.IsTrialMode();

            // keep the screen in the world while it is shown
            cleanUp.Pause();

            // hide text
            topNotification.Visible = false;
            // Both notifications stay hidden until SetMenus makes them visible after the fade-in.
            mustPurchaseNotification.Visible = false;

            // show the new card
            sound.PlaySound("Unlock Card");

            // Each player is reset, played and added to the level, so it runs from its start on
            // every Show.
            cardFadeInPlayer.Reset();
            cardFadeInPlayer.Play();

            cardFadeInPlayer.AddToLevel(0, 0);

            glowColorPlayer.Reset();
            glowColorPlayer.Play();

            glowColorPlayer.AddToLevel(0, 0);

            // stop interaction with menu until the card is in it's slop position
            IsInputEnabled = false;

            // set the text, buttons, and sourceRect
            SetState(showWithBlock);

            // set initial scale
            currentScale = OUT_SCALE;
            // Starting at 0.75 with a target of 1.0 makes the spring grow the card into place.
            desiredScale = IN_SCALE;

            foreach (GodRay gr in godRays)
                gr.Show(displayCard);

            whirlSystem.UnFreeze();
            staticSparkleSystem.UnFreeze();
            forwardSparkleSystem.UnFreeze();
            
            glow.Color = Color.TransparentWhite;
            displayCard.Color = Color.TransparentWhite;
            // This must follow SetState, which sets the source rectangle that the origin is
            // centred on.
            displayCard.CenterSourceRectOrigin();

            // set the initial scale
            displayCard.Scale = new Vector2(OUT_SCALE);
            displayCard.Color = Color.TransparentWhite;

            darkenBlur.Show();

            // Adding to the world last means the component starts updating only after all of its
            // state is set.
            AddToWorld();
        }

        private void SetState(bool showWithBlock)
        {
            IsLocked = showWithBlock;
            // Stays null in the locked case, where no specific card is looked up.
            Card.CardSuite? card = null;

            // assume we'll just use the generic card face
            displayCard.Texture = CardSelector.GetTexture();

            // clear out any old TextBoxControls
            menu.MenuList.RemoveAll();

            if (showWithBlock == false)
            {
                // A most recently unlocked card must exist here, because a null result makes
                // card.Value throw InvalidOperationException.
                card = UnlockedCardManager.GetMostRecentlyUnlockedCard();
                displayCard.SourceRectangle = CardSelector.GetSourceRect((int)card.Value, 0);
                // The suite value minus 4 indexes specialCards; any value outside 4 to 9 throws
                // IndexOutOfRangeException.
                topNotificationText.TextString = specialCards[(int)UnlockedCardManager.GetMostRecentlyUnlockedCard().Value - 4] + " Card Unlocked!";
            }
            else
            {
                // The locked case always uses this fixed source rectangle, whichever card is
                // pending.
                displayCard.SourceRectangle = CardSelector.GetSourceRect(71, 0);
                topNotificationText.TextString = "??? Card Unlocked";
            }

            // set up text effect
            topNotificationText.CenterOrigin();
            topNotificationText.Coords = WorldProperties.GetPixelCoord(.5f, .15f) - topNotificationText.Origin;

            // The new string is registered again so that the per-character effect splits the
            // current heading.
            topNotification.RegisterText(topNotificationText, TextEffect.SplitType.Char,0, 25);
        }

        /// <summary>
        /// revert to game mode with hide animation
        /// </summary>
        private void Hide()
        {
            // Targeting OUT_SCALE makes the spring shrink the card while fadeOutPlayer fades it.
            desiredScale = OUT_SCALE;

            IsInputEnabled = false;

            // hide buttons
            purchaseButton.Hide();
            returnButton.Hide();

            continueButton.Hide();
            detailsButton.Hide();

            // hide the magic
            whirlSystem.FreezeSystem();
            staticSparkleSystem.FreezeSystem();
            
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            fadeOutPlayer.AddToLevel(0, 0);

            // Pausing and removing the idle player keeps it from moving desiredScale away from
            // OUT_SCALE while the card shrinks.
            idleScalePlayer.Reset();
            idleScalePlayer.Pause();
            idleScalePlayer.RemoveFromWorld();

            // turn off text
            topNotification.Hide();
            // The purchase notice is shown only in the locked state, so it is hidden only then.
            if (IsLocked)
                mustPurchaseNotification.Hide();
            
            foreach (GodRay gr in godRays)
                gr.Hide();
            darkenBlur.Hide();
            
            // Restarting the timer schedules RemoveFromWorld 5000 after the hide begins.
            cleanUp.Reset();
            cleanUp.Resume();
        }

        /// <summary>
        /// Restores input when the parchment opened by the Details button closes.
        /// </summary>
        private void ParchmentHiddenCallback()
        {
            IsInputEnabled = true;
        }

        private void UpdateMenu(GameTime gameTime)
        {
            // All four buttons are updated and checked on every frame; IsInputEnabled gates only
            // menu.Update at the end.
            purchaseButton.Update(gameTime);
            continueButton.Update(gameTime);

            returnButton.Update(gameTime);
            detailsButton.Update(gameTime);

            if (purchaseButton.WasClicked())
            {
                PurchaseManager.PurchaseGame();
            }

            if (continueButton.WasClicked())
            {
                // Continue and Return both leave through the same hide animation.
                Hide();
            }

            if (returnButton.WasClicked())
            {
                Hide();
            }

            if (detailsButton.WasClicked())
            {
                // Input stays off while the parchment is open, until ParchmentHiddenCallback runs.
                IsInputEnabled = false;

                parchment.UnlockChapter();
                parchment.Show(ParchmentHiddenCallback);
                // The parchment is locked to this card's chapter, using the same value minus 4
                // index as the heading.
                parchment.LockToChapter(parchment.GetIndexChapter((int)UnlockedCardManager.GetMostRecentlyUnlockedCard().Value - 4));
                // A draw order far above this screen's 350 places the parchment over it.
                parchment.DrawOrder = 25000;
                parchment.AddToWorld();
            }

            #region Trial Mode Handler
            // Unlock if non-trial and previously trial
			if (TrialManager.IsTrialMode() == false && wasPreviouslyTrial == true)
			{
				// Runs once when the game leaves trial mode while the screen is up. The cards are
				// unlocked, SetState(false) swaps in the real card and clears the menu, and
				// SetMenus then adds Details and Continue.
				UnlockedCardManager.UnlockCards(gameScreen.GetDeck, gameScreen.GetTotalHarmony);
                SetState(false);
                
                // will be too late to add since the screen is already active
                SetMenus();
                continueButton.Show();
                detailsButton.Show();
            }

            // update boolean
            wasPreviouslyTrial = TrialManager.IsTrialMode();
            #endregion

            // menu
            if(IsInputEnabled == true)
                menu.Update(gameTime);
        }

        private void UpdateScale(GameTime gameTime)
        { 
            // For example, if ms() returns 16, time is 0.016 and the spring force is scaled by
            // that much this frame.
            float time = (float)gameTime.ms() / 1000;

            // Only the X component of the spring force is used, because the card scales by the
            // same amount on both axes.
            float delta = spring.CalculateForce(currentScale, desiredScale).X * time;
            
            currentScale += delta;

            Vector2 old = displayCard.Scale;

            displayCard.Scale = new Vector2(currentScale);

            // The rays receive only the change in card scale, so each keeps its own offset; going
            // from 0.75 to 0.80 adds 0.05 to every ray.
            Vector2 deltaScale = displayCard.Scale - old;

            foreach (GodRay gr in godRays)
                gr.Scale += deltaScale;

            // update glow position and scale
            glow.Coords = displayCard.Coords;
            glow.Scale = displayCard.Scale;
        }
        #endregion

        /***************************************************
         * Public Methods
         **************************************************/
        #region Public Methods
        public override void Update(GameTime gameTime)
        {
            // The menu runs before the scale step, so a click on this frame changes desiredScale
            // before the spring moves the card.
            UpdateMenu(gameTime);
            UpdateScale(gameTime);

            // text effects
            topNotification.Update(gameTime);
            mustPurchaseNotification.Update(gameTime);

            // update particle system
            whirlSystem.Update(gameTime);
            staticSparkleSystem.Update(gameTime);
            forwardSparkleSystem.Update(gameTime);

            foreach (GodRay gr in godRays)
                gr.Update(gameTime);


        }

        public override void Draw(GameTime gameTime)
        {
            // only draw what's added to the world

            // draw text
            if (topNotification.Visible == true)
                topNotification.Draw(gameTime);
            if( mustPurchaseNotification.Visible == true)
                mustPurchaseNotification.Draw(gameTime);

            // Only the whirl and static systems are drawn between Set3D and Unset3D; the forward
            // system is drawn later, after the card and glow.
            Set3D();
            // draw particle system
            whirlSystem.Draw(gameTime);
            staticSparkleSystem.Draw(gameTime);
            Unset3D();

            foreach (GodRay gr in godRays)
                gr.Draw(gameTime);

            // draw card
            displayCard.Draw(gameTime);

            // draw glow
            glow.Draw(gameTime);

            forwardSparkleSystem.Draw(gameTime);

            // only draw necessary menu items
            if (IsLocked == false)
            {
                // Only the pair matching IsLocked is drawn, although UpdateMenu updates all four
                // buttons.
                continueButton.Draw(gameTime);
                detailsButton.Draw(gameTime);
            }
            else
            {
                purchaseButton.Draw(gameTime);
                returnButton.Draw(gameTime);
            }
        }
        #endregion
        #region Lambdas
		private void UpdateCardFadeIn()
		{
  		    // Copies the fade-in player's current colour to the card each time it runs.
  		    displayCard.Color = cardFadeInPlayer.GetColor();
		}

		/// <summary>
		/// Ends the reveal: it removes the fade-in player, stops the forward sparkles, enables
		/// input, starts the idle scale player and shows the heading and buttons through SetMenus.
		/// </summary>
		private void CardFadeInFinished()
		{
  		    // remove card fade in player
			cardFadeInPlayer.RemoveFromWorld();

			forwardSparkleSystem.FreezeSystem();
			IsInputEnabled = true;
			idleScalePlayer.Reset();
			idleScalePlayer.Play();
			idleScalePlayer.AddToLevel(0, 0);

			SetMenus();
		}

		private void UpdateGlowColor()
		{
  		    glow.Color = glowColorPlayer.GetColor();
		}

		private void UpdateFadeOut()
		{
  		    displayCard.Color = fadeOutPlayer.GetColor();
		}

		private void FadeOutFinished()
		{
  		    // Notifies the listener first, then removes the fade-out player.
  		    ScreenHiddenEvent.Invoke();
			fadeOutPlayer.RemoveFromWorld();
		}

		private void UpdateIdleScale()
		{
  		    // The idle player's value becomes the spring target, so the card scale follows its
  		    // curve smoothly instead of jumping to it.
  		    desiredScale = idleScalePlayer.Evaluate();
		}

		#endregion
    }
}
