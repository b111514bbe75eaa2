/*
 * The tests' way past what pops over the screens in a new session: the landing screen queues the
 * news half a second after it opens (or the starter pack offer past level 3), and the news loads
 * its items behind the loading panel half a second later. A popup closed before its items have
 * loaded is cleaned up under its own load, whose completion then fails inside the asset manager
 * and leaves that bundle's loader registered, so every later load from the bundle waits for ever
 * (a person cannot tap through the loading panel). CloseOffersAndNews waits until the news is
 * neither queued nor loading, then taps the popups away.
 */
using System.Linq;
using System.Reflection;
using Core;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using UnityEngine;
using Xunit;

public static class Popups
{
	/// <summary>
	/// Once the landing screen's news is no longer queued and each news popup has loaded its
	/// items, closes the starter pack offer and the news where they show.
	/// </summary>
	public static void CloseOffersAndNews()
	{
		FieldInfo queued = typeof(LandingState).GetField("motdPopupQueued", BindingFlags.NonPublic | BindingFlags.Instance);
		Player.Run(0.6f);
		Assert.True(Player.RunUntil(() => !(GameStateController.Instance.StateMachine.CurrentState is LandingState landing && (bool)queued.GetValue(landing))
			&& UnityEngine.Object.FindObjectsOfType<MOTDPopup>().All(Loaded), 10f), "the news never loaded");
		foreach (string close in new[] { "StarterPackPopup/Content/CloseButton", "MOTDPopup/Content/TitleBar/CloseButton" })
		{
			GameObject button = Player.ActiveObjects().LastOrDefault(go => go.activeInHierarchy && Player.PathOf(go).EndsWith(close));
			if (button != null)
			{
				Assert.True(Player.Click(button));
				Player.Run(0.5f);
			}
		}
	}

	/// <summary>
	/// True once the news popup has built its items: its list is sorted (half a second after it
	/// opens) and the load of their prefabs, if any, is done.
	/// </summary>
	static bool Loaded(MOTDPopup news)
	{
		AssetManager.AssetLoadProxy load = (AssetManager.AssetLoadProxy)typeof(MOTDPopup).GetField("assetLoadProxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(news);
		return typeof(MOTDPopup).GetField("sortedMOTDList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(news) != null && (load == null || load.Loaded);
	}
}
