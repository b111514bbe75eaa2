/*
 * The social jobs from the start: the scene's root objects, made as host/Program.cs makes them,
 * boot a returning player (the tutorial skipped in the game-server stand-in's save); each test
 * then taps the screens' buttons as a person would and checks what the player and the server
 * keep: the daily check-in's reward arriving in the inbox and paid out there, the news popup's
 * call to action, finding and inviting an ally, accepting an invite and removing the ally, the
 * invite-friends screen sharing the player's invite link, the More screen's music toggle and
 * purchase restore, and a deep link.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.GameStates.AllyList;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.GameStates.More;
using Poker.Client.GameStates.Social;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tappables;

[Collection("Engine")]
public class SocialJobTests
{
	const string OTHER_DEVICE = "otherdevice";

	GameStateMachine machine;

	static string SaveFolder
	{
		get { return Path.Combine(Application.persistentDataPath, "gameserver"); }
	}

	/// <summary>
	/// A returning player's save on the server: the tutorial skipped.
	/// </summary>
	static PlayerSave ReturningPlayer(string deviceId, string name)
	{
		PlayerSave save = PlayerSave.Load(SaveFolder, deviceId);
		save.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED");
		save.Name = name;
		save.Save();
		return save;
	}

	static PlayerSave Reload(string deviceId)
	{
		return PlayerSave.Load(SaveFolder, deviceId);
	}

	/// <summary>
	/// A fresh run folder, this device's returning player (and, when asked, another player's
	/// save beside it), then the scene booted to the daily check-in the landing screen pops.
	/// </summary>
	PlayerSave Boot(Action<PlayerSave> prepare = null)
	{
		NewProcess.Begin(NewProcess.RunFolder("social"));
		PlayerSave me = ReturningPlayer(SystemInfo.deviceUniqueIdentifier, "Alice");
		if (prepare != null)
		{
			prepare(me);
			me.Save();
		}
		machine = Program.BuildScene();

		Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState && Find("DailyRewardUI/Content/CheckInButton") != null, 30f), "booted to " + machine.CurrentState);
		return me;
	}

	/// <summary>
	/// Boots and closes the check-in and the news popup, leaving the landing screen.
	/// </summary>
	PlayerSave BootToLanding(Action<PlayerSave> prepare = null)
	{
		PlayerSave me = Boot(prepare);
		Tap("DailyRewardUI/Content/CheckInButton");
		Tap("DailyRewardUI/Content/CheckInButton");
		Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState && Find("MOTDPopup/Content/TitleBar/CloseButton") != null, 10f));
		Tap("MOTDPopup/Content/TitleBar/CloseButton");
		return me;
	}

	static string Text(string path)
	{
		GameObject go = Player.ActiveObjects().LastOrDefault(o => Player.PathOf(o).EndsWith("/" + path));
		Component shown = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetProperty("text") != null);
		return shown == null ? null : (string)shown.GetType().GetProperty("text").GetValue(shown);
	}

	void WaitFor<T>()
	{
		Assert.True(Player.RunUntil(() => machine.CurrentState is T, 10f), "not in " + typeof(T).Name + " but " + machine.CurrentState);
		Player.Run(0.5f);
	}

	[Fact]
	public void DailyCheckIn_TheClaimedTierArrivesInTheInbox_AndClaimingItPaysTheCoins()
	{
		PlayerSave me = Boot();
		int coins = PlayerModel.Instance.SoftCurrency;

		Tap("DailyRewardUI/Content/CheckInButton");
		Tap("RewardTier(Clone)/ClaimButton/GreenButton");
		Tap("RewardTier(Clone)/InboxButton");
		WaitFor<InboxState>();
		Assert.Equal("500", Text("GenericRewardItem(Clone)/Content/RewardValue"));

		Tap("GenericRewardItem(Clone)/Content/Button");
		Assert.True(Player.RunUntil(() => PlayerModel.Instance.SoftCurrency == coins + 500, 5f));
		Assert.Equal(coins + 500, Reload(SystemInfo.deviceUniqueIdentifier).Balance("soft"));

		Tap("GenericRewardItem(Clone)/Content/CloseButton");
		Assert.True(Player.RunUntil(() => Reload(SystemInfo.deviceUniqueIdentifier).List("messages").Count == 0, 5f));
	}

	[Fact]
	public void News_ItsCallToAction_OpensMissionSelect()
	{
		Boot();
		Tap("DailyRewardUI/Content/CheckInButton");
		Tap("DailyRewardUI/Content/CheckInButton");

		Tap("motd_common(Clone)/Button");

		WaitFor<MissionSelectState>();
	}

	[Fact]
	public void FindAllies_TheTypedIdShowsThatPlayer_AndInvitingSendsThemAnInvite()
	{
		PlayerSave other = null;
		BootToLanding(me => other = ReturningPlayer(OTHER_DEVICE, "Bob"));

		Tap("OverlayUI/Navigation/Buttons/Social");
		WaitFor<SocialState>();
		Tap("MenuItemInviteAllies");
		WaitFor<FindAlliesState>();
		Find("QueryPanel/InputField").GetComponent<InputField>().text = other.Id;
		Tap("QueryPanel/FindButton");
		Assert.True(Player.RunUntil(() => Text("InviteAllyPanel/AlliedCommander/Name") == "Bob", 5f));
		Tap("InviteAllyPanel/InviteButton");

		Assert.True(Player.RunUntil(() => Reload(OTHER_DEVICE).List("messages").Any(m => (string)m["type"] == "allyInvite"), 5f));
	}

	[Fact]
	public void AllyInvite_AcceptedInTheInbox_ListsTheAlly_AndRemovingEndsItOnBothSides()
	{
		PlayerSave other = null;
		PlayerSave me = BootToLanding(save =>
		{
			other = ReturningPlayer(OTHER_DEVICE, "Bob");
			SocialEvents.Deliver(save, "allyInvite", other.Id, other.Name, new JObject());
		});

		Tap("LandingUI/Content/IconButtonsWidget/MailButton");
		WaitFor<InboxState>();
		Tap("AllyInviteItem(Clone)/Content/AcceptButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");
		Assert.True(Player.RunUntil(() => Reload(SystemInfo.deviceUniqueIdentifier).List("allies").Count == 1, 5f));
		Assert.Single(Reload(OTHER_DEVICE).List("allies"));

		Tap("OverlayUI/Navigation/Buttons/Social");
		WaitFor<SocialState>();
		Tap("MenuItemAllyList");
		WaitFor<AllyListState>();
		Assert.Equal("Bob", Text("AllyListItem/Name"));
		// The ally's quick view, once closed, leaves no view to restore.
		int restoreStates = Poker.Client.UI.QuickViewPopup.RestoreStates.Count;
		Tap("AllyListItem/UICard");
		Assert.True(Player.RunUntil(() => Find("QuickViewPopup/Content/ExitButton") != null, 5f));
		Player.Run(1f);
		Tap("QuickViewPopup/Content/ExitButton");
		Player.Run(1f);
		Assert.Null(Find("QuickViewPopup/Content/ExitButton"));
		Assert.Equal(restoreStates, Poker.Client.UI.QuickViewPopup.RestoreStates.Count);
		Tap("AllyListItem/RemoveButton");
		Tap("SimpleNotif2BtnPopup/Content/ButtonsWidget/Button2");

		Assert.True(Player.RunUntil(() => Reload(SystemInfo.deviceUniqueIdentifier).List("allies").Count == 0, 5f));
		Assert.Empty(Reload(OTHER_DEVICE).List("allies"));
	}

	[Fact]
	public void InviteFriends_FromTheSocialMenu_SharesTheCampaignsLink()
	{
		BootToLanding();

		Tap("OverlayUI/Navigation/Buttons/Social");
		WaitFor<SocialState>();
		Tap("MenuItemInviteViaSMS");
		WaitFor<FriendInviteState>();
		Tap("ShareButtons/CopyLinkButton");

		Assert.Equal(Localization.Get("copied_to_clipboard"), Text("SimpleNotif1BtnPopup/Content/Text"));
		Assert.Contains(PlayerProfileManager.CurrentPlayer.Id, Poker.Client.Campaigns.Campaign.Instance.GetMessageString());
	}

	[Fact]
	public void More_TheMusicToggleIsKeptOnTheServer_AndRestoreFindsNothingUnpaid()
	{
		PlayerSave me = BootToLanding();

		Tap("OverlayUI/Navigation/Buttons/More");
		WaitFor<MoreState>();
		Tap("ToggleButtons/Button1");
		Assert.False(PlayerModel.Instance.MusicOn);
		Assert.True(Player.RunUntil(() => !(bool)Reload(SystemInfo.deviceUniqueIdentifier).Blob["musicOn"], 5f));

		Tap("Content/ScrollView/Content/RestorePurchasesButton");
		Assert.True(Player.RunUntil(() => Text("SimpleNotif1BtnPopup/Content/Text") == Localization.Get("recover_durable_goods_not_found"), 5f));
	}

	[Fact]
	public void DeepLink_ToTheInbox_OpensIt()
	{
		BootToLanding();

		DeepLinkManager.FollowLink(DeepLinkManager.Categories.Inbox);

		WaitFor<InboxState>();
	}
}
