/*
 * Describes a billboard vertex in which every vertex carries its own corner position, the plane's
 * center point and a texture coordinate, together with the declaration and stride the graphics
 * device needs to read it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DalvaNo
{
    public struct BillboardVertexPlane
    {
        /// <summary>
        /// The field order coords, center, uvCoords must match these offsets: coords is read as
        /// Position usage index 0 and center as Position usage index 1.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 1),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)};
        /// <summary>
        /// Two 12-byte Vector3 fields plus one 8-byte Vector2 give 32 bytes, which equals the last
        /// element's offset of 24 plus 8.
        /// </summary>
        public static readonly int ByteSize = 32;

        public Vector3 coords, center;
        public Vector2 uvCoords;

        public BillboardVertexPlane(Vector3 coords, Vector3 center, Vector2 uvCoords)
        {
            this.coords = coords;
            this.center = center;
            this.uvCoords = uvCoords;
        }
    }
}
