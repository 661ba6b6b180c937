/*
 * Empty Start and Update, so attaching this component adds no behaviour.
 */
using UnityEngine;

public class Voxel2DBlockScript : MonoBehaviour {

    void Start () {
	}
	
	void Update () {
	
	}
}
