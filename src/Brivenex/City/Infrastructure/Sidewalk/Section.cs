/*
 * MonoBehaviour on the GameObject of one sidewalk section. It names the object from its key and
 * kind, makes sure a Brivenex.Mesh.Mesh component exists, and rebuilds that mesh from a piece
 * array by clearing it, adding one generated piece each and drawing once.
 */
using UnityEngine;




namespace Brivenex.City.Infrastructure.Sidewalk
{
    public class Section : MonoBehaviour
    {
        [SerializeField]    public int Key = 0;

        [SerializeField]    public Brivenex.Mesh.Mesh Mesh;








        public void Initialize(int key, bool intersection)
        {
            Key = key;
            gameObject.name = "Sidewalk_Section_" + (intersection ? "Intersection" : "Strip") + "-(" + Key + ")";

            CreateMesh();
        }

        public void CreateMesh()
        {
            // Reuses an existing Mesh component before adding one, so repeated calls keep a single
            // component.
            if (Mesh == false)
            {
                Mesh = gameObject.GetComponent(typeof(Brivenex.Mesh.Mesh)) as Brivenex.Mesh.Mesh;

                if (Mesh == false)
                {
                    Mesh = gameObject.AddComponent(typeof(Brivenex.Mesh.Mesh)) as Brivenex.Mesh.Mesh;
                }
            }

            Mesh.Initialize("Infrastructure/Sidewalks/Materials/Sidewalk_Material_Default", true, true);
        }

        public void SetMeshValues(Piece[] pieces)
        {
            Mesh.Clear();


            for (int i = 0; i < pieces.Length; i++)
            {
                DrawMesh(pieces[i]);
            }

            Mesh.DrawMesh();
        }

        private void DrawMesh(Piece piece)
        {
            // Build state changes the value passed to CreatePiece, 0.4 when built and 0 otherwise,
            // so the mesh must be rebuilt after a piece is constructed.
            Mesh.AddData(Brivenex.Mesh.Utility.CreatePiece(piece, piece.Constructed ? 0.4f : 0));
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
