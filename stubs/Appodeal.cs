// Stand-in for the Appodeal SDK: loads and shows ads, printing what the player sees.
using System;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common
{
	public interface IRewardedVideoAdListener
	{
		void onRewardedVideoFinished(int amount, string name);
	}
}

namespace AppodealAds.Unity.Api
{
	public static class Appodeal
	{
		public const int INTERSTITIAL = 1;
		public const int BANNER = 2;
		public const int BANNER_BOTTOM = 4;
		public const int REWARDED_VIDEO = 8;
		static int loaded, onScreen;
		static bool banner;
		static IRewardedVideoAdListener listener;

		public static void initialize(string appKey, int adTypes)
		{
			if (!string.IsNullOrEmpty(appKey))
				loaded = adTypes;
		}

		public static void disableLocationPermissionCheck() {}

		public static void setRewardedVideoCallbacks(IRewardedVideoAdListener rewardedVideoListener)
		{
			listener = rewardedVideoListener;
		}

		public static bool isLoaded(int adTypes)
		{
			return (loaded & adTypes) != 0;
		}

		public static void show(int adTypes)
		{
			if (adTypes == BANNER_BOTTOM)
			{
				banner = isLoaded(BANNER);
				if (banner)
					Console.WriteLine("Appodeal: bottom banner on screen");
			}
			else if (isLoaded(adTypes))
			{
				onScreen = adTypes;
				Console.WriteLine("Appodeal: " + Name(adTypes) + " on screen");
			}
		}

		public static void hide(int adTypes)
		{
			if (banner)
				Console.WriteLine("Appodeal: banner hidden");
			banner = false;
		}

		/// <summary>
		/// The stand-in's own: the player closes the ad on screen, a rewarded video watched to the end; false when none is.
		/// </summary>
		public static bool closeAd()
		{
			if (onScreen == 0)
				return false;
			Console.WriteLine("Appodeal: " + Name(onScreen) + " closed");
			if (onScreen == REWARDED_VIDEO)
				listener?.onRewardedVideoFinished(0, "");
			onScreen = 0;
			return true;
		}

		static string Name(int adType)
		{
			return adType == INTERSTITIAL ? "interstitial" : "rewarded video";
		}
	}
}
