/*
 * Five bit flags combined with OR; ALIGN_TO_GROUND | DESTROY_IF_OUTSIDE equals 9.
 */
using System;
using UnityEngine;

[System.Flags]
public enum TerrainObjectOptions
{
	DESTROY_IF_OUTSIDE = 1,
	UPDATE_CURRENT_VOXEL = 2,
	UPDATE_CURRENT_NORMAL = 4,
	ALIGN_TO_GROUND = 8,
	CALL_COLLIDERS_EVENTS = 16
}
