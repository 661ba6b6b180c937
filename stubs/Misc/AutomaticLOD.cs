// Stand-in for Ultimate Game Tools' Automatic LOD component: a behaviour that src only switches off; no LOD meshes are built here.
using UnityEngine;

public class AutomaticLOD : MonoBehaviour
{
}
