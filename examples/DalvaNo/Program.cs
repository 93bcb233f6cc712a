// Example: DalvaNo's billboard clouds and point-sprite clouds on a 3-D camera, run headless for a few frames.
using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DalvaNo;
using PixelBurst_Core;

namespace DalvaNo.Example
{
    /// <summary>
    /// A game holding one camera and two cloud systems. The fields are public so Program can
    /// inspect and drive them between frames.
    /// </summary>
    class CloudsGame : Game
    {
        public Camera3D Camera;
        public BillboardClouds Clouds;
        public CloudManager2 PointClouds;

        public CloudsGame()
        {
            // Creating the GraphicsDeviceManager attaches it to this game. The back buffer is
            // requested at 1280x720.
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
        }

        protected override void Initialize()
        {
            // System components are set up before base.Initialize, which in XNA goes on to call
            // LoadContent.
            Base.InitSystemComponents(this);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // West of the field, looking east toward its center.
            Camera = new Camera3D(MathHelper.Pi / 4, 0.5f, 2000);
            // Yaw of -90 degrees turns the unrotated forward (0,0,-1) into (1,0,0). The camera
            // therefore looks along +X from x = -1000, and the far plane of 2000 reaches x = 1000.
            Vector3 position = new Vector3(-1000, 295, 0);
            Camera.SetCamPosImmediate(ref position);
            Camera.SetRotationImmediate(new Vector3(0, MathHelper.ToRadians(-90), 0));

            // A 2x2 sheet of cloud cells (texture coordinates left, top, right, bottom).
            BillboardSpriteSheet sheet = new BillboardSpriteSheet();
            sheet.texture = Content.Load<Texture2D>("Clouds/BillboardCloudSheet");
            sheet.normalMap = Content.Load<Texture2D>("Clouds/BillboardCloudSheet_Nor");
            // The cells are listed in reading order: top-left, top-right, bottom-left,
            // bottom-right.
            sheet.cellBounds = new[] { new Vector4(0, 0, .5f, .5f), new Vector4(.5f, 0, 1, .5f), new Vector4(0, .5f, .5f, 1), new Vector4(.5f, .5f, 1, 1) };
            // Each cell is half the texture on each axis. The halving is integer division, done
            // before the Vector2 is built.
            sheet.cellSize = new Vector2(sheet.texture.Width / 2, sheet.texture.Height / 2);

            Clouds = new BillboardClouds(Camera, 2);
            Clouds.SetSpriteSheet(ref sheet);
            Clouds.PrepareParticles(750, 1500, 300);
            Clouds.DisplayVizoGrid = true;
            Clouds.Show();
            Clouds.AddToLevel(0, 0);

            // Two clouds of 64 point sprites each, spread through the meshes of the cloud model.
            PointClouds = new CloudManager2(sheet.texture, Camera);
            Model bounds = Content.Load<Model>("Clouds/CloudBounds");
            Cloud cloud = new Cloud();
            cloud.CloudBounds = bounds;
            cloud.CloudCenter = new Vector3(0, 200, 0);
            cloud.cloudTint = Color.White;
            cloud.particlesInCloud = 64;
            cloud.particleLifetime = 5000;
            cloud.particleScale = 1;
            PointClouds.AddCloud(ref cloud);
            // The second cloud reuses every setting from the first, with only its center moved.
            cloud.CloudCenter = new Vector3(400, 250, -300);
            PointClouds.AddCloud(ref cloud);
            // Called after all clouds are added; Main calls it again after ClearClouds to rebuild
            // the particles.
            PointClouds.PrepareParticles();
            PointClouds.AddToLevel(0, 0);
        }

        protected override void Update(GameTime gameTime)
        {
            // The camera moves toward its desired transform before the clouds cull against it.
            Camera.Update(gameTime);
            base.Update(gameTime);
        }

    }

    static class Program
    {
        /// <summary>
        /// GetField returns null when no private instance field has that name, so GetValue then
        /// throws a NullReferenceException.
        /// </summary>
        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // What the clouds hold is private to DalvaNo, so it is read back by reflection.
        static void Report(CloudsGame game, string when)
        {
            // Asks the grid for the cells inside the current camera frustum.
            object grid = Field(game.Clouds, "grid");
            IList visible = (IList)grid.GetType().GetMethod("GetVisible").Invoke(grid, new object[] { game.Camera.CameraFrustum });
            int holding = 0;
            foreach (object cell in visible)
                if (((IList)cell.GetType().GetField("startVertex").GetValue(cell)).Count > 0) holding++;
            // The billboard draw covers vertices from startIndex up to startIndex plus
            // vertexRange.
            int start = (int)Field(game.Clouds, "startIndex"), range = (int)Field(game.Clouds, "vertexRange");
            Console.WriteLine("{0}: camera at {1}, facing {2:0} degrees", when, game.Camera.CurrentTransform.position, MathHelper.ToDegrees(game.Camera.CurrentTransform.rotation.Y));
            Console.WriteLine("  BillboardClouds: {0} clouds; VizoGrid cells visible {1} of 64, {2} of them holding clouds; drawing vertices {3}..{4}",
                Field(game.Clouds, "cloudCount"), visible.Count, holding, start, start + range);
            Console.WriteLine("  CloudManager2: {0} clouds, {1} particles", ((IList)Field(game.PointClouds, "clouds")).Count, Field(game.PointClouds, "vertexCount"));
        }

        static void Main()
        {
            CloudsGame game = new CloudsGame();
            // Each Tick advances the game by one frame.
            for (int i = 0; i < 30; i++)
                game.Tick();
            Report(game, "After 30 frames");

            game.Clouds.ReleaseShockwave();
            // Adding Pi to the desired yaw takes it from -90 to 90 degrees, so forward becomes
            // (-1,0,0), facing away from the field center. With no updater, the turn takes full
            // effect on the next Tick.
            game.Camera.RotateY(MathHelper.Pi);
            for (int i = 0; i < 30; i++)
                game.Tick();
            Report(game, "Shockwave released, camera turned round");

            game.PointClouds.ClearClouds();
            // Rebuilding after ClearClouds shows the particle count with no clouds left.
            game.PointClouds.PrepareParticles();
            Console.WriteLine("  CloudManager2 after ClearClouds: {0} particles", Field(game.PointClouds, "vertexCount"));
        }
    }
}
