// Stand-in for XNA 3.1 (headless): Game, its loop, components, services and the graphics device manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    // Game time shared by every Game; advanced by Game.Tick, read by video and sound playback.
    internal static class FrameClock
    {
        public static TimeSpan Now;
    }

    // Play position of a silent video or cue of fixed length, measured in game time.
    internal sealed class Playhead
    {
        private readonly TimeSpan length;
        private TimeSpan start, pausedAt;
        private int state; // 0 stopped, 1 playing, 2 paused

        public Playhead(TimeSpan length) { this.length = length; }

        public bool IsPlaying { get { Expire(); return state == 1; } }
        public bool IsPaused { get { Expire(); return state == 2; } }

        public void Play() { start = FrameClock.Now; state = 1; }
        public void Pause() { if (IsPlaying) { pausedAt = FrameClock.Now - start; state = 2; } }
        public void Resume() { if (state == 2) { start = FrameClock.Now - pausedAt; state = 1; } }
        public void Stop() { state = 0; }

        private void Expire() { if (state == 1 && FrameClock.Now - start >= length) state = 0; }
    }

    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// Fixed step of 166667 ticks, about 16.67 ms or a sixtieth of a second; every Tick adds
        /// exactly this much, and there is no TargetElapsedTime or IsFixedTimeStep to change it.
        /// </summary>
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        private readonly GameServiceContainer services = new GameServiceContainer();
        private readonly GameComponentCollection components = new GameComponentCollection();
        private readonly ContentManager content;
        private readonly GameWindow window = new GameWindow();
        private TimeSpan totalTime;
        private bool initialized, exitRequested, exiting, disposed;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public Game()
        {
            content = new ContentManager(services);
            components.Added = component => { if (initialized) component.Initialize(); };
        }

        public GameServiceContainer Services { get { return services; } }
        public GameComponentCollection Components { get { return components; } }
        public ContentManager Content { get { return content; } }
        public GameWindow Window { get { return window; } }
        /// <summary>
        /// Always true here; XNA reports whether the window has focus.
        /// </summary>
        public bool IsActive { get { return true; } }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }

        /// <summary>
        /// When frames run late this loop never skips Draw as XNA's fixed-step loop does; it runs
        /// full ticks back to back until the schedule is met again.
        /// </summary>
        public void Run()
        {
            EnsureInitialized();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (!exitRequested)
            {
                Tick();
                next += FrameTime;
                TimeSpan wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
        }

        public void Tick()
        {
            EnsureInitialized();
            totalTime += FrameTime;
            FrameClock.Now += FrameTime;
            GameTime gameTime = new GameTime(totalTime, FrameTime);
            Update(gameTime);
            Draw(gameTime);
        }

        public void Exit()
        {
            exitRequested = true;
            if (exiting) return;
            exiting = true;
            OnExiting(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (initialized) UnloadContent();
            content.Unload();
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in components.ToArray()) component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in components.OfType<GameComponent>().OrderBy(c => c.UpdateOrder).ToArray())
                if (component.Enabled) component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToArray())
                if (component.Visible) component.Draw(gameTime);
        }

        protected virtual void OnExiting(object sender, EventArgs args) { }

        private void EnsureInitialized()
        {
            if (initialized) return;
            if (graphicsDeviceManager != null) graphicsDeviceManager.ApplyChanges();
            initialized = true;
            Initialize();
        }
    }

    public class GameWindow
    {
        internal GameWindow() { }

        public string Title { get; set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { Visible = true; }

        public bool Visible { get; set; }
        public int DrawOrder { get; set; }

        public virtual void Draw(GameTime gameTime) { }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        internal Action<IGameComponent> Added;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (Added != null) Added(item);
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            lock (services) services.Add(type, provider);
        }

        public object GetService(Type type)
        {
            object provider;
            lock (services) return services.TryGetValue(type, out provider) ? provider : null;
        }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        private GraphicsDevice device;

        /// <summary>
        /// Unlike XNA, the manager is not registered in game.Services as a graphics device service;
        /// Game reaches it only through this field.
        /// </summary>
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Reading this creates the device on demand through ApplyChanges, where XNA gives null
        /// until the game has created its device.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                if (device == null) ApplyChanges();
                return device;
            }
        }

        public void ApplyChanges()
        {
            if (device == null)
            {
                GraphicsDeviceInformation info = new GraphicsDeviceInformation { PresentationParameters = new PresentationParameters() };
                SetBackBuffer(info.PresentationParameters);
                if (PreparingDeviceSettings != null) PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
                device = new GraphicsDevice(info.PresentationParameters);
            }
            else
            {
                // Later calls copy only the preferred back-buffer size to the existing device:
                // IsFullScreen and PreferredDepthStencilFormat are never applied, and
                // PreparingDeviceSettings does not fire again.
                SetBackBuffer(device.PresentationParameters);
            }
        }

        private void SetBackBuffer(PresentationParameters parameters)
        {
            parameters.BackBufferWidth = PreferredBackBufferWidth;
            parameters.BackBufferHeight = PreferredBackBufferHeight;
        }
    }
}
