// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.Audio (XACT). Silent; volumes, variables and play state are kept.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, float> volumes = new Dictionary<string, float>();

        /// <summary>
        /// The settings file is never read here; XNA loads it and throws if it is missing.
        /// </summary>
        public AudioEngine(string settingsFile) { }

        public AudioCategory GetCategory(string name)
        {
            lock (volumes) if (!volumes.ContainsKey(name)) volumes[name] = 1f;
            return new AudioCategory(this, name);
        }

        public void Update() { }
        public void Dispose() { }

        internal float this[string category]
        {
            get { lock (volumes) return volumes[category]; }
            set { lock (volumes) volumes[category] = value; }
        }
    }

    public struct AudioCategory
    {
        private readonly AudioEngine engine;
        private readonly string name;

        internal AudioCategory(AudioEngine engine, string name) { this.engine = engine; this.name = name; }

        public string Name { get { return name; } }

        // Stand-in only: the volume last set through SetVolume (1 until then).
        public float Volume { get { return engine[name]; } }

        public void SetVolume(float volume) { engine[name] = volume; }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { }

        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }

        public Cue GetCue(string name) { return new Cue(name); }
        public void Dispose() { }
    }

    // A silent cue lasts two seconds of game time once played, then reads as stopped.
    public class Cue : IDisposable
    {
        private readonly Playhead playhead = new Playhead(TimeSpan.FromSeconds(2));
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();

        internal Cue(string name) { Name = name; }

        public string Name { get; private set; }
        public bool IsPlaying { get { return playhead.IsPlaying; } }
        public bool IsPaused { get { return playhead.IsPaused; } }
        public bool IsStopped { get { return !playhead.IsPlaying && !playhead.IsPaused; } }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// A second Play restarts the two seconds, where XNA throws for a cue that has already been
        /// played.
        /// </summary>
        public void Play() { playhead.Play(); }
        public void Pause() { playhead.Pause(); }
        public void Resume() { playhead.Resume(); }
        /// <summary>
        /// options is ignored: the cue stops at once, where AsAuthored in XNA follows the sound's
        /// authored stop.
        /// </summary>
        public void Stop(AudioStopOptions options) { playhead.Stop(); }
        public void Dispose() { playhead.Stop(); IsDisposed = true; }

        public void SetVariable(string name, float value) { lock (variables) variables[name] = value; }

        public float GetVariable(string name)
        {
            float value;
            lock (variables) return variables.TryGetValue(name, out value) ? value : 0f;
        }
    }
}
