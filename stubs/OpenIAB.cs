// Stand-in for the OpenIAB billing plug-in: a store that answers unpaid unless a test's own call sets it to pay.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	public enum OptionsVerifyMode
	{
		VERIFY_EVERYTHING
	}

	public enum SearchStrategy
	{
		INSTALLER_THEN_BEST_FIT
	}

	public class Options
	{
		public int checkInventoryTimeoutMs;
		public int discoveryTimeoutMs;
		public bool checkInventory;
		public OptionsVerifyMode verifyMode;
		public string[] prefferedStoreNames;
		public string[] availableStoreNames;
		public Dictionary<string, string> storeKeys;
		public SearchStrategy storeSearchStrategy;
	}

	public class Purchase
	{
		public string Sku;

		public override string ToString()
		{
			return Sku;
		}
	}

	public class Inventory
	{
		internal List<Purchase> purchases;

		public bool HasPurchase(string sku)
		{
			return GetPurchase(sku) != null;
		}

		public Purchase GetPurchase(string sku)
		{
			return purchases.Find(p => p.Sku == sku);
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", purchases) + "]";
		}
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "google";
		public const string STORE_YANDEX = "yandex";
		public const string STORE_SLIDEME = "slideme";
	}

	public static class OpenIABEventManager
	{
		public static Action billingSupportedEvent;
		public static Action<string> billingNotSupportedEvent;
		public static Action<Inventory> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<Purchase> purchaseSucceededEvent;
		public static Action<int, string> purchaseFailedEvent;
		public static Action<Purchase> consumePurchaseSucceededEvent;
		public static Action<string> consumePurchaseFailedEvent;
	}

	public static class OpenIAB
	{
		// Only a test's own call sets this.
		internal static bool pays;
		static bool supported;
		static Dictionary<string, string> storeSkus = new Dictionary<string, string>();
		static List<Purchase> owned = new List<Purchase>();

		/// <summary>
		/// Stored but never read in this stub, so purchases and inventory use the game's sku
		/// unchanged, while the real plug-in sends the store's mapped sku.
		/// </summary>
		public static void mapSku(string sku, string storeName, string storeSku)
		{
			storeSkus[storeName + "/" + sku] = storeSku;
		}

		/// <summary>
		/// Reads only the store names and keys and fires its event at once, while the real plug-in
		/// also uses the timeouts and verify mode and answers later.
		/// </summary>
		public static void init(Options options)
		{
			supported = options.availableStoreNames.Any(s => !string.IsNullOrEmpty(options.storeKeys.GetValueOrDefault(s)));
			if (supported)
				OpenIABEventManager.billingSupportedEvent?.Invoke();
			else
				OpenIABEventManager.billingNotSupportedEvent?.Invoke("no key for the stores " + string.Join(", ", options.availableStoreNames));
		}

		public static void purchaseProduct(string sku)
		{
			if (!supported || !pays)
			{
				OpenIABEventManager.purchaseFailedEvent?.Invoke(1, "unpaid: the store took no payment for " + sku);
				return;
			}
			var purchase = new Purchase { Sku = sku };
			owned.Add(purchase);
			OpenIABEventManager.purchaseSucceededEvent?.Invoke(purchase);
		}

		public static void queryInventory()
		{
			queryInventory(owned.Select(p => p.Sku).ToArray());
		}

		public static void queryInventory(string[] skus)
		{
			if (supported)
				OpenIABEventManager.queryInventorySucceededEvent?.Invoke(new Inventory { purchases = owned.FindAll(p => skus.Contains(p.Sku)) });
			else
				OpenIABEventManager.queryInventoryFailedEvent?.Invoke("billing is not set up");
		}

		public static void consumeProduct(Purchase purchase)
		{
			if (owned.Remove(purchase))
				OpenIABEventManager.consumePurchaseSucceededEvent?.Invoke(purchase);
			else
				OpenIABEventManager.consumePurchaseFailedEvent?.Invoke(purchase.Sku + " is not owned");
		}
	}
}
