// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.Input. Device state is whatever a test or example last set.
using System;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 0x1, DPadDown = 0x2, DPadLeft = 0x4, DPadRight = 0x8,
        Start = 0x10, Back = 0x20,
        A = 0x1000, B = 0x2000, X = 0x4000, Y = 0x8000,
        LeftThumbstickLeft = 0x200000, LeftThumbstickUp = 0x10000000, LeftThumbstickDown = 0x20000000, LeftThumbstickRight = 0x40000000
    }

    public enum Keys { Enter = 13, Space = 32, A = 65, D = 68, M = 77, S = 83, W = 87 }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        internal Buttons buttons;

        public GamePadButtons(Buttons buttons) { this.buttons = buttons; }
    }

    public struct GamePadDPad
    {
        internal Buttons buttons;

        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
        {
            buttons = (upValue == ButtonState.Pressed ? Buttons.DPadUp : 0) | (downValue == ButtonState.Pressed ? Buttons.DPadDown : 0)
                | (leftValue == ButtonState.Pressed ? Buttons.DPadLeft : 0) | (rightValue == ButtonState.Pressed ? Buttons.DPadRight : 0);
        }
    }

    public struct GamePadThumbSticks
    {
        internal Vector2 left, right;

        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick) { left = leftThumbstick; right = rightThumbstick; }
    }

    public struct GamePadTriggers
    {
        internal float left, right;

        public GamePadTriggers(float leftTrigger, float rightTrigger) { left = leftTrigger; right = rightTrigger; }
    }

    public struct GamePadState
    {
        private const float StickThreshold = 0.5f;
        private Buttons down;

        /// <summary>
        /// Only the left stick, the buttons and the D-pad are kept, folded into one flag set. The
        /// right stick and the triggers are dropped, so unlike XNA this state has no ThumbSticks,
        /// Triggers or Buttons properties.
        /// </summary>
        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
        {
            Vector2 stick = thumbSticks.left;
            down = buttons.buttons | dPad.buttons
                | (stick.Y > StickThreshold ? Buttons.LeftThumbstickUp : 0) | (stick.Y < -StickThreshold ? Buttons.LeftThumbstickDown : 0)
                | (stick.X < -StickThreshold ? Buttons.LeftThumbstickLeft : 0) | (stick.X > StickThreshold ? Buttons.LeftThumbstickRight : 0);
            IsConnected = true;
        }

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
            : this(new GamePadThumbSticks(leftThumbStick, rightThumbStick), new GamePadTriggers(leftTrigger, rightTrigger),
                   new GamePadButtons(Combine(buttons)), new GamePadDPad())
        {
        }

        public bool IsConnected { get; private set; }

        public bool IsButtonDown(Buttons button) { return (down & button) == button; }

        private static Buttons Combine(Buttons[] buttons)
        {
            Buttons all = 0;
            if (buttons != null) foreach (Buttons b in buttons) all |= b;
            return all;
        }
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys == null ? new Keys[0] : (Keys[])keys.Clone(); }

        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
    }

    public static class GamePad
    {
        /// <summary>
        /// A pad that was never set gets this state, which reads as connected with nothing pressed.
        /// XNA reports a pad with no controller attached as not connected.
        /// </summary>
        private static readonly GamePadState Idle = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
        private static readonly GamePadState?[] states = new GamePadState?[4];

        public static GamePadState GetState(PlayerIndex playerIndex) { return states[(int)playerIndex] ?? Idle; }

        // Stand-in only: sets what GetState returns for the pad; default(GamePadState) reads as unplugged.
        public static void SetState(PlayerIndex playerIndex, GamePadState state) { states[(int)playerIndex] = state; }
    }

    public static class Keyboard
    {
        private static KeyboardState state = new KeyboardState();

        public static KeyboardState GetState() { return state; }

        // Stand-in only: sets what GetState returns.
        public static void SetState(KeyboardState state) { Keyboard.state = state; }
    }
}
