// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.Content. Assets are Content/<name>.xml read by XmlSerializer; art without a file is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException() { }
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        private static readonly Dictionary<Type, Func<object>> placeholders = new Dictionary<Type, Func<object>>
        {
            { typeof(Texture2D), () => new Texture2D(null, 64, 64) },
            { typeof(SpriteFont), () => new SpriteFont() },
            { typeof(Effect), () => new Effect(null) },
            { typeof(Video), () => new Video() },
            { typeof(Model), () => Model.Placeholder() },
        };

        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        // Stand-in only: art of this type with no file loads as create() (e.g. the engine's sprite sheet).
        public static void RegisterPlaceholder(Type type, Func<object> create)
        {
            lock (placeholders) placeholders[type] = create;
        }

        public virtual T Load<T>(string assetName)
        {
            string key = string.Join("/", assetName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
            lock (loaded)
            {
                object asset;
                if (!loaded.TryGetValue(key, out asset)) loaded[key] = asset = Read(key, typeof(T));
                if (!(asset is T)) throw new ContentLoadException("Error loading \"" + assetName + "\". It is not a " + typeof(T).Name + ".");
                return (T)asset;
            }
        }

        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (object asset in loaded.Values)
                {
                    IDisposable disposable = asset as IDisposable;
                    if (disposable != null) disposable.Dispose();
                }
                loaded.Clear();
            }
        }

        public void Dispose() { Unload(); }

        private object Read(string key, Type type)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory ?? "", key.Replace('/', Path.DirectorySeparatorChar) + ".xml");
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(path)) return new XmlSerializer(type).Deserialize(stream);
                }
                catch (Exception e)
                {
                    throw new ContentLoadException("Error loading \"" + key + "\". " + e.Message, e);
                }
            }
            Func<object> create;
            lock (placeholders) placeholders.TryGetValue(type, out create);
            // A missing file of a registered type gives a new placeholder instead of the
            // ContentLoadException XNA raises: e.g. Load<Texture2D>("ui/x") with no ui/x.xml gives
            // a 64x64 texture with no device, cached under that key.
            if (create != null) return create();
            throw new ContentLoadException("Error loading \"" + key + "\". File not found.");
        }
    }
}
