/*
 * Represents one card sprite and drives its whole lifecycle from the per-frame Update, which runs
 * a fixed sequence of helpers. A card is built hidden. Show slides it in from the left edge on a
 * spring, and AddToBoard tweens it into a board slot. FallVertically and HelpBounce drop it under
 * gravity with damped bounces. Explode escalates by level: level 1 pops at once, while levels 2 to
 * 4 jitter first and then run a completion step that can pull neighbours into the chain;
 * BulkExplode instead rockets the card along a curve toward the sacred mantle. Every end path
 * leads to DeleteCardFromGameBoard or Recycle, which hand the card back to the deck, and Reset
 * rewinds it for reuse. The board reference, the bring-in spring and its force buffer are static,
 * so all cards share them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using PixelBurst_Core;
using static PixelBurst_Core.NorMap2D;

namespace CardGame
{
    /// <summary>
    /// Position is only integrated by the Physics base while UsePhysics is on, which happens during
    /// falls and help bounces; at all other times scripts, timers and the spring write Coords
    /// directly.
    /// </summary>
    public class Card : Physics
    {
        #region Members
        /// <summary>
        /// UpdatePhysics reacts only to FallingVertically and Help; ResetBouncePhysicsState returns
        /// the card to Waiting once it has settled.
        /// </summary>
        public enum CardState { Waiting, FallingVertically, Help }

        /// <summary>
        /// The integer value of the suit is passed to CardSelector.GetSourceRect to pick the sprite
        /// region, so the member order matters.
        /// </summary>
        public enum CardSuite
        {
            Heart, Diamond, Spade, Club, Jester,
            Bridge, Imposter, Guardian, Twin, Portal, Parchment
        }

        /// <summary>
        /// Downward gravity for falls; HelpBounce adds a further 15 in Y, giving 33.8 for a help
        /// bounce.
        /// </summary>
        public static readonly Vector2 FALL_ACCELERATION = new Vector2(0, 18.8f);

        /// <summary>
        /// BulkExplode returns without doing anything while this flag is set; nothing in this class
        /// assigns it.
        /// </summary>
        protected bool isSpecial;

        public bool IsPreparingToRocket { get { return isPreparingToRocket; } }
        public bool IsSpecial { get { return isSpecial; } }

        /// <summary>
        /// False while AddToBoard's tween runs, and set to true by TransitionEnd once the card
        /// reaches its slot.
        /// </summary>
        private bool shouldDrawAndUpdate;
        public bool ShouldDrawAndUpdate { get { return shouldDrawAndUpdate; } }

        private Sprite norSprite;
        /// <summary>
        /// Wraps this card and norSprite. It is registered with the NorMap2D post effect in
        /// ShowCard and removed in Recycle and DeleteCardFromGameBoard.
        /// </summary>
        private NorMapSprite norMap;   

        /// <summary>
        /// Drawn over the card only while selectedColorScript is playing.
        /// </summary>
        private Sprite selectedOutline;

        private CardState state;

        /// <summary>
        /// Delay between FallVertically and gravity switching on.
        /// </summary>
        private Timer fallTimer;

        /// <summary>
        /// (-1,-1) means the card is not on the board; UpdatePhysics uses this to choose the
        /// landing sound.
        /// </summary>
        private Point slot;

        internal Point OccupiedSlot { get { return slot; } set { slot = value; } }

        /// <summary>
        /// Target of the spring bring-in, and the floor height that falls and help bounces land on.
        /// </summary>
        private Vector2 desiredLocation;

        protected SoundManager sound;

        /// <summary>
        /// Static and overwritten by every constructor, so all cards use the board passed to the
        /// most recent one.
        /// </summary>
        internal static GameBoard gameBoard;

        /// <summary>
        /// Shown during the jitter of level 3 and 4 explosions and hidden when they complete.
        /// </summary>
        private Lv3Shine godRays;

        private ColorCurvePlayer explodeFadeOut;
        private MotionScriptPlayer explosionScript;
        private ColorCurvePlayer selectedColorScript;
        private MotionScriptPlayer selectedMotionScript;

        private MotionScriptPlayer rocketScriptPlayer;
        private MotionScript referenceRocketScript;

        /// <summary>
        /// Scale a card has on the board. The board tween ends at it, and the explosion curve grows
        /// from it to 0.725.
        /// </summary>
        private Vector2 gameboardScale = new Vector2(0.625f);

        /// <summary>
        /// Set from outside; cleared on the first bounce of a vertical fall.
        /// </summary>
        private bool isPreparingToFall;

        public bool IsPreparingToFall { get { return isPreparingToFall; } set { isPreparingToFall = value; } }

        private static Random random = new Random();

        /// <summary>
        /// Largest jitter offset. random.Next excludes its upper bound, so offsets fall in [-n,
        /// n-1].
        /// </summary>
        private int jitterIntensity;
        /// <summary>
        /// Rocket flight time in milliseconds; the middle key of the rocket path sits at half of it
        /// (250).
        /// </summary>
        private float rocketDuration = 500f;

        /// <summary>
        /// True from ShowCard until turnInitOffTimer fires 350 ms later; only during that window
        /// does the spring pull the card toward desiredLocation.
        /// </summary>
        private bool showInit;
        private Timer showTimer;

        /// <summary>
        /// Shared by every card and recreated by each constructor; only springForces[0] is read.
        /// </summary>
        private static Spring spring;
        private static Vector2[] springForces;

        private Timer turnInitOffTimer;

        private CardSuite suite;
        public CardSuite Suite { get { return suite; } }

        private int faceValue;
        public int FaceValue { get { return faceValue; } }
        public CardState State { get { return state; } }

        /// <summary>
        /// Reused buffer that FindAdjacentCards fills by ref during level 3 and 4 completions.
        /// </summary>
        private List<Card> adjacentCards;

        private bool isTransitioning;
        public bool IsTransitioning { get { return isTransitioning; } }

        /// <summary>
        /// 350 ms tween whose pan and scale keys are rewritten by each AddToBoard.
        /// </summary>
        private MotionScriptPlayer transitionToBoard;

        /// <summary>
        /// Fires RocketToSacredMantle after the random delay chosen in BulkExplode.
        /// </summary>
        private Timer rocketTimer;
        private bool isPreparingToRocket;

        /// <summary>
        /// randomJitterTimer picks a new offset every 32 ms; jitterEndTimer ends the jitter and
        /// runs the pending callback.
        /// </summary>
        private Timer randomJitterTimer;
        private Timer jitterEndTimer;

        /// <summary>
        /// Set by Explode and cleared only by Reset.
        /// </summary>
        private bool isLocked;
        public bool IsLocked { get { return isLocked; } }

        private static MotionScript explosionCurve;
        private static Spring smoothSpring;

        private static MotionScript selectedScript;
        private static ColorCurve fadeOutCurve;
        private static ColorCurve selectedColorCurve;

        /// <summary>
        /// Kept by ExplosionLv2 to Lv4 so the Complete handlers, which run after the jitter delay,
        /// can still reach the size and intensity.
        /// </summary>
        private Vector2 explosionSize;
        private float explostionIntensity;

        private bool isExploding;
        public bool IsExploding { get { return isExploding; } internal set { isExploding = value; } }

        /// <summary>
        /// Run by jitterEndTimer once the jitter finishes, for example CompleteLv3Explosion.
        /// </summary>
        private Action jitterExecuteMethod;

        /// <summary>
        /// Base position captured when jitter starts. Vector2.Zero means "not captured yet", which
        /// is why jitterEndTimer clears it.
        /// </summary>
        private Vector2 defaultPos;
        private Vector2 jitterPos;

        #endregion

        /// <summary>
        /// Asks the board to generate a hold at this card's current slot.
        /// </summary>
        public void BindHold()
        {
            gameBoard.GenerateHold(slot);
        }

        /// <summary>
        /// Starts hidden, disabled, without physics and off the board. Every timer is created
        /// paused and out of the world: fall and jitter timers are ticked by hand in UpdateTimers,
        /// and the show, init-off and rocket timers are added to the level only when needed.
        /// </summary>
        public Card(GameBoard _gameBoard, CardSuite suite, int numerial)
        {
            slot = new Point();
            slot.X = -1;
            slot.Y = -1;

            Visible = false;
            Enabled = false;

            gameBoard = _gameBoard;
            sound = SoundManager.GetSoundManager();

            this.state = CardState.Waiting;

            UsePhysics = false;

            this.suite = suite;
            this.faceValue = numerial;

            // The texture region comes from the suit index and face value, and the origin is
            // centred so that rotation and scale pivot on the middle.
            Texture = CardSelector.GetTexture();
            SourceRectangle = CardSelector.GetSourceRect((int)suite, numerial);

            Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height / 2);

            norSprite = new Sprite();
            // The normal map uses the same source rectangle so its pixels line up with the colour
            // sprite.
            norSprite.LoadTexture("NorMaps//MasterSheet_Small2_Nor");
            norSprite.SourceRectangle = SourceRectangle;
            norSprite.CenterOrigin();

            norMap = new NorMapSprite(this, norSprite);

            // The 75 ms limit is only a default; FallVertically overwrites TimeLimit.
            fallTimer = new Timer(75, FallTimerRingingEvent);
            fallTimer.RemoveFromWorld();
            fallTimer.Pause();

            // The zero limit is replaced by Show's delay.
            showTimer = new Timer(0, ShowCard);
            showTimer.Pause();
            showTimer.RemoveFromWorld();

            turnInitOffTimer = new Timer(350, TurnInitOff);
            turnInitOffTimer.Pause();
            turnInitOffTimer.RemoveFromWorld();

            // Each constructor replaces the static spring and its buffer, so every card ends up
            // sharing the most recent pair.
            springForces = new Vector2[2];

            spring = new Spring(0, 2.7f);

            adjacentCards = new List<Card>(20);

            rocketScriptPlayer = new MotionScriptPlayer();

            selectedOutline = new Sprite();
            selectedOutline.LoadTexture("Game/SelectedCardOutline_Small");
            selectedOutline.Origin = new Vector2(selectedOutline.Texture.Width / 2, selectedOutline.Texture.Height / 2);

            godRays = new Lv3Shine(this);

            rocketTimer = new Timer(0, RocketToSacredMantle);
            rocketTimer.Pause();
            rocketTimer.RemoveFromWorld();

            SetUpCurves();

            randomJitterTimer = new Timer(32, ChooseJitterPos);
            randomJitterTimer.Pause();
            randomJitterTimer.RemoveFromWorld();

            // Restores the unjittered position and clears both offsets so the next Jitter captures
            // a fresh base. It then stops the offset timer and finally runs the callback, which
            // means explosion effects are issued at the card's real Coords.
            jitterEndTimer = new Timer(2500, () => {
                Coords = defaultPos;
                defaultPos = Vector2.Zero;
                jitterPos = Vector2.Zero;

                randomJitterTimer.Reset();
                randomJitterTimer.Pause();

                if (jitterExecuteMethod != null)
                    jitterExecuteMethod();
            }, 1);
            jitterEndTimer.Pause();
            jitterEndTimer.RemoveFromWorld();
        }

        /// <summary>
        /// Builds the curves all cards share. The selected sway rotates 0, 3, -3, 0 over 2400 ms.
        /// The fade goes from white to transparent in 50 ms. The outline colour pulses white,
        /// orange-red at alpha 215, then white again over 1500 ms.
        /// </summary>
        static Card()
        {
            smoothSpring = new Spring(0, 0.75f);

            selectedScript = new MotionScript();
            selectedScript.AddKey(0f, Vector2.Zero, 0f, Vector2.One);
            selectedScript.AddKey(600f, Vector2.Zero, 3f, Vector2.One);
            selectedScript.AddKey(1800f, Vector2.Zero, -3f, Vector2.One);
            selectedScript.AddKey(2400f, Vector2.Zero, 0f, Vector2.One);

            fadeOutCurve = new ColorCurve();
            fadeOutCurve.AddColorKey(Color.White, 0f);
            fadeOutCurve.AddColorKey(Color.TransparentWhite, 50f);

            selectedColorCurve = new ColorCurve();
            selectedColorCurve.AddColorKey(Color.White, 0f);
            selectedColorCurve.AddColorKey(new Color(Color.OrangeRed, (byte)215), 750f);
            selectedColorCurve.AddColorKey(Color.White, 1500f);
        }

        /// <summary>
        /// Builds this card's players. The explosion scale grows from 0.625 to 0.725 over 50 ms,
        /// matching the 50 ms fade. When the fade completes it calls DeleteCardFromGameBoard, which
        /// is how a card that popped or exploded normally leaves the board.
        /// </summary>
        private void SetUpCurves()
        {
            explosionCurve = new MotionScript();
            explosionCurve.AddKey(0f, Vector2.Zero, 0f, gameboardScale);
            explosionCurve.AddKey(50, Vector2.Zero, 0f, gameboardScale + new Vector2(0.1f));

            explosionScript = new MotionScriptPlayer(explosionCurve);
            explosionScript.Pause();

            selectedMotionScript = new MotionScriptPlayer(selectedScript, smoothSpring);
            selectedMotionScript.Pause();
            // -1 makes the sway loop for as long as the card stays selected; the colour pulse
            // below is looped the same way.
            selectedMotionScript.PlayCount = -1;

            explodeFadeOut = new ColorCurvePlayer(fadeOutCurve);
            explodeFadeOut.Pause();
            explodeFadeOut.ScriptCompletedEvent += DeleteCardFromGameBoard;

            selectedColorScript = new ColorCurvePlayer(selectedColorCurve);
            selectedColorScript.Pause();
            selectedColorScript.PlayCount = -1;

            // Placeholder keys at 0 and 350 ms; AddToBoard writes the real pan and scale values
            // into them.
            MotionScript script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0, Vector2.Zero);
            script.AddKey(350, Vector2.Zero, 0, Vector2.Zero);
            transitionToBoard = new MotionScriptPlayer(script);
            transitionToBoard.ScriptCompletedEvent += TransitionEnd;
            transitionToBoard.Pause();

            //Rocketing
            referenceRocketScript = new MotionScript();
            // A straight two-key path that is sampled only at its midpoint; RocketToSacredMantle
            // uses it to place the curved path's control key.
            referenceRocketScript.AddKey(0, Vector2.Zero, 0, Vector2.Zero);
            referenceRocketScript.AddKey(500, Vector2.Zero, 0, Vector2.Zero);

            // The played rocket path has keys at 0, 250 and 500 ms, and its middle key gets bent
            // sideways.
            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0, Vector2.Zero);
            script.AddKey(rocketDuration / 2, Vector2.Zero, 0, Vector2.Zero);
            script.AddKey(rocketDuration, Vector2.Zero, 0, Vector2.Zero);

            rocketScriptPlayer = new MotionScriptPlayer(script);
            rocketScriptPlayer.ScriptCompletedEvent += EndRocket;
            rocketScriptPlayer.Pause();
        }

        /// <summary>
        /// faceValue is zero-based: 0 gives Ace, 1 to 9 give "2" to "10", and 10, 11, 12 give Jack,
        /// Queen, King. For example, faceValue 6 of Heart yields "[7 of Hearts]".
        /// </summary>
        public override string ToString()
        {
            string num = (faceValue + 1).ToString();

            if (faceValue == 0)
                num = "Ace";
            if (faceValue == 10)
                num = "Jack";
            if (faceValue == 11)
                num = "Queen";
            if (faceValue == 12)
                num = "King";

            return String.Format("[{0}" + " of " + Suite.ToString() + "s]", num);
        }

        /// <summary>
        /// Only an idle card can become a help card; a falling card keeps its state.
        /// </summary>
        public void SelectAsHelp()
        {
            if (state != CardState.Waiting)
                return;

            state = CardState.Help;
        }

        /// <summary>
        /// Has effect only in Help state. The one-unit lift puts the card above a floor at its
        /// current height before the first landing check. It is then launched upward at -10 under
        /// 33.8 gravity; each bounce keeps 45% of its speed and the card settles after 5 bounces.
        /// </summary>
        public void HelpBounce(Vector2 desiredPos)
        {
            if (state != CardState.Help)
                return;

            Coords += new Vector2(0, -1);
            desiredLocation = desiredPos;

            Velocity = new Vector2(0, -10f);
            UsePhysics = true;
            Acceleration = FALL_ACCELERATION + new Vector2(0f, 15f);
        }

        /// <summary>
        /// Hook for subclasses, called at the end of each explosion completion.
        /// </summary>
        protected virtual void ExplosionFinished()
        {
        }

        /// <summary>
        /// Runs when the 600 ms level-4 jitter ends. It issues level 4 and level 2 rings, starts
        /// the fade-and-grow that later deletes the card, and blasts cards within range 2.
        /// Neighbours within 2, minus one parchment card, become rocketing chain cards, and the
        /// camera plays Lv3 if any remain, else Lv1. The multiplier rises by 8.
        /// </summary>
        private void CompleteLv4Explosion()
        {
            godRays.Hide();

            sound.PlaySound("Lv4 Explosion");
            sound.PlaySound("HolyLong");

            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 4);
            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 2);

            explodeFadeOut.Reset();
            explodeFadeOut.Play();

            explosionScript.Reset();
            explosionScript.Play();

            isExploding = false;

            gameBoard.gameScreen.GetExplosionManager.ExplodeSurrounding(this, 2, 250f);

            gameBoard.gameScreen.GetGameBoard.FindAdjacentCards(this, ref adjacentCards, 2);

            RemoveParchmentCard(adjacentCards);

            gameBoard.gameScreen.GetChainManager.AddRocketingCards(ref adjacentCards);

            if (adjacentCards.Count > 0)
                CameraScripts.PlayLv3Script();
            else
                CameraScripts.PlayLv1Script();

            gameBoard.gameScreen.GetElementManager.IncreaseChainMultiplier(8f);
            gameBoard.gameScreen.GetHandManager.AddToSacredMantle();

            InputManager.GetInputManager().SetVibration(PlayerIndex.One, 0.50f, 0.45f, 500f);

            ExplosionFinished();
        }

        /// <summary>
        /// Same sequence as level 4 with range 1, rings 3 and 2, camera Lv2 when neighbours remain,
        /// and a multiplier step of 4.
        /// </summary>
        private void CompleteLv3Explosion()
        {
            godRays.Hide();

            sound.PlaySound("LargeExplosion");
            sound.PlaySound("HolyShort");

            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 3);
            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 2);

            explodeFadeOut.Reset();
            explodeFadeOut.Play();

            explosionScript.Reset();
            explosionScript.Play();

            isExploding = false;

            gameBoard.gameScreen.GetExplosionManager.ExplodeSurrounding(this, 1, 250f);

            gameBoard.gameScreen.GetGameBoard.FindAdjacentCards(this, ref adjacentCards, 1);
            RemoveParchmentCard(adjacentCards);

            gameBoard.gameScreen.GetChainManager.AddRocketingCards(ref adjacentCards);

            if (adjacentCards.Count > 0)
                CameraScripts.PlayLv2Script();
            else
                CameraScripts.PlayLv1Script();

            gameBoard.gameScreen.GetElementManager.IncreaseChainMultiplier(4f);

            gameBoard.gameScreen.GetHandManager.AddToSacredMantle();

            InputManager.GetInputManager().SetVibration(PlayerIndex.One, 0.35f, 0.35f, 400f);

            ExplosionFinished();
        }

        /// <summary>
        /// Removes only the first ParchmentCard found and then stops, so any later ones stay in the
        /// list. The parameter hides the field of the same name.
        /// </summary>
        private void RemoveParchmentCard(List<Card> adjacentCards)
        {
            for (int i = 0; i < adjacentCards.Count; i++)
            {
                if (adjacentCards[i] is ParchmentCard)
                {
                    adjacentCards.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs when the 300 ms level-2 jitter ends: rings 2 and 1, the fade and grow, and a
        /// multiplier step of 2. It gathers no neighbours.
        /// </summary>
        private void CompleteLv2Explosion()
        {
            sound.PlaySound("LargeExplosion");
            sound.PlaySound("HolyShort");

            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 2);
            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, explostionIntensity, 1);

            explodeFadeOut.Reset();
            explodeFadeOut.Play();

            explosionScript.Reset();
            explosionScript.Play();

            isExploding = false;

            CameraScripts.PlayLv1Script();
            gameBoard.gameScreen.GetElementManager.IncreaseChainMultiplier(2f);

            gameBoard.gameScreen.GetHandManager.AddToSacredMantle();

            InputManager.GetInputManager().SetVibration(PlayerIndex.One, 0.2f, 0.25f, 200f);

            ExplosionFinished();
        }

        /// <summary>
        /// Ends the spring bring-in by clearing showInit, and takes the timer back out of the
        /// world.
        /// </summary>
        private void TurnInitOff()
        {
            showInit = false;

            turnInitOffTimer.Reset();
            turnInitOffTimer.Pause();
            turnInitOffTimer.RemoveFromWorld();
        }

        public void ReleaseBurstStatus()
        {
            gameBoard.gameScreen.GetExplosionManager.ReleaseBurstStateGlow(this);
        }

        /// <summary>
        /// Unregisters the normal map and hands the card to the deck's disposed queue.
        /// </summary>
        public virtual void Recycle()
        {
            World.PostProcessEffects.GetEffect<NorMap2D>().RemoveSprite(norMap);

            gameBoard.gameScreen.GetDeck.AddToDisposedQueue(this);
        }

        /// <summary>
        /// Returns the card to its hidden, idle state: all flags cleared, every timer and player
        /// rewound and paused, slot (-1,-1), white, scale 0.77, rotation 0, state Waiting. It does
        /// not touch the normal-map registration.
        /// </summary>
        public virtual void Reset()
        {
            Visible = false;
            Enabled = false;
            UsePhysics = false;

            showInit = false;

            Velocity = Vector2.Zero;

            fallTimer.Reset();
            fallTimer.Pause();
            desiredLocation = Vector2.Zero;

            isPreparingToRocket = false;
            isPreparingToFall = false;
            isTransitioning = false;
            isExploding = false;
            isLocked = false;

            selectedColorScript.Reset();
            selectedColorScript.Pause();

            selectedMotionScript.Reset();
            selectedMotionScript.Pause();

            explodeFadeOut.Reset();
            explodeFadeOut.Pause();

            explosionScript.Pause();
            explosionScript.Reset();

            rocketScriptPlayer.Reset();
            rocketScriptPlayer.Pause();

            showTimer.Reset();
            showTimer.Pause();

            turnInitOffTimer.Reset();
            turnInitOffTimer.Pause();

            rocketTimer.Reset();
            rocketTimer.Pause();

            randomJitterTimer.Reset();
            randomJitterTimer.Pause();

            jitterEndTimer.Reset();
            jitterEndTimer.Pause();

            transitionToBoard.Reset();
            transitionToBoard.Pause();

            slot.X = -1;
            slot.Y = -1;

            Color = Color.White;
            Scale = new Vector2(0.77f);
            Rotate(0f);

            bounceCount = 0;
            defaultPos = Vector2.Zero;

            adjacentCards.Clear();

            state = CardState.Waiting;
        }

        /// <summary>
        /// Writes tween keys from the current position and scale to the slot's position at board
        /// scale; UpdateBoardTransition then plays them over 350 ms. Draw and update order become
        /// 500 plus relativeDraw, so a larger value draws above. While isTransitioning is set,
        /// Update recycles the card if the game is exiting.
        /// </summary>
        public virtual void AddToBoard(GameBoard gameBoard, Point slot, int relativeDraw)
        {
            transitionToBoard.Reset();

            Vector2 slotPos = gameBoard.GetSlotPos(ref slot);

            transitionToBoard.Script.PanPath.SetValue(0f, Coords);
            transitionToBoard.Script.ScalePath.SetValue(0f, Scale);

            transitionToBoard.Script.PanPath.SetValue(350f, slotPos);
            transitionToBoard.Script.ScalePath.SetValue(350f, gameboardScale);

            transitionToBoard.Play();
            this.slot = slot;
            gameBoard.AddCard(this, slot);

            shouldDrawAndUpdate = false;

            DrawOrder = 500 + relativeDraw;
            UpdateOrder = 500 + relativeDraw;

            AddToLevel();

            isTransitioning = true;
        }

        public virtual void AddedToChain() { }
        public virtual void RemovedFromChain() { }

        /// <summary>
        /// Ends the board tween, flips shouldDrawAndUpdate, takes the card out of the world and
        /// clears IsLayerIndependent.
        /// </summary>
        private void TransitionEnd()
        {
            isTransitioning = false;

            shouldDrawAndUpdate = true;
            RemoveFromWorld();

            IsLayerIndependent = false;
        }

        /// <summary>
        /// Does nothing while the game is paused. Gravity starts only if the card is still in
        /// FallingVertically when the delay ends.
        /// </summary>
        private void FallTimerRingingEvent()
        {
            if (gameBoard.gameScreen.GetGameState == GameScreen.GameState.Paused)
                return;

            if (state == CardState.FallingVertically)
            {
                Acceleration = FALL_ACCELERATION;
                UsePhysics = true;

                fallTimer.Reset();
                fallTimer.Pause();
                fallTimer.RemoveFromWorld();
            }
        }

        /// <summary>
        /// The timer is rewound and resumed, and its limit is set to waitTime, so gravity begins
        /// waitTime milliseconds later.
        /// </summary>
        public void FallVertically(Vector2 desiredPos, float waitTime)
        {
            desiredLocation = desiredPos;
            state = CardState.FallingVertically;

            fallTimer.Reset();
            fallTimer.Resume();
            fallTimer.TimeLimit = waitTime;
        }

        /// <summary>
        /// Remembers the current position as the target, then moves the card off-screen left at
        /// mid-height. After `time` ms, ShowCard reveals it and the spring pulls it back.
        /// </summary>
        public virtual void Show(float time)
        {
            desiredLocation = Coords;
            this.Coords = new Vector2(-105f, PBComponent.Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2);

            showTimer.TimeLimit = time;
            showTimer.Resume();
            showTimer.AddToLevel();
        }

        /// <summary>
        /// Rewinds the explosion players so a recycled card appears at normal colour and scale,
        /// starts the 350 ms spring window, and registers the normal map.
        /// </summary>
        private void ShowCard()
        {
            Visible = true;
            Enabled = true;

            showInit = true;

            turnInitOffTimer.Resume();
            turnInitOffTimer.AddToLevel();

            explosionScript.Reset();
            explosionScript.Pause();

            explodeFadeOut.Reset();
            explodeFadeOut.Pause();

            showTimer.Reset();
            showTimer.Pause();
            showTimer.RemoveFromWorld();

            NorMap2D normap = World.PostProcessEffects.GetEffect<NorMap2D>();
            normap.AddSprite(norMap);
           
        }

        /// <summary>
        /// Snaps the outline to the card and restarts both looping selection scripts.
        /// </summary>
        public virtual void SetSelected()
        {
            selectedOutline.Coords = Coords;
            selectedOutline.Scale = Scale;

            selectedColorScript.Reset();
            selectedColorScript.Play();

            selectedMotionScript.Reset();
            selectedMotionScript.Play();
        }

        /// <summary>
        /// Pauses rather than rewinds the scripts, and restores colour and rotation. The outline
        /// disappears because Draw skips it while the colour script is paused.
        /// </summary>
        public virtual void SetUnselected()
        {
            Color = Color.White;
            Rotate(0f);

            selectedColorScript.Pause();
            selectedMotionScript.Pause();
        }

        /// <summary>
        /// Locks the card and dispatches by level: 1 pops at once, 2 and 3 jitter first, and every
        /// other value, including 0 or negatives, takes the level-4 path. The active slot is
        /// released and the glows are handed off immediately, before any jitter finishes.
        /// </summary>
        public virtual void Explode(Vector2 explosionSize, float intensity, float pitch, int explosionLevel)
        {
            isLocked = true;

            if (explosionLevel == 1)
                ExplosionLv1(explosionSize, intensity, pitch);
            else if (explosionLevel == 2)
                ExplosionLv2(explosionSize, intensity);
            else if (explosionLevel == 3)
                ExplosionLv3(explosionSize, intensity);
            else
                ExplosionLv4(explosionSize, intensity);


            gameBoard.RemoveActiveSlot(slot);
            gameBoard.gameScreen.GetExplosionManager.ReleaseLv1Explosion(this);
            gameBoard.gameScreen.GetExplosionManager.ReleaseBurstStateGlowAsExplosion(this);
        }

        /// <summary>
        /// Releases the holy explosion at the card, starts the fade and grow, removes the card from
        /// the board and recycles it straight away.
        /// </summary>
        public virtual void HolyFlameExplode()
        {
            gameBoard.gameScreen.GetExplosionManager.ReleaseHolyCardExplosion(Coords);

            explodeFadeOut.Play();
            explosionScript.Play();

            isExploding = false;

            gameBoard.RemoveActiveSlot(slot);
            gameBoard.RemoveCard(OccupiedSlot);

            Recycle();
        }

        /// <summary>
        /// Reached from the fade completion, FinalizeRocket and ReleasePenalty.
        /// </summary>
        protected virtual void DeleteCardFromGameBoard()
        {
            NorMap2D normap = World.PostProcessEffects.GetEffect<NorMap2D>();
            normap.RemoveSprite(norMap);

            gameBoard.RemoveCard(slot);
            Recycle();
        }

        /// <summary>
        /// Issues a level-1 ring now and schedules the rocket after a random delay of 0 to 299 ms,
        /// so cards in a bulk explosion launch staggered.
        /// </summary>
        public virtual void BulkExplode(Vector2 explosionSize, float intensity)
        {
            if (isSpecial)
                return;

            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, intensity, 1);

            rocketTimer.TimeLimit = (float)(random.Next(300));
            rocketTimer.Reset();
            rocketTimer.Resume();
            rocketTimer.AddToLevel();

            isPreparingToRocket = true;
        }


        /// <summary>
        /// Leaves the board at launch and aims at a random point within -50..49 of the mantle on
        /// each axis. The straight reference path's midpoint is pushed 150 units sideways,
        /// perpendicular to the flight line, to make the path arc. For example, flying from
        /// (100,100) to (300,100) gives perpendicular (0,1); with sign 1 the offset is (0,150), so
        /// a linear midpoint of (200,100) becomes (200,250). The card spins by 8*sign and shrinks
        /// to 0.35.
        /// </summary>
        private void RocketToSacredMantle()
        {
            isPreparingToRocket = false;

            rocketTimer.Reset();
            rocketTimer.Pause();
            rocketTimer.RemoveFromWorld();

            gameBoard.RemoveCard(slot);
            gameBoard.gameScreen.GetRocketManager.IssueRocket(this);

            state = CardState.Waiting;

            int sign = random.Next(2);
            sign = (sign == 0) ? -1 : 1;

            Vector2 desired = gameBoard.gameScreen.GetElementManager.SacredMantleCoords;
            Vector2 rotateAround = new Vector2(random.Next((int)desired.X - 50, (int)desired.X + 50), random.Next((int)desired.Y - 50, (int)desired.Y + 50));

            //Get the beginning frame of what the rocket script will be to calculate control points
            referenceRocketScript.SetValue(0, Coords, Rotation, Scale);
            referenceRocketScript.SetValue(rocketDuration, rotateAround, Rotation + (8 * sign), new Vector2(0.35f));

            Vector2 referenceCoords = referenceRocketScript.GetPan(rocketDuration / 2);
            Vector2 referenceScale = referenceRocketScript.GetScale(rocketDuration / 2);
            float referenceRotation = referenceRocketScript.GetRotation(rocketDuration / 2);

            Vector2 wind = rotateAround - Coords;
            Vector2 normWind = new Vector2(-wind.Y, wind.X);
            normWind.Normalize();

            Vector2 control;
            float magnitude = 150;

            control.X = (normWind.X * sign) * magnitude;
            control.Y = (normWind.Y * sign) * magnitude;

            rocketScriptPlayer.Script.SetValue(0, Coords, Rotation, Scale);
            rocketScriptPlayer.Script.SetValue(rocketDuration / 2, referenceCoords + control, referenceRotation, referenceScale);
            rocketScriptPlayer.Script.SetValue(rocketDuration, rotateAround, Rotation + (8 * sign), new Vector2(0.35f));

            rocketScriptPlayer.Reset();
            rocketScriptPlayer.Play();

            gameBoard.gameScreen.GetExplosionManager.ReleaseFlare(this);
        }

        /// <summary>
        /// Rocket script completion: gives the rocket back to its manager, then finishes.
        /// </summary>
        public void EndRocket()
        {
            gameBoard.gameScreen.GetRocketManager.ReclaimRocket(this);

            FinalizeRocket();
        }

        /// <summary>
        /// Rewinds the rocket player, tells the chain manager one explosion card has finished, and
        /// deletes the card.
        /// </summary>
        public void FinalizeRocket()
        {
            rocketScriptPlayer.Reset();
            rocketScriptPlayer.RemoveFromWorld();

            gameBoard.gameScreen.GetChainManager.RemoveExplosionCard();
            DeleteCardFromGameBoard();
        }

        /// <summary>
        /// The pitch is applied only if PlaySound returned a cue. The fade completion removes the
        /// card afterwards.
        /// </summary>
        private void ExplosionLv1(Vector2 explosionSize, float intensity, float pitch)
        {
            Cue sound = this.sound.PlaySound("Card Pop");

            if (sound != null)
                sound.SetVariable("Pitch", pitch);

            gameBoard.gameScreen.GetExplosionManager.IssueRing(Coords, explosionSize, intensity, 1);

            explodeFadeOut.Play();
            explosionScript.Play();

            isExploding = false;

            gameBoard.gameScreen.GetHandManager.AddToSacredMantle();

            ExplosionFinished();
        }

        /// <summary>
        /// Level 2 jitters for 300 ms with offsets up to 6 before CompleteLv2Explosion runs.
        /// </summary>
        private void ExplosionLv2(Vector2 explosionSize, float intensity)
        {
            sound.PlaySound("CardPowerUp");

            this.explosionSize = explosionSize;
            this.explostionIntensity = intensity;

            Jitter(300, 6, CompleteLv2Explosion);
        }

        /// <summary>
        /// Level 3 shows god rays and jitters for 450 ms with offsets up to 8.
        /// </summary>
        private void ExplosionLv3(Vector2 explosionSize, float intensity)
        {
            sound.PlaySound("CardPowerUp");

            this.explosionSize = explosionSize;
            this.explostionIntensity = intensity;

            godRays.Show(this);

            Jitter(450, 8, CompleteLv3Explosion);
        }

        /// <summary>
        /// Level 4 shows god rays and jitters for 600 ms with offsets up to 10.
        /// </summary>
        private void ExplosionLv4(Vector2 explosionSize, float intensity)
        {
            sound.PlaySound("CardPowerUp");

            this.explosionSize = explosionSize;
            this.explostionIntensity = intensity;

            godRays.Show(this);

            Jitter(600, 10, CompleteLv4Explosion);
        }

        /// <summary>
        /// Starts or restarts the shake. UpdateTimers applies the offsets, and jitterEndTimer runs
        /// executeMethod, if one is given, after jitterTime ms. A Jitter started while another is
        /// running keeps the first one's captured base position.
        /// </summary>
        public void Jitter(float jitterTime, int jitterIntensity, Action executeMethod = null)
        {
            this.jitterIntensity = jitterIntensity;

            randomJitterTimer.Reset();
            randomJitterTimer.Resume();

            jitterEndTimer.TimeLimit = jitterTime;
            jitterEndTimer.Reset();
            jitterEndTimer.Resume();

            this.jitterExecuteMethod = executeMethod;
        }

        /// <summary>
        /// Rewinds itself so a new offset is chosen every 32 ms. A falling card instead gets an end
        /// limit of 0, so the jitter stops rather than fighting the fall.
        /// </summary>
        private void ChooseJitterPos()
        {
            randomJitterTimer.Reset();

            if (state == CardState.FallingVertically)
                jitterEndTimer.TimeLimit = 0;
            else
            {
                jitterPos.X = random.Next(-jitterIntensity, jitterIntensity);
                jitterPos.Y = random.Next(-jitterIntensity, jitterIntensity);
            }
        }

        /// <summary>
        /// Advances the four players by the elapsed milliseconds and copies their values only while
        /// they play. The outline always follows the card's position and scale, and the sway
        /// rotates both the card and the outline.
        /// </summary>
        private void UpdateCurves(GameTime gameTime)
        {
            explodeFadeOut.Update(gameTime.ElapsedGameTime.Milliseconds);
            explosionScript.Update(gameTime.ElapsedGameTime.Milliseconds);

            selectedColorScript.Update(gameTime.ElapsedGameTime.Milliseconds);
            selectedMotionScript.Update(gameTime.ElapsedGameTime.Milliseconds);

            if (!explodeFadeOut.IsPaused)
            {
                this.Color = explodeFadeOut.GetColor();
                this.Scale = explosionScript.GetScale();
            }

            if (!selectedColorScript.IsPaused)
            {
                selectedOutline.Color = selectedColorScript.GetColor();
                selectedOutline.Update(gameTime);
            }

            if (!selectedMotionScript.IsPaused)
            {
                float rotation = selectedMotionScript.GetRotation();
                selectedOutline.Rotate(rotation);
                this.Rotate(rotation);
            }

            selectedOutline.Coords = Coords;
            selectedOutline.Scale = Scale;
        }

        /// <summary>
        /// While the tween runs, it overrides position and scale every frame.
        /// </summary>
        private void UpdateBoardTransition(GameTime gameTime)
        {
            if (isTransitioning)
            {
                transitionToBoard.Update(gameTime.ElapsedGameTime.Milliseconds);

                Coords = transitionToBoard.GetPan();
                Scale = transitionToBoard.GetScale();
            }
        }

        /// <summary>
        /// The spring force is divided by the frame's milliseconds; at 16 ms, a force of 32 moves
        /// the card 2 units.
        /// </summary>
        private void UpdateBringIn(GameTime gameTime)
        {
            if (showInit)
            {
                spring.CalculateForce(Coords, desiredLocation, ref springForces);
                Coords += springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;
            }
        }

        /// <summary>
        /// This player is updated with the GameTime itself, not milliseconds, and writes the
        /// transform only while it plays.
        /// </summary>
        private void UpdateRocket(GameTime gameTime)
        {
            rocketScriptPlayer.Update(gameTime);

            if (!rocketScriptPlayer.IsPaused)
            {
                Coords = rocketScriptPlayer.GetPan();
                Rotation = rocketScriptPlayer.GetRotation();
                Scale = rocketScriptPlayer.GetScale();
            }
        }

        /// <summary>
        /// These timers were removed from the world, so they are ticked here. While the jitter
        /// runs, the position is rebuilt every frame as base plus offset.
        /// </summary>
        private void UpdateTimers(GameTime gameTime)
        {
            fallTimer.Update(gameTime);

            jitterEndTimer.Update(gameTime);
            randomJitterTimer.Update(gameTime);

            if (!randomJitterTimer.IsPaused)
            {
                if (defaultPos == Vector2.Zero)
                    defaultPos = Coords;

                Coords = defaultPos + jitterPos;
            }
        }

        /// <summary>
        /// Clamps the card to the floor and reflects its velocity on each landing. A fall keeps 25%
        /// of its speed, plays a sound on the first landing only (CardFall on the board,
        /// DeckCardFall off it) and settles after 3 landings; for example, a landing speed of 20
        /// becomes -5 and then -1.25. A help bounce keeps 45%, plays CardFall on every landing
        /// while on the board, and settles after 5.
        /// </summary>
        private void UpdatePhysics(GameTime gameTime)
        {
            switch (state)
            {
                case CardState.FallingVertically:
                    {
                        if (Coords.Y >= desiredLocation.Y)
                        {
                            Coords = new Vector2(Coords.X, desiredLocation.Y);

                            bounceCount++;
                            Velocity = new Vector2(Velocity.X, -Velocity.Y * 0.25f);

                            if (bounceCount == 1)
                            {
                                isPreparingToFall = false;

                                if (slot.X != -1 && slot.Y != -1)
                                    sound.PlaySound("CardFall");
                                else
                                    sound.PlaySound("DeckCardFall");
                            }

                            if (bounceCount >= 3)
                                ResetBouncePhysicsState();
                        }
                        break;
                    }
                case CardState.Help:
                    {
                        if (Coords.Y >= desiredLocation.Y)
                        {
                            Coords = new Vector2(Coords.X, desiredLocation.Y);

                            bounceCount++;
                            Velocity = new Vector2(Velocity.X, -Velocity.Y * 0.45f);

                            if (slot.X != -1 && slot.Y != -1)
                                sound.PlaySound("CardFall");

                            if (bounceCount >= 5)
                                ResetBouncePhysicsState();
                        }
                        break;
                    }
            }


        }

        /// <summary>
        /// Shared by falls and help bounces; cleared when the card settles and by Reset.
        /// </summary>
        private int bounceCount;

        /// <summary>
        /// Stops all motion and returns the card to Waiting; bounceCount is cleared for the next
        /// fall.
        /// </summary>
        internal void ResetBouncePhysicsState()
        {
            UsePhysics = false;
            Acceleration = Vector2.Zero;
            Velocity = Vector2.Zero;
            this.state = CardState.Waiting;

            bounceCount = 0;
        }

        /// <summary>
        /// Copies the final transform and draw order so the normal map lines up with the card.
        /// </summary>
        private void UpdateNor()
        {
            norSprite.Coords = Coords;
            norSprite.Origin = Origin;
            norSprite.Rotation = Rotation;
            norSprite.Scale = Scale;
            norSprite.DrawOrder = DrawOrder;
        }

        /// <summary>
        /// A card still tweening onto the board while the game exits is hidden, recycled and
        /// removed. Otherwise the base physics runs first, then the spring, tween, curves, rocket
        /// and jitter write positions, the floor clamp corrects them, and the normal map syncs last
        /// so it sees the final transform.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            if (gameBoard.gameScreen.GetGameState == GameScreen.GameState.Exiting &&
                isTransitioning)
            {
                Visible = false;
                Enabled = false;

                Recycle();
                RemoveFromWorld();

                return;
            }

            base.Update(gameTime);

            UpdateBringIn(gameTime);
            UpdateBoardTransition(gameTime);
            UpdateCurves(gameTime);
            UpdateRocket(gameTime);
            UpdateTimers(gameTime);
            UpdatePhysics(gameTime);
            UpdateNor();
        }

        /// <summary>
        /// The selection outline is drawn over the card only while it is selected.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            base.Draw(gameTime);

            if (!selectedColorScript.IsPaused)
                selectedOutline.Draw(gameTime);
        }

        /// <summary>
        /// Removes the card at once, with no explosion, and plays the removal sound.
        /// </summary>
        internal void ReleasePenalty()
        {
            DeleteCardFromGameBoard();

            sound.PlaySound("RemoveCard");
        }
    }
}
