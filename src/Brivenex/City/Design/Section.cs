/*
 * Builds the procedural mesh for one flooring or siding material by appending pieces to the mesh
 * data of a Mesh component. Initialize names the GameObject after the material, finds or adds the
 * Mesh component, and initializes it from the material's path. The AddPiece methods then push
 * vertices, UVs and triangle indices, and UpdateMesh draws what has built up. Mesh.Data.FaceCount
 * is the base index for the next piece's vertices. Each method advances it by exactly the number
 * of vertices it added, so later triangle indices point at the right vertices.
 */
namespace Brivenex.City.Design
{
    using System;
    using UnityEngine;
    using Brivenex.City.Construction;
    using Brivenex.Items;
    using Brivenex.Mesh;

    using System.Xml.Serialization;

    public class Section : MonoBehaviour
    {
        [SerializeField]
        [XmlIgnore]
        public Brivenex.Mesh.Mesh Mesh;

        [SerializeField]
        public Items.Data Material;

        public void Initialize(Items.Data data)
        {
            this.Material = data;
            // For example, a flooring material named "Oak Plank" gives FLOORING_OakPlank. Any item
            // type other than FLOORING gets the SIDING_ prefix.
            this.gameObject.name = "" + (data.ItemType == ItemType.FLOORING ? "FLOORING_" : "SIDING_") + data.Name.Replace(" ", string.Empty);
                
            // An existing Mesh component is reused, so calling Initialize again adds no second
            // component.
            if(this.Mesh == null)
            {
                this.Mesh = this.gameObject.GetComponent(typeof(Brivenex.Mesh.Mesh)) as Brivenex.Mesh.Mesh;
                if(this.Mesh == null)
                    this.Mesh = this.gameObject.AddComponent(typeof(Brivenex.Mesh.Mesh)) as Brivenex.Mesh.Mesh;
            }

            this.Mesh.Initialize(data.Path, true, true);
        }

        public void UpdateMesh()
        {
            this.Mesh.DrawMesh();
        }

        public void SetLayer(int index)
        {
            this.gameObject.layer = index;
        }

        public void SetFade(float alpha)
        {
            return;
        }

        public void SetMeshDisplay(bool state)
        {
            this.Mesh.Renderer.enabled = state;
        }

        public void SetCollider(bool state)
        {
            this.Mesh.Collider.enabled = state;
        }

        public void Clear()
        {
            Mesh.Clear();
        }

		/// <summary>
		/// CheckBlock is called on each existing odd-numbered neighbour before this block's own
		/// Value chooses a shape. Value 1 adds the full quad as triangles (0,1,3) and (1,2,3).
		/// Values 2 to 5 each add one triangle that leaves out one corner: 2 leaves out Vertex_2, 3
		/// leaves out Vertex_3, 4 leaves out Vertex_0 and 5 leaves out Vertex_1. Any other value,
		/// including the -1 given to row ends, adds nothing. Corner UVs are fixed: 0 at (0,1), 1 at
		/// (1,1), 2 at (1,0) and 3 at (0,0).
		/// </summary>
		public void AddPiece_Flooring(Block block)
		{
			if(block.Neighbour_1 != null)
			{
				block.Neighbour_1.CheckBlock();
			}
			if(block.Neighbour_3 != null)
			{
				block.Neighbour_3.CheckBlock();
			}
			if(block.Neighbour_5 != null)
			{
				block.Neighbour_5.CheckBlock();
			}
			if(block.Neighbour_7 != null)
			{
				block.Neighbour_7.CheckBlock();
			}

			switch(block.Value)
			{
				case(1):
				{
					this.Mesh.Data.Add_Vertex(block.Vertex_0);
					this.Mesh.Data.Add_Vertex(block.Vertex_1);
					this.Mesh.Data.Add_Vertex(block.Vertex_2);
					this.Mesh.Data.Add_Vertex(block.Vertex_3);

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					// Indices are offsets from FaceCount. With FaceCount 8 the quad uses 8, 9, 11
					// and 9, 10, 11, and FaceCount becomes 12.
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);

					this.Mesh.Data.FaceCount += 4;
					break;
				}
				case(2):
				{
					this.Mesh.Data.Add_Vertex(block.Vertex_0);
					this.Mesh.Data.Add_Vertex(block.Vertex_1);
					this.Mesh.Data.Add_Vertex(block.Vertex_3);

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				case(3):
				{
					this.Mesh.Data.Add_Vertex(block.Vertex_0);
					this.Mesh.Data.Add_Vertex(block.Vertex_1);
					this.Mesh.Data.Add_Vertex(block.Vertex_2);

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

					this.Mesh.Data.FaceCount += 3;
					break;
				}
				case(4):
				{
					this.Mesh.Data.Add_Vertex(block.Vertex_1);
					this.Mesh.Data.Add_Vertex(block.Vertex_2);
					this.Mesh.Data.Add_Vertex(block.Vertex_3);

					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				case(5):
				{
					this.Mesh.Data.Add_Vertex(block.Vertex_0);
					this.Mesh.Data.Add_Vertex(block.Vertex_2);
					this.Mesh.Data.Add_Vertex(block.Vertex_3);

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				default:
				{
					break;
				}
			}

		}

		/// <summary>
		/// Adds the same shapes as AddPiece_Flooring, lowered by depth, with each triangle's index
		/// order reversed. The reversed winding makes the faces point the opposite way to the top
		/// surface.
		/// </summary>
		public void AddPiece_FlooringBottom(Block block, float depth)
		{
			if(block.Neighbour_1 != null)
			{
				block.Neighbour_1.CheckBlock();
			}
			if(block.Neighbour_3 != null)
			{
				block.Neighbour_3.CheckBlock();
			}
			if(block.Neighbour_5 != null)
			{
				block.Neighbour_5.CheckBlock();
			}
			if(block.Neighbour_7 != null)
			{
				block.Neighbour_7.CheckBlock();
			}

			switch(block.Value)
			{
				case(1):
				{
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_0.x, block.Vertex_0.y - depth, block.Vertex_0.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_1.x, block.Vertex_1.y - depth, block.Vertex_1.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_2.x, block.Vertex_2.y - depth, block.Vertex_2.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_3.x, block.Vertex_3.y - depth, block.Vertex_3.z));

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					// These are the quad's top triangles (0,1,3) and (1,2,3) written in reverse
					// order.
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);

					this.Mesh.Data.FaceCount += 4;
					break;
				}
				case(2):
				{
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_0.x, block.Vertex_0.y - depth, block.Vertex_0.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_1.x, block.Vertex_1.y - depth, block.Vertex_1.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_3.x, block.Vertex_3.y - depth, block.Vertex_3.z));

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				case(3):
				{
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_0.x, block.Vertex_0.y - depth, block.Vertex_0.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_1.x, block.Vertex_1.y - depth, block.Vertex_1.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_2.x, block.Vertex_2.y - depth, block.Vertex_2.z));

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);

					this.Mesh.Data.FaceCount += 3;
					break;
				}
				case(4):
				{
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_1.x, block.Vertex_1.y - depth, block.Vertex_1.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_2.x, block.Vertex_2.y - depth, block.Vertex_2.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_3.x, block.Vertex_3.y - depth, block.Vertex_3.z));

					this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				case(5):
				{
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_0.x, block.Vertex_0.y - depth, block.Vertex_0.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_2.x, block.Vertex_2.y - depth, block.Vertex_2.z));
					this.Mesh.Data.Add_Vertex(new Vector3(block.Vertex_3.x, block.Vertex_3.y - depth, block.Vertex_3.z));

					this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
					this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
					this.Mesh.Data.Add_UV(new Vector2(0f, 0f));

					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
					this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);

					this.Mesh.Data.FaceCount += 3;
					break;	
				}
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Adds four vertices as triangles (2,1,3) and (0,1,2) but adds no UVs. SetSidingUVs adds
		/// exactly four UVs, which matches one such piece.
		/// </summary>
		public void AddPiece_Siding(Vector3 vertex_0, Vector3 vertex_1, Vector3 vertex_2, Vector3 vertex_3)
		{
			this.Mesh.Data.Add_Vertex(vertex_0);
			this.Mesh.Data.Add_Vertex(vertex_1);
			this.Mesh.Data.Add_Vertex(vertex_2);
			this.Mesh.Data.Add_Vertex(vertex_3);
			
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);

			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

			this.Mesh.Data.FaceCount += 4;
		}
		
		/// <summary>
		/// Adds a vertical strip that hangs depth below the edge from vertex_0 to vertex_1. The
		/// vertex order is top 0, bottom 0, top 1, bottom 1.
		/// </summary>
		public void AddPiece_SidingDown(Vector3 vertex_0, Vector3 vertex_1, float depth)
		{
			this.Mesh.Data.Add_Vertex(new Vector3(vertex_0.x, vertex_0.y, vertex_0.z));
			this.Mesh.Data.Add_Vertex(new Vector3(vertex_0.x, vertex_0.y - depth, vertex_0.z));
			this.Mesh.Data.Add_Vertex(new Vector3(vertex_1.x, vertex_1.y, vertex_1.z));
			this.Mesh.Data.Add_Vertex(new Vector3(vertex_1.x, vertex_1.y - depth, vertex_1.z));

			this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
			// The expression reduces to 1 - depth / 3, so 3 units of height span the whole
			// texture. For example, depth 1.5 gives a bottom V of 0.5, depth 3 gives 0, and a
			// larger depth goes below 0.
			this.Mesh.Data.Add_UV(new Vector2(0f, 1f - ((vertex_0.y - (vertex_0.y - depth))/ 3)));
			this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
			this.Mesh.Data.Add_UV(new Vector2(1f, 1f - ((vertex_1.y - (vertex_1.y - depth))/ 3)));

			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 3);

			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 1);
			this.Mesh.Data.Triangles.Add(this.Mesh.Data.FaceCount + 2);

			this.Mesh.Data.FaceCount += 4;
		}

		/// <summary>
		/// Writes fixed corner UVs in the order top-left, bottom-left, top-right, bottom-right, the
		/// same order AddPiece_SidingDown uses for its vertices.
		/// </summary>
		public void SetSidingUVs(Vector3 vertex_0, Vector3 vertex_1)
		{
			this.Mesh.Data.Add_UV(new Vector2(0f, 1.0f));
			this.Mesh.Data.Add_UV(new Vector2(0f, 0f));
			this.Mesh.Data.Add_UV(new Vector2(1f, 1.0f));
			this.Mesh.Data.Add_UV(new Vector2(1f, 0f));
		}
    }
}
