// Stand-in for the game's engine (PixelBurst_Core), headless: the world, its components, sprites and post-process registry. Nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    public class PBComponent
    {
        public static Game Game;
        public static SpriteBatch spriteBatch;

        static int nextId;
        internal int level, layer;
        internal long addedSeq;
        internal bool inWorld;

        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int DrawOrder { get; set; }
        public int UpdateOrder { get; set; }
        public bool IsLayerIndependent { get; set; }
        public virtual Vector2 Coords { get; set; }
        public BoundingSphere BoundingSphere { get; set; }
        public int ObjectID { get; private set; } = System.Threading.Interlocked.Increment(ref nextId);
        public bool IsInWorld { get { return inWorld; } }

        public void AddToLevel() { AddToLevel(World.GetWorld.CurrentLevel, 0); }
        public void AddToLevel(int level) { AddToLevel(level, 0); }
        public void AddToLevel(int level, int layer) { World.GetWorld.Add(this, level, layer); }
        public void AddToWorld() { AddToLevel(); }
        public virtual void RemoveFromWorld() { World.GetWorld.Remove(this); }

        public void Set3D() { }
        public void Unset3D() { }

        public virtual void Update(GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime) { }

        internal PBComponent CloneComponent()
        {
            PBComponent c = (PBComponent)MemberwiseClone();
            c.inWorld = false;
            c.ObjectID = System.Threading.Interlocked.Increment(ref nextId);
            return c;
        }
    }

    public class Level
    {
        public void SetLayerSubdivision(int count) { }
    }

    public class WorldProperties
    {
        protected WorldProperties() { }
        public static Vector2 DesiredResolution { get; set; } = new Vector2(1280, 720);
        public static bool ShouldScaleToResolution { get; set; }
        public static Vector2 ScreenResolution { get { return DesiredResolution; } }
        public static int ScreenWidth { get { return (int)ScreenResolution.X; } }
        public static int ScreenHeight { get { return (int)ScreenResolution.Y; } }
        public static Vector2 ScreenCenter { get { return ScreenResolution / 2f; } }
        public static Vector2 GetPixelCoord(float fx, float fy) { return new Vector2(fx * ScreenWidth, fy * ScreenHeight); }
        public static RenderTarget2D CreateUniqueRenderTarget()
        {
            return new RenderTarget2D(PBComponent.Game.GraphicsDevice, ScreenWidth, ScreenHeight, 1, SurfaceFormat.Color);
        }
        public static ResolveTexture2D CreateResolveTexture()
        {
            return new ResolveTexture2D(PBComponent.Game.GraphicsDevice, ScreenWidth, ScreenHeight, 1, SurfaceFormat.Color);
        }
    }

    /// <summary>Base of every post-process effect; Tag names it for GetEffect/RemoveEffect (default: the type name).</summary>
    public abstract class PostProcessEffect : PBComponent
    {
        string tag;
        public string Tag { get { return tag ?? GetType().Name; } set { tag = value; } }
    }

    public class PostProcessEffects
    {
        protected PostProcessEffects() { }
        static readonly List<PostProcessEffect> effects = new List<PostProcessEffect>();

        public static void AddEffect(PostProcessEffect effect)
        {
            lock (effects) if (!effects.Contains(effect)) effects.Add(effect);
        }
        public static T GetEffect<T>() where T : PostProcessEffect
        {
            lock (effects) foreach (PostProcessEffect e in effects) if (e is T) return (T)e;
            return null;
        }
        public static PostProcessEffect GetEffect(string tag)
        {
            lock (effects) foreach (PostProcessEffect e in effects) if (e.Tag == tag) return e;
            return null;
        }
        public static void RemoveEffect(string tag)
        {
            lock (effects) effects.RemoveAll(e => e.Tag == tag);
        }
        public static void RemoveEffect(PostProcessEffect effect)
        {
            lock (effects) effects.Remove(effect);
        }
        internal static PostProcessEffect[] Snapshot()
        {
            lock (effects) return effects.ToArray();
        }
    }

    public class World
    {
        public delegate void DeviceChangedHandler(PreparingDeviceSettingsEventArgs e);
        public static event DeviceChangedHandler DeviceChangedEvent;

        public class WorldProperties : PixelBurst_Core.WorldProperties { }
        public class PostProcessEffects : PixelBurst_Core.PostProcessEffects { }

        static readonly World world = new World();
        public static World GetWorld { get { return world; } }
        public static int GetActualUpdateCount { get; private set; }

        readonly List<PBComponent> components = new List<PBComponent>();
        readonly List<Action> posted = new List<Action>();
        readonly Dictionary<int, Level> levels = new Dictionary<int, Level>();
        long seq;

        public Game Game { get { return PBComponent.Game; } }
        public int CurrentLevel { get; set; }
        public bool VariableParallexingScrollEnabled { get; set; }

        public Level GetLevel(int level)
        {
            lock (levels)
            {
                Level l;
                if (!levels.TryGetValue(level, out l)) levels[level] = l = new Level();
                return l;
            }
        }

        public static void HandleChangedDevice(PreparingDeviceSettingsEventArgs e)
        {
            DeviceChangedEvent?.Invoke(e);
        }

        internal void Add(PBComponent c, int level, int layer)
        {
            lock (components)
            {
                c.level = level;
                c.layer = layer;
                if (c.inWorld) return;
                c.inWorld = true;
                c.addedSeq = ++seq;
                components.Add(c);
            }
        }

        internal void Remove(PBComponent c)
        {
            lock (components)
            {
                if (!c.inWorld) return;
                c.inWorld = false;
                components.Remove(c);
            }
        }

        PBComponent[] Sorted(bool draw)
        {
            PBComponent[] list;
            lock (components) list = components.ToArray();
            Array.Sort(list, (a, b) =>
            {
                int d = draw ? a.DrawOrder.CompareTo(b.DrawOrder) : a.UpdateOrder.CompareTo(b.UpdateOrder);
                return d != 0 ? d : a.addedSeq.CompareTo(b.addedSeq);
            });
            return list;
        }

        /// <summary>Runs the action at the start of the next world update.</summary>
        internal void Post(Action action)
        {
            lock (posted) posted.Add(action);
        }

        internal void Update(GameTime gameTime)
        {
            InputManager.Poll(gameTime);
            Action[] due;
            lock (posted)
            {
                due = posted.ToArray();
                posted.Clear();
            }
            foreach (Action a in due) a();
            Camera.Update(gameTime);
            int count = 0;
            foreach (PBComponent c in Sorted(false))
            {
                if (c.inWorld && c.Enabled)
                {
                    c.Update(gameTime);
                    count++;
                }
            }
            GetActualUpdateCount = count;
        }

        internal void Draw(GameTime gameTime)
        {
            foreach (PBComponent c in Sorted(true))
                if (c.inWorld && c.Visible) c.Draw(gameTime);
            PostProcessEffect[] fx = PostProcessEffects.Snapshot();
            Array.Sort(fx, (a, b) => a.DrawOrder.CompareTo(b.DrawOrder));
            foreach (PostProcessEffect e in fx)
                if (e.Visible) e.Draw(gameTime);
        }
    }

    public static class Base
    {
        public static bool IsInitialized { get; private set; }

        class WorldHost : DrawableGameComponent
        {
            public WorldHost(Game game) : base(game) { }
            public override void Update(GameTime gameTime) { World.GetWorld.Update(gameTime); }
            public override void Draw(GameTime gameTime) { World.GetWorld.Draw(gameTime); }
        }

        public static void InitSystemComponents(Game game)
        {
            PBComponent.Game = game;
            SpriteBatch batch = game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            if (batch == null)
            {
                batch = new SpriteBatch(game.GraphicsDevice);
                game.Services.AddService(typeof(SpriteBatch), batch);
            }
            PBComponent.spriteBatch = batch;
            SpriteSheetRuntime.SpriteSheet.RegisterPlaceholder();
            if (!IsInitialized) game.Components.Add(new WorldHost(game));
            IsInitialized = true;
        }
    }

    public class Sprite : PBComponent
    {
        protected Color color = Color.White;
        protected Texture2D texture;
        protected float rotation;
        Rectangle? rectangleCoords;

        public Color Color { get { return color; } set { color = value; } }
        public Texture2D Texture { get { return texture; } set { texture = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public Vector2 Scale { get; set; } = Vector2.One;
        public Vector2 Origin { get; set; }
        public Rectangle? SourceRectangle { get; set; }
        public bool UseRectScale { get; set; }
        public SpriteEffects SpriteMirror { get; set; }
        public SpriteBlendMode BlendMode { get; set; } = SpriteBlendMode.AlphaBlend;

        public Rectangle RectangleCoords
        {
            get
            {
                if (rectangleCoords.HasValue) return rectangleCoords.Value;
                Vector2 size = SourceSize() * Scale;
                Vector2 pos = Coords - Origin * Scale;
                return new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
            }
            set { rectangleCoords = value; }
        }

        Vector2 SourceSize()
        {
            if (SourceRectangle.HasValue) return new Vector2(SourceRectangle.Value.Width, SourceRectangle.Value.Height);
            return texture == null ? Vector2.Zero : new Vector2(texture.Width, texture.Height);
        }

        public void LoadTexture(string asset)
        {
            texture = Game.Content.Load<Texture2D>(asset);
        }

        /// <summary>Sets the rotation, given in degrees.</summary>
        public void Rotate(float degrees)
        {
            rotation = MathHelper.ToRadians(degrees);
        }

        public void CenterOrigin()
        {
            Origin = texture == null ? Vector2.Zero : new Vector2(texture.Width, texture.Height) / 2f;
        }

        public void CenterSourceRectOrigin()
        {
            Origin = SourceSize() / 2f;
        }

        public object Clone()
        {
            return CloneComponent();
        }
    }

    public class Physics : Sprite
    {
        public bool UsePhysics { get; set; }
        public Vector2 Velocity { get; set; }
        public Vector2 Acceleration { get; set; }

        /// <summary>Velocity is in pixels per 60 Hz frame; acceleration adds to it per second.</summary>
        public override void Update(GameTime gameTime)
        {
            if (UsePhysics)
            {
                float sec = (float)gameTime.ElapsedGameTime.TotalSeconds;
                Velocity += Acceleration * sec;
                Coords += Velocity * (sec * 60f);
            }
            base.Update(gameTime);
        }
    }
}
