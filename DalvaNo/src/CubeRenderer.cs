using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace DalvaNo
{
    /// <summary>
    /// Draws boxes as cubes of 12 triangles each, seen through the camera's view and its own
    /// projection. Drawn with FillMode.WireFrame, as VizoGridVisualizer does, only the edges show.
    /// </summary>
    class CubeRenderer
    {
        static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)};

        /// <summary>
        /// Corner i of a box takes Max on X when bit 0 is set, on Y for bit 1 and on Z for bit 2;
        /// two triangles per face.
        /// </summary>
        static readonly short[] CubeIndices = new short[] {
            0, 1, 3, 0, 3, 2,
            4, 6, 7, 4, 7, 5,
            0, 2, 6, 0, 6, 4,
            1, 5, 7, 1, 7, 3,
            0, 4, 5, 0, 5, 1,
            2, 3, 7, 2, 7, 6};

        Game game;
        Camera3D camera;
        Effect effect;
        EffectParameter worldViewProjParam;
        VertexDeclaration vertexDeclaration;
        List<Vector3> vertices = new List<Vector3>();
        List<short> indices = new List<short>();
        Vector3[] vertexArray;
        short[] indexArray;
        Matrix projectionMatrix;

        public Matrix ProjectionMatrix { get { return projectionMatrix; } set { projectionMatrix = value; } }

        public CubeRenderer(Game game, Camera3D camera)
        {
            this.game = game;
            this.camera = camera;
            projectionMatrix = camera.ProjMatrix;
            effect = game.Content.Load<Effect>("Effects//WireframeCube");
            worldViewProjParam = effect.Parameters["WorldViewProj"];
            vertexDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexElements);
        }

        /// <summary>
        /// Adds the 8 corners and 36 indices of the box.
        /// </summary>
        public void AddCube(BoundingBox box)
        {
            short first = (short)vertices.Count;
            for (int i = 0; i < 8; i++)
            {
                vertices.Add(new Vector3((i & 1) == 0 ? box.Min.X : box.Max.X,
                                         (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                                         (i & 4) == 0 ? box.Min.Z : box.Max.Z));
            }
            foreach (short index in CubeIndices)
                indices.Add((short)(first + index));

            vertexArray = vertices.ToArray();
            indexArray = indices.ToArray();
        }

        public void Draw(GameTime gameTime)
        {
            // Nothing to draw before the first cube; a zero primitive count is not valid.
            if (indexArray == null)
                return;

            worldViewProjParam.SetValue(camera.GetView() * projectionMatrix);
            game.GraphicsDevice.VertexDeclaration = vertexDeclaration;

            effect.Begin();
            for (int x = 0; x < effect.CurrentTechnique.Passes.Count; x++)
            {
                effect.CurrentTechnique.Passes[x].Begin();
                game.GraphicsDevice.DrawUserIndexedPrimitives<Vector3>(PrimitiveType.TriangleList, vertexArray, 0, vertexArray.Length, indexArray, 0, indexArray.Length / 3);
                effect.CurrentTechnique.Passes[x].End();
            }
            effect.End();
        }
    }
}
