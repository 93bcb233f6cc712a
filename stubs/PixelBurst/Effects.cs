// Stand-in for the game's engine (PixelBurst_Core), headless: the post-process effects. Nothing is drawn; each keeps the values the game sets and reads.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    public class GaussianBlur : PostProcessEffect
    {
        int downSampleAmount = 1;

        public float BlurIntensity { get; private set; } = 1f;

        public void SetBlurIntensity(float intensity) { BlurIntensity = intensity; }
        public void SetDwnSmpAmt(int amount) { downSampleAmount = amount; }
    }

    /// <summary>Every intensity is a factor; 1 leaves the picture as it is.</summary>
    public class ColorAdjust : PostProcessEffect
    {
        public ColorAdjust() { ResetToDefaults(); }

        public float SaturationIntensity { get; set; }
        public float ContrastIntensity { get; set; }
        public float BrightnessIntensity { get; set; }
        public float GreenIntensity { get; set; }
        public float BlueIntensity { get; set; }

        public void ResetToDefaults()
        {
            SaturationIntensity = ContrastIntensity = BrightnessIntensity = GreenIntensity = BlueIntensity = 1f;
        }
    }

    /// <summary>Bright-pass extract, blur and recombine; the blur and the colour adjustment are its own.</summary>
    public class Bloom : PostProcessEffect
    {
        public float BloomIntensity { get; set; } = 1f;
        public float ExtractIntensity { get; set; } = 1f;
        public GaussianBlur GaussianBlur { get; } = new GaussianBlur();
        public ColorAdjust ColorAdjust { get; } = new ColorAdjust();
    }

    public class Refract : PostProcessEffect
    {
        readonly List<Sprite> sprites = new List<Sprite>();

        public float RefractIntensity { get; set; }

        public void AddRefractSprite(Sprite sprite) { if (!sprites.Contains(sprite)) sprites.Add(sprite); }
        public void RemoveRefractSprite(Sprite sprite) { sprites.Remove(sprite); }
    }

    public class Noise : PostProcessEffect
    {
        public float NoiseIntensity { get; set; }

        /// <summary>Writes the noisy copy of source into destination and returns destination's texture.</summary>
        public Texture2D ApplyEffect(GameTime gameTime, Texture2D source, RenderTarget2D destination)
        {
            return destination == null ? source : destination.GetTexture();
        }
    }

    public class ColorInvert : PostProcessEffect
    {
    }

    /// <summary>2-D lighting: registered sprites are lit by the point lights through their normal maps.</summary>
    public class NorMap2D : PostProcessEffect
    {
        public class NorMapSprite
        {
            readonly Sprite diffuse, normalMap;

            public NorMapSprite(Sprite diffuse, Sprite normalMap)
            {
                this.diffuse = diffuse;
                this.normalMap = normalMap;
            }
        }

        public class PointLight
        {
            public PointLight(Vector3 pos, Color diffuseColor, Color specularColor, float attenuation)
            {
                Pos = pos;
                DiffuseColor = diffuseColor;
                SpecularColor = specularColor;
                Attenuation = attenuation;
            }

            public Vector3 Pos { get; set; }
            public Color DiffuseColor { get; set; }
            public Color SpecularColor { get; set; }
            public float Attenuation { get; set; }
        }

        readonly List<NorMapSprite> sprites = new List<NorMapSprite>();
        readonly List<PointLight> lights = new List<PointLight>();

        public Color AmbientColor { get; set; } = Color.White;
        public Color SpecularColor { get; set; } = Color.White;
        public float SpecularIntensity { get; set; } = 1f;

        public void AddSprite(NorMapSprite sprite) { if (!sprites.Contains(sprite)) sprites.Add(sprite); }
        public void RemoveSprite(NorMapSprite sprite) { sprites.Remove(sprite); }
        public void AddPointLight(PointLight light) { if (!lights.Contains(light)) lights.Add(light); }
        public void RemovePointLight(PointLight light) { lights.Remove(light); }
    }
}
