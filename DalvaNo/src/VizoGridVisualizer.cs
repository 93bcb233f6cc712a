/*
 * Shows a VizoGrid as wireframe cubes for debugging. The constructor walks every cell in the
 * jagged three-level grid and hands each bbox to a CubeRenderer once. Draw switches the device to
 * wireframe, draws the cubes and then sets the fill mode back.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace DalvaNo
{
    class VizoGridVisualizer:PBComponent
    {
        CubeRenderer cubeRenderer;
        public VizoGridVisualizer(VizoGrid vizoGrid, Camera3D camera)
        {
            cubeRenderer = new CubeRenderer(Game, camera);
            VizoCell[][][] cells = vizoGrid.GetCells;

            for (int x = 0; x < cells.Length; x++)
            {
                for (int y = 0; y < cells[x].Length; y++)
                {
                    for (int z = 0; z < cells[x][y].Length; z++)
                    {
                        cubeRenderer.AddCube(cells[x][y][z].bbox);
                    }
                }
            }
            // The 45-degree projection uses the viewport's aspect ratio at construction time, with
            // depth running from 1 to 100000.
            cubeRenderer.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 
                                                                     Game.GraphicsDevice.Viewport.AspectRatio,
                                                                     1, 100000);
        }

        public override void Draw(GameTime gameTime)
        {
            // Wireframe is set only around this draw; the next line but one sets Solid afterward,
            // whatever the fill mode was before.
            Game.GraphicsDevice.RenderState.FillMode = FillMode.WireFrame; 
            cubeRenderer.Draw(gameTime);
            Game.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
        }

    }
}
