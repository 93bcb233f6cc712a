// Stand-in for the game's engine (PixelBurst_Core), headless: the input manager reads the XNA stand-in's pad and keyboard state once per world update.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PixelBurst_Core
{
    /// <summary>Names actions ("Select", "Up"...) and the buttons and keys that perform them.</summary>
    public class ButtonMapProfile
    {
        internal readonly Dictionary<string, List<Buttons>> buttons = new Dictionary<string, List<Buttons>>();
        internal readonly Dictionary<string, List<Keys>> keys = new Dictionary<string, List<Keys>>();

        public string Name { get; private set; }

        public ButtonMapProfile(string name) { Name = name; }

        public void LoadDefaultLayout()
        {
            Alias("Up", Buttons.DPadUp); Alias("Up", Buttons.LeftThumbstickUp); Alias("Up", Keys.W);
            Alias("Down", Buttons.DPadDown); Alias("Down", Buttons.LeftThumbstickDown); Alias("Down", Keys.S);
            Alias("Left", Buttons.DPadLeft); Alias("Left", Buttons.LeftThumbstickLeft); Alias("Left", Keys.A);
            Alias("Right", Buttons.DPadRight); Alias("Right", Buttons.LeftThumbstickRight); Alias("Right", Keys.D);
            Alias("Select", Buttons.A);
            Alias("Back", Buttons.B);
        }

        public void Alias(string action, Buttons button) { Add(buttons, action, button); }
        public void Alias(string action, Keys key) { Add(keys, action, key); }

        static void Add<T>(Dictionary<string, List<T>> map, string action, T item)
        {
            List<T> list;
            if (!map.TryGetValue(action, out list)) map[action] = list = new List<T>();
            if (!list.Contains(item)) list.Add(item);
        }
    }

    /// <summary>
    /// Button queries take a logical player. With UsePlayerIndexMappings off, player One answers for any pad and the
    /// pad that clicks is remembered as its mapping; with it on, only the mapped pad answers. Keys count for player One.
    /// </summary>
    public class InputManager
    {
        public delegate void ControllerUnplugged(ControllerUnpluggedEventArgs e);
        public event ControllerUnplugged ControllerUnpluggedEvent;

        static InputManager instance;
        static readonly Buttons[] allButtons = (Buttons[])Enum.GetValues(typeof(Buttons));
        static readonly Keys[] allKeys = (Keys[])Enum.GetValues(typeof(Keys));

        readonly GamePadState[] pads = new GamePadState[4], oldPads = new GamePadState[4];
        readonly Dictionary<Buttons, float>[] held = new Dictionary<Buttons, float>[4];
        KeyboardState keyboard, oldKeyboard;
        readonly PlayerIndex[] mappings = new PlayerIndex[4];
        readonly ButtonMapProfile[] profiles = new ButtonMapProfile[4];
        readonly ButtonMapProfile defaultProfile = new ButtonMapProfile("Default");

        public bool UsePlayerIndexMappings { get; set; }

        InputManager()
        {
            defaultProfile.LoadDefaultLayout();
            for (int i = 0; i < 4; i++)
            {
                held[i] = new Dictionary<Buttons, float>();
                pads[i] = oldPads[i] = GamePad.GetState((PlayerIndex)i);
            }
            keyboard = oldKeyboard = Keyboard.GetState();
            ClearIndexMappings();
        }

        public static InputManager GetInputManager()
        {
            if (instance == null) instance = new InputManager();
            return instance;
        }

        internal static void Poll(GameTime gameTime)
        {
            if (instance != null) instance.Read((float)gameTime.ElapsedGameTime.TotalMilliseconds);
        }

        void Read(float ms)
        {
            oldKeyboard = keyboard;
            keyboard = Keyboard.GetState();
            for (int i = 0; i < 4; i++)
            {
                oldPads[i] = pads[i];
                pads[i] = GamePad.GetState((PlayerIndex)i);
                foreach (Buttons b in allButtons)
                {
                    if (pads[i].IsButtonDown(b))
                        held[i][b] = oldPads[i].IsButtonDown(b) && held[i].ContainsKey(b) ? held[i][b] + ms : 0f;
                    else
                        held[i].Remove(b);
                }
                if (oldPads[i].IsConnected && !pads[i].IsConnected && ControllerUnpluggedEvent != null)
                    ControllerUnpluggedEvent(new ControllerUnpluggedEventArgs((PlayerIndex)i));
            }
        }

        IEnumerable<int> Pads(PlayerIndex player)
        {
            if (UsePlayerIndexMappings)
                yield return (int)mappings[(int)player];
            else if (player == PlayerIndex.One)
                for (int i = 0; i < 4; i++) yield return i;
            else
                yield return (int)player;
        }

        bool Clicked(int pad, Buttons button)
        {
            return pads[pad].IsButtonDown(button) && !oldPads[pad].IsButtonDown(button);
        }

        /// <summary>True only on the frame the button goes down.</summary>
        public bool ButtonClicked(Buttons button, PlayerIndex player)
        {
            foreach (int pad in Pads(player))
            {
                if (Clicked(pad, button))
                {
                    if (!UsePlayerIndexMappings) mappings[(int)player] = (PlayerIndex)pad;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The pad on which the button went down this frame, or null.</summary>
        public PlayerIndex? ButtonClicked(Buttons button)
        {
            for (int i = 0; i < 4; i++)
                if (Clicked(i, button)) return (PlayerIndex)i;
            return null;
        }

        /// <summary>How long (ms) the button has been held; 0 when up or just pressed.</summary>
        public float ButtonHeldDuration(Buttons button, PlayerIndex player)
        {
            float longest = 0;
            float ms;
            foreach (int pad in Pads(player))
                if (held[pad].TryGetValue(button, out ms)) longest = Math.Max(longest, ms);
            return longest;
        }

        public float ButtonHeldDuration(Buttons button)
        {
            float longest = 0;
            float ms;
            for (int i = 0; i < 4; i++)
                if (held[i].TryGetValue(button, out ms)) longest = Math.Max(longest, ms);
            return longest;
        }

        public bool KeyClicked(Keys key) { return keyboard.IsKeyDown(key) && !oldKeyboard.IsKeyDown(key); }

        public bool IsAnyButtonClicked()
        {
            for (int i = 0; i < 4; i++)
                foreach (Buttons b in allButtons)
                    if (Clicked(i, b)) return true;
            foreach (Keys k in allKeys)
                if (KeyClicked(k)) return true;
            return false;
        }

        /// <summary>True on the frame any button or key aliased to the action in the player's profile goes down.</summary>
        internal bool ActionClicked(string action, PlayerIndex player)
        {
            ButtonMapProfile profile = profiles[(int)player] ?? defaultProfile;
            List<Buttons> buttons;
            if (profile.buttons.TryGetValue(action, out buttons))
                foreach (Buttons b in buttons)
                    if (ButtonClicked(b, player)) return true;
            List<Keys> keys;
            if (player == PlayerIndex.One && profile.keys.TryGetValue(action, out keys))
                foreach (Keys k in keys)
                    if (KeyClicked(k)) return true;
            return false;
        }

        public bool IsConnected(PlayerIndex player) { return GamePad.GetState(RetrievePlayerIndexMapping(player)).IsConnected; }

        public Vector2 MouseLocation() { return Vector2.Zero; }

        public void SetVibration(PlayerIndex player, float intensity) { }
        public void SetVibration(PlayerIndex player, float leftMotor, float rightMotor, float durationMs) { }
        public void SetVibration(PlayerIndex player, PBCurvePlayer curve) { }

        public PlayerIndex RetrievePlayerIndexMapping(PlayerIndex player) { return mappings[(int)player]; }

        public void ClearIndexMappings()
        {
            for (int i = 0; i < 4; i++) mappings[i] = (PlayerIndex)i;
        }

        public void SetControllerConfiguration(ButtonMapProfile profile, PlayerIndex player) { profiles[(int)player] = profile; }
    }
}
