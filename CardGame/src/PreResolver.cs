/*
 * Runs registered callbacks in 3D mode at the start of drawing: with the lowest possible draw
 * order, Draw invokes each added method in order between Set3D and Unset3D.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class PreResolver : PBComponent
    {
        /// <summary>
        /// Static and replaced in the constructor, so each new instance starts with an empty list.
        /// </summary>
        static List<Action<GameTime>> methods;

        public PreResolver()
        {
            DrawOrder = int.MinValue;
            UpdateOrder = int.MinValue;
            methods = new List<Action<GameTime>>(3);
        }

        public static void AddMethod(Action<GameTime> method)
        {
            methods.Add(method);
        }

        public override void Draw(GameTime gameTime)
        {
            Set3D();
            foreach (var m in methods)
            {
                m.Invoke(gameTime);
            }
            Unset3D();
        }
    }
}
