// Stand-in for XNA Framework 3.1 graphics: nothing is rendered. Textures keep their size and
// pixels, the other objects keep their state, and SpriteBatch keeps what the current frame drew.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }
    public enum SurfaceFormat { Color }
    public enum TextureUsage { Linear }
    public enum SetDataOptions { None }
    public enum Blend { Zero, One, DestinationColor }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
    }

    public struct Viewport
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class RenderState
    {
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class TextureCollection
    {
        private readonly Texture2D[] textures = new Texture2D[16];

        public Texture2D this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }

    /// <summary>
    /// One sprite drawn to the screen in the current frame.
    /// </summary>
    public struct SpriteDraw
    {
        public Texture2D Texture;
        public Vector2 Position;
        public Color Color;
    }

    /// <summary>
    /// One text drawn to the screen in the current frame.
    /// </summary>
    public struct SpriteText
    {
        public string Text;
        public Vector2 Position;
        public Color Color;
    }

    public class GraphicsDevice
    {
        private RenderTarget2D renderTarget;

        internal GraphicsDevice()
        {
            PresentationParameters = new PresentationParameters();
            RenderState = new RenderState();
            Textures = new TextureCollection();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public TextureCollection Textures { get; private set; }

        /// <summary>
        /// What the current frame drew to the screen (stand-in only).
        /// </summary>
        public List<SpriteDraw> FrameDraws { get; } = new List<SpriteDraw>();
        public List<SpriteText> FrameTexts { get; } = new List<SpriteText>();

        internal bool DrawingToScreen { get { return renderTarget == null; } }

        internal void Resize(int width, int height)
        {
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            Viewport = new Viewport { Width = width, Height = height };
        }

        /// <summary>
        /// Clearing the screen forgets what the frame drew so far; clearing a render target fills
        /// its pixels.
        /// </summary>
        public void Clear(Color color)
        {
            if (renderTarget != null)
                Array.Fill(renderTarget.GetTexture().pixels, color.PackedValue);
            else
            {
                FrameDraws.Clear();
                FrameTexts.Clear();
            }
        }

        public void SetRenderTarget(int index, RenderTarget2D target)
        {
            renderTarget = target;
        }

        public RenderTarget GetRenderTarget(int index)
        {
            return renderTarget;
        }

        /// <summary>
        /// Empty in this stub: the destination keeps its pixels, whereas XNA copies the back buffer
        /// into it.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D destination) { }
    }

    public class Texture2D
    {
        internal readonly uint[] pixels;
        internal bool ofRenderTarget;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage,
            SurfaceFormat format)
            : this(width, height) { }

        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new uint[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void GetData<T>(T[] data) where T : struct
        {
            MemoryMarshal.Cast<uint, T>(pixels.AsSpan()).Slice(0, data.Length).CopyTo(data);
        }

        /// <summary>
        /// As on the device, a render target's texture is written only by drawing into its target.
        /// </summary>
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            if (ofRenderTarget)
                throw new InvalidOperationException("SetData on a render target's texture");
            MemoryMarshal.Cast<T, uint>(data.AsSpan(startIndex, elementCount)).CopyTo(pixels);
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height) { }
    }

    public abstract class RenderTarget { }

    public class RenderTarget2D : RenderTarget
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(width, height) { ofRenderTarget = true };
        }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    /// <summary>
    /// A fixed-width font: each character is half the font size wide plus the spacing, and a line is
    /// the font size high.
    /// </summary>
    public class SpriteFont
    {
        private readonly float size, spacing;

        internal SpriteFont(float size, float spacing)
        {
            this.size = size;
            this.spacing = spacing;
        }

        /// <summary>
        /// Every character counts the same here: with size 20 and spacing 1, "ab\ncde" measures (3
        /// × 11, 2 × 20) = (33, 40). XNA's SpriteFont uses each glyph's own width and the font's
        /// line spacing.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * (size / 2 + spacing), lines.Length * size);
        }
    }

    public class SpriteBatch
    {
        private readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End keep no state in this stub, so Draw and DrawString record even without a
        /// Begin, where XNA's SpriteBatch throws; each sprite is recorded at its Draw call rather
        /// than drawn at End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Record(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            // Only the rectangle's top-left corner is recorded; its size, which XNA stretches the
            // texture to, is dropped.
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            // The source rectangle is ignored, as are the rotation, origin, scale, effects and
            // depth in the longer overloads below.
            Record(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Record(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            if (device.DrawingToScreen)
                device.FrameTexts.Add(new SpriteText { Text = text, Position = position, Color = color });
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            // Rotation, origin, scale, effects and depth are dropped, so a scaled text is recorded
            // the same as an unscaled one, while XNA draws it transformed.
            DrawString(spriteFont, text, position, color);
        }

        private void Record(Texture2D texture, Vector2 position, Color color)
        {
            if (device.DrawingToScreen)
                device.FrameDraws.Add(new SpriteDraw { Texture = texture, Position = position, Color = color });
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public List<EffectPass> Passes { get; } = new List<EffectPass> { new EffectPass() };
    }

    public class Effect
    {
        internal Effect() { }

        public List<EffectTechnique> Techniques { get; } = new List<EffectTechnique> { new EffectTechnique() };
        public void Begin() { }
        public void End() { }
    }

    public class BasicDirectionalLight
    {
        public Vector3 DiffuseColor { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 SpecularColor { get; set; }
        public bool Enabled { get; set; }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect() { }

        public Vector3 AmbientLightColor { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; } = new BasicDirectionalLight();
        public bool LightingEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }

    public class ModelMesh
    {
        internal ModelMesh(string name)
        {
            Name = name;
            Effects = new List<Effect> { new BasicEffect() };
        }

        public string Name { get; private set; }
        public List<Effect> Effects { get; private set; }
        public void Draw() { }
    }

    public class Model
    {
        internal Model(List<ModelMesh> meshes)
        {
            Meshes = meshes;
        }

        public List<ModelMesh> Meshes { get; private set; }
    }
}
