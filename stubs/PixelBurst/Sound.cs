// Stand-in for the game's engine (PixelBurst_Core), headless: the XACT sound manager. Silent, but it knows which cues are playing and fades cue variables over game time.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace PixelBurst_Core
{
    public class SoundManager
    {
        static SoundManager instance;
        static AudioEngine engine;
        static SoundBank soundBank;
        static WaveBank waveBank;

        readonly List<Cue> cues = new List<Cue>();

        /// <summary>Most instances of one cue that may play at once; the oldest is stopped beyond it.</summary>
        public static int InstanceLimit { get; set; } = 20;

        public static AudioEngine GetAudioEngine
        {
            get
            {
                if (engine == null) InitSoundManager("", "", "");
                return engine;
            }
        }

        public static void InitSoundManager(string settingsFile, string waveBankFile, string soundBankFile)
        {
            engine = new AudioEngine(settingsFile);
            waveBank = new WaveBank(engine, waveBankFile);
            soundBank = new SoundBank(engine, soundBankFile);
        }

        public static SoundManager GetSoundManager()
        {
            if (instance == null)
            {
                if (soundBank == null) InitSoundManager("", "", "");
                instance = new SoundManager();
            }
            return instance;
        }

        List<Cue> Playing(string name)
        {
            List<Cue> result = new List<Cue>();
            lock (cues)
            {
                cues.RemoveAll(c => c.IsStopped);
                foreach (Cue c in cues) if (c.Name == name) result.Add(c);
            }
            return result;
        }

        public Cue PlaySound(string name)
        {
            List<Cue> same = Playing(name);
            for (int i = 0; i <= same.Count - InstanceLimit; i++) same[i].Stop(AudioStopOptions.Immediate);
            Cue cue = soundBank.GetCue(name);
            cue.Play();
            lock (cues) cues.Add(cue);
            return cue;
        }

        public bool IsPlaying(string name) { return Playing(name).Count > 0; }

        public Cue FindCue(string name)
        {
            List<Cue> same = Playing(name);
            return same.Count == 0 ? null : same[same.Count - 1];
        }

        public void StopSound(string name) { StopSound(name, AudioStopOptions.AsAuthored); }

        public void StopSound(string name, AudioStopOptions options)
        {
            Cue cue = FindCue(name);
            if (cue != null) cue.Stop(options);
        }

        public void StopAllInstancesOf(string name, AudioStopOptions options)
        {
            foreach (Cue c in Playing(name)) c.Stop(options);
        }

        /// <summary>Moves the variable of every playing instance of the cue to target over ms of game time.</summary>
        public void FadeVariable(string cue, float target, float ms, string variable)
        {
            foreach (Cue c in Playing(cue)) new Fade(c, variable, c.GetVariable(variable), target, ms, null).AddToLevel();
        }

        /// <summary>Plays the curve player and sets the variable from its value until it completes.</summary>
        public void FadeVariable(string cue, string variable, PBCurvePlayer player)
        {
            player.Play();
            foreach (Cue c in Playing(cue)) new Fade(c, variable, 0, 0, 0, player).AddToLevel();
        }

        class Fade : PBComponent
        {
            readonly Cue cue;
            readonly string variable;
            readonly float from, to, length;
            readonly PBCurvePlayer player;
            float time;

            public Fade(Cue cue, string variable, float from, float to, float length, PBCurvePlayer player)
            {
                this.cue = cue;
                this.variable = variable;
                this.from = from;
                this.to = to;
                this.length = length;
                this.player = player;
            }

            public override void Update(GameTime gameTime)
            {
                if (player != null)
                {
                    player.Update(gameTime);
                    cue.SetVariable(variable, player.Evaluate());
                    if (player.IsCompleted || cue.IsStopped) RemoveFromWorld();
                    return;
                }
                time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                float t = length <= 0 ? 1 : MathHelper.Clamp(time / length, 0, 1);
                cue.SetVariable(variable, MathHelper.Lerp(from, to, t));
                if (t >= 1 || cue.IsStopped) RemoveFromWorld();
            }
        }
    }
}
