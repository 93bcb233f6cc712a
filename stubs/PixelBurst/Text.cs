// Stand-in for the game's engine (PixelBurst_Core), headless: text layout (measured with the font), text effects, fonts, the 2-D camera and the log switch. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    public class Text : PBComponent
    {
        public enum AlignmentType { None, TopLeft, Left, Middle, Right, BottomRight, BeginningAndEnd }

        string text = "";
        StringBuilder builder;
        Rectangle? alignRect;
        AlignmentType alignment = AlignmentType.None;

        public SpriteFont Font { get; set; }
        public Color Color { get; set; } = Color.White;
        public Vector2 Origin { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;
        public float Rotation { get; set; }
        public bool AutoCenterOrigin { get; set; }
        public SpriteBlendMode BlendMode { get; set; } = SpriteBlendMode.AlphaBlend;
        public List<string> WrappedStrings { get; private set; } = new List<string>();

        public string TextString
        {
            get { return builder != null ? builder.ToString() : text; }
            set
            {
                text = value ?? "";
                builder = null;
            }
        }

        public Text() { }
        public Text(string text, SpriteFont font, Vector2 coords) : this(text, font, coords, Vector2.One) { }
        public Text(string text, SpriteFont font, Vector2 coords, Vector2 scale) : this(text, font, coords, scale, 0f, Color.White) { }

        public Text(string text, SpriteFont font, Vector2 coords, Vector2 scale, float rotation, Color color)
        {
            TextString = text;
            Font = font;
            Coords = coords;
            Scale = scale;
            Rotation = rotation;
            Color = color;
        }

        /// <summary>The text is read from the builder from now on.</summary>
        public void SetStringBuilder(StringBuilder sb) { builder = sb; }

        Vector2 Size()
        {
            if (Font == null) return Vector2.Zero;
            if (WrappedStrings.Count == 0) return Font.MeasureString(TextString) * Scale;
            float width = 0;
            foreach (string line in WrappedStrings) width = Math.Max(width, Font.MeasureString(line).X);
            return new Vector2(width, WrappedStrings.Count * Font.MeasureString(" ").Y) * Scale;
        }

        public void CenterOrigin()
        {
            Origin = Font == null ? Vector2.Zero : Font.MeasureString(TextString) / 2f;
        }

        /// <summary>Places the text inside the rectangle; WrapWithin keeps the alignment.</summary>
        public void AlignTo(Rectangle rect, AlignmentType type)
        {
            alignRect = rect;
            alignment = type;
            Vector2 size = Size();
            float left = rect.X, top = rect.Y;
            float midX = rect.X + (rect.Width - size.X) / 2f, midY = rect.Y + (rect.Height - size.Y) / 2f;
            float right = rect.X + rect.Width - size.X, bottom = rect.Y + rect.Height - size.Y;
            Vector2 topLeft;
            switch (type)
            {
                case AlignmentType.TopLeft:
                case AlignmentType.BeginningAndEnd: topLeft = new Vector2(left, top); break;
                case AlignmentType.Left: topLeft = new Vector2(left, midY); break;
                case AlignmentType.Middle: topLeft = new Vector2(midX, midY); break;
                case AlignmentType.Right: topLeft = new Vector2(right, midY); break;
                case AlignmentType.BottomRight: topLeft = new Vector2(right, bottom); break;
                default: return;
            }
            Coords = topLeft + Origin * Scale;
        }

        /// <summary>Breaks the text into WrappedStrings, each no wider than the rectangle.</summary>
        public void WrapWithin(Rectangle rect)
        {
            WrappedStrings = new List<string>();
            if (Font == null) return;
            float max = rect.Width / Math.Max(Scale.X, 0.0001f);
            foreach (string paragraph in TextString.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string tryLine = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Font.MeasureString(tryLine).X > max)
                    {
                        WrappedStrings.Add(line);
                        line = word;
                    }
                    else
                        line = tryLine;
                }
                WrappedStrings.Add(line);
            }
            if (alignRect.HasValue) AlignTo(alignRect.Value, alignment);
        }

        public override void Update(GameTime gameTime)
        {
            if (AutoCenterOrigin) CenterOrigin();
        }
    }

    /// <summary>
    /// Animates a text in, idles it, and out. Show starts the fade-in (units appear charDelay ms apart after delay),
    /// Hide starts the fade-out; once it ends the effect is no longer Visible. Updated by its owner.
    /// </summary>
    public class TextEffect : PBComponent
    {
        public enum SplitType { None, All, Char, ByCharacter, OneChar, Letters, FontMeasure, JustWord }
        public delegate void CharacterMethod(ref Color color, ref Vector2 position);

        enum Phase { None, In, Idle, Out }

        readonly ColorCurve fadeIn, fadeOut, idle;
        readonly MotionScript inScript, outScript, idleScript;
        readonly float delay;
        float charDelay, outDelay, fadeInSpeed = 1f, time;
        int units;
        Phase phase;

        public Text Text { get; private set; }
        public CharacterMethod CharMethod { get; set; }
        public Color Color { get; private set; }

        public TextEffect(Text text, ColorCurve fadeIn, ColorCurve fadeOut, ColorCurve idle,
            MotionScript inScript, MotionScript outScript, MotionScript idleScript,
            SplitType split, float delay, float charDelay, float outDelay)
        {
            this.fadeIn = fadeIn;
            this.fadeOut = fadeOut;
            this.idle = idle;
            this.inScript = inScript;
            this.outScript = outScript;
            this.idleScript = idleScript;
            this.delay = delay;
            this.outDelay = outDelay;
            RegisterText(text, split, 0, charDelay);
            Color = fadeIn.GetColor(0);
        }

        public void RegisterText(Text text, SplitType split, float unused, float charDelay)
        {
            Text = text;
            this.charDelay = charDelay;
            string s = text.TextString;
            switch (split)
            {
                case SplitType.None:
                case SplitType.All: units = 1; break;
                case SplitType.JustWord: units = s.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length; break;
                default: units = s.Length; break;
            }
            units = Math.Max(units, 1);
        }

        public void SetFadeInSpeed(float speed) { fadeInSpeed = speed; }

        public void Show()
        {
            Visible = true;
            Enabled = true;
            phase = Phase.In;
            time = 0;
        }

        public void Hide()
        {
            if (phase == Phase.None)
            {
                Visible = false;
                return;
            }
            phase = Phase.Out;
            time = 0;
        }

        public void Reset()
        {
            phase = Phase.None;
            time = 0;
            Color = fadeIn.GetColor(0);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled || phase == Phase.None)
                return;
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            switch (phase)
            {
                case Phase.In:
                    time += ms * fadeInSpeed;
                    Color = fadeIn.GetColor(time - delay);
                    if (time >= delay + charDelay * (units - 1) + Math.Max(fadeIn.Timeline, inScript.Timeline))
                    {
                        phase = Phase.Idle;
                        time = 0;
                    }
                    break;
                case Phase.Idle:
                    time += ms;
                    float loop = Math.Max(idle.Timeline, idleScript.Timeline);
                    Color = idle.GetColor(loop > 0 ? time % loop : 0);
                    break;
                case Phase.Out:
                    time += ms;
                    Color = fadeOut.GetColor(time);
                    if (time >= outDelay * (units - 1) + Math.Max(fadeOut.Timeline, outScript.Timeline))
                    {
                        phase = Phase.None;
                        Visible = false;
                    }
                    break;
            }
        }
    }

    public static class GameFonts
    {
        static readonly Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();

        public static void AddFont(string name, SpriteFont font)
        {
            lock (fonts) fonts[name] = font;
        }

        public static SpriteFont GetFont(string name)
        {
            lock (fonts)
            {
                SpriteFont font;
                if (!fonts.TryGetValue(name, out font)) throw new KeyNotFoundException("No font named \"" + name + "\" was added.");
                return font;
            }
        }
    }

    public static class Log
    {
        public static bool ShouldLogErrors { get; set; }
    }

    /// <summary>The 2-D camera: each world update plays ScriptPlayer and builds CameraPositionMatrix from it, Pan and Zoom.</summary>
    public static class Camera
    {
        public static Vector2 Pan { get; set; }
        public static float Zoom { get; set; } = 1f;
        public static bool showTitleSafeRegion;
        public static MotionScriptPlayer ScriptPlayer { get; set; } = new MotionScriptPlayer();
        public static Matrix CameraPositionMatrix { get; private set; } = Matrix.Identity;

        public static Matrix GetResolutionIndependentScale()
        {
            return Matrix.CreateScale(WorldProperties.ScreenResolution.X / WorldProperties.DesiredResolution.X);
        }

        public static void ResetCamera()
        {
            Pan = Vector2.Zero;
            Zoom = 1f;
            CameraPositionMatrix = Matrix.Identity;
        }

        internal static void Update(GameTime gameTime)
        {
            MotionScriptPlayer player = ScriptPlayer;
            Vector2 pan = Pan, scale = Vector2.One;
            float rotation = 0;
            if (player != null)
            {
                player.Update(gameTime);
                if (player.Script.Timeline > 0 || player.GetScale() != Vector2.Zero)
                {
                    pan += player.GetPan();
                    scale = player.GetScale();
                    rotation = MathHelper.ToRadians(player.GetRotation());
                }
            }
            Vector2 center = WorldProperties.ScreenCenter;
            CameraPositionMatrix = Matrix.CreateTranslation(-center.X, -center.Y, 0)
                * Matrix.CreateScale(scale.X * Zoom, scale.Y * Zoom, 1)
                * Matrix.CreateRotationZ(rotation)
                * Matrix.CreateTranslation(center.X + pan.X, center.Y + pan.Y, 0)
                * GetResolutionIndependentScale();
        }
    }
}
