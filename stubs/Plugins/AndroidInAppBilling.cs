// Stand-in for the Android in-app billing plug-in: takes no payment. It behaves as the store on a
// phone with nothing bought; answers come through its events on the next frame (its Update).
// Only tests may set AndroidInAppPurchaseManager.acceptPayments to let purchases succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A component made on first use on an object kept across scene loads.</summary>
public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new ()
{
	static T _instance;

	public static T instance {
		get {
			if (_instance == null) { // also true once its object was destroyed
				GameObject go = new GameObject (typeof (T).Name);
				DontDestroyOnLoad (go);
				_instance = go.AddComponent<T> ();
			}
			return _instance;
		}
	}

	public static T Instance { get { return instance; } }
}

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	// Google Play billing response codes.
	public const int OK = 0, USER_CANCELED = 1, ITEM_ALREADY_OWNED = 7, ITEM_NOT_OWNED = 8;

	/// <summary>Set only by tests: purchases then succeed. False by default; the player never sets it.</summary>
	public static bool acceptPayments;

	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionProductConsumed;

	public readonly AndroidInventory Inventory = new AndroidInventory ();

	readonly List<Action> pending = new List<Action> ();

	void Update ()
	{
		if (pending.Count == 0)
			return;
		Action[] now = pending.ToArray ();
		pending.Clear ();
		foreach (Action a in now)
			a ();
	}

	// The event is read when the answer is delivered, so later subscribers get it.
	static void Raise (Action<BillingResult> e, BillingResult r)
	{
		if (e != null)
			e (r);
	}

	public void AddProduct (string sku)
	{
		List<GoogleProductTemplate> list = AndroidNativeSettings.Instance.InAppProducts;
		if (!list.Exists (p => p.SKU == sku))
			list.Add (new GoogleProductTemplate (sku));
	}

	public void LoadStore ()
	{
		pending.Add (() => Raise (ActionBillingSetupFinished, new BillingResult (OK, "Billing set up", null)));
	}

	public void RetrieveProducDetails ()
	{
		pending.Add (() => {
			Inventory.Products.Clear ();
			Inventory.Products.AddRange (AndroidNativeSettings.Instance.InAppProducts);
			Raise (ActionRetrieveProducsFinished, new BillingResult (OK, "Products retrieved", null));
		});
	}

	public void Purchase (string sku)
	{
		BillingResult r;
		if (!acceptPayments)
			r = new BillingResult (USER_CANCELED, "No payment was made (stand-in store takes no payment)",
				new GooglePurchaseTemplate (sku, ""));
		else if (Inventory.IsProductPurchased (sku))
			r = new BillingResult (ITEM_ALREADY_OWNED, "Item already owned", new GooglePurchaseTemplate (sku, ""));
		else {
			Inventory.owned.Add (sku);
			r = new BillingResult (OK, "Test payment taken",
				new GooglePurchaseTemplate (sku, "{\"productId\":\"" + sku + "\"}"));
		}
		pending.Add (() => Raise (ActionProductPurchased, r));
	}

	public void Consume (string sku)
	{
		BillingResult r = Inventory.owned.Remove (sku)
			? new BillingResult (OK, "Consumed", new GooglePurchaseTemplate (sku, ""))
			: new BillingResult (ITEM_NOT_OWNED, "Item not owned", new GooglePurchaseTemplate (sku, ""));
		pending.Add (() => Raise (ActionProductConsumed, r));
	}
}

public class AndroidInventory
{
	internal readonly HashSet<string> owned = new HashSet<string> ();

	/// <summary>The products of the last RetrieveProducDetails answer.</summary>
	public List<GoogleProductTemplate> Products { get; } = new List<GoogleProductTemplate> ();

	public bool IsProductPurchased (string sku) { return owned.Contains (sku); }
}

public class AndroidNativeSettings
{
	static AndroidNativeSettings _instance;

	public static AndroidNativeSettings Instance {
		get { return _instance ?? (_instance = new AndroidNativeSettings ()); }
	}

	/// <summary>The products added through AddProduct (one per SKU).</summary>
	public readonly List<GoogleProductTemplate> InAppProducts = new List<GoogleProductTemplate> ();
}

public class GoogleProductTemplate
{
	public string SKU, Title, Description = "", Price = "", OriginalJson = "";

	// No catalogue here: the title is the SKU and there is no price.
	public GoogleProductTemplate (string sku) { SKU = sku; Title = sku; }
}

public class GooglePurchaseTemplate
{
	public string SKU, originalJson;

	public GooglePurchaseTemplate (string sku, string originalJson)
	{
		SKU = sku;
		this.originalJson = originalJson;
	}
}

public class BillingResult
{
	public readonly int response;
	public readonly string message;
	public readonly GooglePurchaseTemplate purchase;

	public BillingResult (int response, string message, GooglePurchaseTemplate purchase)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public bool isSuccess { get { return response == AndroidInAppPurchaseManager.OK; } }
}

public static class AndroidMessage
{
	/// <summary>The phone's dialog, shown as a console line.</summary>
	public static void Create (string title, string message)
	{
		Console.WriteLine ("[Dialog] " + title + ": " + message);
	}
}
