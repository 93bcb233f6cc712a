/*
 * Manages the draw pile: 52 standard cards are built once in the constructor, and unlocked
 * specials and sometimes the parchment card are added each time GenerateCards builds a deck.
 * GenerateCards reshuffles until the move manager reports a playable move, then stacks the cards
 * in a vertical column of slots. Deal moves the last card in the list to the board, and after a
 * timer RepositionCards lets the rest fall to the lowest slots. Show and Hide fade the holder in
 * or out while a spring slides it on or off screen, and the end of the fade-out recycles the
 * remaining cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;
using IO = System.IO;
using static PixelBurst_Core.NorMap2D;
namespace CardGame
{
    public class Deck : PBComponent
    {
        /// <summary>
        /// Also the number of slots Spread makes; 52 standard cards, at most three specials and one
        /// parchment give at most 56 cards, so every deck index GenerateCards uses has a slot.
        /// </summary>
        public const int DECK_SIZE = 60;

        List<Card> deck;
        /// <summary>
        /// Standard cards not currently in the deck; GenerateCards drains it and AddToDisposedQueue
        /// refills it.
        /// </summary>
        Queue<Card> disposedQueue;
        /// <summary>
        /// Special cards available for the next deck; AddSpecials takes from it, and cards it swaps
        /// out go back to the end of this list.
        /// </summary>
        List<Card> specialDisposedPool;
        /// <summary>
        /// Reused by Shuffle as scratch space, so shuffling does not allocate a new list each time.
        /// </summary>
        List<Card> shuffledList = new List<Card>(Deck.DECK_SIZE);

        ParchmentCard parchmentCard;

        Vector2 []slots;

        Timer repositionCardsTimer;
        Random random;

        GameScreen gameScreen;
        SoundManager sound;

        Sprite background;
        Sprite cardHolder;

        Vector2 startPos;
        Vector2 inPos;
        Vector2 outPos;
        /// <summary>
        /// Target the spring pulls the background toward: inPos after Show, outPos after Hide.
        /// </summary>
        Vector2 desiredPos;

        ObjectContainer container;

        ColorCurvePlayer fadeIn;
        ColorCurvePlayer fadeOut;

        Spring spring;
        Vector2 []springForces;

        NorMapSprite norMap;

        public Deck(GameScreen gameScreen)
        {
            Game game = PBComponent.Game;

            Visible = false;
            Enabled = false;

            this.gameScreen = gameScreen;
            sound = SoundManager.GetSoundManager();
            random = new Random();

            startPos = Vector2.Zero;
            // inPos sits at 15.5% of the desired width and half the height, and outPos is 350
            // units left of it; the background starts at outPos, so Show slides it in.
            startPos.X = World.WorldProperties.DesiredResolution.X * 0.155f;
            startPos.Y = World.WorldProperties.DesiredResolution.Y * 0.5f;

            inPos = startPos;
            startPos.X -= 350;
            outPos = startPos;

            SpriteSheet sheet = game.Content.Load<SpriteSheet>("GameSpriteSheet");

            background = new Sprite();
            background.LoadTexture("Game//DeckWood");
            
            background.Origin = new Vector2(background.Texture.Width / 2,
                                            background.Texture.Height / 2);
            background.Scale = new Vector2(0.7f, 0.78f);
            background.Coords = startPos;


            cardHolder = new Sprite();
            cardHolder.Texture = sheet.Texture;
            cardHolder.SourceRectangle = sheet["DeckWoodCardHolder"];
            cardHolder.Origin = new Vector2(cardHolder.SourceRectangle.Value.Width / 2,
                                             cardHolder.SourceRectangle.Value.Height / 2);
            // The background's centre plus half its scaled height is its lower edge, and
            // subtracting 42 lifts the holder just above that edge.
            cardHolder.Coords = new Vector2(background.Coords.X, background.Coords.Y +
                                            (background.Texture.Height * background.Scale.Y / 2.0f) - 42);
            cardHolder.Scale = background.Scale;
            cardHolder.DrawOrder = 1000;
            cardHolder.UpdateOrder = 1000;


            norMap = new NorMapSprite(cardHolder, cardHolder);

            container = new ObjectContainer(background, DECK_SIZE);
            container.AddObject(cardHolder);

            deck = new List<Card>(DECK_SIZE);
            disposedQueue = new Queue<Card>(DECK_SIZE);
            specialDisposedPool = new List<Card>(6);

            // Builds the 52 standard cards, with suites cast from 0 to 3 and face values 0 to 12,
            // hidden and disabled until dealt; they wait in the disposed queue for GenerateCards.
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 13; ++j)
                {
                    Card card = new Card(gameScreen.GetGameBoard,
                                        (Card.CardSuite)i,
                                        j);

                    card.Visible = false;
                    card.Enabled = false;
                    card.Scale = new Vector2(0.62f);

                    card.Reset(); //Hack - 2011-05-31 Makes sure original coords are where they need to be
                    disposedQueue.Enqueue(card);
                }
            }

            // One parchment instance is reused across decks, and AddParchment resets it before
            // each use.
            parchmentCard = new ParchmentCard(gameScreen.GetGameBoard);
            parchmentCard.Reset();

            float xHack = cardHolder.Coords.X + 8;

            // Sixty slot positions run from y 170 down to y 555 in a column 8 units right of the
            // holder's centre.
            slots = Spread(new Vector2(xHack, 170), new Vector2(xHack, 555));
            springForces = new Vector2[2];

            spring = new Spring(0, 1.55f);

            // Stays paused until Deal resumes it; after 450 it calls RepositionCards.
            repositionCardsTimer = new Timer(450, RepositionCards);
            repositionCardsTimer.Pause();

            SetUpCurves();
        }

        /// <summary>
        /// Specials come back only by calling the Add methods again, and each of those checks that
        /// its card is unlocked.
        /// </summary>
        public void RemoveAllSpecialCards()
        {
            specialDisposedPool.Clear();
        }

        public void AddJester()
        {
            // A locked special is skipped silently, and the pool is left unchanged.
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Jester))
                return;

            JesterCard card = new JesterCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }

        public void AddBridge()
        {
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Bridge))
                return;

            BridgeCard card = new BridgeCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }

        public void AddImposter()
        {
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Imposter))
                return;

            ImposterCard card = new ImposterCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }

        public void AddGuardian()
        {
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Guardian))
                return;

            GuardianCard card = new GuardianCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }

        public void AddTwin()
        {
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Twin))
                return;

            TwinCard card = new TwinCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }

        /// <summary>
        /// Portals are added as a pair, and AddSpecials tries to deal them together.
        /// </summary>
        public void AddPortal()
        {
            if (!UnlockedCardManager.IsCardUnlocked(Card.CardSuite.Portal))
                return;

            PortalCard card = new PortalCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);

            //add two portals
            card = new PortalCard(gameScreen.GetGameBoard);

            card.Visible = false;
            card.Enabled = false;
            card.Scale = new Vector2(0.62f);
            specialDisposedPool.Add(card);
        }


        /// <summary>
        /// Appends to the deck list, so it expects the deck to have been emptied first, as HideDeck
        /// does, and it must follow the Add calls that fill the special pool.
        /// </summary>
        public void GenerateCards()
        {
            // Every queued standard card moves in, so all 52 are present unless some have not yet
            // come back through AddToDisposedQueue.
            while (disposedQueue.Count > 0)
            {
                Card card = disposedQueue.Dequeue();
                deck.Add(card);
            }

            AddSpecials();
            AddParchment();

            int x = 0;
            // Reshuffles the whole deck, specials and parchment included, for as long as the move
            // manager finds no playable move.
            do
            {

                Shuffle(ref deck);
                x++;
            } while (!gameScreen.GetMoveManager.DoesDeckContainPlayableMoves(deck));

            int nextDrawOrder = 100;

            int nextUpdateOrder = 100;

            // Card i goes to slot i, so the last card in the list, which Deal takes first, sits
            // lowest in the column; draw and update orders rise from 100 with the index.
            for (int i = 0; i < deck.Count; ++i)
            {
                float xHack = cardHolder.Coords.X + 8;
                deck[i].Coords = new Vector2(xHack, slots[i].Y);

                deck[i].DrawOrder = nextDrawOrder++;
                deck[i].UpdateOrder = nextUpdateOrder++;
                //original patent physics must occur
                deck[i].Reset();
               

                container.AddObject(deck[i]);
             
            }

        }

        private void AddParchment()
        {
            if (gameScreen.GetLevel == 0)
                return;

            if (StoryLineManager.IsAllParchmentsUnlocked())
                return;

            // Chance grows one point per level and is capped at 99. val is 0 to 99 and hits when
            // val <= chance, so level 5 gives 46 in 100, and level 59 or higher always adds the
            // parchment whenever this line is reached.
            int chance = 40 + gameScreen.GetLevel;

            if (chance > 99)
                chance = 99;

            int val = random.Next(0, (100));

            if (val <= chance)
            {
                parchmentCard.Reset();
                deck.Add(parchmentCard);
            }
        }

        /// <summary>
        /// Draws up to three specials at random and stops early if the pool empties. portalsTaken counts
        /// portals taken in the first two draws. The third draw is swapped so that a lone portal,
        /// or a lone partner of a portal, is avoided where the pool allows it.
        /// </summary>
        private void AddSpecials()
        {
            int portalsTaken = 0;
            for (int i = 0; i < 3; ++i)
            {
                if (specialDisposedPool.Count == 0)
                    return;

                int index = random.Next(specialDisposedPool.Count);
                Card card = specialDisposedPool[index];
                specialDisposedPool.RemoveAt(index);

                if (card.Suite == Card.CardSuite.Portal)
                {
                    // A portal drawn third with no portal before it is traded for the first
                    // non-portal in the pool; it stays if the pool holds only portals.
                    if (i == 2)
                    {
                        if (portalsTaken == 0)
                        {
                            //look for anotherr
                            for (int j = 0; j < specialDisposedPool.Count; ++j)
                            {
                                if (specialDisposedPool[j].Suite != Card.CardSuite.Portal)
                                {
                                    Card store = card;
                                    card = specialDisposedPool[j];
                                    specialDisposedPool.RemoveAt(j);
                                    specialDisposedPool.Add(store);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        portalsTaken++;
                    }
                }

                // Example: a portal taken first and a jester second leave portalsTaken at 1. If
                // the third draw is not a portal, the first remaining portal is swapped in and the
                // drawn card goes back to the end of the pool.
                if (portalsTaken == 1 && i == 2 && card.Suite != Card.CardSuite.Portal)
                {
                    for (int j = 0; j < specialDisposedPool.Count; ++j)
                    {
                        if (specialDisposedPool[j].Suite == Card.CardSuite.Portal)
                        {
                            Card store = card;
                            card = specialDisposedPool[j];
                            specialDisposedPool.RemoveAt(j);
                            specialDisposedPool.Add(store);
                            break;
                        }
                    }

                }



                deck.Add(card);
            }
        }


        public void AddToDisposedQueue(Card card)
        {
            // The parchment is not queued, because AddParchment re-adds its single instance
            // directly.
            if (card is ParchmentCard)
                return;

            // Keeps a card that is returned twice from appearing twice in the next deck.
            if (disposedQueue.Contains(card))
                return;

            if (!card.IsSpecial)
            {
                disposedQueue.Enqueue(card);
                return;
            }

            //is a special
            specialDisposedPool.Add(card);
        }

        private void SetUpCurves()
        {
            // Both fades run over 850. The end of the fade-in brings the cards into view through
            // ShowCards, and the end of the fade-out clears the deck through HideDeck.
            ColorCurve fadeIncurve = new ColorCurve();
            fadeIncurve.AddColorKey(Color.TransparentWhite, 0);
            fadeIncurve.AddColorKey(Color.White, 850);

            fadeIn = new ColorCurvePlayer(fadeIncurve);
            fadeIn.Pause();
            fadeIn.ScriptCompletedEvent += ShowCards;

            ColorCurve fadeOutCurve = new ColorCurve();
            fadeOutCurve.AddColorKey(Color.White, 0);
            fadeOutCurve.AddColorKey(Color.TransparentWhite, 850);

            fadeOut = new ColorCurvePlayer(fadeOutCurve);
            fadeOut.Pause();
            fadeOut.ScriptCompletedEvent += HideDeck;

        }

        private void TEST()
        {
            LoadLevelFile("..//..//..//LevelConfigFiles//Crash.txt");
        }

        /// <summary>
        /// Replaces the deck with cards read from a text file of tokens such as 10+h or K+s,
        /// separated by spaces or newlines. Only the first 20 tokens are read, in four groups of
        /// five, each group from its last token to its first, and cards are appended in that order.
        /// </summary>
        private void LoadLevelFile(string path)
        {
            deck.Clear();

            IO::StreamReader reader = new IO::StreamReader(path);

            string file = reader.ReadToEnd();

            string []split = file.Split(new char[]{' ' , '\n'});
           
            //20 cards + specials
            for (int i = 0 ;  i < 4; ++i)
            {
                // For i = 1 this visits tokens 9, 8, 7, 6 and 5.
                for (int j = (i + 1) * 5 - 1; j >= i * 5; --j)
                {

                    string []pair = split[j].Split(new char[] { '+' });
                    string numberStr = pair[0].Trim();
                    string suiteStr = pair[1].Trim();
                    Card.CardSuite suite = Card.CardSuite.Heart;

                    // An unmatched number keeps int.MaxValue and an unmatched suite letter keeps
                    // Heart; special cards ignore the number.
                    int number = int.MaxValue;
                    if (suiteStr == "J")
                        suite = Card.CardSuite.Jester;
                    if (suiteStr == "B")
                        suite = Card.CardSuite.Bridge;
                    if (suiteStr == "I")
                        suite = Card.CardSuite.Imposter;
                    if (suiteStr == "G")
                        suite = Card.CardSuite.Guardian;
                    if (suiteStr == "T")
                        suite = Card.CardSuite.Twin;
                    if (suiteStr == "P")
                        suite = Card.CardSuite.Portal;

                    if (suiteStr == "h")
                        suite = Card.CardSuite.Heart;
                    if (suiteStr == "s")
                        suite = Card.CardSuite.Spade;
                    if (suiteStr == "d")
                        suite = Card.CardSuite.Diamond;
                    if (suiteStr == "c")
                        suite = Card.CardSuite.Club;

                    // Number tokens are one-based, so 1 to 10 map to face values 0 to 9 and J, Q,
                    // K map to 10, 11, 12; J means jester only in the suite position.
                    if (numberStr == "K")
                        number = 12;
                    if (numberStr == "Q")
                        number = 11;
                    if (numberStr == "J")
                        number = 10;

                    for (int k = 0; k < 10; ++k)
                    {
                        if (numberStr == (k + 1).ToString())
                        {
                            number = k;
                            break;
                        }
                    }
                    
                    switch (suite)
                    {
                        case Card.CardSuite.Heart:
                        case Card.CardSuite.Spade:
                        case Card.CardSuite.Diamond:
                        case Card.CardSuite.Club:

                            Card card = new Card(gameScreen.GetGameBoard,
                                                    suite,
                                                    number);

                            card.Visible = false;
                            card.Enabled = false;
                            card.Scale = new Vector2(0.62f);
                            deck.Add(card);
                            break;
                    }

                    if (suite == Card.CardSuite.Jester)
                    {
                        JesterCard jester = new JesterCard(gameScreen.GetGameBoard);
                        deck.Add(jester);
                    }

                    if (suite == Card.CardSuite.Bridge)
                    {
                        BridgeCard bridge = new BridgeCard(gameScreen.GetGameBoard);
                        deck.Add(bridge);
                    }

                    if (suite == Card.CardSuite.Imposter)
                    {
                        ImposterCard imposter = new ImposterCard(gameScreen.GetGameBoard);
                        deck.Add(imposter);
                    }

                    if (suite == Card.CardSuite.Guardian)
                    {
                        GuardianCard guardian = new GuardianCard(gameScreen.GetGameBoard);
                        deck.Add(guardian);
                    }

                    if (suite == Card.CardSuite.Twin)
                    {
                        TwinCard twin = new TwinCard(gameScreen.GetGameBoard);
                        deck.Add(twin);
                    }

                    if (suite == Card.CardSuite.Portal)
                    {
                        PortalCard portal = new PortalCard(gameScreen.GetGameBoard);
                        deck.Add(portal);
                    }

                }
            }

            reader.Close();
        }

        /// <summary>
        /// Each pass moves a uniformly chosen remaining card to the end of shuffledList, giving a
        /// random order that is then copied back into the caller's list.
        /// </summary>
        public void Shuffle(ref List<Card> deck)
        {
            shuffledList.Clear();
            while (deck.Count > 0)
            {               
                int index = random.Next(0, deck.Count);
                shuffledList.Add(deck[index]);
                deck.RemoveAt(index);
            }

            foreach (Card card in shuffledList)
                deck.Add(card);
        }

        public void Deal(GameBoard gameBoard, Point slot)
        {
            if (deck.Count <= 0)
                return;

            Card card = deck[deck.Count - 1];

            if (card != null)
            {
                 card.ResetBouncePhysicsState();
                deck.RemoveAt(deck.Count - 1);

                // Passes DECK_SIZE minus the remaining count, so a deck of 55 that has just dealt
                // its first card passes 60 - 54 = 6.
                card.AddToBoard(gameBoard, slot, DECK_SIZE - deck.Count);
                // Face value is printed one-based.
                Console.WriteLine("Deck: Deal Called [" + card.Suite + " , " + (card.FaceValue + 1) + "]");
                Console.WriteLine("Card State: " + card.State);

                container.RemoveObject(card);
            }

            // Restarting the timer on every deal means a quick run of deals triggers only one
            // reposition, 450 after the last deal.
            repositionCardsTimer.Reset();
            repositionCardsTimer.Resume();

            sound.PlaySound("Deal Card");
        }

        private void RepositionCards()
        {
            repositionCardsTimer.Reset();
            repositionCardsTimer.Pause();
            // Walks the list from its last card, sending it to slot 59, the next card to 58 and so
            // on, each delayed 55 more than the one before; with 40 cards left, deck[0] falls to
            // slot 20 after 39 × 55 = 2145.
            int slot = slots.Length - 1;
            int i = 0;
            for (int j = deck.Count - 1; j >= 0; --j)
            {

                deck[j].FallVertically(new Vector2(deck[j].Coords.X, slots[slot].Y), i * 55);

                slot--;
                i++;
            }

        }

        public Vector2[] Spread(Vector2 start, Vector2 end)
        {
            Vector2[] slots = new Vector2[Deck.DECK_SIZE];

            MotionScript script = new MotionScript();

            script.AddKey(0, start, 0, Vector2.One);
            script.AddKey(100, end, 0, Vector2.One);

            // Sample times run i / 60 of the way from 0 to 100, so slot 0 is at start, slot 30 is
            // at time 50, and slot 59 stops just short of end.
            for (int i = 0; i < slots.Length; ++i)
                slots[i] = script.GetPan(MathHelper.Lerp(0, 100, i / 60.0f));

            return slots;
        }

        public bool IsEmpty()
        {
            if (deck.Count == 0)
                return true;

            return false;
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;

            // Pausing the fade-out first stops a Hide that is still running from overriding the
            // fade-in colour in Update.
            fadeOut.Pause();
            fadeIn.Reset();
            fadeIn.Play();

            desiredPos = inPos;

            // The holder and its normal-map sprite are registered here; HideDeck removes the
            // holder and Hide removes the normal-map sprite.
            cardHolder.AddToLevel(0, 0);

            NorMap2D nor = World.PostProcessEffects.GetEffect<NorMap2D>();
            nor.AddSprite(norMap);
        }

        public void ShowCards()
        {
            sound.PlaySound("ShuffleCards");

            // Each card's Show gets i × 10, staggering the cards by their index.
            for(int i = 0; i < deck.Count; ++i)
                deck[i].Show(i * 10);
        }

        public void Hide()
        {

            fadeIn.Pause();
            fadeOut.Reset();
            fadeOut.Play();

            desiredPos = outPos;

            // Turns off physics on the cards still in the deck before the fade-out finishes and
            // HideDeck recycles them.
            foreach (Card card in deck)
                card.UsePhysics = false;

            NorMap2D nor = World.PostProcessEffects.GetEffect<NorMap2D>();
            nor.RemoveSprite(norMap);
        }

        private void HideDeck()
        {
            Visible = false;
            Enabled = false;

            // Recycling and clearing here leaves the deck empty for the next GenerateCards.
            foreach (Card card in deck)
                card.Recycle();

            deck.Clear();
            cardHolder.RemoveFromWorld();
        }
        public override void Update(GameTime gameTime)
        {
            // Stays idle from construction until Show enables it, and again after HideDeck.
            if (!Enabled)
                return;

            fadeIn.Update(gameTime);
            fadeOut.Update(gameTime);

            spring.CalculateForce(background.Coords, desiredPos, ref springForces);

            // The spring's first force vector is divided by the frame's elapsed milliseconds and
            // added to the position, pulling the background toward desiredPos.
            background.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            if (!fadeIn.IsPaused)
            {
                background.Color = fadeIn.GetColor();
                cardHolder.Color = background.Color;
            }

            // The fade-out is applied second, so if both players were running, its colour would
            // win.
            if (!fadeOut.IsPaused)
            {
                background.Color = fadeOut.GetColor();
                cardHolder.Color = background.Color;
            }

            int i;
            for (i = 0; i < deck.Count; ++i)
                deck[i].Update(gameTime);

            background.Update(gameTime);
            container.Update(gameTime);
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // Draws the background first, then the cards in list order, so later cards in the list
            // are drawn after earlier ones.
            background.Draw(gameTime);

            for (int i = 0; i < deck.Count; ++i)
                deck[i].Draw(gameTime);


            base.Draw(gameTime);
        }
    }
}
