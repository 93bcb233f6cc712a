/*
 * Declares the board's 4 by 5 size and builds its fades. The whole board fades in or out over 500
 * ms through paused players. The fade-out ends in HideGameBoard, while the fade-in just leaves the
 * world. The two slot curves are kept as bare curves, not players.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
	public partial class GameBoard
	{
        /// <summary>
        /// The board is BOARD_ROWS by BOARD_COLUMNS cards, indexed [row][column].
        /// </summary>
        public const int BOARD_ROWS = 4;
        /// <summary>
        /// 4 rows by 5 columns gives 20 cards.
        /// </summary>
        public const int BOARD_COLUMNS = 5;

        /// <summary>
        /// Builds the board fades and the slot curves.
        /// </summary>
        private void SetUpColorCurves()
        {
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 500);
            boardFadeInPlayer = new ColorCurvePlayer(cc);
            boardFadeInPlayer.EvaluateAction = OnBoardFadeInColorChanged;
            boardFadeInPlayer.ScriptCompletedEvent += () => { boardFadeInPlayer.RemoveFromWorld(); };
            boardFadeInPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 500);
            boardFadeOutPlayer = new ColorCurvePlayer(cc);
            boardFadeOutPlayer.EvaluateAction = OnBoardFadeOutColorChanged;
            boardFadeOutPlayer.ScriptCompletedEvent += HideGameBoard;
            boardFadeOutPlayer.Pause();

            // An active slot pulses for as long as it is shown.
            slotCurve = new ColorCurve();
            // Alpha 60 of 255, about 24%, is the dim end of the 1200 ms pulse; the full-white peak
            // sits at 600.
            slotCurve.AddColorKey(new Color(Color.White, (byte)60), 0);
            slotCurve.AddColorKey(Color.White, 600);
            slotCurve.AddColorKey(new Color(Color.White, (byte)60), 1200);
            // Cycle repeats the keys past 1200, and since the first and last keys match, the pulse
            // loops without a jump.
            slotCurve.PostLoopType = CurveLoopType.Cycle;

            // A one-shot 350 ms fade up from transparent, with no post-loop setting.
            slotFadeInCurve = new ColorCurve();
            slotFadeInCurve.AddColorKey(Color.TransparentWhite, 0);
            slotFadeInCurve.AddColorKey(Color.White, 350);
        }
	}
}
