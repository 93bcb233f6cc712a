// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.Media. A video is a blank picture of fixed size that plays for a fixed game time.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Video
    {
        internal Video() { }

        public int Width { get { return 320; } }
        public int Height { get { return 240; } }
        public TimeSpan Duration { get { return TimeSpan.FromSeconds(3); } }
    }

    public sealed class VideoPlayer
    {
        private Playhead playhead = new Playhead(TimeSpan.Zero);
        private Texture2D texture;

        public MediaState State
        {
            get { return playhead.IsPlaying ? MediaState.Playing : playhead.IsPaused ? MediaState.Paused : MediaState.Stopped; }
        }

        public void Play(Video video)
        {
            playhead = new Playhead(video.Duration);
            texture = new Texture2D(null, video.Width, video.Height);
            playhead.Play();
        }

        public void Stop() { playhead.Stop(); }

        public Texture2D GetTexture() { return texture; }
    }
}
