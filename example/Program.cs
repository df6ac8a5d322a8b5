// Does Unity's part and the game's: adds the AdsManager to a scene, then calls it a line of standard input at a time.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using ChartboostSDK;
using AppodealAds.Unity.Api;

string Arg(int i)
{
	// A missing argument reads as an empty string.
	return i < args.Length ? args[i] : "";
}

var manager = Scene.Add<AdsManager>(m =>
{
	m.appkey = Arg(0);
	m.AppID = Arg(1);
	m.AppSignature = Arg(2);
	m.base64Key = Arg(3);
});
manager.OnPurchaseSucceedCallBack += sku => Console.WriteLine("Game: bought " + sku);
manager.OnRewardedVideoCallBack += (value, type) => Console.WriteLine("Game: paid " + value + " " + type);
// Run(0) still runs one 100 ms frame, so Start is called before the first input line is read.
Scene.Run(0);

string line;
while ((line = Console.ReadLine()) != null)
{
	// A blank line leaves words empty; words[0] then throws and the catch reports the line.
	var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	try
	{
		if (words[0] == "wait")
			Scene.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
		else if (words[0] == "close")
		{
			if (!Chartboost.closeAd())
				Appodeal.closeAd();
		}
		else
		{
			// An unknown name leaves method null, so GetParameters throws and the line is reported
			// as unreadable.
			var method = typeof(AdsPlacement).GetMethod(words[0]) ?? typeof(AdsManager).GetMethod(words[0]);
			var parameters = method.GetParameters();
			if (parameters.Length != words.Length - 1)
				throw new ArgumentException();
			// Convert.ChangeType turns each word into its parameter's type, for example "2" into
			// an int.
			method.Invoke(AdsManager.Instance, parameters.Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType)).ToArray());
			Scene.Run(0);
		}
	}
	catch (Exception)
	{
		Console.WriteLine("Can't read: " + line);
	}
}
