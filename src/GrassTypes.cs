/*
 * Lists five grass kinds numbered zero to four; PLANES is the default.
 */
using UnityEngine;

public enum GrassTypes
{
	PLANES,
	CROSS_PLANES,
	HORIZONTAL_PLANE,
	CUSTOM_MESH,
	FLOWERS
}
