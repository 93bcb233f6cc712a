/*
 * Holds per-cloud settings and keeps a collision sphere in step with the cloud's centre and bounds
 * model. Setting CloudBounds rebuilds the sphere and replaces its centre, so set CloudCenter
 * afterwards to place the sphere on it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DalvaNo
{
	/// <summary>
	/// Cloud struct. Used in a cluster, and each cluster has a list of cloud structs. Just data
	/// </summary>
	public struct Cloud
	{
		 Vector3 cloudCenter;
		public Color cloudTint;
		Model cloudBounds;
		BoundingSphere collisionBounds;
		public int startFrameIndex;
		public int endFrameIndex;
		public int particlesInCloud;
		public float particleLifetime;
		public float particleRotation;
		public float particleRotationVariance;
		public float particleScale;
		public float particleScaleVariance;

		#region Properties
		public Vector3 CloudCenter { get { return cloudCenter; } 
			set
			{
				cloudCenter = value;
				collisionBounds.Center = value;
			} }
		public Model CloudBounds 
		{ 
			get 
			{
				return cloudBounds; 
			} 
			set
			{ 
				cloudBounds = value;
				collisionBounds = CalculateSphere(this);
			} 
		}
		public BoundingSphere CollisionBounds { get { return collisionBounds; } }
		#endregion

		/// <summary>
		/// Merging starts from a zero-radius sphere at the origin, so the result also encloses the
		/// origin. Each mesh sphere is first moved by its parent bone transform. A null model
		/// throws when its meshes are read.
		/// </summary>
		private BoundingSphere CalculateSphere(Cloud cloud)
		{
			
			//merge all bounding spheres
			BoundingSphere sphere = new BoundingSphere();
			foreach (ModelMesh x in cloud.CloudBounds.Meshes)
			{
				sphere = BoundingSphere.CreateMerged(sphere, x.BoundingSphere.Transform(x.ParentBone.Transform));
			}

			return sphere;
		}
	}
}
