/*
 * Two bit flags; CAST | RECEIVE is 3, meaning both are set.
 */
using System;
using UnityEngine;

[System.Flags]
public enum ShadowFlags
{
	CAST = 1,
	RECEIVE = 2
}
