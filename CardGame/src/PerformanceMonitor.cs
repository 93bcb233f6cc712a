using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Represents a watch on a property of an object.
    /// </summary>
    public class ValueWatch
    {
        /// <summary>
        /// Object that this watch is inspecting.
        /// </summary>
        private Object objToWatch;

        /// <summary>
        /// Name of the property to inspect.
        /// </summary>
        private string propertyToInspect;

        /// <summary>
        /// Object representing the property being inspected by this watch.
        /// </summary>
        private System.Reflection.PropertyInfo inspectedProperty;

        /// <summary>
        /// Accessor for object that this watch is inspecting.
        /// </summary>
        public Object WatchObj { get { return objToWatch; } }

        /// <summary>
        /// Accessor for name of the property being inspected by this watch.
        /// </summary>
        public string InspectedProperty { get { return propertyToInspect; } }

        /// <summary>
        /// Creates a new ValueWatch instance.
        /// </summary>
        public ValueWatch(Object objToWatch, string propertyToInspect)
        {
            this.objToWatch = objToWatch;
            this.propertyToInspect = propertyToInspect;

            Type t = objToWatch.GetType();
            // GetProperty returns null for a name that does not exist, and Inspect then fails the
            // first time the watch is read.
            this.inspectedProperty = t.GetProperty(propertyToInspect);
        }

        /// <summary>
        /// Returns this watch's inspected value.
        /// </summary>
        public Object Inspect()
        {
            // Reads the property anew on every call, so the shown value follows changes to the
            // watched object.
            return inspectedProperty.GetValue(objToWatch, null);
        }
    }

    /// <summary>
    /// Represents a watch object to display in the PerfMonitor.
    /// </summary>
    public class PerfMonWatch : ValueWatch
    {
        /// <summary>
        /// Text to display before the inspected value.
        /// </summary>
        private string tagline;

        /// <summary>
        /// Accessor for tagline.
        /// </summary>
        public string Tagline { get { return tagline; } }

        /// <summary>
        /// Creates a new PerfMonWatch instance.
        /// </summary>
        public PerfMonWatch(string tagline, Object objToWatch, string propertyToInspect)
            : base(objToWatch, propertyToInspect)
        {
            this.tagline = tagline;
        }
    }

    /// <summary>
    /// A Performance Monitor built similarly to Fraps.
    /// </summary>
    public class PerformanceMonitor : PBComponent
    {
        /// <summary>
        /// Renders the current frame rate.
        /// </summary>
        private DataBar dataBar;

        /// <summary>
        /// Sum of total time in update accumulated of all frames
        /// </summary>
        private float totalUpdateTime;

        /// <summary>
        /// Sum of total time in draw accumulated of all frames
        /// </summary>
        private float totalDrawTime;

        /// <summary>
        /// Minimum observed frames per second.
        /// </summary>
        private float minFrames;

        /// <summary>
        /// Maximum observed frames per second.
        /// </summary>
        private float maxFrames;

        /// <summary>
        /// Current calculated frames per second.
        /// </summary>
        private float avgFrames;

        /// <summary>
        /// Number of times update has been called.
        /// </summary>
        private int updateCount;

        /// <summary>
        /// Number of times draw has been called.
        /// </summary>
        private int drawCount;

        /// <summary>
        /// Displays the minimum framerate.
        /// </summary>
        private Text minFramesText;

        /// <summary>
        /// Displays the maximum framerate.
        /// </summary>
        private Text maxFramesText;

        /// <summary>
        /// Displays the total number of updatable objects in the world.
        /// </summary>
        private Text worldObjectCount;
        private int previousWorldObjCount;

        /// <summary>
        /// A timer that triggers the update of the performance monitor.
        /// </summary>
        private Timer updateBarTimer;

        /// <summary>
        /// A font to use.
        /// </summary>
        private SpriteFont font;

        /// <summary>
        /// A list of watches to display in this PerfMonitor.
        /// </summary>
        private List<PerfMonWatch> watches;

        /// <summary>
        /// A list of texts to indicate a watch on something in this PerfMonitor.
        /// </summary>
        private List<Text> watchText;

        /// <summary>
        /// Initializes a new instance of the PerformanceMonitor class.
        /// </summary>
        /// <param name="updateInterval">The time interval between updating the monitor.</param>
        /// <param name="font">A font to use.</param>
        public PerformanceMonitor(float updateInterval, SpriteFont font)
        {
            this.font = font;

            // Draw over everything, even though it is still 2D.
            this.DrawOrder = int.MaxValue;

            // Update last.
            this.UpdateOrder = int.MaxValue;

            /*************** SET UP FRAME RATE INDICATORS ******************/
            this.minFrames = float.MaxValue;
            // Min starts at float.MaxValue and max at zero so the first measured rate sets both.
            this.maxFrames = 0f;
            float textX = 100f;
            float textY = 100f;

            this.minFramesText = new Text("Min Frames: ???", font,
                new Vector2(textX, textY), Vector2.One, 0f, Color.Black);

            this.maxFramesText = new Text("Max Frames: ???", font,
                new Vector2(textX, textY + font.MeasureString("H").Y), Vector2.One, 0f, Color.Black);

            this.worldObjectCount = new Text("Updatable Objects in World: ???", font,
                new Vector2(textX, textY + font.MeasureString("H").Y * 2), Vector2.One, 0f, Color.Black);
            this.previousWorldObjCount = 0;

            /*************** SET UP DATABAR ******************/
            Texture2D background = PBComponent.Game.Content.Load<Texture2D>("PerfMonitor//PerfBack");
            Texture2D fill = PBComponent.Game.Content.Load<Texture2D>("PerfMonitor//PerfDataBar");

            // The bar covers 0 to 200 frames per second; the meaning of the 8 is set by DataBar.
            this.dataBar = new DataBar(background, fill, 0, 200, 8, font);

            /*************** SET UP UPDATE TIMER ******************/
            this.watches = new List<PerfMonWatch>();
            this.watchText = new List<Text>();
            // Each time the interval fires, the rate is computed from the time summed since the
            // last fire, then the sums are cleared in SetDisplayText; this order matters, since
            // clearing first would leave zero counts.
            this.updateBarTimer = new Timer(updateInterval, () =>
                {
                    this.CalcFrameRate();
                    this.SetObjCount();
                    this.SetDisplayText();
                },
                -1);

            this.AddToWorld();
        }

        /// <summary>
        /// Adds a watch to the PerfMonitor.
        /// </summary>
        /// <param name="watch">The watch to add.</param>
        public void AddWatch(PerfMonWatch watch)
        {
            watches.Add(watch);
            // Every watch text is placed at the same position, so several watches are drawn over
            // one another.
            watchText.Add(new Text(watch.Tagline, font,
                new Vector2(120f, 480f),
                Vector2.One, 0f, Color.Black));
        }

        /// <summary>
        /// Gets the value of all watches.
        /// </summary>
        private void GetWatchValues()
        {
            String wVal;
            // watches and watchText are added in pairs by AddWatch, so the same index reaches a
            // watch and its text.
            for (int x = 0; x < watches.Count; x++)
            {
                wVal = Convert.ToString(watches[x].Inspect());
                watchText[x].TextString = watches[x].Tagline + " " + wVal;
            }
        }

        /// <summary>
        /// Calculates the number of objects in the world to update each update call.
        /// </summary>
        private void SetObjCount()
        {
            // The text is rebuilt only when the count changes, which avoids building a new string
            // on every timer fire.
            if (previousWorldObjCount != World.GetActualUpdateCount)
            {
                previousWorldObjCount = World.GetActualUpdateCount;
                worldObjectCount.TextString = "Updatable Objects in World: " + previousWorldObjCount;
            }
        }

        /// <summary>
        /// Sets the display text for the number of frames per second.
        /// </summary>
        private void SetDisplayText()
        {
            this.dataBar.CurrentValue = this.avgFrames;

            //Reset all time counters.
            this.totalUpdateTime = 0;
            this.totalDrawTime = 0;
            this.updateCount = 0;
            this.drawCount = 0;

            GetWatchValues();
        }

        /// <summary>
        /// Calculates the frame rate.
        /// </summary>
        private void CalcFrameRate()
        {
            // The summed milliseconds divided by the call count give the mean frame time; for
            // example 10 updates totalling 160 ms give 16 ms each, so 1000 / 16 = 62.5 frames per
            // second.
            float updateFPS = (1000.0f / (totalUpdateTime / updateCount));
            float drawFPS = (1000.0f / (totalDrawTime / drawCount));
            // The slower of update and draw is taken, since the lower rate is the one the player
            // sees.
            this.avgFrames = MathHelper.Min(updateFPS, drawFPS);

            if (this.avgFrames < this.minFrames)
            {
                this.minFrames = this.avgFrames;
                // The value is rounded for display only, while the stored minimum keeps its
                // fraction for later comparisons.
                this.minFramesText.TextString = "Min Frames: " + (int)Math.Round(this.minFrames);
            }
            // else - Framer is not a slug.

            if (this.avgFrames > this.maxFrames)
            {
                this.maxFrames = this.avgFrames;
                this.maxFramesText.TextString = "Max Frames: " + (int)Math.Round(this.maxFrames);
            }
            // else - Frames is not The Flash.
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            updateCount++;
            // Both sums and counts grow until the timer fires, then SetDisplayText sets them back
            // to zero.
            totalUpdateTime += gameTime.ms();

            dataBar.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the object.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(GameTime gameTime)
        {
            drawCount++;
            totalDrawTime += gameTime.ms();

            dataBar.Draw(gameTime);

            // Draw the performance monitor text.
            this.minFramesText.Draw(gameTime);
            this.maxFramesText.Draw(gameTime);
            this.worldObjectCount.Draw(gameTime);

            // Draw all watch text.
            foreach (Text text in watchText)
            {
                text.Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
