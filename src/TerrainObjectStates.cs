/*
 * Twelve single-bit states from 1 to 2048 fit in twelve bits; test one with (value & flag) != 0.
 */
using System;
using UnityEngine;

[System.Flags]
public enum TerrainObjectStates
{
	HAS_BLOCK = 1,
	HAS_CHUNK = 2,
	IS_BLOCKED_INSIDE = 4,
	IS_LOADED = 8,
	IS_WAITING_COLLIDERS = 16,
	IS_WAITING_LOD = 32,
	IS_MOVING = 64,
	IS_OUTSIDE_TERRAIN = 128,
	IS_IN_WORLD = 256,
	HAS_CALLED_COLLIDERS = 512,
	IS_WAITING_GROUND = 1024,
	WAS_INSIDE_TERRAIN = 2048
}
