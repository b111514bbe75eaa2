/*
 * Tests of the client's services: the daily check-in rules the reward calendar rests on, through
 * a check-in and claim on the game-server stand-in, purchases through PaymentsManager and
 * GooglePaymentUtils over the billing stand-in (unpaid unless the test pays), and the menu music
 * the landing screen keeps playing.
 */
using System;
using System.IO;
using Poker.Client;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.DailyRewards;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the Engine collection run one at a time, not in parallel, because they share static
/// state such as Player, PaymentsManager and the managers.
/// </summary>
[Collection("Engine")]
public class ClientServicesTests
{
	/// <summary>
	/// Each test calls this first. GooglePlayBilling is reset after the new run begins, so a
	/// purchase set by an earlier test does not carry over into the next test's purchase flow.
	/// </summary>
	static void StartEngine()
	{
		NewProcess.Begin(NewProcess.RunFolder("clientsvc"));
		GooglePlayBilling.Reset();
	}

	/// <summary>
	/// Loads the item data, runs the PaymentsManager session setup until its completion event fires
	/// (up to 5 seconds of frames), and returns the first bundle whose AndroidProductId matches
	/// productId.
	/// </summary>
	static Bundle StoreReadyBundle(string productId)
	{
		ItemManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_items"));

		bool ready = false;
		// Both handlers at 63 and 67 wrap this same Action. Delegate equality compares target and
		// method, so the removal finds and detaches the one that was added.
		Action onReady = () => ready = true;
		// The handler is attached before StaticInit and SessionInit, so a completion raised during
		// either call is not missed.
		PaymentsManager.SessionInitComplete += new PaymentsManager.SessionInitCompleteHandler(onReady);
		PaymentsManager.StaticInit();
		PaymentsManager.SessionInit();
		Assert.True(Player.RunUntil(() => ready, 5f));
		PaymentsManager.SessionInitComplete -= new PaymentsManager.SessionInitCompleteHandler(onReady);

		return ItemManager.Bundles.Find(b => b.AndroidProductId == productId);
	}

	[Fact]
	public void DailyCheckIn_CountsOnTheServer_AndTheCalendarEndsWhenEverySetIsClaimed()
	{
		StartEngine();
		DailyRewardsData data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		// A fresh run has no check-in for today yet, so the server-side check-in below is the one
		// that counts for today.
		Assert.False(data.HasCheckedIn(DateTime.Now));
		RewardSet firstSet = data.RewardSets[0];

		// A check-in counts for its own day only.
		data.AddCheckIn(DateTime.Now.AddDays(-1));
		Assert.True(data.HasCheckedIn(DateTime.Now.AddDays(-1)));
		Assert.False(data.HasCheckedIn(DateTime.Now));

		bool checkedIn = false;
		// The wait only ends when the callback reports true, so a refused check-in times out and
		// fails the assert.
		DailyRewardAPI.Instance.CheckIn(ok => checkedIn = ok);
		Assert.True(Player.RunUntil(() => checkedIn, 5f));

		// data is set back to null so the wait below sees a freshly fetched reply, not the object
		// changed by AddCheckIn above.
		data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		Assert.True(data.HasCheckedIn(DateTime.Now));
		// The first set needs CheckInCount check-ins before the claim below, and the local
		// AddCheckIn above is not part of the fetched count.
		Assert.True(data.CheckIns.Count >= firstSet.CheckInCount);

		bool answered = false;
		// The claim's own result is ignored. Its effect is checked through the reward history
		// fetched afterwards.
		DailyRewardAPI.Instance.Claim(firstSet.Id, ok => answered = true);
		Assert.True(Player.RunUntil(() => answered, 5f));

		data = null;
		DailyRewardAPI.Instance.GetDailyRewards(d => data = d);
		Assert.True(Player.RunUntil(() => data != null, 5f));
		Assert.Contains(firstSet.Id, data.RewardHistory.RewardIds);
		// Only the first set has been claimed, so with more than one set the calendar must still
		// be open.
		Assert.False(data.AllRewardsClaimed);

		// The calendar ends once every set is claimed.
		data.RewardHistory.RewardIds.AddRange(data.RewardSets.ConvertAll(rewardSet => rewardSet.Id));
		Assert.True(data.AllRewardsClaimed);
	}

	[Fact]
	public void GemPurchase_EndsUnpaid_AndGrantsNothing()
	{
		StartEngine();
		Bundle bundle = StoreReadyBundle("gems_small");
		Assert.True(PaymentsManager.IsStoreBundle(bundle));
		// A non-empty formatted price shows that the session setup gave the store a price for this
		// product.
		Assert.False(string.IsNullOrEmpty(PaymentsManager.FindFormattedPrice(bundle)));

		bool succeeded = false, failed = false, cancelled = false;
		// No purchase is set on billing, so the test expects the cancel callback. The wait ends on
		// any of the three callbacks, but failed itself is never asserted.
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
		// The handler is kept in a variable so the same delegate can be removed in the finally
		// block. That way a failed assert does not leave it on the static event for later tests.
		PaymentsManager.PurchaseCompleteHandler onComplete = b => completed = b;
		PaymentsManager.PurchaseComplete += onComplete;
		try
		{
			// Setting the purchase before PurchaseBundle is what lets this purchase complete.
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
	public void MenuMusic_IsPlayingUntilStopped()
	{
		StartEngine();
		AudioManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_audio"));

		AudioManager.PlayMusic("ID_MENU_MUSIC", AudioManager.MusicTransition.FAST_CROSSFADE);
		// One frame passes between starting the crossfade and checking which track is playing.
		Player.Tick();
		Assert.True(AudioManager.IsMusicPlaying("ID_MENU_MUSIC"));
		Assert.False(AudioManager.IsMusicPlaying("ID_BATTLE_MUSIC"));

		AudioManager.StopMusic();
		// StopMusic is expected to take effect at once, with no frame in between.
		Assert.False(AudioManager.IsMusicPlaying("ID_MENU_MUSIC"));
	}
}
