// Stand-in for the game's engine (PixelBurst_Core), headless: timers, the event scheduler, states, object pools and extension helpers. Time advances only by GameTime.ElapsedGameTime.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    public delegate void ScriptCompleted();

    /// <summary>Rings after TimeLimit ms. numberOfReps: 0 or -1 repeat for ever, n rings n times. Starts running and in the world.</summary>
    public class Timer : PBComponent
    {
        public delegate void Action();

        public static class LifeType
        {
            public const int OneShot = 1;
        }

        readonly int numberOfReps;
        int ringCount;

        public Action RingingEvent;
        public float TimeLimit { get; set; }
        public float CurrentTime { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsRinging { get; private set; }
        public bool DieWhenDone { get; set; }

        public Timer(float timeLimit, Action action = null, int numberOfReps = 0)
        {
            TimeLimit = timeLimit;
            RingingEvent = action;
            this.numberOfReps = numberOfReps;
            AddToLevel();
        }

        public void Pause() { IsPaused = true; }
        public void Resume() { IsPaused = false; }

        public void Reset()
        {
            CurrentTime = 0;
            ringCount = 0;
            IsRinging = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsPaused)
                return;
            CurrentTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (CurrentTime < TimeLimit)
                return;

            ringCount++;
            IsRinging = true;
            CurrentTime = TimeLimit > 0 ? CurrentTime - TimeLimit : 0;
            if (DieWhenDone || (numberOfReps > 0 && ringCount >= numberOfReps))
            {
                IsPaused = true;
                if (DieWhenDone)
                    RemoveFromWorld();
            }
            RingingEvent?.Invoke();
        }
    }

    /// <summary>Runs scheduled actions when its clock (ms since Reset) reaches their time.</summary>
    public class EventSchedular : PBComponent
    {
        class Entry
        {
            public System.Action Action;
            public int Time;
            public bool Fired;
        }

        readonly List<Entry> entries = new List<Entry>();
        float time;

        public bool IsPaused { get; set; }

        public void Schedule(System.Action action, int ms = 0)
        {
            Entry e = new Entry { Action = action, Time = ms };
            int i = entries.Count;
            while (i > 0 && entries[i - 1].Time > ms) i--;
            entries.Insert(i, e);
        }

        public void Reset()
        {
            time = 0;
            foreach (Entry e in entries) e.Fired = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsPaused)
                return;
            time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            for (int i = 0; i < entries.Count; i++)
            {
                Entry e = entries[i];
                if (e.Time > time)
                    break;
                if (e.Fired)
                    continue;
                e.Fired = true;
                e.Action();
                if (IsPaused)
                    break;
            }
        }
    }

    public static class StateManager
    {
        public class State
        {
            public string Name { get; private set; }
            public bool IsOn { get; private set; }

            public State(string name, bool initial = false)
            {
                Name = name;
                IsOn = initial;
            }

            public void ToggleOn() { IsOn = true; }
            public void ToggleOff() { IsOn = false; }

            public static implicit operator bool(State s) { return s != null && s.IsOn; }
        }
    }

    /// <summary>A pool whose capacity is its starting size: Dequeue gives a free object, or makes one more with the factory when none is free.</summary>
    public class ObjectPool<T>
    {
        readonly int capacity;
        readonly Func<T> factory;
        readonly Queue<T> free = new Queue<T>();
        readonly List<T> active = new List<T>();

        public ObjectPool(int capacity, Func<T> factory)
        {
            this.capacity = capacity;
            this.factory = factory;
        }

        public List<T> GetActiveObjects { get { return active; } }
        public int ActiveObjectCount { get { return active.Count; } }
        public int FreeSpace { get { return Math.Max(0, capacity - active.Count); } }

        public T Dequeue()
        {
            T item;
            if (free.Count > 0)
                item = free.Dequeue();
            else
                item = factory();
            active.Add(item);
            return item;
        }

        public void Return(T item)
        {
            active.Remove(item);
            free.Enqueue(item);
        }

        public void RepoolAllActive()
        {
            foreach (T item in active) free.Enqueue(item);
            active.Clear();
        }
    }

    public static class EngineExtensions
    {
        public static int ms(this GameTime gameTime)
        {
            return gameTime.ElapsedGameTime.Milliseconds;
        }

        public static Vector2 MeasureChar(this SpriteFont font, char c)
        {
            return font.MeasureString(c.ToString());
        }

        public static Rectangle AddRect(this Rectangle r, Rectangle other)
        {
            return new Rectangle(r.X + other.X, r.Y + other.Y, r.Width + other.Width, r.Height + other.Height);
        }

        public static Vector2 GetVec2Size(this Texture2D texture)
        {
            return new Vector2(texture.Width, texture.Height);
        }
    }

    public static class MathExtensions
    {
        public static Point ToPoint(this Vector2 v)
        {
            return new Point((int)v.X, (int)v.Y);
        }
    }

    public static class StringBuilderExtensions
    {
        /// <summary>Replaces the builder's text with the decimal digits of value.</summary>
        public static void FillWithInt(StringBuilder sb, int value)
        {
            sb.Length = 0;
            sb.Append(value);
        }
    }
}
