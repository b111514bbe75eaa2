/*
 * The client's screens and popups through the game's own code: a popup pushed on the overlay's
 * popup state machine tweens in, answers its button only once it is up, and when its state
 * completes it tweens out, reports back through the state's callback and is destroyed; the allied
 * commander screen lists the allies offered, choosing one reports that ally, and back reports back.
 */
using System;
using System.Collections;
using System.IO;
using Core;
using Poker.Client.GameStates.AlliedCommanderSelect;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ClientUiTests
{
	/// <summary>
	/// The scene's UI container and the overlay, made as the game makes them.
	/// </summary>
	static OverlayUI StartOverlay()
	{
		NewProcess.Begin(NewProcess.RunFolder("clientui"));
		GameObject container = ObjectManager.Instantiate(Resources.Load("UI/UIContainer") as GameObject);
		container.name = "UI Container";
		container.GetComponent<UIContainer>();
		Player.Run(0.1f);

		OverlayUI overlay = ObjectManager.Instantiate(Resources.Load("UI/OverlayUI") as GameObject).GetComponent<OverlayUI>();
		overlay.Init();
		// The placeholder overlay prefab already carries a popup state machine, so Init does not
		// put the empty bottom state on it as it does on a machine it adds.
		if (overlay.PopupStateMachine.CurrentState == null)
		{
			overlay.PopupStateMachine.PushState(new EmptyPopupState(overlay, null));
		}
		return overlay;
	}

	[Fact]
	public void PopupState_ShowsItsPopup_AndReportsAfterThePopupHasTweenedOut()
	{
		OverlayUI overlay = StartOverlay();
		// The popup's prefab carries its component, as the real prefab does.
		Resources.Load<GameObject>(ErrorPopup.UniqueID).AddComponent<ErrorPopup>();

		int clicks = 0;
		BasePopupState.PopupStateCallbackDelegate onBtnClick = state => clicks++;
		ErrorPopupState popupState = new ErrorPopupState(overlay, new Hashtable()
		{
			{ "errorCode", "E42" },
			{ "text", "Something went wrong" },
			{ "btnText", "OK" },
			{ "onBtnClick", onBtnClick }
		});
		overlay.PopupStateMachine.PushState(popupState);

		ErrorPopup popup = overlay.GetComponentInChildren<ErrorPopup>();
		Assert.NotNull(popup);
		Assert.False(popup.Active);
		Player.Run(0.5f);
		Assert.True(popup.Active);
		Assert.Equal("E42", popup.transform.Find("Content/ErrorCode").GetComponent<TMPro.TextMeshProUGUI>().text);

		Assert.True(Player.Click(popup.transform.Find("Content/ButtonsWidget/Button").gameObject));
		// The state is done at once, but its caller hears of it only once the popup is gone.
		Assert.NotSame(popupState, overlay.PopupStateMachine.CurrentState);
		Assert.False(popup.Active);
		Assert.Equal(0, clicks);

		Player.Run(0.5f);
		Assert.Equal(1, clicks);
		Assert.True(popup == null);
	}

	/// <summary>
	/// The allies the test data offers (a friend and a stranger), with their commander units.
	/// </summary>
	static AlliedCommanderList TestAllies()
	{
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));
		SkillManager.Init(Resources.Load("Local/android/Bundles/data/data_skillmanifest"));
		UnitManager.Init(Resources.Load("Local/android/Bundles/data/data_unitmanifest"));
		JSONObject data = new JSONObject(Resources.Load<TextAsset>("Data/TestAlliedCommanders").text)["data"];
		AlliedCommanderList allies = new AlliedCommanderList();
		foreach (JSONObject profileJson in data["profiles"].list)
		{
			allies.Add(new AlliedCommander(0, new PlayerProfile(profileJson)));
		}
		return allies;
	}

	[Fact]
	public void AllySelect_ListsTheAlliesOffered_AndChoosingOneReportsThatAlly()
	{
		StartOverlay();
		AlliedCommanderList allies = TestAllies();

		AlliedCommanderSelectUI ui = ObjectManager.Instantiate(Resources.Load("UI/AlliedCommanderSelectUI") as GameObject).GetComponent<AlliedCommanderSelectUI>();
		ui.Init(allies);
		AlliedCommander chosen = null;
		ui.AllySelected += ally => chosen = ally;
		bool back = false;
		ui.BackClicked += () => back = true;

		Transform rows = ui.transform.Find("Content/ScrollView/Content");
		Assert.Equal(allies.Count, rows.childCount);
		Assert.Equal(allies[1].PlayerProfile.Name, rows.Find("Ally2/Name").GetComponent<TMPro.TextMeshProUGUI>().text);

		Assert.True(Player.Click(rows.Find("Ally2").gameObject));
		Assert.Same(allies[1], chosen);
		Assert.False(back);

		Assert.True(Player.Click(ui.transform.Find("Navigation/BackButton").gameObject));
		Assert.True(back);

		// The screen stays up until the rows' image loads are done, so no bundle load is left
		// waiting in AssetManager's static map for the next test.
		Player.Run(1f);
	}
}
