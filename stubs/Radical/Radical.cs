/*
 * Stand-in for the Radical helper library: IndexOf searches an array, SetParent puts one object
 * under another (keeping its place in the world, so its local scale changes with the new parent).
 */
using System;
using UnityEngine;

public static class Radical
{
	public static int IndexOf<T>(T[] array, T value)
	{
		return Array.IndexOf(array, value);
	}

	public static void SetParent(GameObject child, GameObject parent)
	{
		child.transform.SetParent(parent == null ? null : parent.transform);
	}
}
