using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.Mesh {
    /// <summary>
    /// Serializable mesh data that merged pieces are appended to. Triangle indices are shifted so
    /// they stay valid in the combined lists.
    /// </summary>
    [System.Serializable]
    public class Data {
        // Unpopulated triangles data for combined mesh.
        [SerializeField]
        public int[] TrueTriangles;
        // Number of faces per combined mesh.
        [SerializeField]
        public int FaceCount;
        // Assets file path to material to apply.
        [SerializeField]
        public string MaterialPath;
        // Unit direction relative to current transform.
        [SerializeField]
        public int UnitDirection;
        // Vertices list of combined mesh.
        [SerializeField]
        public List<SerializableVector3> serializable_Vertices = new List<SerializableVector3>();
        // UVs list of combined mesh.
        [SerializeField]
        public List<SerializableVector2> serializable_UVs = new List<SerializableVector2>();
        // Triangles list of combined mesh.
        [SerializeField]
        public List<int> Triangles = new List<int>();


        // Does the current instance of MeshData hold any vertices? Used as a null check
        [DoNotSerialize]
        public bool HasData {
            get {
                // Only vertices are checked; UVs and triangles are ignored.
                if (serializable_Vertices.Count > 0) {
                    return true;
                }
                return false;
            }
        }

        public void Add_Vertex(Vector3 vector3) {
            serializable_Vertices.Add(vector3);
        }
        public void AddRange_Vertices(List<Vector3> vector3) {
            AddRange_Vertices(vector3.ToArray());
        }
        public void AddRange_Vertices(Vector3[] vector3) {
            serializable_Vertices.AddRange(SerializableVector3.ToSerializableVector3Array(vector3));
        }
        // Serializable
        public void AddRange_Vertices(List<SerializableVector3> vector3) {
            serializable_Vertices.AddRange(vector3);
        }
        public void AddRange_Vertices(SerializableVector3[] vector3) {
            serializable_Vertices.AddRange(vector3);
        }
        // Converts serializable list of Vector3 to array
        public Vector3[] ToArray_Vertices() {
            return SerializableVector3.ToVector3Array(serializable_Vertices.ToArray());
        }
        // Returns the number of vertices in the array
        public int Count_Vertices() {
            return serializable_Vertices.Count;
        }


        public void Add_UV(Vector2 vector2) {
            serializable_UVs.Add(vector2);
        }
        public void AddRange_UVs(List<Vector2> vector2) {
            AddRange_UVs(vector2.ToArray());
        }
        public void AddRange_UVs(Vector2[] vector2) {
            serializable_UVs.AddRange(SerializableVector2.ToSerializableVector2Array(vector2));
        }
        // Serializable
        public void AddRange_UVs(List<SerializableVector2> vector2) {
            serializable_UVs.AddRange(vector2);
        }
        public void AddRange_UVs(SerializableVector2[] vector2) {
            serializable_UVs.AddRange(vector2);
        }
        // Converts serializable list of Vector2 to array
        public Vector2[] ToArray_UVs() {
            return SerializableVector2.ToVector2Array(serializable_UVs.ToArray());
        }
        // Returns the number of UVs in the array
        public int Count_UVs() {
            return serializable_UVs.Count;
        }


        // Add to combined data for a mesh
        public void Add(Data data) {
            // Add vertices
            AddRange_Vertices(data.serializable_Vertices);
            // Add uvs
            AddRange_UVs(data.serializable_UVs);

            // Keep an untouched copy of the incoming triangles
            TrueTriangles = data.Triangles.ToArray();
            // add triangles
            Triangles.AddRange(ModifyTriangles(data.Triangles.ToArray(), FaceCount));

            // Increment the face count
            FaceCount += data.FaceCount;
        }
        // Add MeshData materials
        public void Add(string path) {
            // Only one path is kept, and each call replaces the previous one.
            MaterialPath = path;
        }

        // Increments each of a list of triangle indices by the specified value; used for combining meshes.
        public int[] ModifyTriangles(int[] triangles, int value) {
            // Increment each triangle value by the first array length
            int[] _triangles = new int[triangles.Length];
            // Example: triangles {0,1,2} with value 4 give {4,5,6}. Add passes FaceCount before
            // increasing it, so FaceCount must equal the number of vertices already held for the
            // indices to reach the new vertices.
            for (int i = 0; i < triangles.Length; i++) {
                _triangles[i] = triangles[i] + value;
            }
            return _triangles;
        }


        // Clears the data
        public void Clear() {
            serializable_Vertices.Clear();
            serializable_UVs.Clear();
            Triangles.Clear();
            // MaterialPath, UnitDirection and TrueTriangles keep their values.
            FaceCount = 0;
        }

        // Find center point of vertices bounds
        public Vector3 GetCenter() {
            // Sum of each axis
            float sumX = 0f;
            float sumY = 0f;
            float sumZ = 0f;
            // Add up every vertex
            int count = serializable_Vertices.Count;
            for (int i = 0; i < count; i++) {
                sumX += serializable_Vertices[i].x;
                sumY += serializable_Vertices[i].y;
                sumZ += serializable_Vertices[i].z;
            }
            // Store value
            Vector3 value = new Vector3(sumX, sumY, sumZ);
            // This is the mean of the vertices, not the centre of their bounds. For example,
            // (0,0,0), (2,0,0) and (4,0,0) give (2,0,0), and repeated vertices add weight. With no
            // vertices every component is 0/0, which is NaN.
            value /= count;
            return value;
        }
    }
}
