/*
 * The tests' taps by path: Find is the last active object whose path ends with name, and Tap
 * clicks it and runs half a second of frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public static class Taps
{
	public static GameObject Find(string name)
	{
		return Player.ActiveObjects().LastOrDefault(go => go.activeInHierarchy && Player.PathOf(go).EndsWith(name));
	}

	public static void Tap(string name)
	{
		Assert.True(Player.Click(Find(name)), "no active " + name);
		Player.Run(0.5f);
	}
}
