/*
 * Defines the per-vertex layout for cloud particles: a position, a colour and two packed float4
 * attributes. Field order, VertexElements offsets and VertexSize must change together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DalvaNo
{
    public struct CloudVertex
    {
         public Vector3 coords;
         public Vector4 color;
         public Vector4 cloudCenterRadius;
         public Vector4 rotScaleCreationLifeTime;

        public CloudVertex(Vector3 coords, Color color, Vector3 cloudCenter, float rotation, float scale, float timeCreated, float lifetime, float cloudRadius)
        {
            this.coords = coords;
            this.color = color.ToVector4();
            cloudCenterRadius = new Vector4(cloudCenter, cloudRadius);
            // X holds rotation, Y scale, Z creation time and W lifetime. The cloud radius is
            // stored in the W of cloudCenterRadius.
            rotScaleCreationLifeTime = Vector4.Zero;
            rotScaleCreationLifeTime.X = rotation;
            rotScaleCreationLifeTime.Y = scale;
            rotScaleCreationLifeTime.Z = timeCreated;
            rotScaleCreationLifeTime.W = lifetime;
        }


        /// <summary>
        /// Offsets counted in floats are 0, 3, 7 and 11, which gives 15 floats or 60 bytes per
        /// vertex. The packed vectors reuse the Position and Color usages at index 1.
        /// </summary>
        public static readonly VertexElement[] VertexElements = 
            new VertexElement[]
			{
				new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, sizeof(float)*3, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0),
				new VertexElement(0,  sizeof(float) * 7, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 1),
				new VertexElement(0, sizeof(float)*11, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 1),
            };
        public static readonly int VertexSize = sizeof(float) * 15;
    }

  
}
