/*
 * Bit flags of one power of two each, combined with OR; UV | COLORS is 5.
 */
using System;
using UnityEngine;

[System.Flags]
public enum MeshDataStates
{
	UV = 1,
	TANGENTS = 2,
	COLORS = 4,
	RECEIVE_SHADOW = 8,
	CAST_SHADOW = 16
}
