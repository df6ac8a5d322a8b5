// Stand-in for the Chartboost SDK: caches and shows one interstitial, printing what the player sees.
using System;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation();
	}

	public static class Chartboost
	{
		public static Action<CBLocation> didCloseInterstitial;
		internal static bool autoCacheAds, rewardedVideoCached;
		static bool created, cached, visible;

		public static void CreateWithAppId(string appId, string appSignature)
		{
			created = !string.IsNullOrEmpty(appId) && !string.IsNullOrEmpty(appSignature);
		}

		public static void setAutoCacheAds(bool autoCache)
		{
			autoCacheAds = autoCache;
		}

		public static void cacheInterstitial(CBLocation location)
		{
			cached |= created;
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			rewardedVideoCached |= created;
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return cached;
		}

		public static void showInterstitial(CBLocation location)
		{
			if (!cached)
				return;
			cached = false;
			visible = true;
			Console.WriteLine("Chartboost: interstitial on screen");
		}

		public static bool isAnyViewVisible()
		{
			return visible;
		}

		/// <summary>
		/// The stand-in's own: the player closes the interstitial on screen; false when none is.
		/// </summary>
		public static bool closeAd()
		{
			if (!visible)
				return false;
			visible = false;
			Console.WriteLine("Chartboost: interstitial closed");
			didCloseInterstitial?.Invoke(CBLocation.Default);
			return true;
		}
	}
}
