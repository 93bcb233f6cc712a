// Stand-in for the game's engine (PixelBurst_Core), headless: keyed curves over time in ms, their players, and springs. Players advance only by the time they are given.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    /// <summary>One float channel: keys sorted by time, Hermite segments with linear or smooth tangents, pre/post loop types.</summary>
    internal class FloatCurve
    {
        readonly List<float> pos = new List<float>();
        readonly List<float> val = new List<float>();
        float[] tanIn, tanOut;
        CurveTangent tangent = CurveTangent.Linear;

        public CurveLoopType PreLoop = CurveLoopType.Constant;
        public CurveLoopType PostLoop = CurveLoopType.Constant;

        public int Count { get { return pos.Count; } }
        public float Timeline { get { return pos.Count == 0 ? 0 : pos[pos.Count - 1]; } }

        public CurveTangent Tangent
        {
            get { return tangent; }
            set { tangent = value; tanIn = null; }
        }

        public void Add(float t, float v)
        {
            int i = pos.Count;
            while (i > 0 && pos[i - 1] > t) i--;
            pos.Insert(i, t);
            val.Insert(i, v);
            tanIn = null;
        }

        public void Set(float t, float v)
        {
            int i = pos.IndexOf(t);
            if (i < 0)
                Add(t, v);
            else
            {
                val[i] = v;
                tanIn = null;
            }
        }

        public void Recalculate() { tanIn = null; }

        void ComputeTangents()
        {
            int n = pos.Count;
            tanIn = new float[n];
            tanOut = new float[n];
            for (int k = 0; k < n; k++)
            {
                float dIn = k > 0 ? val[k] - val[k - 1] : 0;
                float dOut = k < n - 1 ? val[k + 1] - val[k] : 0;
                if (tangent == CurveTangent.Smooth && k > 0 && k < n - 1)
                {
                    float span = pos[k + 1] - pos[k - 1];
                    float d = val[k + 1] - val[k - 1];
                    tanIn[k] = span == 0 ? 0 : d * (pos[k] - pos[k - 1]) / span;
                    tanOut[k] = span == 0 ? 0 : d * (pos[k + 1] - pos[k]) / span;
                }
                else
                {
                    tanIn[k] = dIn;
                    tanOut[k] = dOut;
                }
            }
        }

        float Inside(float t)
        {
            int n = pos.Count;
            if (t <= pos[0]) return val[0];
            if (t >= pos[n - 1]) return val[n - 1];
            int i = 0;
            while (pos[i + 1] < t) i++;
            float p0 = pos[i], p1 = pos[i + 1];
            if (p1 == p0) return val[i + 1];
            float s = (t - p0) / (p1 - p0), s2 = s * s, s3 = s2 * s;
            return val[i] * (2 * s3 - 3 * s2 + 1) + tanOut[i] * (s3 - 2 * s2 + s)
                + val[i + 1] * (-2 * s3 + 3 * s2) + tanIn[i + 1] * (s3 - s2);
        }

        public float Evaluate(float t)
        {
            int n = pos.Count;
            if (n == 0) return 0;
            if (n == 1) return val[0];
            if (tanIn == null) ComputeTangents();
            float first = pos[0], last = pos[n - 1], len = last - first;
            if ((t >= first && t <= last) || len <= 0)
                return Inside(t);

            CurveLoopType type = t < first ? PreLoop : PostLoop;
            float cycle = (float)Math.Floor((t - first) / len);
            float local = t - cycle * len;
            if (type == CurveLoopType.Cycle)
                return Inside(local);
            if (type == CurveLoopType.CycleOffset)
                return Inside(local) + cycle * (val[n - 1] - val[0]);
            if (type == CurveLoopType.Linear)
            {
                if (t < first)
                    return val[0] - (first - t) * (val[1] - val[0]) / Math.Max(pos[1] - pos[0], 1e-6f);
                return val[n - 1] + (t - last) * (val[n - 1] - val[n - 2]) / Math.Max(pos[n - 1] - pos[n - 2], 1e-6f);
            }
            return t < first ? val[0] : val[n - 1];
        }
    }

    /// <summary>A scalar curve over time in ms.</summary>
    public class PBCurve
    {
        internal readonly FloatCurve curve = new FloatCurve();

        public CurveLoopType PreLoop { get { return curve.PreLoop; } set { curve.PreLoop = value; } }
        public CurveLoopType PostLoop { get { return curve.PostLoop; } set { curve.PostLoop = value; } }
        public float Timeline { get { return curve.Timeline; } }

        public void AddKey(CurveKey key) { curve.Add(key.Position, key.Value); }
        public void AddKey(float time, float value) { curve.Add(time, value); }
        public void SetValue(float time, float value) { curve.Set(time, value); }
        public void ComputeTangents(CurveTangent tangent) { curve.Tangent = tangent; }
        public float Evaluate(float time) { return curve.Evaluate(time); }
    }

    /// <summary>A Vector2 path over time in ms (two channels).</summary>
    public class Vector2Curve
    {
        internal readonly FloatCurve x = new FloatCurve(), y = new FloatCurve();

        public float Timeline { get { return Math.Max(x.Timeline, y.Timeline); } }
        public CurveLoopType SetLoopType
        {
            set { x.PreLoop = x.PostLoop = y.PreLoop = y.PostLoop = value; }
        }

        public void AddKey(float time, Vector2 value)
        {
            x.Add(time, value.X);
            y.Add(time, value.Y);
        }

        public void SetValue(float time, Vector2 value)
        {
            x.Set(time, value.X);
            y.Set(time, value.Y);
        }

        public void SetTangentType(CurveTangent tangent) { x.Tangent = y.Tangent = tangent; }
        public Vector2 Evaluate(float time) { return new Vector2(x.Evaluate(time), y.Evaluate(time)); }
    }

    /// <summary>A colour over time in ms, one channel per component.</summary>
    public class ColorCurve
    {
        readonly FloatCurve r = new FloatCurve(), g = new FloatCurve(), b = new FloatCurve(), a = new FloatCurve();

        IEnumerable<FloatCurve> All { get { yield return r; yield return g; yield return b; yield return a; } }

        public CurveLoopType PreLoopType { set { foreach (FloatCurve c in All) c.PreLoop = value; } }
        public CurveLoopType PostLoopType { set { foreach (FloatCurve c in All) c.PostLoop = value; } }
        public float Timeline { get { return a.Timeline; } }

        public void AddColorKey(Color color, float time)
        {
            r.Add(time, color.R);
            g.Add(time, color.G);
            b.Add(time, color.B);
            a.Add(time, color.A);
        }

        public void RecalculateTangents() { foreach (FloatCurve c in All) c.Recalculate(); }

        static byte Clamp(float v) { return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(v))); }

        public Color GetColor(float time)
        {
            return new Color(Clamp(r.Evaluate(time)), Clamp(g.Evaluate(time)), Clamp(b.Evaluate(time)), Clamp(a.Evaluate(time)));
        }

        public byte GetAlpha(float time) { return Clamp(a.Evaluate(time)); }
    }

    /// <summary>Keyframed pan, rotation (as keyed, degrees by convention) and scale over time in ms.</summary>
    public class MotionScript
    {
        public Vector2Curve PanPath { get; } = new Vector2Curve();
        public Vector2Curve ScalePath { get; } = new Vector2Curve();
        public PBCurve RotationCurve { get; } = new PBCurve();

        public float Timeline { get { return Math.Max(PanPath.Timeline, Math.Max(ScalePath.Timeline, RotationCurve.Timeline)); } }

        public void AddKey(float time, Vector2 pan, float rotation, Vector2 scale)
        {
            PanPath.AddKey(time, pan);
            RotationCurve.AddKey(time, rotation);
            ScalePath.AddKey(time, scale);
        }

        public void SetValue(float time, Vector2 pan, float rotation, Vector2 scale)
        {
            PanPath.SetValue(time, pan);
            RotationCurve.SetValue(time, rotation);
            ScalePath.SetValue(time, scale);
        }

        public void SetCurveType(CurveLoopType loop)
        {
            PanPath.SetLoopType = loop;
            ScalePath.SetLoopType = loop;
            RotationCurve.PreLoop = RotationCurve.PostLoop = loop;
        }

        public void SetTangentType(CurveTangent tangent)
        {
            PanPath.SetTangentType(tangent);
            ScalePath.SetTangentType(tangent);
            RotationCurve.ComputeTangents(tangent);
        }

        public Vector2 GetPan(float time) { return PanPath.Evaluate(time); }
        public float GetRotation(float time) { return RotationCurve.Evaluate(time); }
        public Vector2 GetScale(float time) { return ScalePath.Evaluate(time); }
    }

    /// <summary>Names one channel of a GenericScript and its components, e.g. ("Scale", "X, Y", ',').</summary>
    public class CurveBinding
    {
        public string Name { get; private set; }
        public string[] Components { get; private set; }

        public CurveBinding(string name) : this(name, "Value", ',') { }

        public CurveBinding(string name, string components, char separator)
        {
            Name = name;
            Components = components.Split(separator);
        }
    }

    /// <summary>Multi-channel float curves over time in ms.</summary>
    public class GenericScript
    {
        internal readonly Dictionary<string, FloatCurve[]> channels = new Dictionary<string, FloatCurve[]>();

        public GenericScript(CurveBinding[] bindings, CurveLoopType loopType)
        {
            foreach (CurveBinding b in bindings)
            {
                FloatCurve[] curves = new FloatCurve[b.Components.Length];
                for (int i = 0; i < curves.Length; i++)
                    curves[i] = new FloatCurve { PreLoop = loopType, PostLoop = loopType };
                channels[b.Name] = curves;
            }
        }

        public float Timeline
        {
            get
            {
                float t = 0;
                foreach (FloatCurve[] c in channels.Values) t = Math.Max(t, c[0].Timeline);
                return t;
            }
        }

        public void AddKey(string channel, float[] values, float time)
        {
            FloatCurve[] curves = channels[channel];
            for (int i = 0; i < curves.Length; i++)
                curves[i].Add(time, values[i]);
        }

        public void AddKey<T>(string channel, T value, Converter<T, float[]> converter, float time)
        {
            AddKey(channel, converter(value), time);
        }

        public void SetLoopType(string channel, CurveLoopType loopType)
        {
            foreach (FloatCurve c in channels[channel])
                c.PreLoop = c.PostLoop = loopType;
        }

        internal float[] Evaluate(string channel, float time)
        {
            FloatCurve[] curves = channels[channel];
            float[] result = new float[curves.Length];
            for (int i = 0; i < curves.Length; i++)
                result[i] = curves[i].Evaluate(time);
            return result;
        }
    }

    public static class Converters
    {
        public static Vector2 ConvertToVector2(float[] values) { return new Vector2(values[0], values[1]); }
        public static Color ConvertToColor(float[] values) { return new Color(new Vector4(values[0], values[1], values[2], values[3])); }
        public static float[] Vector2ToFloats(Vector2 v) { return new float[] { v.X, v.Y }; }
    }

    /// <summary>
    /// Plays a script along its timeline (ms). Players start unpaused and out of the world. PlayCount plays
    /// (-1 for ever); after the last play the player pauses at the end and raises ScriptCompletedEvent.
    /// EvaluateAction runs after each evaluation.
    /// </summary>
    public abstract class ScriptPlayer : PBComponent
    {
        int playsDone;
        protected float lastStepMs;

        public int PlayCount { get; set; } = 1;
        public float PlayRate { get; set; } = 1f;
        public bool IsPaused { get; private set; }
        public bool IsCompleted { get; private set; }
        public float TimelinePos { get; private set; }
        public abstract float Timeline { get; }
        public Action EvaluateAction { get; set; }
        public event ScriptCompleted ScriptCompletedEvent;

        public void Play() { IsPaused = false; }
        public void Pause() { IsPaused = true; }

        public void Reset()
        {
            TimelinePos = 0;
            playsDone = 0;
            IsCompleted = false;
            Sample(0, true);
        }

        public void Seek(float time)
        {
            TimelinePos = time;
            Sample(time, true);
        }

        public override void Update(GameTime gameTime) { Update((float)gameTime.ElapsedGameTime.TotalMilliseconds); }
        public void Update(int ms) { Update((float)ms); }

        public void Update(float ms)
        {
            if (IsPaused)
                return;
            lastStepMs = ms;
            float length = Timeline;
            TimelinePos += ms * PlayRate;
            if (TimelinePos < length)
            {
                Step();
                return;
            }
            playsDone++;
            if (PlayCount < 0 || playsDone < PlayCount)
            {
                TimelinePos = length > 0 ? TimelinePos % length : 0;
                Step();
                return;
            }
            TimelinePos = length;
            Step();
            IsPaused = true;
            IsCompleted = true;
            OnCompleted();
            ScriptCompletedEvent?.Invoke();
        }

        void Step()
        {
            Sample(TimelinePos, false);
            EvaluateAction?.Invoke();
            OnEvaluated();
        }

        /// <summary>Computes the values at time; snap skips any spring smoothing.</summary>
        protected abstract void Sample(float time, bool snap);
        protected virtual void OnEvaluated() { }
        protected virtual void OnCompleted() { }

        protected Vector2 Smooth(Spring spring, Vector2 current, Vector2 target, bool snap)
        {
            if (spring == null || snap || lastStepMs <= 0)
                return target;
            return current + new Vector2(spring.CalculateForce(current.X, target.X).X, spring.CalculateForce(current.Y, target.Y).X) / lastStepMs;
        }
    }

    public class ColorCurvePlayer : ScriptPlayer
    {
        public delegate void EvaluatedEventHandler();
        public delegate void CompletedEventHandler();
        public event EvaluatedEventHandler Evaluated;
        public event CompletedEventHandler Completed;

        readonly ColorCurve curve;
        Color color;

        public ColorCurvePlayer(ColorCurve curve)
        {
            this.curve = curve;
            color = curve.GetColor(0);
        }

        public override float Timeline { get { return curve.Timeline; } }
        public Color GetColor() { return color; }
        public byte GetAlpha() { return color.A; }

        protected override void Sample(float time, bool snap) { color = curve.GetColor(time); }
        protected override void OnEvaluated() { Evaluated?.Invoke(); }
        protected override void OnCompleted() { Completed?.Invoke(); }
    }

    public class PBCurvePlayer : ScriptPlayer
    {
        public delegate void EvaluatedEventHandler();
        public delegate void CompletedEventHandler();
        public event EvaluatedEventHandler Evaluated;
        public event CompletedEventHandler Completed;

        readonly PBCurve curve;
        readonly Spring spring;
        float value;

        public PBCurvePlayer(PBCurve curve, Spring spring = null)
        {
            this.curve = curve;
            this.spring = spring;
            value = curve.Evaluate(0);
        }

        public override float Timeline { get { return curve.Timeline; } }
        public float Evaluate() { return value; }

        protected override void Sample(float time, bool snap)
        {
            value = Smooth(spring, new Vector2(value), new Vector2(curve.Evaluate(time)), snap).X;
        }
        protected override void OnEvaluated() { Evaluated?.Invoke(); }
        protected override void OnCompleted() { Completed?.Invoke(); }
    }

    public class MotionScriptPlayer : ScriptPlayer
    {
        public delegate void EvaluatedEventHandler();
        public delegate void CompletedEventHandler();
        public event EvaluatedEventHandler Evaluated;
        public event CompletedEventHandler Completed;

        readonly Spring spring;
        Vector2 pan, scale;
        float rotation;

        public MotionScriptPlayer() : this(new MotionScript()) { }

        public MotionScriptPlayer(MotionScript script, Spring spring = null)
        {
            Script = script;
            this.spring = spring;
            Sample(0, true);
        }

        public MotionScript Script { get; set; }
        public override float Timeline { get { return Script.Timeline; } }
        public Vector2 GetPan() { return pan; }
        public float GetRotation() { return rotation; }
        public Vector2 GetScale() { return scale; }

        protected override void Sample(float time, bool snap)
        {
            pan = Smooth(spring, pan, Script.GetPan(time), snap);
            scale = Smooth(spring, scale, Script.GetScale(time), snap);
            rotation = Smooth(spring, new Vector2(rotation), new Vector2(Script.GetRotation(time)), snap).X;
        }
        protected override void OnEvaluated() { Evaluated?.Invoke(); }
        protected override void OnCompleted() { Completed?.Invoke(); }
    }

    public class GenericScriptPlayer : ScriptPlayer
    {
        readonly GenericScript script;

        public GenericScriptPlayer(GenericScript script) { this.script = script; }

        public override float Timeline { get { return script.Timeline; } }
        public float[] Evaluate(string channel) { return script.Evaluate(channel, TimelinePos); }
        public T Evaluate<T>(string channel, Converter<float[], T> converter) { return converter(Evaluate(channel)); }

        protected override void Sample(float time, bool snap) { }
    }

    /// <summary>Moves a point along a path of timed points (ms).</summary>
    public class PathPlayer : ScriptPlayer
    {
        Vector2 position;

        public Vector2Curve Path { get; } = new Vector2Curve();

        public void AddPoint(float time, Vector2 point)
        {
            Path.AddKey(time, point);
            if (TimelinePos == 0) position = Path.Evaluate(0);
        }

        public override float Timeline { get { return Path.Timeline; } }
        public Vector2 Evaluate() { return position; }

        protected override void Sample(float time, bool snap) { position = Path.Evaluate(time); }
    }

    /// <summary>A stateless spring: the force is (target - current) * stiffness; callers divide it by the frame's ms.</summary>
    public class Spring
    {
        public float RestLength { get; set; }
        public float Stiffness { get; set; }

        public Spring(float restLength, float stiffness)
        {
            RestLength = restLength;
            Stiffness = stiffness;
        }

        public Vector2 CalculateForce(float newValue, float targetVal)
        {
            return new Vector2((targetVal - newValue) * Stiffness, 0);
        }

        public Vector2 CalculateForce(Vector2 current, Vector2 target, ref Vector2[] forces)
        {
            Vector2 force = (target - current) * Stiffness;
            forces[0] = force;
            return force;
        }

        public Vector3 CalculateForce(Vector3 current, Vector3 target, ref Vector3[] forces)
        {
            Vector3 force = (target - current) * Stiffness;
            forces[0] = force;
            return force;
        }
    }

    /// <summary>A mass on a spring: force = (stiffness * stretch - damping * velocity) / mass, velocity taken from the last call.</summary>
    public class HarmonicSpring
    {
        public float SpringStiffness = 1f;
        public float mass = 1f;
        public float SpringLength;
        Vector2? last;

        public Vector2 CalculateForce(Vector2 current, Vector2 target, float damping, ref Vector2[] forces)
        {
            Vector2 velocity = last.HasValue ? current - last.Value : Vector2.Zero;
            last = current;
            Vector2 stretch = target - current;
            float length = (float)Math.Sqrt(stretch.LengthSquared());
            if (length > 0 && SpringLength != 0)
                stretch -= stretch / length * Math.Min(SpringLength, length);
            Vector2 force = (stretch * SpringStiffness - velocity * damping) / (mass == 0 ? 1f : mass);
            forces[0] = force;
            forces[1] = velocity;
            return force;
        }
    }
}
