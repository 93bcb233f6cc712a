using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Shows the summon notification while all four elements are in perfect harmony, and starts
    /// the summon when player one presses Back meanwhile. The summon spends the perfect harmony,
    /// holds the board for its whole length and runs in world level 1; IsSummoning stays true
    /// from the press until the summon reports that it has finished. Then its two flames come
    /// back as the holy explosion over the board, and the summon is counted in the stats.
    /// </summary>
    public class DidgerySummonPreparer : PBComponent
    {
        /// <summary>Time between the press and the summon, for the notification to shrink away.</summary>
        private const float SUMMON_DELAY = 1000;

        private ElementManager elementManager;
        private InputManager input;

        private DidgerySummonNotification notification;
        /// <summary>Built on the first summon; the explosion manager it needs does not exist yet
        /// when the element manager creates this preparer.</summary>
        private DidgerySummon didgerySummon;

        private Timer summonTimer;

        private bool isSummoning;

        public bool IsSummoning
        {
            get { return isSummoning; }
        }

        public DidgerySummonPreparer(ElementManager elementManager)
        {
            this.elementManager = elementManager;
            input = InputManager.GetInputManager();

            notification = new DidgerySummonNotification(elementManager.GameScreen);

            summonTimer = new Timer(SUMMON_DELAY, StartSummon, 1);
            summonTimer.Pause();
            summonTimer.RemoveFromWorld();
        }

        public void ShowNotification()
        {
            notification.Show();
        }

        public void HideNotification()
        {
            if (notification.IsInWorld)
                notification.Hide();
        }

        public void Reset()
        {
            HideNotification();
        }

        public override void Update(GameTime gameTime)
        {
            if (isSummoning || !Game.IsActive)
                return;

            if (elementManager.IsBound(ElementManager.Bindings.BindDidgerySummon) ||
                elementManager.GameScreen.GetGameState != GameScreen.GameState.Playing)
                return;

            if (elementManager.CanSummonDidgery() && input.ButtonClicked(Buttons.Back, PlayerIndex.One))
            {
                Summon();
            }
        }

        private void Summon()
        {
            isSummoning = true;

            elementManager.GameScreen.RequestHold();
            HideNotification();
            elementManager.KillAllPerfectHarmony();

            summonTimer.Reset();
            summonTimer.Resume();
            summonTimer.AddToLevel(0, 0);
        }

        private void StartSummon()
        {
            summonTimer.RemoveFromWorld();

            if (didgerySummon == null)
                didgerySummon = new DidgerySummon(elementManager.GameScreen);

            // The summon's cues run in level 1; its last cue switches the world back to level 0.
            World.GetWorld.CurrentLevel = 1;
            didgerySummon.Show(SummonFinished);
            didgerySummon.AddToLevel(1, 0);
        }

        private void SummonFinished()
        {
            didgerySummon.RemoveFromWorld();
            elementManager.GameScreen.ReleaseHold();
            elementManager.GameScreen.GetExplosionManager.ReleaseHolyFlamesAsExplosions();
            StatsManager.IncrementDidgerySummonCount();
            isSummoning = false;
        }
    }
}
