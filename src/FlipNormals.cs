using UnityEngine;

[ExecuteInEditMode]
public class FlipNormals : MonoBehaviour {
	void Start() {
		Debug.Log("Flip");
		MeshFilter filter = GetComponent<MeshFilter>();
		// Alters sharedMesh, so every user flips; each Start flips again.
		Mesh mesh = filter.sharedMesh;
		Vector3[] normals = mesh.normals;
		for (int i = 0; i < normals.Length; i++) {
			normals[i] = -normals[i];
		}
		mesh.normals = normals;
		filter.sharedMesh = mesh; 
	}
}
