// Stand-in for the game's engine (PixelBurst_Core), headless: object containers, generated textures, line and live helpers, message queue. Nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelBurst_Core
{
    /// <summary>Children follow their owner: each update moves them by as much as the owner moved since the last one.</summary>
    public class ObjectContainer
    {
        readonly Sprite owner;
        readonly List<PBComponent> children;
        Vector2 ownerCoords;

        public ObjectContainer(Sprite owner) : this(owner, 4) { }

        public ObjectContainer(Sprite owner, int capacity)
        {
            this.owner = owner;
            children = new List<PBComponent>(capacity);
            ownerCoords = owner.Coords;
        }

        public void AddObject(PBComponent child) { if (!children.Contains(child)) children.Add(child); }
        public void RemoveObject(PBComponent child) { children.Remove(child); }

        public void Update(GameTime gameTime)
        {
            Vector2 moved = owner.Coords - ownerCoords;
            ownerCoords = owner.Coords;
            if (moved == Vector2.Zero)
                return;
            foreach (PBComponent child in children)
                child.Coords += moved;
        }
    }

    public static class CustomTexture
    {
        public enum LinearType { Vertical, Horizontal }

        /// <summary>A texture of the given size shading from start to end; the stand-in's is blank.</summary>
        public static Texture2D CreateLinearGradient(Point size, LinearType type, Color start, Color end)
        {
            return new Texture2D(PBComponent.Game == null ? null : PBComponent.Game.GraphicsDevice, size.X, size.Y);
        }
    }

    public static class Line
    {
        /// <summary>The angle (radians) of the line from start to end.</summary>
        public static float CalculateAngle(Vector2 start, Vector2 end)
        {
            return (float)Math.Atan2(end.Y - start.Y, end.X - start.X);
        }
    }

    public static class GamerProfileInfo
    {
        /// <summary>Would open the marketplace for the signed-in gamer; nobody is signed in, so nothing opens.</summary>
        public static void ShowMarketPlace() { }
    }

    public class ControllerUnpluggedEventArgs : EventArgs
    {
        public ControllerUnpluggedEventArgs(PlayerIndex player) { Player = player; }

        public PlayerIndex Player { get; private set; }
    }

    /// <summary>On-screen messages waiting to be shown, by name.</summary>
    public class MessageQueue
    {
        readonly List<string> messages = new List<string>();

        public void HideMessage(string name) { messages.Remove(name); }
        public void Flush() { messages.Clear(); }
    }
}
