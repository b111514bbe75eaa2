/*
 * The tests' taps on what a person could tap: Find is the last active object whose path ends
 * with "/" + path and that is an interactable selectable or a click handler, and Tap waits up to
 * five seconds for one, clicks it and runs half a second of frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public static class Tappables
{
	public static GameObject Find(string path)
	{
		return Player.ActiveObjects().LastOrDefault(go => go.activeInHierarchy && Player.PathOf(go).EndsWith("/" + path)
			&& go.GetComponents<Component>().Any(c => c is Selectable ? ((Selectable)c).IsInteractable() : c is UnityEngine.EventSystems.IPointerClickHandler));
	}

	public static void Tap(string path)
	{
		Assert.True(Player.RunUntil(() => Find(path) != null, 5f), "nothing to tap at " + path);
		Player.Click(Find(path));
		Player.Run(0.5f);
	}
}
