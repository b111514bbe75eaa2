/*
 * Stands in for Google Play billing, the phone store's in-app purchase service on Android. The
 * store knows the products the game declares in its item data (each bundle's Android product id
 * and its price in cents), as the store's console holds them. It answers unpaid: a purchase the
 * player starts ends cancelled, a product it does not know fails, and it holds no purchases to
 * restore, unless a test calls SetPurchase first, which makes the next purchase of that product go
 * through and be owned until it is consumed. Like the real service it answers from outside the
 * game, on a later frame (through a hidden "GooglePlayBilling" object).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class GooglePlayBilling
{
	private const string ItemDataPath = "Local/android/Bundles/data/data_items";

	private static Dictionary<string, GoogleSkuInfo> catalogue;
	private static readonly HashSet<string> paidProducts = new HashSet<string>();
	private static readonly List<GooglePurchase> ownedPurchases = new List<GooglePurchase>();
	private static readonly Queue<Action> answers = new Queue<Action>();
	private static Answerer answerer;
	private static int orderCount;

	/// <summary>
	/// A test's own call: the next purchase of productId is paid.
	/// </summary>
	public static void SetPurchase(string productId)
	{
		paidProducts.Add(productId);
	}

	/// <summary>
	/// Forgets every set and owned purchase (a fresh device and account).
	/// </summary>
	public static void Reset()
	{
		paidProducts.Clear();
		ownedPurchases.Clear();
		answers.Clear();
		catalogue = null;
	}

	public static void Connect(Action<bool> onConnected)
	{
		Answer(() => onConnected(true));
	}

	/// <summary>
	/// The store's description of each asked product it knows.
	/// </summary>
	public static void QueryProducts(List<string> productIds, Action<List<GoogleSkuInfo>> onProducts)
	{
		List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
		foreach (string productId in productIds)
		{
			GoogleSkuInfo product;
			if (Catalogue.TryGetValue(productId, out product))
			{
				products.Add(product);
			}
		}
		Answer(() => onProducts(products));
	}

	public static void Purchase(string productId, Action<GooglePurchase> onPurchased, Action<string> onCancelled, Action<string> onFailed)
	{
		Debug.Log("[Google Play billing] purchase " + productId);

		if (!Catalogue.ContainsKey(productId))
		{
			Answer(() => onFailed("Item unavailable: " + productId));
		}
		else if (paidProducts.Remove(productId))
		{
			orderCount++;
			GooglePurchase purchase = new GooglePurchase(productId, "GPA.0000-" + orderCount, "token-" + productId + "-" + orderCount);
			ownedPurchases.Add(purchase);
			Answer(() => onPurchased(purchase));
		}
		else
		{
			Answer(() => onCancelled("User canceled"));
		}
	}

	/// <summary>
	/// The purchases the player owns and has not consumed.
	/// </summary>
	public static void QueryPurchases(Action<List<GooglePurchase>> onPurchases)
	{
		List<GooglePurchase> purchases = new List<GooglePurchase>(ownedPurchases);
		Answer(() => onPurchases(purchases));
	}

	public static void Consume(GooglePurchase purchase, Action<bool> onConsumed)
	{
		bool consumed = ownedPurchases.Remove(purchase);
		Answer(() => onConsumed(consumed));
	}

	private static Dictionary<string, GoogleSkuInfo> Catalogue
	{
		get
		{
			if (catalogue == null)
			{
				catalogue = new Dictionary<string, GoogleSkuInfo>();
				TextAsset items = Resources.Load<TextAsset>(ItemDataPath);
				JToken bundles = items != null ? JObject.Parse(items.text)["Bundles"] : null;
				if (bundles != null)
				{
					foreach (JToken bundle in bundles)
					{
						string productId = (string)bundle["androidproductid"];
						decimal cents;
						if (!string.IsNullOrEmpty(productId) && decimal.TryParse((string)bundle["androidcost"], NumberStyles.Number, CultureInfo.InvariantCulture, out cents))
						{
							catalogue[productId] = new GoogleSkuInfo(productId, (cents / 100m).ToString("C", CultureInfo.GetCultureInfo("en-US")));
						}
					}
				}
			}
			return catalogue;
		}
	}

	private static void Answer(Action answer)
	{
		answers.Enqueue(answer);
		if (answerer == null)
		{
			GameObject answererObject = new GameObject("GooglePlayBilling");
			UnityEngine.Object.DontDestroyOnLoad(answererObject);
			answerer = answererObject.AddComponent<Answerer>();
		}
	}

	/// <summary>
	/// Delivers the service's answers, one frame after they were asked for.
	/// </summary>
	private class Answerer : MonoBehaviour
	{
		private void Update()
		{
			int count = answers.Count;
			for (int i = 0; i < count; i++)
			{
				answers.Dequeue()();
			}
		}
	}
}
