using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;
using CardGame.Screens;

using System.Runtime.CompilerServices;

namespace CardGame
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private CardSelector cardSelector;
        private BackgroundScreen backgroundScreen;
        private SoundManager sound;
        private VolumeManager volumeManager;
        private Quotes quoteManager;
        private ColorManager colorManager;
        private StartScreen startScreen;
        private GameScreen gameScreen;
        private HighscoreBoard highScores;
        private PerformanceMonitor perfMonitor;
        private CameraScripts cameraScripts;
        volatile private LoadingScreen loadingScreen;
        private Noise noise;
        private Stopwatch watch;
        private Thread loadTread, preSerializationThread;
        volatile private bool isLoading;
        volatile private PixelBurst_Core.Timer prepareForEndLoad;
        private static bool isPastStart = false;
        private Object lockObj = new Object();
        private InputManager input;
        private PreResolver preResolver;

        private Dictionary<String, MMethod> drawMethods = new Dictionary<String, MMethod>();
        private Dictionary<String, MMethod> updateMethods = new Dictionary<String, MMethod>();

        private RenderTarget2D loadTarget;
        private RenderTarget2D noiseLoadTarget;

        public static bool IsPastStart
        {
            get { return isPastStart; }
            set { isPastStart = value; }
        }

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8Single;
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.DiscardContents;
            if (Base.IsInitialized)
            {
                World.HandleChangedDevice(e);
            }
        }

        protected override void Initialize()
        {
            #region GFX

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Window.Title = "Didgery";

            graphics.ApplyChanges();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            Services.AddService(typeof(SpriteBatch), spriteBatch);

            #endregion

            Base.InitSystemComponents(this);
            input = InputManager.GetInputManager();
            InputManager.GetInputManager().UsePlayerIndexMappings = false;

            ButtonMapProfile curProfile = new ButtonMapProfile("Default");
            curProfile.LoadDefaultLayout();
            curProfile.Alias("Select", Buttons.A);
            curProfile.Alias("Select", Buttons.Start);
            curProfile.Alias("Select", Keys.Space);
            curProfile.Alias("Select", Keys.Enter);
            input.SetControllerConfiguration(curProfile, PlayerIndex.One);
            input.SetControllerConfiguration(curProfile, PlayerIndex.Two);
            input.SetControllerConfiguration(curProfile, PlayerIndex.Three);
            input.SetControllerConfiguration(curProfile, PlayerIndex.Four);

            SoundManager.InitSoundManager("Content/Sounds", "Content/Wave Bank", "Content/Sound Bank");
            SoundManager.InstanceLimit = 20;

            Components.Add(new GamerServicesComponent(this));

            Log.ShouldLogErrors = false;

            World.GetWorld.VariableParallexingScrollEnabled = false;
            World.GetWorld.GetLevel(World.GetWorld.CurrentLevel).SetLayerSubdivision(1);
            Camera.showTitleSafeRegion = false;

            loadTarget = World.WorldProperties.CreateUniqueRenderTarget();

            Services.AddService(typeof(Game1), this);
            base.Initialize();
        }

        private void CompleteLoad()
        {
            lock (lockObj)
            {
                prepareForEndLoad.Reset();
                prepareForEndLoad.Pause();

                isLoading = false;
                updatePass = false;
                backgroundScreen.AddCloudsToWorld();
                loadTarget.Dispose();
                noiseLoadTarget.Dispose();
                RemoveDrawUpdateMethod("Loading");
            }
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            if (loadTread != null)
            {
                loadTread.Abort();
            }

            if (preSerializationThread != null)
            {
                preSerializationThread.Abort();
            }

            if (isPastStart)
            {
                VolumeManager.WriteVolumeToFile();
            }
            base.OnExiting(sender, args);
        }

        private void LoadLoadingScreen()
        {
            watch = new Stopwatch();
            watch.Start();

            noiseLoadTarget = new RenderTarget2D(graphics.GraphicsDevice, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight, 1, SurfaceFormat.Color);

            
            preResolver = new PreResolver();
            preResolver.AddToLevel(0, 0);
            Services.AddService(typeof(PreResolver), preResolver);


            #region Noise
            noise = new Noise();
            noise.NoiseIntensity = 0.25f;
            noise.Tag = "Noise";
            noise.DrawOrder = 0;
            
            World.PostProcessEffects.AddEffect(noise);
            #endregion

            #region Refract
            Refract refractionEffect = new Refract();
            refractionEffect.RefractIntensity = 0.1f;
            Services.AddService(typeof(Refract), refractionEffect);
            
            refractionEffect.DrawOrder = 5;

            World.PostProcessEffects.AddEffect(refractionEffect);
            #endregion

            #region ColorAdjust
            ColorAdjust colorAdjustEffect = new ColorAdjust();
            Services.AddService(typeof(ColorAdjust), colorAdjustEffect);
            colorAdjustEffect.DrawOrder = 10;

            World.PostProcessEffects.AddEffect(colorAdjustEffect);
            #endregion

            #region Bloom
            Bloom bloomEffect = new Bloom();
            bloomEffect.Visible = false;
            Services.AddService(typeof(Bloom), bloomEffect);
            bloomEffect.GaussianBlur.SetDwnSmpAmt(4);
            bloomEffect.ExtractIntensity = 1f;
            bloomEffect.BloomIntensity = 1f;
            bloomEffect.DrawOrder = 15;

            World.PostProcessEffects.AddEffect(bloomEffect);
            #endregion

            #region Drop Shadow
            NorMap2D dropShadowEffect = new NorMap2D();
            dropShadowEffect.AmbientColor = Color.White;
            dropShadowEffect.SpecularColor = Color.Gray;
            dropShadowEffect.SpecularIntensity = 1f;
            dropShadowEffect.Visible = true;
            dropShadowEffect.DrawOrder = -1;
            World.PostProcessEffects.AddEffect(dropShadowEffect);
            #endregion

            backgroundScreen = new BackgroundScreen();
            Services.AddService(typeof(BackgroundScreen), backgroundScreen);

            loadingScreen = new LoadingScreen();
            loadingScreen.Show();

            prepareForEndLoad = new PixelBurst_Core.Timer(1350f, CompleteLoad);
            prepareForEndLoad.Pause();
            prepareForEndLoad.RemoveFromWorld();

            sound = SoundManager.GetSoundManager();
            sound.PlaySound("StartMenuMusic");

            watch.Stop();
            Trace.WriteLine("Loading Screen Load Duration: " + watch.ElapsedMilliseconds + "ms");
        }
        private void LoadGameData()
        {
            Thread.CurrentThread.SetProcessorAffinity(3);
            lock (lockObj)
                isLoading = true;


            AddDrawUpdateMethod("Loading", LoadingDraw, LoadingUpdate);

            AudioCategory category = SoundManager.GetAudioEngine.GetCategory("Sound");
            category.SetVolume(0f);
            Stopwatch loadTimer = new Stopwatch();

            watch = new Stopwatch();
            watch.Start();
            lock(lockObj)
            {
                #region Load Font
                loadTimer.Start();
                GameFonts.AddFont("TeenLight_Regular", Content.Load<SpriteFont>("Fonts/TeenLight_Regular"));
                GameFonts.AddFont("PrimerPrint_Small", Content.Load<SpriteFont>("Fonts/PrimerPrint_Small"));
                GameFonts.AddFont("PrimerPrint_Regular", Content.Load<SpriteFont>("Fonts/PrimerPrint_Regular"));
                GameFonts.AddFont("Lindsey_XLarge", Content.Load<SpriteFont>("Fonts/Lindsey_XLarge"));
                GameFonts.AddFont("Lindsey_Medium", Content.Load<SpriteFont>("Fonts/Lindsey_Medium"));
                GameFonts.AddFont("PericlesLight_Regular", Content.Load<SpriteFont>("Fonts/PericlesLight_Regular"));
                GameFonts.AddFont("PericlesLight_Small", Content.Load<SpriteFont>("Fonts/PericlesLight_Small"));
                GameFonts.AddFont("Echelon_XLarge", Content.Load<SpriteFont>("Fonts/Echelon_XLarge"));
                GameFonts.AddFont("Credits_HeaderFont", Content.Load<SpriteFont>("Fonts/Credits_HeaderFont"));
                GameFonts.AddFont("Credits_SubHeaderFont", Content.Load<SpriteFont>("Fonts/Credits_SubHeaderFont"));
                GameFonts.AddFont("Credits_RegularFont", Content.Load<SpriteFont>("Fonts/Credits_RegularFont"));
                GameFonts.AddFont("Credits_SmallFont", Content.Load<SpriteFont>("Fonts/Credits_SmallFont"));
                GameFonts.AddFont("UnsteadyOversteer", Content.Load<SpriteFont>("Fonts/UnsteadyOversteer"));
                GameFonts.AddFont("UnsteadyOversteerSmall", Content.Load<SpriteFont>("Fonts/UnsteadyOversteerSmall"));
                GameFonts.AddFont("LesserConcern_Medium", Content.Load<SpriteFont>("Fonts/LesserConcern_Medium"));
                GameFonts.AddFont("Euphorigenic_Regular", Content.Load<SpriteFont>("Fonts/Euphorigenic_Regular"));
                loadTimer.Stop();
                Trace.WriteLine("Font Load Time: " + loadTimer.ElapsedMilliseconds + "ms");
                #endregion

                InstructionScreen instructionScreen = new InstructionScreen();
                Services.AddService(typeof(InstructionScreen), instructionScreen);

                loadTimer.Reset(); loadTimer.Start();
                StatusMessageManager notificationManager = new StatusMessageManager();
                loadTimer.Stop();
                Trace.WriteLine("Disabled Notification Manager Load Time: " + loadTimer.ElapsedMilliseconds + "ms");
                
                loadTimer.Reset(); loadTimer.Start();
                cameraScripts = new CameraScripts(this);
                loadTimer.Stop();
                Trace.WriteLine("Camera Scripts Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                loadTimer.Reset(); loadTimer.Start();
                cardSelector = new CardSelector(this);
                loadTimer.Stop();
                Trace.WriteLine("Card Selector Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                loadTimer.Reset(); loadTimer.Start();
                highScores = new HighscoreBoard();
                Services.AddService(typeof(HighscoreBoard), highScores);
                loadTimer.Stop();
                Trace.WriteLine("HighscoreBoard Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                loadTimer.Reset(); loadTimer.Start();
                MenuManager menuManager = new MenuManager();
                loadTimer.Stop();
                Trace.WriteLine("Menu Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                volumeManager = new VolumeManager();
                volumeManager.IsLayerIndependent = true;
                volumeManager.AddToLevel(0, 0);

                loadTimer.Reset(); loadTimer.Start();
                gameScreen = new GameScreen();
                Services.AddService(typeof(GameScreen), gameScreen);
                loadTimer.Stop();
                Trace.WriteLine("Game Screen Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                loadTimer.Reset(); loadTimer.Start();
                quoteManager = new Quotes(this);
                loadTimer.Stop();
                Trace.WriteLine("Quote Manager Load Time: " + loadTimer.ElapsedMilliseconds + "ms");

                colorManager = new ColorManager();

                loadTimer.Reset(); loadTimer.Start();
                startScreen = new StartScreen(backgroundScreen);
                loadTimer.Stop();
                Trace.WriteLine("Start Screen Load Duration: " + loadTimer.ElapsedMilliseconds + "ms");

                prepareForEndLoad.Resume();

                loadingScreen.Hide();
                
                LogoScreen logoScreen = new LogoScreen();
                logoScreen.ScreenExpiredEvent +=new LogoScreen.ScreenExpired(logoScreen_ScreenExpiredEvent);

                StoryLineManager storyLineManager = new StoryLineManager();

                loadTimer.Reset(); loadTimer.Start();
                GC.Collect();
                loadTimer.Stop();
                Trace.WriteLine("Garbage Collect time: " + loadTimer.ElapsedMilliseconds + "ms");
                logoScreen.Show();
            }
            watch.Stop();

            Trace.WriteLine("Game Load duration: " + watch.ElapsedMilliseconds + "ms");
            VolumeManager.SetSoundVolume(100f);
            sound.PlaySound("LogoChime");
        }

        [Conditional("DEBUG")]
        private void AddDebuggers()
        {
            perfMonitor = new PerformanceMonitor(1000f, GameFonts.GetFont("PrimerPrint_Small"));
            perfMonitor.AddWatch(new PerfMonWatch("Refract Sprite Count: ", Services.GetService(typeof(Refract)), "GetSpriteCount"));

            GameDebugger debugger = new GameDebugger((GameScreen)Services.GetService(typeof(GameScreen)));
            debugger.AddToWorld();
        }
        private void PreLoadSerialization()
        {
            Thread.CurrentThread.SetProcessorAffinity(4);
            Stopwatch watch = new Stopwatch();
            watch.Reset();
            watch.Start();
            
            MemoryStream _stream = new MemoryStream();
            LocalStats stats = new LocalStats();
            VolumeConfig config = new VolumeConfig();
            UnlockedCards unlockedCards = new UnlockedCards();
            HighscoreBoard board = new HighscoreBoard();

            XmlSerializer serializer = new XmlSerializer(typeof(LocalStats));
            serializer.Serialize(_stream, stats);

            serializer = new XmlSerializer(typeof(VolumeConfig));
            serializer.Serialize(_stream, config);

            serializer = new XmlSerializer(typeof(UnlockedCards));
            serializer.Serialize(_stream, unlockedCards);

            serializer = new XmlSerializer(typeof(HighscoreBoard));
            serializer.Serialize(_stream, board);

            _stream.Close();
            _stream.Dispose();
            watch.Stop();
            Trace.WriteLine("Serialize Pre-Emp Time: " + watch.ElapsedMilliseconds + "ms");
        }
        protected override void LoadContent()
        {
            Trace.WriteLine("Loading...");
            LoadLoadingScreen();
            loadTread = new Thread(LoadGameData);
            loadTread.Start();
            preSerializationThread = new Thread(PreLoadSerialization);
            preSerializationThread.Start();
        }

        void logoScreen_ScreenExpiredEvent()
        {
            startScreen.Show();
        }

        protected override void UnloadContent()
        {
        }

        bool updatePass = false;
        protected override void Update(GameTime gameTime)
        {
            updatePass = true;

            if (prepareForEndLoad.Enabled)
            {
                prepareForEndLoad.Update(gameTime);
            }

            if (isLoading || updateMethods.Count > 0)
            {
                ManualUpdate(gameTime);
            }
            else
            {
                base.Update(gameTime);
            }
        }

        public delegate void MMethod(GameTime gameTime);
        public void AddDrawUpdateMethod(String methodName, MMethod drawMethod, MMethod updateMethod)
        {
            drawMethods.Add(methodName, drawMethod);
            updateMethods.Add(methodName, updateMethod);
        }

        public void RemoveDrawUpdateMethod(String methodName)
        {
            drawMethods.Remove(methodName);
            updateMethods.Remove(methodName);
        }

        private void ManualDraw(GameTime gameTime)
        {
            foreach (KeyValuePair<String, MMethod> entry in drawMethods)
            {
                entry.Value.Invoke(gameTime);
            }
        }

        private void ManualUpdate(GameTime gameTime)
        {
            // A copy is walked, so an update hook may remove itself.
            foreach (KeyValuePair<String, MMethod> entry in new List<KeyValuePair<String, MMethod>>(updateMethods))
            {
                entry.Value.Invoke(gameTime);
            }
        }

        private void LoadingDraw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(0, loadTarget);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            backgroundScreen.Draw(gameTime);
            spriteBatch.End();

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            loadingScreen.Draw(gameTime);
            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(0, null);

            noise.ApplyEffect(gameTime, loadTarget.GetTexture(), noiseLoadTarget);

            spriteBatch.Begin(SpriteBlendMode.None);
            spriteBatch.Draw(noiseLoadTarget.GetTexture(), Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        private void LoadingUpdate(GameTime gameTime)
        {
            backgroundScreen.Update(gameTime);
            loadingScreen.Update(gameTime);

        }

        protected override void Draw(GameTime gameTime)
        {
            if(!updatePass)
            {
                return;
            }

            GraphicsDevice.Clear(Color.White);

            if (isLoading || drawMethods.Count > 0)
            {
                ManualDraw(gameTime);
            }
            else
            {
                base.Draw(gameTime);
            }
        }
    }

    public class GraphicsSettings
    {
        public static GraphicsDeviceManager GraphicsManager { get; set; }
        public static Point startResolution;
        public static GFXSettings Settings { get; set; }

        public class GFXSettings
        {
            public Viewport viewport;
            
        }

        static GraphicsSettings()
        {
            Settings = new GFXSettings();
        }

        public static void SetDefaultGraphics()
        {
            
#if XBOX
            SetDefaultXboxGraphics();          
#elif WINDOWS
            SetDefaultPCGraphics();
#endif
            GraphicsManager.ApplyChanges();        
        }

        [Conditional("XBOX")]
        private static void SetDefaultXboxGraphics()
        {
            GraphicsManager.PreferredBackBufferWidth = 1280;
            GraphicsManager.PreferredBackBufferHeight = 720;

            World.WorldProperties.DesiredResolution = new Vector2(1280, 720);
        }

        [Conditional("WINDOWS")]
        private static void SetDefaultPCGraphics()
        {
            DisplayMode d = GraphicsManager.GraphicsDevice.DisplayMode;
            startResolution = new Point(d.Width, GraphicsManager.GraphicsDevice.DisplayMode.Height);

            GraphicsManager.PreferredBackBufferWidth = 1280;
            GraphicsManager.PreferredBackBufferHeight = 720;
            World.WorldProperties.ShouldScaleToResolution = true;
            
            World.WorldProperties.DesiredResolution = new Vector2(1280, 720);

            GraphicsManager.IsFullScreen = true;
        }
    }
}
