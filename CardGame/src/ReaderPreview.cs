/*
 * Draws one chapter tile and eases it toward target values each frame. The tile is a parchment
 * card that shows chapter and title text, or a padlock when the chapter is past the highest
 * unlocked screen. Callers set DesiredPos and call SetAsSelected or SetAsUnselected. Update then
 * moves position, scale, tint and alpha a step toward those targets with a spring, scaled by frame
 * time. Show snaps the tile to transparent, dark and small so that it grows and fades in, and Hide
 * only lowers the target alpha to zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    public class ReaderPreview : PBComponent
    {
        private Sprite background;
        private Sprite locked;
        private Text chapter;
        private Text title;
        /// <summary>
        /// These are static, so every preview shares one spring and one force buffer; each
        /// constructor replaces them with a new pair built the same way.
        /// </summary>
        private static Spring spring;
        private static Vector3[] forces;

        private Vector3 currentColor;
        private Vector3 desiredColor;
        private Vector3 currentScale;
        private Vector3 desiredScale;
        private bool isFadingOut;
        private float currentAlpha;
        private float desiredAlpha;
        private int index;
        private static readonly Vector3 MIN_SCALE = new Vector3(0.75f, 0.75f, 0f);
        private static readonly Vector3 MAX_SCALE = new Vector3(1f, 1f, 0f);

        private static readonly float MIN_ALPHA  = 0.75f;
        private static readonly float MAX_ALPHA = 1f;

        private static readonly Color MIN_COLOR = Color.DarkGray;
        private static readonly Color MAX_COLOR = Color.White;
        private static readonly SpriteFont FONT = GameFonts.GetFont("PrimerPrint_Regular");

        public Vector2 DesiredPos { get; set; }

        public ReaderPreview(string chapterStr, string titleStr, int index)
        {
            this.index = index;
            chapter = new Text(chapterStr, FONT, Vector2.Zero, Vector2.One, 0f, Color.TransparentWhite);
            chapter.CenterOrigin();
            title = new Text(titleStr, FONT, Vector2.Zero, Vector2.One, 0f, Color.TransparentWhite);
            title.CenterOrigin();
            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("GameSpriteSheet");

            background = new Sprite();
            background.Texture = spriteSheet.Texture;
            background.SourceRectangle = spriteSheet["ParchmentReader"];
            background.CenterSourceRectOrigin();

            locked = new Sprite();
            locked.Texture = spriteSheet.Texture;
            locked.SourceRectangle = spriteSheet["WhitePadLock"];
            locked.CenterSourceRectOrigin();

            spring = new Spring(0, 2.75f);
            forces = new Vector3[2];
        }

        public void Show()
        {
            isFadingOut = false;
            locked.Color = Color.TransparentWhite;
            background.Color = Color.TransparentWhite;
            // Only current values are reset here. On a new preview the targets are still zero, so
            // without SetAsSelected or SetAsUnselected it would stay invisible.
            currentAlpha = 0f;
            currentColor = MIN_COLOR.ToVector3();
            currentScale = MIN_SCALE;
        }

        public void SetAsSelected()
        {
            desiredColor = MAX_COLOR.ToVector3();
            desiredAlpha = MAX_ALPHA;
            desiredScale = MAX_SCALE;
        }

        public void SetAsUnselected()
        {
            desiredColor = MIN_COLOR.ToVector3();
            desiredAlpha = MIN_ALPHA;
            desiredScale = MIN_SCALE;
        }

        public void Hide()
        {
            isFadingOut = true;
            desiredAlpha = 0f;
        }

        public void SetCoords(ref Vector2 coords)
        {
            Coords = coords;
            background.Coords = coords;
            // The chapter sits 20 units above the centre and the title 20 below; the background
            // and padlock stay centred.
            chapter.Coords = coords - new Vector2(0f, 20f);
            title.Coords = coords + new Vector2(0f, 20f);
            locked.Coords = coords;
        }

        public void SetScale(ref Vector2 scale)
        {
            background.Scale = scale;
            title.Scale = scale;
            chapter.Scale = scale;
            locked.Scale = scale;
        }

        public void SetColor(ref Color color)
        {
            background.Color = color;
            locked.Color= color;
            // The text keeps its own RGB and takes only the alpha, while the background and
            // padlock take the full tint.
            title.Color = new Color(title.Color, color.A);
            chapter.Color = new Color(chapter.Color, color.A);
        }

        public override void Update(GameTime gameTime)
        {
            // Frame time in seconds; for example, 16 ms gives 0.016, so the easing per second
            // doesn't depend on frame rate.
            float delta = gameTime.ms() / 1000f;
            UpdateCoords(delta);
            UpdateScale(delta);
            UpdateColor(delta);
        }

        private void UpdateCoords(float time)
        {
            Vector2 newCoords = Coords;
            // The spring's result is used as a velocity: each axis moves by the X component of its
            // result times the frame time.
            newCoords.X = Coords.X + (spring.CalculateForce(Coords.X, DesiredPos.X).X * time);
            newCoords.Y = Coords.Y + (spring.CalculateForce(Coords.Y, DesiredPos.Y).X * time);
            SetCoords(ref newCoords);
        }

        private void UpdateScale(float time)
        {
            // This overload writes its result into forces, and only forces[0] is used.
            spring.CalculateForce(currentScale, desiredScale, ref forces);
            currentScale += forces[0] * time;
            
            Vector2 curr;
            curr.X = currentScale.X;
            curr.Y = currentScale.Y;
            SetScale(ref curr);
        }

        private void UpdateColor(float time)
        {
            currentAlpha += spring.CalculateForce(currentAlpha, desiredAlpha).X * time;

            spring.CalculateForce(currentColor, desiredColor, ref forces);
            currentColor += forces[0] * time;
            // Alpha and colour ease separately and are packed into one Color, so a selected tile
            // brightens from DarkGray to White and from 0.75 to full opacity.
            Vector4 temp = new Vector4(currentColor, currentAlpha);
            Color c = new Color(temp);
            SetColor(ref c);
            
        }

        public override void Draw(GameTime gameTime)
        {
            background.Draw(gameTime);

            // A chapter counts as unlocked when its index is at most the highest unlocked screen;
            // otherwise only the padlock shows on the parchment.
            if (index <= StoryLineManager.GetMaxUnlockedScreen)
            {
                chapter.Draw(gameTime);
                title.Draw(gameTime);
            }
            else
            {
                locked.Draw(gameTime);
            }

        }
    }
}
