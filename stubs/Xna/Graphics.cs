// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.Graphics. Nothing is drawn; read-back state is kept.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { None }
    [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }
    public enum Blend { One = 2, InverseSourceAlpha = 6 }
    public enum CullMode { None = 1 }
    public enum FillMode { WireFrame = 2, Solid = 3 }
    public enum CompareFunction { Equal = 3, Always = 8 }
    public enum StencilOperation { Replace = 3 }
    [Flags] public enum ColorWriteChannels { None = 0, All = 15 }
    [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum SurfaceFormat { Color = 1 }
    public enum DepthFormat { Depth24Stencil8Single = 4 }
    public enum RenderTargetUsage { DiscardContents }
    public enum PrimitiveType { PointList = 1, TriangleList = 4 }
    [Flags] public enum BufferUsage { WriteOnly = 8, Points = 64 }
    public enum IndexElementSize { ThirtyTwoBits = 1 }
    public enum VertexElementFormat { Vector2 = 1, Vector3 = 2, Vector4 = 3 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color = 10, TextureCoordinate = 5 }

    public struct Color
    {
        private byte r, g, b, a;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(Color rgb, byte a) : this(rgb.r, rgb.g, rgb.b, a) { }
        public Color(Color rgb, float a) : this(rgb.r, rgb.g, rgb.b, ToByte(a)) { }
        public Color(Vector3 vector) : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), 255) { }
        public Color(Vector4 vector) : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W)) { }

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        public Vector3 ToVector3() { return new Vector3(r / 255f, g / 255f, b / 255f); }
        public Vector4 ToVector4() { return new Vector4(ToVector3(), a / 255f); }

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            amount = MathHelper.Clamp(amount, 0f, 1f);
            return new Color(Vector4Lerp(value1.ToVector4(), value2.ToVector4(), amount));
        }

        private static Vector4 Vector4Lerp(Vector4 x, Vector4 y, float t)
        {
            return new Vector4(x.X + (y.X - x.X) * t, x.Y + (y.Y - x.Y) * t, x.Z + (y.Z - x.Z) * t, x.W + (y.W - x.W) * t);
        }

        private static byte ToByte(float value) { return (byte)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f); }

        public override string ToString() { return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}"; }

        public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color AliceBlue { get { return new Color(240, 248, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color BlueViolet { get { return new Color(138, 43, 226); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color Gold { get { return new Color(255, 215, 0); } }
        public static Color Goldenrod { get { return new Color(218, 165, 32); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color LightCoral { get { return new Color(240, 128, 128); } }
        public static Color LightCyan { get { return new Color(224, 255, 255); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color PowderBlue { get { return new Color(176, 224, 230); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Teal { get { return new Color(0, 128, 128); } }
        public static Color Wheat { get { return new Color(245, 222, 179); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
    }

    public abstract class GraphicsResource : IDisposable
    {
        /// <summary>
        /// A null device is accepted, as the content placeholders pass one; XNA throws
        /// ArgumentNullException for a null device.
        /// </summary>
        protected GraphicsResource(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose() { IsDisposed = true; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public RenderTargetUsage RenderTargetUsage { get; set; }
    }

    public class DisplayMode
    {
        internal DisplayMode() { }

        /// <summary>
        /// Always 1280 by 720, whatever the display; XNA reports the adapter's current mode.
        /// </summary>
        public int Width { get { return 1280; } }
        public int Height { get { return 720; } }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float AspectRatio { get { return Height == 0 ? 0f : (float)Width / Height; } }
    }

    public class RenderState
    {
        internal RenderState() { }

        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool StencilEnable { get; set; }
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
        public CompareFunction StencilFunction { get; set; }
        public StencilOperation StencilPass { get; set; }
        public int ReferenceStencil { get; set; }
    }

    public sealed class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];

        internal TextureCollection() { }

        public Texture this[int index] { get { return textures[index]; } set { textures[index] = value; } }
    }

    public sealed class VertexStream
    {
        internal VertexStream() { }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride) { }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };

        internal VertexStreamCollection() { }

        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GraphicsDevice : IDisposable
    {
        private readonly RenderTarget2D[] renderTargets = new RenderTarget2D[4];
        private readonly DisplayMode displayMode = new DisplayMode();
        private readonly RenderState renderState = new RenderState();
        private readonly TextureCollection textures = new TextureCollection();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();

        internal GraphicsDevice(PresentationParameters presentationParameters) { PresentationParameters = presentationParameters; }

        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get { return displayMode; } }
        public RenderState RenderState { get { return renderState; } }
        public TextureCollection Textures { get { return textures; } }
        public VertexStreamCollection Vertices { get { return vertices; } }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Not settable and worked out on each read: the size of render target 0 when one is set,
        /// else the back buffer, e.g. 256x256 after SetRenderTarget(0, a 256x256 target), then
        /// 800x600 by default after SetRenderTarget(0, null).
        /// </summary>
        public Viewport Viewport
        {
            get
            {
                RenderTarget2D target = renderTargets[0];
                return target != null
                    ? new Viewport { Width = target.Width, Height = target.Height }
                    : new Viewport { Width = PresentationParameters.BackBufferWidth, Height = PresentationParameters.BackBufferHeight };
            }
        }

        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { renderTargets[renderTargetIndex] = renderTarget; }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct { }
        public void Dispose() { IsDisposed = true; }
    }

    public abstract class Texture : GraphicsResource
    {
        protected Texture(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }
    }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct { }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height) { }
    }

    public class RenderTarget2D : GraphicsResource
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format) : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Returns one blank texture of the target's size, made on the first call and the same
        /// object after; nothing drawn into the target reaches it.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (texture == null) texture = new Texture2D(GraphicsDevice, Width, Height);
            return texture;
        }
    }

    public class SpriteFont
    {
        internal const int GlyphWidth = 10;

        internal SpriteFont() { LineSpacing = 20; }

        public int LineSpacing { get; set; }

        /// <summary>
        /// Every character counts 10 wide and each line LineSpacing (20) high, where XNA uses each
        /// glyph's size; e.g. "ab", newline, "cde" is 30 by 40, and a trailing newline adds an
        /// empty line.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            if (text.Length == 0) return Vector2.Zero;
            string[] lines = text.Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * GlyphWidth, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        /// <summary>
        /// No state is tracked, so Draw outside Begin/End or a second Begin does not throw
        /// InvalidOperationException as in XNA.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
    }

    public sealed class EffectParameter
    {
        private EffectParameterCollection structureMembers;

        internal EffectParameter() { }

        public EffectParameterCollection StructureMembers
        {
            get { return structureMembers ?? (structureMembers = new EffectParameterCollection()); }
        }

        public void SetValue(float value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { }
    }

    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> byName = new Dictionary<string, EffectParameter>();
        private readonly List<EffectParameter> byIndex = new List<EffectParameter>();

        internal EffectParameterCollection() { }

        /// <summary>
        /// Any name gives a parameter, made on first lookup and the same object after; XNA returns
        /// null for a name the effect does not declare.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!byName.TryGetValue(name, out parameter)) byName[name] = parameter = new EffectParameter();
                return parameter;
            }
        }

        /// <summary>
        /// The list grows to fit, so [3] on an empty collection adds four parameters; a negative
        /// index still throws.
        /// </summary>
        public EffectParameter this[int index]
        {
            get
            {
                while (byIndex.Count <= index) byIndex.Add(new EffectParameter());
                return byIndex[index];
            }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass() { }

        public void Begin() { }
        public void End() { }
    }

    public sealed class EffectPassCollection
    {
        private readonly EffectPass[] passes = { new EffectPass() };

        internal EffectPassCollection() { }

        public int Count { get { return passes.Length; } }
        public EffectPass this[int index] { get { return passes[index]; } }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique() { }

        public EffectPassCollection Passes { get { return passes; } }
    }

    public sealed class EffectTechniqueCollection
    {
        /// <summary>
        /// One technique holding one pass, whatever effect is loaded; only index 0 is valid and
        /// techniques cannot be looked up by name.
        /// </summary>
        private readonly EffectTechnique[] techniques = { new EffectTechnique() };

        internal EffectTechniqueCollection() { }

        public EffectTechnique this[int index] { get { return techniques[index]; } }
    }

    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();

        internal Effect(GraphicsDevice graphicsDevice) : base(graphicsDevice) { CurrentTechnique = techniques[0]; }

        public EffectParameterCollection Parameters { get { return parameters; } }
        public EffectTechniqueCollection Techniques { get { return techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex) { }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) : base(graphicsDevice) { }
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static int SizeInBytes { get { return 24; } }
    }

    public class VertexBuffer : GraphicsResource
    {
        private Array data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) : base(graphicsDevice) { SizeInBytes = sizeInBytes; }

        public int SizeInBytes { get; private set; }

        public void SetData<T>(T[] data) where T : struct { this.data = (T[])data.Clone(); }

        /// <summary>
        /// offsetInBytes and vertexStride are ignored: the elementCount elements from startIndex
        /// replace the whole stored contents, so SetData(48, v, 2, 3, 24) keeps just v[2], v[3],
        /// v[4], at the start.
        /// </summary>
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            T[] copy = new T[elementCount];
            Array.Copy(data, startIndex, copy, 0, elementCount);
            this.data = copy;
        }

        /// <summary>
        /// Copies as many stored elements as both arrays hold and leaves data untouched when
        /// nothing of type T was stored; a WriteOnly buffer reads back here, where XNA throws
        /// NotSupportedException.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            T[] stored = this.data as T[];
            if (stored != null) Array.Copy(stored, data, Math.Min(stored.Length, data.Length));
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) : base(graphicsDevice) { }

        public void SetData<T>(T[] data) where T : struct { }
    }

    public sealed class ModelBone
    {
        internal ModelBone() { Transform = Matrix.Identity; }

        public Matrix Transform { get; set; }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh() { }

        public BoundingSphere BoundingSphere { get; internal set; }
        public ModelBone ParentBone { get; internal set; }
        public VertexBuffer VertexBuffer { get; internal set; }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    public sealed class Model
    {
        internal Model() { Meshes = new ModelMeshCollection(new ModelMesh[0]); }

        // The blank placeholder: one mesh holding the eight corners of a 100-unit box.
        internal static Model Placeholder()
        {
            VertexPositionColorTexture[] corners = new VertexPositionColorTexture[8];
            for (int i = 0; i < 8; i++)
                corners[i].Position = new Vector3((i & 1) * 100 - 50, (i >> 1 & 1) * 100 - 50, (i >> 2) * 100 - 50);
            ModelMesh mesh = new ModelMesh { ParentBone = new ModelBone(), VertexBuffer = new VertexBuffer(null, 8 * VertexPositionColorTexture.SizeInBytes, BufferUsage.WriteOnly) };
            mesh.VertexBuffer.SetData(corners);
            // Radius 87 is the half-diagonal, 50 times root 3 or about 86.6, rounded up so every
            // corner lies inside.
            mesh.BoundingSphere = new BoundingSphere(Vector3.Zero, 87f);
            return new Model { Meshes = new ModelMeshCollection(new[] { mesh }) };
        }

        public ModelMeshCollection Meshes { get; private set; }
    }
}
