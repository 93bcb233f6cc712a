using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DalvaNo
{
    /// <summary>
    /// Billboard vertex carrying a corner position, texture coordinates, and the billboard center
    /// with the particle's rotation packed into the fourth component.
    /// </summary>
    public struct BillboardVertex
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 1)};
        /// <summary>
        /// 36 bytes: a Vector3, a Vector2 and a Vector4, matching the field layout and VertexElements.
        /// </summary>
        public static readonly int VertexSize = sizeof(float) * 9;

        public Vector3 coords;
        public Vector2 uvCoords;
        public Vector4 centerRotation;

        public BillboardVertex(Vector3 coords, Vector2 uvCoords, Vector3 center, float rotation)
        {
            this.coords = coords;
            this.uvCoords = uvCoords;
            centerRotation = new Vector4(center, rotation);
        }
    }
}
