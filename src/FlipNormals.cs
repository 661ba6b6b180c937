using UnityEngine;

[ExecuteInEditMode]
public class FlipNormals : MonoBehaviour {
	void Start() {
		Debug.Log("Flip");
		MeshFilter filter = GetComponent<MeshFilter>();
		// Flips this object's own copy of the mesh, so other users of the shared mesh keep theirs.
		Mesh mesh = filter.mesh;
		Vector3[] normals = mesh.normals;
		for (int i = 0; i < normals.Length; i++) {
			normals[i] = -normals[i];
		}
		mesh.normals = normals;
		filter.sharedMesh = mesh; 
	}
}
