/*
 * Starts a game from the main menu. A click fades out the menu music, hides the menu and shows a
 * quote over its own music. When the quote's callback fires, the game screen is placed and
 * started.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;

using CardGame;

namespace CardGame
{
    public class PlayButton : MainMenuButton
    {
        GameScreen gameScreen;

        QuoteDisplayer quote;

        Game game;

        SoundManager sound;

        Timer fadeOutQuoteMusic;

        public PlayButton( Vector2 coords )
            : base( "Play Game", "Diamond", coords, Color.Red )
        {
            // Clicked plays PlayClicked instead of the default sound.
            playDefaultClickedSound = false;

            game = Game;

            sound = SoundManager.GetSoundManager();

            // Clicked replaces the 5500 ms limit with half the quote's display time.
            fadeOutQuoteMusic = new Timer( 5500, new Timer.Action( FadeOutQuoteMusic ) );
            fadeOutQuoteMusic.Pause();

            quote = new QuoteDisplayer();
            game.Services.AddService( typeof( QuoteDisplayer ), quote );
        }

        public override void Clicked()
        {
            StatusMessageManager.HideAll();

            sound.FadeVariable( "Heaven", 0, 1500, "Volume" );
            sound.FadeVariable( "DidgeryChant", 0, 1500, "Volume" );

            float quoteDisplayTime = quote.Show( SetGameVisible );
            // For a 9000 ms quote, the fade starts at 4500 ms and takes 4500 ms, so it ends as the
            // quote does.
            fadeOutQuoteMusic.TimeLimit = quoteDisplayTime / 2f;
            fadeOutQuoteMusic.Resume();

            MenuManager.Hide();
            sound.PlaySound( "PlayClicked" );

            // The cue starts silent whenever one is returned, then fades up to 100 over 1500 ms.
            Cue quoteMusic = sound.PlaySound( "QuoteMusic" );
            if ( quoteMusic != null )
                quoteMusic.SetVariable( "Volume", 0 );

            sound.FadeVariable( "QuoteMusic", 100, 1500, "Volume" );

            StorageManager.ForceHideStorageMessages = true;

            base.Clicked();
        }

        void FadeOutQuoteMusic()
        {
            sound.FadeVariable( "QuoteMusic", 0, 4500, "Volume" );

            // Pausing again makes the fade run once per click.
            fadeOutQuoteMusic.Reset();
            fadeOutQuoteMusic.Pause();
        }

        void SetGameVisible()
        {
            gameScreen = (GameScreen)game.Services.GetService( typeof( GameScreen ) );

            gameScreen.AddToLevel( 0, 0 );

            gameScreen.Play();
        }
    }
}
