/*
 * Tests drive a small Game subclass whose LoadContent builds a camera, a one-cell sprite sheet and
 * a BillboardClouds instance; after Tick calls they check internal values read through
 * Driver.Field. The first test compares the visible-cell count of the VizoGrid before and after
 * turning the camera by Pi. The second steps frames after ReleaseShockwave until the shockwave's
 * isActive flag clears. The third builds a CloudManager2 directly and checks its cloud list and
 * its vertex counts across a clear and a re-add, then checks the depth-buffer flag after a drawn
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using DalvaNo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using Xunit;

// DalvaNo's clouds on a plain host game, each test in its own AppDomain (the engine is static).
public class DalvaNoTests
{
    class Host : Game
    {
        public Camera3D Camera;
        public BillboardClouds Clouds;
        public BillboardSpriteSheet Sheet;

        /// <summary>
        /// XNA's GraphicsDeviceManager registers itself with the game it is given, so the reference
        /// need not be kept.
        /// </summary>
        public Host() { new GraphicsDeviceManager(this); }

        protected override void Initialize()
        {
            Base.InitSystemComponents(this);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            Camera = new Camera3D(MathHelper.Pi / 4, 0.5f, 2000);
            Vector3 position = new Vector3(-1000, 295, 0);
            Camera.SetCamPosImmediate(ref position);
            Camera.SetRotationImmediate(new Vector3(0, MathHelper.ToRadians(-90), 0));
            Sheet = new BillboardSpriteSheet { texture = Content.Load<Texture2D>("Clouds/Sheet"), cellBounds = new[] { new Vector4(0, 0, 1, 1) }, cellSize = new Vector2(64, 64) };
            Clouds = new BillboardClouds(Camera, 2);
            Clouds.SetSpriteSheet(ref Sheet);
            // The first argument is the 500 that the first test expects to find in cloudCount.
            Clouds.PrepareParticles(500, 1500, 300);
            Clouds.Show();
            Clouds.AddToLevel(0, 0);
        }

        protected override void Update(GameTime gameTime)
        {
            Camera.Update(gameTime);
            base.Update(gameTime);
        }
    }

    static int VisibleCells(Host host)
    {
        // The cast throws if the value under "grid" is not a VizoGrid. Cells are counted against
        // the camera frustum as it stands when this is called.
        VizoGrid grid = (VizoGrid)Driver.Field(host.Clouds, "grid");
        return grid.GetVisible(host.Camera.CameraFrustum).Count;
    }

    [Fact]
    public void BillboardCloudsArePreparedAndCulledByTheVizoGrid()
    {
        GameHarness.Isolated(() =>
        {
            var host = new Host();
            host.Tick();
            Assert.Equal(500, Driver.Field(host.Clouds, "cloudCount"));
            int ahead = VisibleCells(host);
            // The count must be at least 1, so that the later check that fewer cells are visible
            // after turning can be met.
            Assert.InRange(ahead, 1, 63);
            host.Camera.RotateY(MathHelper.Pi);
            host.Tick(); host.Tick();
            Assert.True(VisibleCells(host) < ahead);
        });
    }

    [Fact]
    public void ReleaseShockwavePlaysItAndTurnsItOffAtTheEnd()
    {
        GameHarness.Isolated(() =>
        {
            var host = new Host();
            host.Tick();
            host.Clouds.ReleaseShockwave();
            host.Tick();
            Assert.True((bool)Driver.Field(Driver.Field(host.Clouds, "hlslShockwave"), "isActive"));
            // The loop is capped at 60 * 55 = 3300 ticks and stops as soon as isActive turns
            // false. The assertion below therefore fails only if the shockwave is still active
            // after 3300 more ticks.
            for (int i = 0; i < 60 * 55 && (bool)Driver.Field(Driver.Field(host.Clouds, "hlslShockwave"), "isActive"); i++) host.Tick();
            Assert.False((bool)Driver.Field(Driver.Field(host.Clouds, "hlslShockwave"), "isActive"));
        });
    }

    [Fact]
    public void CloudManagerSpreadsParticlesThroughItsCloudsAndClears()
    {
        GameHarness.Isolated(() =>
        {
            var host = new Host();
            host.Tick();
            var manager = new CloudManager2(host.Sheet.texture, host.Camera);
            var cloud = new Cloud { CloudBounds = host.Content.Load<Model>("Clouds/Bounds"), CloudCenter = new Vector3(0, 200, 0), cloudTint = Color.White, particlesInCloud = 32, particleLifetime = 5000, particleScale = 1 };
            manager.AddCloud(ref cloud);
            cloud.CloudCenter = new Vector3(400, 250, -300);
            manager.AddCloud(ref cloud);
            manager.PrepareParticles();
            Assert.Equal(2, ((IList)Driver.Field(manager, "clouds")).Count);
            // Two clouds of 32 particles each give 32 + 32 = 64.
            Assert.Equal(64, Driver.Field(manager, "vertexCount"));
            manager.ClearClouds();
            manager.PrepareParticles();
            Assert.Equal(0, Driver.Field(manager, "vertexCount"));
            // Drawn by the world once cleared, then with clouds of 48 and 16 particles; the depth test is put back.
            manager.AddToLevel(0, 0);
            host.Tick();
            cloud.particlesInCloud = 48;
            manager.AddCloud(ref cloud);
            cloud.particlesInCloud = 16;
            manager.AddCloud(ref cloud);
            manager.PrepareParticles();
            // The same total comes from different sizes, 48 + 16 = 64, after the clear brought it
            // to 0.
            Assert.Equal(64, Driver.Field(manager, "vertexCount"));
            // Starting from true means the check after the frame fails if drawing the clouds
            // leaves the flag false.
            host.GraphicsDevice.RenderState.DepthBufferEnable = true;
            host.Tick();
            Assert.True(host.GraphicsDevice.RenderState.DepthBufferEnable);
        });
    }
}
