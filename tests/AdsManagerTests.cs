/*
 * Tests AdsManager in two ways. ExampleTests starts the built Example program as a separate dotnet
 * process, pipes typed commands into its standard input and checks what it prints. SceneTests puts
 * AdsManager into the in-process Scene, sends Console output to one shared StringWriter and calls
 * the manager directly. After each action, SceneTests runs the scene with Scene.Run(3) and then
 * reads the log. The scene, the manager and the log are static, so every SceneTests fact clears
 * the log first and removes its handlers afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AppodealAds.Unity.Api;
using OnePF;
using UnityEngine;
using Xunit;

// The manager as a user runs it: the built example, fed typed lines.
public class ExampleTests
{
	/// <summary>
	/// The four keys are passed as separate arguments in a fixed order after the Example.dll path,
	/// so a test can blank just one of them.
	/// </summary>
	static string Run(string input, string appkey = "app", string appID = "id", string signature = "sig", string base64Key = "key")
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), appkey, appID, signature, base64Key })
			start.ArgumentList.Add(arg);
		using var process = Process.Start(start);
		process.StandardInput.Write(input);
		// Closing standard input ends the example's input; otherwise ReadToEnd could block while
		// the child waits for more lines.
		process.StandardInput.Close();
		// Output is read to the end before WaitForExit, so a full output pipe cannot stall the
		// child while the test waits for it.
		var output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return output;
	}

	static int Count(string output, string text)
	{
		// Splitting on the text gives one more piece than there are matches: "a x b x" split on
		// "x" gives three pieces, so Count returns 2.
		return output.Split(text).Length - 1;
	}

	[Fact]
	public void EmptyBase64KeyLeavesBillingUnsupported()
	{
		Assert.Contains("billingNotSupportedEvent: no key for the stores google", Run("", base64Key: ""));
	}

	[Fact]
	public void BannerShowsAtTheBottomAndHides()
	{
		Assert.Contains("Appodeal: bottom banner on screen\nAppodeal: banner hidden\n", Run("ShowBanner\nHideBanner\n"));
		Assert.DoesNotContain("banner", Run("ShowBanner\n", appkey: ""));
	}

	[Fact]
	public void AppodealFirstPlacementsFallBackToChartboost()
	{
		var output = Run("OnGamePause\nOnGameComplete\nOnReplayButton\nOnMainMenuButton\nOnNextButton\nOnLoadingGameplay\n");
		Assert.Equal(6, Count(output, "Appodeal: interstitial on screen"));
		Assert.DoesNotContain("Chartboost", output);
		Assert.Contains("Chartboost: interstitial on screen", Run("OnGamePause\n", appkey: ""));
	}

	[Fact]
	public void ChartboostFirstPlacementsFallBackToAppodealAfterTwoSeconds()
	{
		// The first two commands close once, the next two after a second close; Count of 4 shows
		// every Chartboost-first placement opened Chartboost.
		var output = Run("OnGameFail\nwait 3\nclose\nOnMoreGames\nclose\nwait 3\nOnSettings\nclose\nOnExit\n");
		Assert.Equal(4, Count(output, "Chartboost: interstitial on screen"));
		Assert.DoesNotContain("Appodeal: interstitial", output);
		// With appID blank, the fallback Appodeal interstitial must print after the banner shown
		// at 1.5 seconds and before 2.5 seconds have passed.
		Assert.Contains("Appodeal: bottom banner on screen\nAppodeal: interstitial on screen\n", Run("OnGameFail\nwait 1.5\nShowBanner\nwait 1\n", appID: ""));
	}

	[Fact]
	public void ShowMyChartBoostShowsTheCachedInterstitial()
	{
		Assert.Contains("Chartboost: interstitial on screen", Run("ShowMyChartBoost\n"));
	}

	[Fact]
	public void RewardedVideosPayTheirOwnRewardOnceWatched()
	{
		// Each reward is paid only on its own close, with its own amount; a Count of 2 shows
		// neither was paid twice.
		var output = Run("ShowRewardedVideo 50 coins\nclose\nShowRewardedVideo 3 gems\nShowBanner\nclose\n");
		Assert.Contains("Appodeal: rewarded video closed\nGame: paid 50 coins\n", output);
		Assert.Contains("Appodeal: rewarded video closed\nGame: paid 3 gems\n", output);
		Assert.Equal(2, Count(output, "Game: paid"));
		Assert.DoesNotContain("rewarded video", Run("ShowRewardedVideo 50 coins\nclose\n", appkey: ""));
	}

	[Fact]
	public void UnpaidPurchaseFailsAndConsumeWithoutInventoryDoesNothing()
	{
		var output = Run("PurchaseProduct remove_ads\nConsumeProduct remove_ads\n");
		Assert.Contains("purchaseFailedEvent: unpaid", output);
		Assert.DoesNotContain("Game: bought", output);
		Assert.DoesNotContain("onsume", output);
		Assert.DoesNotContain("Can't read", output);
	}
}

// What needs the store to pay or a second AdsManager, in this process's one scene.
public class SceneTests
{
	static readonly StringWriter log = new StringWriter();
	/// <summary>
	/// Field initializers run in textual order, so log exists before Add redirects Console into it.
	/// </summary>
	static readonly AdsManager manager = Add();

	static AdsManager Add()
	{
		Console.SetOut(log);
		var added = Scene.Add<AdsManager>(m =>
		{
			m.appkey = "app";
			m.AppID = "id";
			m.AppSignature = "sig";
			m.base64Key = "key";
		});
		Scene.Run(0);
		return added;
	}

	static string Log(Action action)
	{
		// The StringBuilder is shared by all facts, so it is emptied to keep earlier output out of
		// this result.
		log.GetStringBuilder().Clear();
		action();
		Scene.Run(3);
		return log.ToString();
	}

	[Fact]
	public void SecondManagerIsDestroyed()
	{
		var output = Log(() =>
		{
			// Only one inventory line in the output and the unchanged Instance show the added
			// manager did not replace the first.
			Scene.Add<AdsManager>(m => m.base64Key = "key");
			AdsManager.Instance.QueryInventory("none");
		});
		Assert.Same(manager, AdsManager.Instance);
		Assert.Equal("queryInventorySucceededEvent: []\n", output);
	}

	[Fact]
	public void PaidPurchasesReachTheGameAndConsumeOnce()
	{
		var bought = new List<string>();
		// pays is a static switch; with it set, purchases succeed, unlike the unpaid run in
		// ExampleTests.
		OpenIAB.pays = true;
		manager.OnPurchaseSucceedCallBack += bought.Add;
		var output = Log(() =>
		{
			manager.PurchaseProduct("coins");
			manager.PurchaseProduct("gems");
			manager.QueryInventory("coins");
			manager.ConsumeProduct("coins");
			// The second consume fails because the first one already removed coins from the
			// inventory.
			manager.ConsumeProduct("coins");
		});
		manager.OnPurchaseSucceedCallBack -= bought.Add;
		Assert.Equal(new[] { "coins", "gems" }, bought);
		Assert.Contains("queryInventorySucceededEvent: [coins]\nconsumePurchaseSucceededEvent: coins\nconsumePurchaseFailedEvent: coins is not owned\n", output);
	}

	[Fact]
	public void BoughtAdRemovalStopsInterstitialsButNotRewards()
	{
		var paid = new List<string>();
		AdsManager.OnRewardedVideo pay = (value, type) => paid.Add(value + " " + type);
		OpenIAB.pays = true;
		manager.OnRewardedVideoCallBack += pay;
		var output = Log(() =>
		{
			manager.PurchaseProduct(Constants.SKU_RemoveAdd);
			manager.ShowBanner();
			// Each method returned for AdsPlacement is called on the manager with no arguments.
			foreach (var placement in typeof(AdsPlacement).GetMethods())
				placement.Invoke(manager, null);
			manager.ShowMyChartBoost();
			manager.ShowRewardedVideo(5, "lives");
			// Closing the rewarded video is what triggers payment of the 5 lives.
			Appodeal.closeAd();
		});
		manager.OnRewardedVideoCallBack -= pay;
		Assert.DoesNotContain("banner", output);
		Assert.DoesNotContain("interstitial", output);
		Assert.Equal(new[] { "5 lives" }, paid);
	}
}
