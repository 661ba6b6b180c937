/*
 * Lists four members numbered zero to three; GAMEOBJECT is the default value.
 */
using UnityEngine;

public enum LodTypes
{
	GAMEOBJECT,
	PLANE,
	CROSS_PLANE,
	BATCHING
}
