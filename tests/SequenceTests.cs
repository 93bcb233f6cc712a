/*
 * Follows two timed sequences to their ends: the startup logo giving way to the start screen, and
 * the credits' blur overlay fading out after Back while exactly one menu title stays visible. In
 * reads a PBComponent field by reflection and reports whether that component is still in the
 * world.
 */
using System.Collections.Generic;
using System.Linq;
using CardGame;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using Xunit;

// The timed sequences of the game's screens and overlays run to the handler that ends them.
public class SequenceTests
{
    static bool In(object owner, string name) { return ((PBComponent)Driver.Field(owner, name)).IsInWorld; }

    [Fact]
    public void TheLogoExpiresByItselfAfterTheLoadsEndAndFiveAndAHalfSecondsAndShowsTheStartScreen()
    {
        GameHarness.Run(d =>
        {
            d.WaitForLoad();
            // Counts frames from the end of loading until the start screen joins the world; 400 to
            // 420 frames pass the test, and Bloom must be hidden by then.
            int frames = 0;
            d.TickUntil(() => { frames++; return ((StartScreen)Driver.Field(d.Game, "startScreen")).IsInWorld; }, 600);
            Assert.InRange(frames, 400, 420);
            Assert.False(World.PostProcessEffects.GetEffect<Bloom>().Visible);
            var start = (StartScreen)Driver.Field(d.Game, "startScreen");
            d.TickUntil(() => (bool)Driver.Field(start, "isInputReady"), 600);
            d.Press(Buttons.Start);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
        });
    }

    [Fact]
    public void TheCreditsOverlayFadesOutAndLeavesTheWorldAndTheMenuTitlesSwitch()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            d.Tick(60);
            var titles = (Dictionary<string, MainMenuFontEffect2>)Driver.Field(Driver.Field(typeof(MenuManager), "nameDisplayer"), "menuNames");
            // Exactly one menu title is visible, and it is the displayer's currentMenuEffect.
            Assert.Single(titles.Values, t => t.Visible);
            Assert.Same(Driver.Field(Driver.Field(typeof(MenuManager), "nameDisplayer"), "currentMenuEffect"), titles.Values.Single(t => t.Visible));
            var items = (List<MainMenuButton>)Driver.Field(d.CurrentMenu, "buttons");
            while (!items.OfType<CreditsButton>().Single().IsSelected) d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.TickUntil(() => d.CurrentMenu is CreditsScreen);
            var overlay = (DesatDarkenAndBlur)Driver.Field(d.CurrentMenu, "desatBlur");
            var blur = (GaussianBlur)Driver.Field(overlay, "blur");
            var colour = (ColorAdjust)d.Game.Services.GetService(typeof(ColorAdjust));
            d.Tick(60);
            Assert.True(overlay.IsInWorld);
            // While the credits show, the world's registered GaussianBlur is the overlay's own
            // blur.
            Assert.Same(blur, World.PostProcessEffects.GetEffect<GaussianBlur>());
            d.Press(Buttons.Back);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            // After Back, the overlay's weakenBlurPlayer must finish and the overlay must leave
            // the world within 120 frames. This leaves no blur effect, saturation back at 1 and
            // blur intensity at 0.
            d.TickUntil(() => !In(overlay, "weakenBlurPlayer") && !overlay.IsInWorld, 120);
            Assert.Null(World.PostProcessEffects.GetEffect<GaussianBlur>());
            Assert.Equal(1f, colour.SaturationIntensity, 3);
            Assert.Equal(0f, blur.BlurIntensity, 3);
            Assert.Single(titles.Values, t => t.Visible);
        });
    }
}
