// Stand-in for the game's engine (PixelBurst_Core), headless: cut-out rigs (sprites tacked into a hierarchy and moved by motion scripts) and frame animations. Nothing is drawn; the sprites' placement is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace PixelBurst_Core
{
    /// <summary>
    /// One sprite of a rig. It sits at LocalTranslation from its parent (or from the rig's position), unless its
    /// motion script player is set: then the player's pan, rotation (radians) and scale place it.
    /// </summary>
    public class CutOutSegment
    {
        internal readonly Sprite sprite;
        internal readonly string name;
        internal CutOutSegment parent;
        internal Vector2 scale = Vector2.One;

        public MotionScriptPlayer motionScipt;

        public CutOutSegment(Sprite sprite, string name)
        {
            this.sprite = sprite;
            this.name = name;
        }

        public Vector2 LocalTranslation { get; private set; }

        public void Translate(Vector2 offset) { LocalTranslation += offset; }

        /// <summary>Scales this segment's own sprite only; segments tacked to it keep their size.</summary>
        public void Scale(Vector2 scale) { this.scale = scale; }
    }

    /// <summary>Motion script players by segment name, handed to a rig by CutOutAnimation.ApplyAnimation.</summary>
    public class AnimationSequence
    {
        internal readonly Dictionary<string, MotionScriptPlayer> links = new Dictionary<string, MotionScriptPlayer>();

        public void Link(string segmentName, MotionScriptPlayer player) { links[segmentName] = player; }
    }

    /// <summary>
    /// A rig of segments. Each update ticks the segments' motion script players and places every sprite:
    /// a child's position turns with its parent's rotation and its rotation adds to the parent's. Move places
    /// the whole rig; Scale sizes it around its root segments.
    /// </summary>
    public class CutOutAnimation : PBComponent
    {
        readonly List<CutOutSegment> segments = new List<CutOutSegment>();
        Vector2 scale = Vector2.One;

        public void AddSegment(CutOutSegment segment) { segments.Add(segment); }

        /// <summary>Hangs child off parent.</summary>
        public void Tack(CutOutSegment child, CutOutSegment parent) { child.parent = parent; }

        public void Move(Vector2 position) { Coords = position; }
        public void Scale(Vector2 scale) { this.scale = scale; }

        public CutOutSegment GetMasterParent() { return segments.Find(s => s.parent == null); }

        /// <summary>Gives each linked segment its player and plays it from the start.</summary>
        public void ApplyAnimation(AnimationSequence sequence)
        {
            foreach (KeyValuePair<string, MotionScriptPlayer> link in sequence.links)
            {
                CutOutSegment segment = segments.Find(s => s.name == link.Key);
                if (segment == null)
                    continue;
                segment.motionScipt = link.Value;
                link.Value.Reset();
                link.Value.Play();
            }
        }

        public override void Update(GameTime gameTime)
        {
            foreach (CutOutSegment s in segments)
                if (s.motionScipt != null) s.motionScipt.Update(gameTime);
            foreach (CutOutSegment s in segments)
            {
                Vector2 position;
                float rotation;
                Place(s, 0, out position, out rotation);
                s.sprite.Coords = position;
                s.sprite.Rotation = rotation;
                s.sprite.Scale = scale * s.scale * (s.motionScipt != null ? s.motionScipt.GetScale() : Vector2.One);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (CutOutSegment s in segments.OrderBy(s => s.sprite.DrawOrder))
                if (s.sprite.Visible) s.sprite.Draw(gameTime);
        }

        void Place(CutOutSegment s, int depth, out Vector2 position, out float rotation)
        {
            Vector2 offset = s.motionScipt != null ? s.motionScipt.GetPan() : s.LocalTranslation;
            float own = s.motionScipt != null ? s.motionScipt.GetRotation() : 0f;
            if (s.parent == null || depth > segments.Count)
            {
                position = Coords + offset;
                rotation = own;
                return;
            }
            offset *= scale;
            Vector2 parentPosition;
            float parentRotation;
            Place(s.parent, depth + 1, out parentPosition, out parentRotation);
            float cos = (float)Math.Cos(parentRotation), sin = (float)Math.Sin(parentRotation);
            position = parentPosition + new Vector2(offset.X * cos - offset.Y * sin, offset.X * sin + offset.Y * cos);
            rotation = parentRotation + own;
        }
    }

    /// <summary>Plays the frames of a sheet (left to right, top to bottom), frameMs each; LoopCount counts the runs done.</summary>
    public class Animation : Sprite
    {
        readonly Vector2 frameSize;
        readonly int frameMs, columns, frameCount;
        int frame;
        float elapsed;
        bool playing;

        public Animation(Texture2D sheet, Vector2 frameSize, int frameMs)
        {
            Texture = sheet;
            this.frameSize = frameSize;
            this.frameMs = Math.Max(1, frameMs);
            columns = Math.Max(1, sheet.Width / Math.Max(1, (int)frameSize.X));
            frameCount = columns * Math.Max(1, sheet.Height / Math.Max(1, (int)frameSize.Y));
            ShowFrame(0);
        }

        public int LoopCount { get; private set; }
        public SpriteSheet.OutOfBoundsBehaviour AnimationCompletedBehaviour { get; set; } = SpriteSheet.OutOfBoundsBehaviour.Loop;

        public void Play() { playing = true; }

        public void Reset()
        {
            elapsed = 0;
            LoopCount = 0;
            Visible = true;
            ShowFrame(0);
        }

        public override void Update(GameTime gameTime)
        {
            if (!playing)
                return;
            elapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            while (elapsed >= frameMs)
            {
                elapsed -= frameMs;
                if (frame + 1 < frameCount)
                {
                    ShowFrame(frame + 1);
                    continue;
                }
                LoopCount++;
                if (AnimationCompletedBehaviour == SpriteSheet.OutOfBoundsBehaviour.Hide)
                {
                    playing = false;
                    Visible = false;
                    return;
                }
                ShowFrame(0);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible)
                base.Draw(gameTime);
        }

        void ShowFrame(int index)
        {
            frame = index;
            SourceRectangle = new Rectangle(index % columns * (int)frameSize.X, index / columns * (int)frameSize.Y, (int)frameSize.X, (int)frameSize.Y);
        }
    }
}
