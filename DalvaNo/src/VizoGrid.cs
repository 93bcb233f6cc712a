/*
 * Splits a cube from -size to size on each axis into equal cells and records which particle vertex
 * ranges fall in each, so drawing can be limited to what the camera sees. BillboardClouds builds
 * it with four splits and assigns each particle's four-vertex range by its centre. On each update
 * it then asks GetVisible for the cells touching the frustum and takes the lowest start and
 * highest end vertex among them.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
namespace DalvaNo
{
    
	class VizoCell
	{
		public BoundingBox bbox;
		/// <summary>
		/// These are parallel lists: entry k of each holds the start and end vertex of one
		/// particle. A cell with no particles leaves both lists empty.
		/// </summary>
		public List<int> startVertex;
		public List<int> endVertex;

		public VizoCell()
		{
			startVertex = new List<int>();
			endVertex = new List<int>();
		}

		public override string ToString()
		{
			return "Start Vertex: " + startVertex.ToString() + ", \n" +
				"End Vertex: " + endVertex.ToString();
		}
	}

	class VizoGrid
	{
		VizoCell[][][] cells;
		BoundingBox masterBox;

		public VizoCell[][][] GetCells { get { return cells; } }
		/// <summary>
		/// Sets up our master grid thing
		/// </summary>
		/// <param name="size"></param>
		/// <param name="splitCount"></param>
		public VizoGrid(int size, int splitCount)
		{
			// This is the cell edge length. For size 100 and 4 splits it is 50, so index 0 on an
			// axis spans -100 to -50 and index 3 spans 50 to 100. Cells are indexed [z][y][x].
			float steps = (float)size * 2/ (float)splitCount;
			Vector3 minPoint = new Vector3(-size, -size,-size);
			Vector3 maxPoint = new Vector3(size, size,size);
			this.masterBox = new BoundingBox(minPoint, maxPoint);
			cells = new VizoCell[splitCount][][];

			for (int i = 0; i < splitCount; i++)
			{
				cells[i] = new VizoCell[splitCount][];
				minPoint.Z = -size + steps * (i);
				maxPoint.Z = -size + steps * (i + 1);
				for (int j = 0; j < splitCount; j++)
				{
					cells[i][j] = new VizoCell[splitCount];
					minPoint.Y = -size + steps * (j) ;
					maxPoint.Y = -size + steps * (j + 1) ;
					for (int h = 0; h < splitCount; h++)
					{
						minPoint.X = -size + steps * (h) ;
						maxPoint.X = -size + steps * (h + 1) ;
						VizoCell toCell = new VizoCell();
						toCell.bbox = new BoundingBox(minPoint, maxPoint);
						cells[i][j][h] = toCell;
					}
				}
			}
		}

		private bool CheckBounds(ref Vector3 point)
		{
			ContainmentType containment;
			masterBox.Contains(ref point, out containment);

			return containment == ContainmentType.Contains;
		}

		private VizoCell GetCell(ref Vector3 point)
		{
			for (int x = 0; x < cells.Length; x++)
			{
				for (int y = 0; y < cells[x].Length; y++)
				{
					for (int z = 0; z < cells[y].Length; z++)
					{
						// A point on a face shared by two cells goes to the first cell scanned,
						// which is the one with the lower index.
						ContainmentType contain = cells[x][y][z].bbox.Contains(point);
						if(contain == ContainmentType.Contains || contain == ContainmentType.Intersects)
							return cells[x][y][z];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Takes all vertices for one point, or center of billboard particle. Cool!
		/// </summary>
		/// <param name="point"></param>
		/// <param name="startVertex"></param>
		/// <param name="endVertex"></param>
		/// <returns></returns>
		public bool AssignVertices(Vector3 point, int startVertex, int endVertex)
		{
			// Points outside the master box are dropped and the method returns false, so those
			// particles are never recorded in any cell.
			if (!CheckBounds(ref point))
			{
				return false;
			}

			VizoCell cell = GetCell(ref point);
			if (cell == null)
				return false;

			cell.startVertex.Add(startVertex);
			cell.endVertex.Add(endVertex);
			return true;
		}

		/// <summary>
		/// Gets all visible cells, used for assigning "chunks" of vertices
		/// </summary>
		/// <param name="frustum"></param>
		/// <returns></returns>
		public List<VizoCell> GetVisible(BoundingFrustum frustum)
		{
			List<VizoCell> ret = new List<VizoCell>(this.cells.Length * 3);

			for (int i = 0; i < cells.Length; i++)
			{
				for (int j = 0; j < cells[i].Length; j++)
				{
					for (int h = 0; h < cells[i].Length; h++)
					{
						// Cells wholly or partly inside the frustum are kept, and disjoint cells
						// are skipped.
						if (frustum.Contains(cells[i][j][h].bbox) == ContainmentType.Contains ||
						frustum.Contains(cells[i][j][h].bbox) == ContainmentType.Intersects)
						{
							ret.Add(cells[i][j][h]);
						}
					}
				}
			}

			return ret;
		}

	}
}
