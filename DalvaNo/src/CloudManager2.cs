/*
 * Renders clouds as alpha-blended point sprites. Callers add clouds with AddCloud, which keeps a
 * running particle total, and must then call PrepareParticles. PrepareParticles scatters particles
 * inside bounding spheres of each cloud's meshes, sorts them far to near from the camera, builds
 * one CloudVertex per particle and uploads them to a vertex buffer. Each Draw advances time, saves
 * the render states it changes, sets the effect parameters from the camera and EnvironmentData,
 * draws the points and restores those states. Clouds added after PrepareParticles are not drawn
 * until it runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace DalvaNo
{
    public class CloudManager2 : PBComponent
    {
        #region Enums

        /// <summary>
        /// Each value is cast to int and used as an index into the effect's technique list; only
        /// Full is selected in the shown code.
        /// </summary>
        public enum CloudTechniques
        {
            Full = 0x00,
            NonRot = 0x01,
            NonRotNor = 0x02,
        }

        #endregion

        #region EnvironmentData

        /// <summary>
        /// Lighting inputs that SetHLSLProperties copies into the effect on every Draw, so changes
        /// take effect on the next frame.
        /// </summary>
        public struct EnvironmentData
        {
            public float sunAttenuation;

            public Vector3 sunColor;
            public Vector3 ambientColor;
            public Vector3 sunPosition;
        }

        #endregion

        #region Members/Properties

        /// <summary>
        /// Sent to the shader's MovementScale parameter on every Draw.
        /// </summary>
        public float MovementScale = 8.5f;
        List<Cloud> clouds;
        Texture2D cloudSpriteSheet;
        CloudVertex[] cloudVertices;
        /// <summary>
        /// One array per cloud with one entry per particle; GenerateParticleCenters fills it and
        /// CreateParticle reads it.
        /// </summary>
        Vector3[][] particleCenters;

        VertexDeclaration vertexDeclaration;
        VertexBuffer vertexBuffer;
        EnvironmentData environmentDta;
        Camera3D camera;
        Random random;

        //hlsl properties
        Effect cloudEffect;
        EffectParameter effectSunPos;
        EffectParameter effectSunColor;
        EffectParameter effectAmbientColor;
        EffectParameter effectCameraPos;
        EffectParameter effectViewMatrix;
        EffectParameter effectProjMatrix;
        EffectParameter worldViewProjMatrix;
        EffectParameter effectTexture;
        EffectParameter effectTime;
        EffectParameter effectSunAttenuation;
        EffectParameter effectScreenSize;
        EffectParameter effectMovementScale;

        //shader techniques
        EffectTechnique fullTechnique;
        EffectTechnique currentTechnique;

        /// <summary>
        /// Sum of particlesInCloud over the added clouds; it sizes cloudVertices and the vertex
        /// buffer.
        /// </summary>
        int vertexCount;
        /// <summary>
        /// These restore fields are filled by SaveStates before Draw alters the device and written
        /// back by RestoreStates afterward.
        /// </summary>
        bool alphaBlendRestoreState;
        bool depthBufferWriteEnableRestoreState;
        bool depthBufferEnableRestoreState;
        bool pointSpriteRestoreState;
        Blend sourceBlendRestoreState;
        Blend destinationBlendRestoreState;
        /// <summary>
        /// Sum of ElapsedGameTime.Milliseconds over all Draw calls, sent to the shader as
        /// CurrentTime.
        /// </summary>
        float totalTime;


        public EnvironmentData EnvironData
        {
            get { return environmentDta; }
            set { environmentDta = value; }
        }

        public Texture2D CloudSpriteSheet
        {
            get { return cloudSpriteSheet; }
            set { cloudSpriteSheet = value; }
        }



        #endregion

        #region Constructor

        /// <summary>
        /// Loads the effect and caches its parameter handles. View, Projection and ScreenSize are
        /// set here, and ScreenSize is not set again in Draw.
        /// </summary>
        public CloudManager2(Texture2D spriteSheet, Camera3D camera)
        {
            this.clouds = new List<Cloud>();
            this.camera = camera;
            random = new Random();
            vertexCount = 0;
            cloudSpriteSheet = spriteSheet;

            //set up the HLSL properties
            cloudEffect = Game.Content.Load<Effect>("Effects//Velnovik3D_DetailedClouds");
            effectViewMatrix = cloudEffect.Parameters["View"];
            effectProjMatrix = cloudEffect.Parameters["Projection"];
            worldViewProjMatrix = cloudEffect.Parameters["WorldViewProj"];
            effectSunPos = cloudEffect.Parameters["SunPos"];
            effectAmbientColor = cloudEffect.Parameters["AmbientColor"];
            effectCameraPos = cloudEffect.Parameters["CameraPos"];
            effectSunColor = cloudEffect.Parameters["SunColor"];
            effectTexture = cloudEffect.Parameters["CloudTexture"];
            effectTime = cloudEffect.Parameters["CurrentTime"];
            effectSunAttenuation = cloudEffect.Parameters["SunAttenuation"];
            effectScreenSize = cloudEffect.Parameters["ScreenSize"];
            effectMovementScale = cloudEffect.Parameters["MovementScale"];

            //setup HLSL techniques
            fullTechnique = cloudEffect.Techniques[(int)CloudTechniques.Full];
            // Draw applies currentTechnique, not fullTechnique directly.
            currentTechnique = fullTechnique;
            
            effectViewMatrix.SetValue(camera.GetView());
            effectProjMatrix.SetValue(camera.ProjMatrix);

            Vector2 screensize = new Vector2();
            screensize.X = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            screensize.Y = Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            effectScreenSize.SetValue(screensize);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the particle total and the list change here; no vertices exist for this cloud until
        /// PrepareParticles runs. Adding the same cloud twice counts its particles twice and
        /// produces two sets.
        /// </summary>
        public void AddCloud(ref Cloud cloud)
        {
            vertexCount += cloud.particlesInCloud;
            clouds.Add(cloud);
        }

        /// <summary>
        /// cloudVertices and the vertex buffer are left as they are, so Draw keeps the previous
        /// particles until PrepareParticles runs again.
        /// </summary>
        public void ClearClouds()
        {
            vertexCount = 0;
            clouds.Clear();
        }

        /// <summary>
        /// Walks the clouds in list order with one running index, so cloud 0 fills vertices 0 to
        /// n0-1 and cloud 1 follows. CreateParticle depends on this order to find each particle's
        /// slot within its cloud.
        /// </summary>
        public void PrepareParticles()
        {
            cloudVertices = new CloudVertex[vertexCount];
            GenerateParticleCenters();

            short index = 0;

            for (int cloudIndex = 0; cloudIndex < clouds.Count; cloudIndex++)
            {
                // Every particle of the cloud receives this sphere's center and radius.
                BoundingSphere center = clouds[cloudIndex].CollisionBounds;

                for (int particleIndex = 0; particleIndex <
                    clouds[cloudIndex].particlesInCloud; particleIndex++)
                {
                    CreateParticle(cloudIndex, index, ref center);
                    index++;
                }
            }
            // The upload happens only after every vertex has been filled.
            PrepareBuffers();
        }

        private void GenerateParticleCenters()
        {                      
            //Calculate all mesh radii
            BoundingSphere[][] cloudMeshRadii = new BoundingSphere[clouds.Count][];
            int i,j;
            for (i = 0; i < clouds.Count; i++)
            {
                // Computes one sphere for each mesh in the cloud's CloudBounds.
                cloudMeshRadii[i] = new BoundingSphere[clouds[i].CloudBounds.Meshes.Count];
                for (j = 0; j < clouds[i].CloudBounds.Meshes.Count; j++)
                {
                    BoundingSphere radius;
                    CalculateModelMeshBoundingSphere(clouds[i].CloudBounds.Meshes[j], out radius);
                    cloudMeshRadii[i][j] = radius;
                }
            }

            particleCenters = new Vector3[clouds.Count][];
            //Randomly generate each particle center based on the radius of each mesh.
            //A mesh is picked a random, followed by a random direction, and then a random
            //distance along the radius in that direction.
            for (int cloud = 0; cloud < particleCenters.Length; cloud++)
            {
                particleCenters[cloud] = new Vector3[clouds[cloud].particlesInCloud];

                for (int particle = 0; particle < particleCenters[cloud].Length; particle++)
                {
                    Vector3 center = Vector3.Zero;
                    int mod = 1;
                    // Random.Next(0) returns 0, so a cloud with no meshes fails with an
                    // IndexOutOfRangeException on the next line.
                    int whichMesh = random.Next(cloudMeshRadii[cloud].Length);
                    BoundingSphere currentRadius = cloudMeshRadii[cloud][whichMesh];
                    // Multiplying by Identity leaves the translation unchanged, so this only moves
                    // the mesh sphere by CloudCenter.
                    currentRadius = currentRadius.Transform(Matrix.Identity *
                                            Matrix.CreateTranslation(
                                            clouds[cloud].CloudCenter));

                    // Each axis picks a sign and a t in [0,1) and keeps that axis of the lerp. For
                    // example, center X 10, radius 4, sign -1 and t 0.5 give X = 8. Points fall
                    // within plus or minus the radius on every axis, which is a cube around the
                    // center rather than the sphere itself.
                    mod = random.Next(2) == 0 ? -1 : 1;
                    float t = (float)random.NextDouble();
                    center.X = Vector3.Lerp(currentRadius.Center, currentRadius.Center +
                        new Vector3(currentRadius.Radius * mod), t).X;
                    mod = random.Next(2) == 0 ? -1 : 1;
                    t = (float)random.NextDouble();
                    center.Y = Vector3.Lerp(currentRadius.Center, currentRadius.Center +
                        new Vector3(currentRadius.Radius * mod), t).Y;
                    mod = random.Next(2) == 0 ? -1 : 1;
                    t = (float)random.NextDouble();
                    center.Z = Vector3.Lerp(currentRadius.Center, currentRadius.Center +
                        new Vector3(currentRadius.Radius * mod), t).Z;

                    particleCenters[cloud][particle] = center;
                }
            }

            //sort particles based on distance to the camera, from farthest away to
            //closest to the camera. This is so that when alpha blending is enabled
            //in the pixel shader, the distance blends will be correct.
            for (int i1 = 0; i1 < particleCenters.Length; i1++)
            {
                // Sorting happens once and only inside each cloud. The clouds keep their insertion
                // order in the buffer, and the camera position used is the one at preparation
                // time.
                Array.Sort(particleCenters[i1], Sorter);
            }
        }

        //sorter method for the above method.
        private int Sorter(Vector3 i1, Vector3 i2)
        {
            // Squared lengths keep the same ordering without a square root. Negating the
            // comparison puts larger distances first: 25 against 9 returns a negative value, so
            // the point at 25 sorts earlier.
            float dist1, dist2;
            dist1 = (camera.CurrentTransform.position - i1).LengthSquared();
            dist2 = (camera.CurrentTransform.position - i2).LengthSquared();
            return -dist1.CompareTo(dist2);
        }

        /// <summary>
        /// Uses the average of the vertex positions, transformed by the parent bone's transform, as
        /// the center and the largest distance from that average as the radius. For example,
        /// vertices at (0,0,0) and (2,0,0) give center (1,0,0) and radius 1.
        /// </summary>
        private void CalculateModelMeshBoundingSphere(ModelMesh mesh, out BoundingSphere boundingSphere)
        {
            float maxradius = 0;
            Vector3 center = Vector3.Zero;
            
            Matrix meshparenttransform = mesh.ParentBone.Transform;

            // Reads the whole buffer as VertexPositionColorTexture, so the count is the buffer's
            // byte size divided by that stride.
            int verticesOfMesh = mesh.VertexBuffer.SizeInBytes / VertexPositionColorTexture.SizeInBytes;
            VertexPositionColorTexture[] pos = new VertexPositionColorTexture[verticesOfMesh];
            
            mesh.VertexBuffer.GetData<VertexPositionColorTexture>(pos);

            for (int i = 0; i < pos.Length; i++)
            {
                Vector3 newvertpos = Vector3.Zero;
                Vector3.Transform(ref pos[i].Position, ref meshparenttransform, out newvertpos);
                center += newvertpos;
            }

            // With zero vertices this divides by zero, which gives a NaN center and a radius of 0.
            center /= (float)verticesOfMesh;

            for (int i = 0; i < pos.Length; i++)
            {
                Vector3 newvertpos = Vector3.Zero;
                Vector3.Transform(ref pos[i].Position, ref meshparenttransform, out newvertpos);
                
                float tradius = (center - newvertpos).Length();

                if (tradius > maxradius)
                {
                    maxradius = tradius;
                }
            }
            boundingSphere = new BoundingSphere(center, maxradius);
        }

        private void CreateParticle(int cloud, short vertex,
                                    ref BoundingSphere cloudCenter)
        {
            // Subtracting the particle counts of the earlier clouds from the global index gives
            // the slot within this cloud; with 64 particles in cloud 0, vertex 70 maps to slot 6.
            int slotInCloud = vertex;
            for (int c = 0; c < cloud; c++)
                slotInCloud -= clouds[c].particlesInCloud;
            Vector3 pos = particleCenters[cloud][slotInCloud];
            // Rotation is uniform between particleRotation and particleRotation plus its variance.
            float t = (float)random.NextDouble();
            float rotation = MathHelper.Lerp(clouds[cloud].particleRotation,
                    clouds[cloud].particleRotation + clouds[cloud].particleRotationVariance,
                    t);
            // Scale is chosen the same way: a scale of 10, a variance of 5 and a random value of
            // 0.4 give 12.
            float scale = MathHelper.Lerp(clouds[cloud].particleScale,
                    clouds[cloud].particleScale + clouds[cloud].particleScaleVariance,
                    (float)random.NextDouble());
            // A per-particle value from 0 to 14999 for the shader.
            int randomSeed = random.Next(15000);
            // Tint, lifetime, and CollisionBounds center and radius are shared by every particle
            // of a cloud; only the position, rotation, scale and seed differ.
            cloudVertices[vertex] = new CloudVertex(pos, clouds[cloud].cloudTint,
                                                    cloudCenter.Center, rotation,
                                                    scale, randomSeed,
                                                    clouds[cloud].particleLifetime,
                                                    cloudCenter.Radius);
        }

        private void PrepareBuffers()
        {
            // Both the size in bytes and the uploaded count come from vertexCount, since
            // cloudVertices was allocated with that length. BufferUsage.Points is set because the
            // buffer is drawn as a point list.
            vertexBuffer = new VertexBuffer(Game.GraphicsDevice, CloudVertex.VertexSize * vertexCount,
                                                BufferUsage.Points);
            vertexBuffer.SetData<CloudVertex>(0, cloudVertices, 0, cloudVertices.Length,
                                              CloudVertex.VertexSize);
            vertexDeclaration = new VertexDeclaration(Game.GraphicsDevice, CloudVertex.VertexElements);
        }

        private void SetHLSLProperties()
        {
            effectTexture.SetValue(cloudSpriteSheet);
            effectViewMatrix.SetValue(camera.GetView());
            // No world matrix is applied, so the clouds are already in world space and View times
            // Projection serves as the full transform.
            worldViewProjMatrix.SetValue(camera.GetView() * camera.ProjMatrix);
            effectCameraPos.SetValue(camera.CurrentTransform.position);
            effectTime.SetValue(totalTime);
            effectSunColor.SetValue(environmentDta.sunColor);
            effectSunPos.SetValue(environmentDta.sunPosition);
            effectAmbientColor.SetValue(environmentDta.ambientColor);
            effectSunAttenuation.SetValue(environmentDta.sunAttenuation);
            effectMovementScale.SetValue(MovementScale);
        }

        /// <summary>
        /// Must run after SaveStates, because it writes back whatever values SaveStates last
        /// captured.
        /// </summary>
        private void RestoreStates()
        {
            RenderState rs = Game.GraphicsDevice.RenderState;
            rs.PointSpriteEnable = pointSpriteRestoreState;
            rs.AlphaBlendEnable = alphaBlendRestoreState;
            rs.DepthBufferWriteEnable = depthBufferWriteEnableRestoreState;
            rs.DepthBufferEnable = depthBufferEnableRestoreState;
            rs.SourceBlend = sourceBlendRestoreState;
            rs.DestinationBlend = destinationBlendRestoreState;
        }

        private void SaveStates()
        {
            RenderState rs = Game.GraphicsDevice.RenderState;
            pointSpriteRestoreState = rs.PointSpriteEnable;
            alphaBlendRestoreState = rs.AlphaBlendEnable;
            depthBufferWriteEnableRestoreState = rs.DepthBufferWriteEnable;
            depthBufferEnableRestoreState = rs.DepthBufferEnable;
            sourceBlendRestoreState = rs.SourceBlend;
            destinationBlendRestoreState = rs.DestinationBlend;
        }

        /// <summary>
        /// One and InverseSourceAlpha give result = source + destination × (1 − source alpha),
        /// which expects colors already multiplied by alpha.
        /// </summary>
        private void SetStates()
        {
            RenderState rs = Game.GraphicsDevice.RenderState;
            rs.PointSpriteEnable = true;
            rs.AlphaBlendEnable = true;
            rs.SourceBlend = Blend.One;
            rs.DestinationBlend = Blend.InverseSourceAlpha;
            // Depth writes are off so nearer translucent sprites do not hide farther ones; the
            // depth test is disabled too and is restored after drawing.
            rs.DepthBufferWriteEnable = false;
            rs.DepthBufferEnable = false;
        }

        /// <summary>
        /// Updates the camera itself so the matrices set below match this frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //make sure the camera is updated
            camera.Update(gameTime);
           
            // Time advances even when there is nothing to draw.
            totalTime += gameTime.ElapsedGameTime.Milliseconds;

            if (cloudVertices == null || cloudVertices.Length == 0)
                return;
           
            // States are saved before SetStates changes them, so RestoreStates returns the values
            // the caller had.
            SaveStates();
           
            SetStates();

            SetHLSLProperties();

            cloudEffect.CurrentTechnique = currentTechnique;
            cloudEffect.Begin();
            for (int i = 0; i < cloudEffect.CurrentTechnique.Passes.Count; i++)
            {
                cloudEffect.CurrentTechnique.Passes[i].Begin();
                // The declaration and vertex stream are bound inside every pass.
                Game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
                Game.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, CloudVertex.VertexSize);
                // Each vertex is one point primitive, so the primitive count equals the vertex
                // count.
                Game.GraphicsDevice.DrawPrimitives(PrimitiveType.PointList, 0,
                    cloudVertices.Length);
                cloudEffect.CurrentTechnique.Passes[i].End();
            }
            cloudEffect.End();

            // Puts back the caller's blend, depth and point-sprite settings.
            RestoreStates();
        } 
        #endregion
    }
}
