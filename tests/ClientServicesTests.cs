/*
 * Tests of the client's services: the daily check-in rules the reward calendar rests on (and a
 * check-in and claim through the game-server stand-in), the invite campaign's claimable rewards,
 * purchases through PaymentsManager and GooglePaymentUtils over the billing stand-in (unpaid
 * unless the test pays), the data refresh's Swrve task, and the menu music the landing screen
 * keeps playing.
 */
using System;
using System.IO;
using Core;
using Poker.Client;
using Poker.Client.API;
using Poker.Client.AsyncTasks;
using Poker.Client.Audio;
using Poker.Client.Campaigns;
using Poker.Client.DailyRewards;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ClientServicesTests
{
	static string ResourcesRoot()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "src", "Resources");
			if (Directory.Exists(candidate))
			{
				return candidate;
			}
		}
		throw new DirectoryNotFoundException("src/Resources");
	}

	static void StartEngine()
	{
		Player.Init(ResourcesRoot(), Path.Combine(Path.GetTempPath(), "clientsvc-tests-" + Guid.NewGuid().ToString("N")));
		GooglePlayBilling.Reset();
	}

	static Bundle StoreReadyBundle(string productId)
	{
		ItemManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_items"));

		bool ready = false;
		Action onReady = () => ready = true;
		PaymentsManager.SessionInitComplete += new PaymentsManager.SessionInitCompleteHandler(onReady);
		PaymentsManager.StaticInit();
		PaymentsManager.SessionInit();
		Assert.True(Player.RunUntil(() => ready, 5f));
		PaymentsManager.SessionInitComplete -= new PaymentsManager.SessionInitCompleteHandler(onReady);

		return ItemManager.Bundles.Find(b => b.AndroidProductId == productId);
	}

	[Fact]
	public void DailyCheckIn_CountsOncePerDay_AndEndsWhenEverySetIsClaimed()
	{
		long yesterday = DateUtils.GetTimestamp(false) - 24 * 60 * 60;
		DailyRewardsData data = new DailyRewardsData(new JSONObject(
			"{\"rewardSets\":[{\"id\":\"day1\",\"checkInCount\":1,\"items\":[{\"type\":\"Premium\",\"value\":\"10\"}]}," +
			"{\"id\":\"day2\",\"checkInCount\":2,\"items\":[{\"type\":\"Unit\",\"value\":\"u1\"}]}]," +
			"\"checkIns\":[" + yesterday + "],\"rewardHistory\":{\"rewardIds\":[\"day1\"]}}"));

		Assert.True(data.HasCheckedIn(DateTime.Now.AddDays(-1)));
		Assert.False(data.HasCheckedIn(DateTime.Now));
		Assert.Equal(RewardItem.Types.Unit, data.RewardSets[1].Items[0].ItemType);

		data.AddCheckIn(DateTime.Now);

		Assert.True(data.HasCheckedIn(DateTime.Now));
		Assert.True(data.CheckIns.Count >= data.RewardSets[1].CheckInCount);
		Assert.False(data.AllRewardsClaimed);

		data.RewardHistory.RewardIds.Add("day2");
		Assert.True(data.AllRewardsClaimed);
	}

	[Fact]
	public void DailyCheckIn_CountsOnTheServer_AndItsRewardSetCanBeClaimedOnce()
	{
		StartEngine();
		DailyRewardsData data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		Assert.False(data.HasCheckedIn(DateTime.Now));
		RewardSet firstSet = data.RewardSets[0];

		bool checkedIn = false;
		DailyRewardAPI.Instance.CheckIn(ok => checkedIn = ok);
		Assert.True(Player.RunUntil(() => checkedIn, 5f));

		data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		Assert.True(data.HasCheckedIn(DateTime.Now));
		Assert.True(data.CheckIns.Count >= firstSet.CheckInCount);

		bool answered = false;
		DailyRewardAPI.Instance.Claim(firstSet.Id, ok => answered = true);
		Assert.True(Player.RunUntil(() => answered, 5f));

		data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		Assert.Contains(firstSet.Id, data.RewardHistory.RewardIds);
		Assert.False(data.AllRewardsClaimed);
	}

	[Fact]
	public void Campaign_BecomesCurrent_AndClaimingATierLeavesTheOthersToClaim()
	{
		Campaign campaign = new Campaign(new JSONObject(
			"{\"campaignId\":\"incentivized-install-v1\",\"rewardTiers\":[" +
			"{\"id\":\"t1\",\"requirement\":{\"value\":1},\"primaryReward\":{\"itemQuantity\":50},\"maxUses\":5,\"completedCount\":1,\"rewardsToClaim\":2}," +
			"{\"id\":\"t2\",\"requirement\":{\"value\":5},\"primaryReward\":{\"itemQuantity\":300},\"maxUses\":1,\"completedCount\":0,\"rewardsToClaim\":1}]}"));

		Assert.Same(campaign, Campaign.Instance);
		Assert.Equal(3, campaign.TotalRewardsToClaim);

		campaign.RewardTiers[0].RewardsToClaim = 0;
		Assert.Equal(1, Campaign.Instance.TotalRewardsToClaim);
	}

	[Fact]
	public void GemPurchase_EndsUnpaid_AndGrantsNothing()
	{
		StartEngine();
		Bundle bundle = StoreReadyBundle("gems_small");
		Assert.True(PaymentsManager.IsStoreBundle(bundle));
		Assert.False(string.IsNullOrEmpty(PaymentsManager.FindFormattedPrice(bundle)));

		bool succeeded = false, failed = false, cancelled = false;
		new GameSparksPurchasePremiumCurrencyAPI().PurchasePremiumCurrency(bundle,
			(JSONObject response) => succeeded = true,
			(string error) => failed = true,
			() => cancelled = true);

		Assert.True(Player.RunUntil(() => succeeded || failed || cancelled, 5f));
		Assert.True(cancelled);
		Assert.False(succeeded);
	}

	[Fact]
	public void Purchase_GoesThroughOnlyWhenTheTestPays_AndRestoreFindsNothing()
	{
		StartEngine();
		Bundle bundle = StoreReadyBundle("gems_small");

		Bundle completed = null;
		PaymentsManager.PurchaseCompleteHandler onComplete = b => completed = b;
		PaymentsManager.PurchaseComplete += onComplete;
		try
		{
			GooglePlayBilling.SetPurchase("gems_small");
			Assert.True(PaymentsManager.PurchaseBundle(bundle));
			Assert.True(Player.RunUntil(() => completed != null, 5f));
			Assert.Same(bundle, completed);
		}
		finally
		{
			PaymentsManager.PurchaseComplete -= onComplete;
		}

		// The consumable was consumed, so the store holds nothing to restore.
		int restored = -1;
		Action<int> onRestored = count => restored = count;
		GooglePaymentUtils.RecoverDurableGoodsComplete += onRestored;
		GooglePaymentUtils.TryRecoverDurableGoods();
		Assert.True(Player.RunUntil(() => restored >= 0, 5f));
		GooglePaymentUtils.RecoverDurableGoodsComplete -= onRestored;
		Assert.Equal(0, restored);
	}

	[Fact]
	public void SwrveTask_Completes_SoTheDataRefreshCanEnd()
	{
		StartEngine();
		bool completed = false;
		AsyncTaskManager.ClearTasks();
		AsyncTaskManager.QueueTask(new InitializeSwrveAsyncTask());
		AsyncTaskManager.Run(result => completed = true);

		Assert.True(Player.RunUntil(() => completed, 5f));
	}

	[Fact]
	public void MenuMusic_IsPlayingUntilStopped()
	{
		StartEngine();
		AudioManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_audio"));

		AudioManager.PlayMusic("ID_MENU_MUSIC", AudioManager.MusicTransition.FAST_CROSSFADE);
		Player.Tick();
		Assert.True(AudioManager.IsMusicPlaying("ID_MENU_MUSIC"));
		Assert.False(AudioManager.IsMusicPlaying("ID_BATTLE_MUSIC"));

		AudioManager.StopMusic();
		Assert.False(AudioManager.IsMusicPlaying("ID_MENU_MUSIC"));
	}
}
