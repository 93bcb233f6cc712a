/*
 * Holds five fixed quotations and hands them out as pre-built QuoteText objects. The constructor
 * fills the static string array first and then builds one QuoteText per string. RequestQuote picks
 * one of them at random.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;

namespace CardGame
{
    public class Quotes
    {
        /// <summary>
        /// Static and shared, so every instance and RequestQuote draw from one random sequence.
        /// </summary>
        private static Random random = new Random();
        private static String[] stringQuotes;
        private static QuoteText[] textQuotes;

        public Quotes(Game game)
        {
            InitStringQuotes(game);
            InitTextQuotes(game);
        }


        public static QuoteText RequestQuote()
        {
            // Next(5) yields 0 to 4, matching the five entries. textQuotes is only filled by the
            // constructor, so a Quotes instance must exist before this is called.
            QuoteText text = textQuotes[random.Next(5)];
            // The same object is returned whenever that index is picked, so it is reset rather
            // than copied.
            text.Reset();
            return text;
        }

        private void InitTextQuotes(Game game)
        {
            Vector2 backboardMiddle = WorldProperties.DesiredResolution / 2;
            SpriteFont UIFont = GameFonts.GetFont("PrimerPrint_Small");
            // Relies on InitStringQuotes having run first, which the constructor ensures.
            textQuotes = new QuoteText[stringQuotes.Length];
            for (int i = 0; i < textQuotes.Length; i++)
            {
                Vector2 stringMiddle = UIFont.MeasureString(stringQuotes[i]) / 2;
                textQuotes[i] = new QuoteText(stringQuotes[i], 25);
            }
        }

        private void InitStringQuotes(Game game)
        {
            stringQuotes = new String[5];
            stringQuotes[0] = "\"A deck of cards is built like the purest of hierarchies, \n with every card a master to those below it, \n a lackey to those above it.\" \n-Ely Culbertson";

            stringQuotes[1] = "\"Cards are war, in disguise of a sport.\" \n-Charles Lamb";

            stringQuotes[2] = "\"Life is  like a game of cards. \n The hand you are dealt is determinism; \n the way you play it is free will.\" \n-Jawaharlal Nehru";

            stringQuotes[3] = "\"The bizarre world of cards is a world of pure power politics \n where rewards and punishments are meted out immediately.\" \n-Ely Culbertson";

            stringQuotes[4] = "\"I escape my life within a game of cards - \n for I find bound to this inscrutable deck a \n vicarious magic that allows us all to play the monarch, \n laugh as the Joker, and weep with the beggars. \n-Franklin D. Lewis";
        }
    }
}
