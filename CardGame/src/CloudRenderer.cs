using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using DalvaNo;

namespace CardGame
{
    /// <summary>
    /// The summon's 3D cloud field: builds the billboard clouds around the origin for the given
    /// camera, and steps the camera each update so its updater moves it toward the desired
    /// transform the summon writes.
    /// </summary>
    public class CloudRenderer : PBComponent
    {
        private const int SCALE_DOWN_AMT = 2;
        private const int CLOUD_COUNT = 750;
        private const int CREATION_RADIUS = 1500;
        private const int Y_VARIANCE = 300;
        /// <summary>The cloud sheet is a grid of equally sized cells.</summary>
        private const int SHEET_COLUMNS = 4;
        private const int SHEET_ROWS = 4;

        private Camera3D camera;
        private BillboardClouds cloudManager;

        public BillboardClouds GetCloudManager
        {
            get { return cloudManager; }
        }

        public CloudRenderer(Camera3D camera)
        {
            this.camera = camera;

            cloudManager = new BillboardClouds(camera, SCALE_DOWN_AMT);

            BillboardSpriteSheet sheet = new BillboardSpriteSheet();
            sheet.texture = Game.Content.Load<Texture2D>("Clouds/BillboardCloudSheet");
            sheet.normalMap = Game.Content.Load<Texture2D>("NorMaps//BillboardCloudSheet_Nor");
            // Cell bounds are texture coordinates (left, top, right, bottom); the cell size in
            // pixels is also each cloud's half-size in world units.
            sheet.cellBounds = new Vector4[SHEET_COLUMNS * SHEET_ROWS];
            for (int y = 0; y < SHEET_ROWS; y++)
            {
                for (int x = 0; x < SHEET_COLUMNS; x++)
                {
                    sheet.cellBounds[y * SHEET_COLUMNS + x] = new Vector4(
                        (float)x / SHEET_COLUMNS, (float)y / SHEET_ROWS,
                        (float)(x + 1) / SHEET_COLUMNS, (float)(y + 1) / SHEET_ROWS);
                }
            }
            sheet.cellSize = new Vector2((float)sheet.texture.Width / SHEET_COLUMNS, (float)sheet.texture.Height / SHEET_ROWS);

            // The sheet must be set before the particles are built, since they read its cells.
            cloudManager.SetSpriteSheet(ref sheet);
            cloudManager.PrepareParticles(CLOUD_COUNT, CREATION_RADIUS, Y_VARIANCE);
        }

        public void Show()
        {
            cloudManager.Show();
        }

        public override void Update(GameTime gameTime)
        {
            camera.Update(gameTime);
            cloudManager.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            cloudManager.Draw(gameTime);
        }
    }
}
