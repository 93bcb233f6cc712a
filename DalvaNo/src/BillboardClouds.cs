using System.Linq;
using System.Threading;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace DalvaNo
{
	/// <summary>
	/// Renders randomly placed billboard clouds into a reduced-size render target, then draws that
	/// target twice to the back buffer, once upright and once flipped vertically 25 pixels higher.
	/// </summary>
	public class BillboardClouds : PBComponent
	{
        #region Fields
        /// <summary>
        /// Shared by every instance, so all cloud fields draw from one random sequence.
        /// </summary>
        private static Random random = new Random();
        //sprite sheet
        BillboardSpriteSheet spriteSheet;
        //camera
        Camera3D camera;
        //cloud directions
        Vector3[] cameraCorners = new Vector3[8];
        //time
        float time;
        //VizoGrid
        VizoGrid grid;
        //VizoGridVisualizer
        VizoGridVisualizer gridVis;
        //thread for fetching VizoGrid data
        Thread getVisibleVertsThread;
        //render target
        RenderTarget2D target;
        //background

        Sprite background;

        //number of sprites
        int cloudCount;

        //vertex declaration based on the custom vertex struct "BillboardVertex"
        VertexDeclaration vertexDeclaration;
        //indices
        int[] indices;
        //vertices
        BillboardVertex[] vertices;

        /// <summary>
        /// Sorted far-to-near from the camera position at the time PrepareParticles runs; later
        /// camera movement does not re-sort.
        /// </summary>
        Vector3[] particleCenters;
        //vertex buffer
        VertexBuffer vBuffer;
        //index buffer
        IndexBuffer iBuffer;
        //"VelnovikBillboardClouds" effect file!
        Effect effect;
        //Sprite sheet param
        EffectParameter spriteSheetParam;
        //Normal map sheet param
        EffectParameter norMapParam; 
        //WorldViewProj param
        EffectParameter worldViewProjParam;
        //Cam Pos param
        EffectParameter camPosParam;
        //Cam Up param
        EffectParameter camUpParam;
        //start fade out param
        EffectParameter startFadeOutParam;
        //fade out additions param
        EffectParameter fadeOutAddParam;
        //time param
        EffectParameter timeParam;
        //effect technique
        EffectTechnique renderTechnique;
        //start fade out distance
        float startFadeOut;
        //fade out addition
        float fadeOutAdd;
        //show the VizoGrid?
        bool displayVizoGrid;
        #endregion

        #region Properties
        public float StartFadeOut { get { return startFadeOut; } set { startFadeOut = value; } }
        public float FadeOutAdd { get { return fadeOutAdd; } set { fadeOutAdd = value; } }
        public bool DisplayVizoGrid { get { return displayVizoGrid; } set { displayVizoGrid = value; } }


        #endregion

        //Shockwave

        //shockwave struct
        struct HLSLShockwave
        {
            //shockwave data
            public ShockWave shockWave;
            //is the shockwave active?
            public bool isActive;
            //time the shockwave was created
            public float creationTime;
            //current radius of shockwave
            public float radius;
          
        }
        //shockwave struct
        HLSLShockwave hlslShockwave;
        //shockwave timer, per effect
        PBCurvePlayer shockWaveIntensityPlayer;
        //shockwave speed, distance, per effect
        PBCurvePlayer shockWaveDistancePlayer;

        /// <summary>
        /// Raises startFadeOut from StartFadeOut to camera.FarPlane - 500 over 6500 curve units, so
        /// clouds appear progressively outward.
        /// </summary>
        PBCurvePlayer cloudFadeIn;

        //creates a basic shockwave
        HLSLShockwave CreateHLSLShockwave()
        {
            // Intensity and fade-off here are the peak values that SetUpCurves reads as key
            // targets, so they must be set before the curves are built.
            ShockWave shockwave = new ShockWave()
            {
                maximumIntensity = -450f,
                shockwaveFadeOff = 800f,
                lifetime = 50000f,
                speed = 200,
            };

         
            // Also stores the result in the field, so SetUpCurves can read it when called from the
            // constructor.
            hlslShockwave = new HLSLShockwave()
            {
                shockWave = shockwave,
                
            };

            return hlslShockwave;
        }
        /// <summary>
        /// Builds three curve players. Each writes its evaluated value back into a field, so once a
        /// player starts, its curve overwrites the value the field was created with.
        /// </summary>
        private void SetUpCurves()
        {
            PBCurve intensity = new PBCurve();
            intensity.AddKey(new CurveKey(0, 0f));
            // Intensity ramps in over the first 5% of lifetime and holds until 75%. With lifetime
            // 50000 the keys are 0, 2500, 37500 and 50000.
            intensity.AddKey(new CurveKey(hlslShockwave.shockWave.lifetime * 0.05f, hlslShockwave.shockWave.maximumIntensity));
            intensity.AddKey(new CurveKey(hlslShockwave.shockWave.lifetime * 0.75f, hlslShockwave.shockWave.maximumIntensity));
            intensity.AddKey(new CurveKey(hlslShockwave.shockWave.lifetime, 0f));
            shockWaveIntensityPlayer = new PBCurvePlayer(intensity);
            shockWaveIntensityPlayer.EvaluateAction = () =>
                {
                    hlslShockwave.shockWave.maximumIntensity = shockWaveIntensityPlayer.Evaluate();
                };

            // On completion the shockwave is turned off, so SetProperties stops uploading its
            // struct.
            shockWaveIntensityPlayer.ScriptCompletedEvent += new ScriptCompleted(() =>
            {
                shockWaveIntensityPlayer.Reset();
                shockWaveIntensityPlayer.RemoveFromWorld();
                hlslShockwave.isActive = false;
            });

            // Players start paused and detached; ReleaseShockwave attaches and plays them.
            shockWaveIntensityPlayer.Pause();
            shockWaveIntensityPlayer.RemoveFromWorld();


            PBCurve distance = new PBCurve();
            distance.AddKey(new CurveKey(0, 0));
            // The fade-off distance grows from 0 to its peak over the first 15% of lifetime (7500
            // with lifetime 50000) and then stays there.
            distance.AddKey(new CurveKey(hlslShockwave.shockWave.lifetime * 0.15f, hlslShockwave.shockWave.shockwaveFadeOff));
            shockWaveDistancePlayer = new PBCurvePlayer(distance);
            shockWaveDistancePlayer.EvaluateAction = () =>
                {
                    hlslShockwave.shockWave.shockwaveFadeOff = shockWaveDistancePlayer.Evaluate();
                };

            shockWaveDistancePlayer.ScriptCompletedEvent += new ScriptCompleted(() =>
            {
                shockWaveDistancePlayer.Reset();
                shockWaveDistancePlayer.RemoveFromWorld();
            });

            shockWaveDistancePlayer.Pause();
            shockWaveDistancePlayer.RemoveFromWorld();

            PBCurve fadeIn = new PBCurve();
            fadeIn.AddKey(new CurveKey(0.0f, StartFadeOut));
            // Reads camera.FarPlane once, at construction; a later far-plane change does not move
            // this key.
            fadeIn.AddKey(new CurveKey(6500, camera.FarPlane-500));
            cloudFadeIn = new PBCurvePlayer(fadeIn);
            cloudFadeIn.EvaluateAction = () =>
            {
                startFadeOut = cloudFadeIn.Evaluate();
            };

            cloudFadeIn.ScriptCompletedEvent += new ScriptCompleted(() =>
            {
                cloudFadeIn.RemoveFromWorld();
            });


        }


	    /// <summary>
        /// Sets the sprite sheet to be used for particles
        /// </summary>
        /// <param name="spriteSheet"></param>
		public void SetSpriteSheet(ref BillboardSpriteSheet spriteSheet)
		{
			this.spriteSheet = spriteSheet;
		}
		/// <summary>
		/// scaleDownAmt divides the back-buffer size for the cloud render target, so it must be at
		/// least 1. A value of 2 gives a half-width, half-height target.
		/// </summary>
		public BillboardClouds(Camera3D camera, int scaleDownAmt)
		{
	
            StartFadeOut = 0;
            FadeOutAdd = 500;
		
			//Load the "VelnovikBillboardClouds" file, get the effect parameters
			effect = PixelBurst_Core.PBComponent.Game.Content.Load<Effect>("Effects//VelnovikBillboardedClouds");
			spriteSheetParam = effect.Parameters["SpriteSheet"];
			norMapParam = effect.Parameters["NorMapSheet"];
			worldViewProjParam = effect.Parameters["WorldViewProj"];
			camPosParam = effect.Parameters["CameraPos"];
			camUpParam = effect.Parameters["CamUp"];
            startFadeOutParam = effect.Parameters["StartFadeOutDistance"];
            fadeOutAddParam = effect.Parameters["FadeOutDistance"];
			timeParam = effect.Parameters["Time"];

			//Get the render technique (passes don't need to be gotten, presumably because HLSL probably uses the zero'th technique by default

			renderTechnique = effect.Techniques[0];

			//Set the vertex declaration based on the custom vertex struct
			vertexDeclaration = new VertexDeclaration(PixelBurst_Core.PBComponent.Game.GraphicsDevice, BillboardVertex.VertexElements);

			//set the camera
			this.camera = camera;

            // The thread is created but never started here; Update calls GetVisibleVerts directly
            // on the update thread.
            getVisibleVertsThread = new Thread(new ThreadStart(GetVisibleVerts));

            // Integer division: a 1280x720 back buffer with scaleDownAmt 2 gives a 640x360 target.
            target = new RenderTarget2D(PixelBurst_Core.PBComponent.Game.GraphicsDevice, PixelBurst_Core.PBComponent.Game.GraphicsDevice.PresentationParameters.BackBufferWidth / scaleDownAmt, PixelBurst_Core.PBComponent.Game.GraphicsDevice.PresentationParameters.BackBufferHeight / scaleDownAmt, 1, SurfaceFormat.Color);
            Color GradientStart = new Color(57, 109, 167);
            Color GradientEnd = new Color(141, 172, 190);

            Texture2D gradient = CustomTexture.CreateLinearGradient((World.WorldProperties.ScreenResolution / 2f).ToPoint(), CustomTexture.LinearType.Horizontal, GradientStart, GradientEnd);
            
            background = new Sprite(); 
            background.Texture = gradient;
            background.UseRectScale = true;
            background.RectangleCoords = new Rectangle(0, 0, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight);
            // Must run before SetUpCurves, whose curve keys read hlslShockwave.shockWave.
            hlslShockwave = CreateHLSLShockwave();


            // Requires the camera to be set, because the fade-in curve reads camera.FarPlane.
            SetUpCurves();
		}

		/// <summary>
		/// Prepares the particles for rendering. This mainly is used to generate the vertex and index buffers, as well as to take manipulate the vertices in each cubeMap
		/// </summary>
		/// <param name="cloudCount"></param>
		/// <param name="creationRadius"></param>
		/// <param name="yVariance"></param>
		public void PrepareParticles(int cloudCount, int creationRadius, int yVariance)
		{
			// The grid spans -creationRadius..+creationRadius on every axis in 4x4x4 cells, but
			// cloud Y is drawn from yVariance. A cloud whose Y lies outside that span is never
			// assigned to a cell and so is never drawn.
			grid = new VizoGrid(creationRadius, 4);
	

			//number of particles in cubeMap is 1:1 to number of clouds. 
			this.cloudCount = cloudCount;

			//for the obligatory vertex buffer, to copy data from. Each particle has 4 corners
			int vertexCount = cloudCount*4;

			//6 index for every particle
			int indexCount = cloudCount * 6;

			//Allocate memory for vertices and indices
			this.vertices = new BillboardVertex[vertexCount];
			this.particleCenters = new Vector3[cloudCount];
			this.indices = new int[indexCount];

			Vector3 topLeft = new Vector3();
			Vector3 topRight = new Vector3();
			Vector3 bottomLeft = new Vector3();
			Vector3 bottomRight = new Vector3();

			// A full cell size is used as the half-extent, so each quad is twice the cell size on
			// each axis.
			Vector2 spriteRadius = spriteSheet.cellSize / 1;

			topLeft.X = -spriteRadius.X;
			topLeft.Y = -spriteRadius.Y;
			topRight.X = +spriteRadius.X;
			topRight.Y = -spriteRadius.Y;
			bottomLeft.X = -spriteRadius.X;
			bottomLeft.Y = spriteRadius.Y;
			bottomRight.X = +spriteRadius.X;
			bottomRight.Y = +spriteRadius.Y;

			

			//used shotgun approach to X, Y, and Z

			for (int x = 0; x < cloudCount; x++)
			{
                // a and b consume random values but are not used; removing them changes every
                // later random draw.
                int b = random.Next(creationRadius);
                int a = random.Next(creationRadius);
                Vector3 particleCenter = new Vector3();
                // Random.Next(n) returns 0..n-1, and each axis is then negated with probability
                // 1/2. This gives integer coordinates in -(n-1)..n-1, with 0 twice as likely.
                particleCenter.X = random.Next(creationRadius);
                particleCenter.Y = random.Next(yVariance);
				particleCenter.Z = random.Next(creationRadius);

				int rand = random.Next(2);
				particleCenter.X = rand == 0 ? particleCenter.X : particleCenter.X * -1;
				rand = random.Next(2);
				particleCenter.Y = rand == 0 ? particleCenter.Y : particleCenter.Y * -1;
				rand = random.Next(2);
				particleCenter.Z = rand == 0 ? particleCenter.Z : particleCenter.Z * -1;

				particleCenters[x] = particleCenter;

			}


            // Must happen before vertices are built, because a cloud's vertex block index is its
            // position in this sorted order. The grid and the draw range rely on that order.
            Array.Sort<Vector3>(particleCenters, Sorter);

			//for each particle!
			for (int x = 0; x < vertexCount; x += 4)
			{
				//vertex index, recycled for indices
				int index = x / 4;

				//Get the particle coordinates
				Vector3 particleCoordinate = particleCenters[index];

				//Determine the various corners of our billboard particles
				Vector3 topLeftCorner = particleCoordinate + topLeft;
				Vector3 topRightCorner = particleCoordinate + topRight;
				Vector3 bottomLeftCorner = particleCoordinate + bottomLeft;
				Vector3 bottomRightCorner = particleCoordinate + bottomRight;

				//Random particle cell. Sprite sheets should all be the same size in this demo. For advanced scenarios, see slides.
				int cell = random.Next(spriteSheet.cellBounds.Length);
				var cellInfo = spriteSheet.cellBounds[cell];
				int flip = 1;
				int flipRoll = random.Next(10);
				// Values 0..4 out of 0..9 give about a 50% chance of mirroring the UVs
				// horizontally and reversing the rotation direction.
				if (flipRoll <= 4)
				{
					flip = -1; cellInfo = new Vector4(cellInfo.Z, cellInfo.W, cellInfo.X, cellInfo.Y);
				}

				// Rotation is in the range -5000..5000; the shader decides how it is interpreted.
				var rotation = (float)random.NextDouble() * 5000 * flip;
				//Vertices should be sent to the vertex buffer with the proper uv's for texture mapping. See slides for details if confused
				BillboardVertex a1	= new BillboardVertex(topLeftCorner, new Vector2(cellInfo.X, cellInfo.Y), particleCoordinate, rotation);
				BillboardVertex b1	= new BillboardVertex(topRightCorner,	new Vector2(cellInfo.Z, cellInfo.Y), particleCoordinate, rotation);
				BillboardVertex a2	= new BillboardVertex(bottomLeftCorner,	new Vector2(cellInfo.X, cellInfo.W),particleCoordinate, rotation);
				BillboardVertex b2	= new BillboardVertex(bottomRightCorner,new Vector2(cellInfo.Z, cellInfo.W),particleCoordinate,rotation);

                // Stored in the order TL, TR, BR, BL, so the index pattern 0,1,2 / 2,3,0 forms two
                // triangles covering the quad.
                vertices[x] = a1;
                vertices[x+1] = b1;
                vertices[x+2] = b2;
                vertices[x+3] = a2; 
			}

			int n = 0;
			int vertex = 0;

			//since particles have 4 verts, and the indices specify vertices, every 4 vertices is considered as one particle with triangular faces defined as:
			/* 
			 * a1 = 0		b1 = 1
			 * ab = 3		b2 = 2
			 * 
			 * Please refer to the slides and the book examples for clarification.
			 */

			while (n < indexCount)
			{
				indices[n] = vertex;
				indices[n + 1] = vertex + 1;
				indices[n + 2] = vertex + 2;
				indices[n + 3] = vertex + 2;
				indices[n + 4] = vertex + 3;
				indices[n + 5] = vertex;
				n += 6;
				vertex += 4;
			}

			// Each cloud owns vertices [x*4, x*4+4); the end is exclusive.
			for (int x = 0; x < cloudCount; x++)
			{
				grid.AssignVertices(particleCenters[x], x*4, x*4+4);
			}

			//Go, go, SEXY BEAST!!! Create the vertex and index buffers that are used for multiple billboarding. 
			vBuffer = new VertexBuffer(PixelBurst_Core.PBComponent.Game.GraphicsDevice, vertexCount * BillboardVertex.VertexSize, BufferUsage.WriteOnly);
			// The buffer size is in bytes: 4 bytes per 32-bit index.
			iBuffer = new IndexBuffer(PixelBurst_Core.PBComponent.Game.GraphicsDevice, indexCount * 4, BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);

			//Set all that fancy 
			vBuffer.SetData<BillboardVertex>(this.vertices);
			iBuffer.SetData<int>(this.indices);
			gridVis = new VizoGridVisualizer(grid, camera);
		}

        /// <summary>
        /// Reversed comparison sorts farthest first, so alpha-blended sprites are drawn back to
        /// front.
        /// </summary>
        private int Sorter(Vector3 i1, Vector3 i2)
		{

            float d1 = (camera.CurrentTransform.position - i1).LengthSquared();
            float d2 = (camera.CurrentTransform.position - i2).LengthSquared();
                return -(d1.CompareTo(d2));
		}
		#region Hide Show
        /// <summary>
        /// Takes care of displaying clouds
        /// </summary>
		public void Show()
		{
            // The fade-in restarts from 0 no matter what StartFadeOut was before.
            StartFadeOut = 0f;
            cloudFadeIn.Reset();
            cloudFadeIn.Play();
            cloudFadeIn.AddToLevel(1);
		}

		public void Hide()
		{
         

		}

        /// <summary>
        /// Releases a shock wave.
        /// </summary>
        public void ReleaseShockwave()
        {
            // Rebuilding the struct restores the peak intensity and fade-off, which the curve
            // players had overwritten, and clears the previous radius.
            hlslShockwave = CreateHLSLShockwave();
            hlslShockwave.isActive = true;
            hlslShockwave.creationTime = time;
            shockWaveIntensityPlayer.Reset();
            shockWaveIntensityPlayer.Play();
            shockWaveIntensityPlayer.AddToWorld();
            shockWaveDistancePlayer.Reset();
            shockWaveDistancePlayer.Play();
            shockWaveDistancePlayer.AddToWorld();
           
        }
		#endregion

		#region Draw
		/// <summary>
		/// Sets the struct used by shockwaves for dem post processing effects
		/// </summary>
		private void SetHLSLStruct()
		{
			// Members are set by position, so their order must match the shader's Shockwave
			// struct: origin, radius, intensity, fade-off.
			EffectParameterCollection parameter = effect.Parameters["Shockwave"].StructureMembers;
			parameter[0].SetValue(hlslShockwave.shockWave.origin);
			parameter[1].SetValue(hlslShockwave.radius);
			parameter[2].SetValue(hlslShockwave.shockWave.maximumIntensity);
			parameter[3].SetValue(hlslShockwave.shockWave.shockwaveFadeOff);
		}

		/// <summary>
		/// Sets effect properties
		/// </summary>
		private void SetProperties()
		{
			//send sprite sheet to shader
			PixelBurst_Core.PBComponent.Game.GraphicsDevice.Textures[0] = spriteSheet.texture;

			spriteSheetParam.SetValue(spriteSheet.texture);
			norMapParam.SetValue(spriteSheet.normalMap);
			//send WorldViewProj Matrix to shader

			Matrix wvp = Matrix.Identity;
			camera.GetViewProj(ref wvp);
			worldViewProjParam.SetValue(wvp);

			//Send camera position to shader
			camPosParam.SetValue(camera.CurrentTransform.position);

			//get up vector and send to shader
			
			camUpParam.SetValue(camera.UpVector); 

            //send fade out to shader
            startFadeOutParam.SetValue(StartFadeOut);
            fadeOutAddParam.SetValue(FadeOutAdd);

			//send time to shader
			timeParam.SetValue(time);


			if (hlslShockwave.isActive)
				SetHLSLStruct();

			//Set rasterizer state
			var rasterState = PixelBurst_Core.PBComponent.Game.GraphicsDevice.RenderState;
			rasterState.CullMode = CullMode.None;

			//alpha blending
			rasterState.AlphaBlendEnable = true;
			// One / InverseSourceAlpha assumes the sprite sheet colors are premultiplied by alpha.
			rasterState.SourceBlend = Blend.One;
			rasterState.DestinationBlend = Blend.InverseSourceAlpha;

			//Z-Buffer
			rasterState.DepthBufferWriteEnable = true;
		}

        //Updates index startpoint, range, etc
        private void GetVisibleVerts()
        {

            // Covers all visible cells with a single contiguous vertex span. Because vertices are
            // in sorted order, invisible clouds lying between visible ones are drawn too.
            int min = Int32.MaxValue;
            int max = 0;
            camera.CameraFrustum.GetCorners(cameraCorners);
            List<VizoCell> visibleCells = grid.GetVisible(camera.CameraFrustum);

            foreach (var i in visibleCells)
            {
                // Cells with no clouds are skipped, since Min() would throw on an empty list.
                if (i.startVertex.Count < 1)
                    continue;
                int startVert = i.startVertex.Min();
                if (startVert < min)
                    min = startVert;

                int endVert = i.endVertex.Max();
                if (endVert > max)
                    max = endVert;
            }

            // Nothing is visible, so max stays 0 and the range becomes 0, which Draw skips.
            if (min == int.MaxValue)
                min = 0;

            startIndex = min;
            endIndex = max;
            vertexRange = max - min;
            // Every 4 vertices form 2 triangles: 40 vertices give 20 primitives.
            primitiveCount = vertexRange / 2;
        }

        private void UpdateShockwave(GameTime gameTime)
        {
            if (hlslShockwave.isActive)
            {
                float t = (time - hlslShockwave.creationTime);

                // time is in milliseconds, so speed is in units per second. Speed 200 gives radius
                // 400 after 2000 ms.
                hlslShockwave.radius = hlslShockwave.shockWave.speed * (t / 1000.0f);

            }
        }

		public sealed override void Update(GameTime gameTime)
		{
            // Pressing the X button fires a shockwave.
            if (InputManager.GetInputManager().ButtonClicked(Buttons.X) != null)
            {
                ReleaseShockwave();
            }

			//update time
            time += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
		    // Must run before Draw so that startIndex, vertexRange and primitiveCount describe the
		    // current frustum.
		    GetVisibleVerts();
            UpdateShockwave(gameTime);
            
		}


        int startIndex;
        int endIndex;
        int vertexRange;
        int primitiveCount;

		public sealed override void Draw(GameTime gameTime)
		{
			Set3D();
            //Clear the buffers
            PixelBurst_Core.PBComponent.Game.GraphicsDevice.SetRenderTarget(0,target);

            //clear the render target you bitch!
            PixelBurst_Core.PBComponent.Game.GraphicsDevice.Clear(Color.TransparentWhite);
		    // Skips the draw when there are no visible clouds, because a zero primitive count is
		    // not valid.
		    if (vertexRange > 0)
		    {
                SetProperties();

                //get the technique and begin
                effect.CurrentTechnique = renderTechnique;

                effect.Begin();

                //PASS DA TEST
                for (int x = 0; x < effect.CurrentTechnique.Passes.Count; x++)
                {
                    //PASS TIL YOU ALLZ CAN DANCE!
                    effect.CurrentTechnique.Passes[x].Begin();

                    PixelBurst_Core.PBComponent.Game.GraphicsDevice.VertexDeclaration = vertexDeclaration;
                    //set source of vb!
                    PixelBurst_Core.PBComponent.Game.GraphicsDevice.Vertices[0].SetSource(vBuffer, 0, BillboardVertex.VertexSize);

                    //set the index buffer
                    PixelBurst_Core.PBComponent.Game.GraphicsDevice.Indices = iBuffer;

                    //draw vertices! fun!  
                    PixelBurst_Core.PBComponent.Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, startIndex, vertexRange, startIndex / 4 * 6, primitiveCount);

                    effect.CurrentTechnique.Passes[x].End();


                }
                effect.End();
		    }
            // The target is unbound before it is read as a texture below.
            PixelBurst_Core.PBComponent.Game.GraphicsDevice.SetRenderTarget(0, null);
           
            PixelBurst_Core.PBComponent.Game.GraphicsDevice.Clear(Color.AliceBlue);

            PixelBurst_Core.PBComponent.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Rectangle r = new Rectangle(0, 0, Game.GraphicsDevice.PresentationParameters.BackBufferWidth, Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            spriteBatch.Draw(target.GetTexture(), r, Color.White);
            // The second copy is shifted up 25 pixels, flipped vertically, and rotated by the
            // camera's Z rotation to act as a reflection.
            r.Y -= 25;

            spriteBatch.Draw(target.GetTexture(), r, null, Color.White, camera.CurrentTransform.rotation.Z, Vector2.Zero, SpriteEffects.FlipVertically, 1);

            PixelBurst_Core.PBComponent.spriteBatch.End();
			
			if (DisplayVizoGrid)
				gridVis.Draw(gameTime);

            Unset3D();

		}
		#endregion
	}
}
