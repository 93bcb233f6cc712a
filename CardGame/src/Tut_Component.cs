/*
 * Provides a shared show and hide lifecycle for tutorial pieces that hold a TutorialManager2. Show
 * turns a piece on, Hide begins its exit, and HideCompleted switches it off once that exit is
 * done. Elements shows four suit symbols in a row. On Hide it hides them and arms a one-shot 4500
 * ms timer that calls HideCompleted.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class Tut_Component : PBComponent
    {
        protected TutorialManager2 tutorialManager;

        /// <summary>
        /// This is false at construction, and only the class or its subclasses can change it.
        /// </summary>
        public bool IsLockRequested { get; protected set; }

        public Tut_Component(TutorialManager2 tutManager)
        {
            tutorialManager = tutManager;
            IsLockRequested = false;
        }

        public virtual void Show()
        {
            Visible = true;
            Enabled = true;
        }

        /// <summary>
        /// The base Hide leaves the component visible and enabled. A subclass starts its exit here
        /// and later calls HideCompleted.
        /// </summary>
        public virtual void Hide()
        {
         
        }

        public virtual void HideCompleted()
        {
            Visible = false;
            Enabled = false;
        }
    }

    class Elements : Tut_Component
    {
        TutorialSymbol heart;
        TutorialSymbol spade;
        TutorialSymbol diamond;
        TutorialSymbol club;

        Timer hideCompletedTimer;

        public Elements(TutorialManager2 tutManager)
            : base(tutManager)
        {
            // The symbols sit at 20, 40, 60 and 80 percent across and 35 percent down. The two
            // middle ones pass 850 and the outer two pass 0.
            heart = new TutorialSymbol(TutorialSymbol.SymbolType.Heart, PixelBurst_Core.World.WorldProperties.GetPixelCoord(0.2f, 0.35f), 0f);
            spade = new TutorialSymbol(TutorialSymbol.SymbolType.Spade, PixelBurst_Core.World.WorldProperties.GetPixelCoord(0.4f, 0.35f), 850f);
            diamond = new TutorialSymbol(TutorialSymbol.SymbolType.Diamond, PixelBurst_Core.World.WorldProperties.GetPixelCoord(0.6f, 0.35f), 850f);
            club = new TutorialSymbol(TutorialSymbol.SymbolType.Club, PixelBurst_Core.World.WorldProperties.GetPixelCoord(0.8f, 0.35f), 0f);

            // The timer is removed right after it is created, so it only runs once Hide adds it to
            // the level.
            hideCompletedTimer = new Timer(4500f, new Timer.Action(HideCompleted), 1);
            hideCompletedTimer.RemoveFromWorld();
        }

        public override void Show()
        {
            heart.Show();
            spade.Show();
            diamond.Show();
            club.Show();

            base.Show();
        }

        public override void Hide()
        {
            // It is Reset before Resume so that every Hide waits the full 4500 ms.
            hideCompletedTimer.Reset();
            hideCompletedTimer.Resume();
            hideCompletedTimer.AddToLevel();

            heart.Hide();
            spade.Hide();
            diamond.Hide();
            club.Hide();

            base.Hide();
        }

        public override void HideCompleted()
        {
            // The timer is removed first so it does not stay in the level after firing.
            hideCompletedTimer.RemoveFromWorld();
            base.HideCompleted();
        }

        public override void Update(GameTime gameTime)
        {
            heart.Update(gameTime);
            spade.Update(gameTime);
            diamond.Update(gameTime);
            club.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Particles go first and god rays follow in an additive batch, both inside Set3D. The
        /// symbols are drawn after Unset3D so they sit on top of both.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Set3D();

            heart.DrawParticles(gameTime);
            spade.DrawParticles(gameTime);
            diamond.DrawParticles(gameTime);
            club.DrawParticles(gameTime);

            spriteBatch.Begin(SpriteBlendMode.Additive);
            heart.DrawGodRays(gameTime);
            spade.DrawGodRays(gameTime);
            diamond.DrawGodRays(gameTime);
            club.DrawGodRays(gameTime);
            spriteBatch.End();
            
            Unset3D();

            heart.DrawSymbol(gameTime);
            spade.DrawSymbol(gameTime);
            diamond.DrawSymbol(gameTime);
            club.DrawSymbol(gameTime);

            base.Draw(gameTime);
        }
    }
}
