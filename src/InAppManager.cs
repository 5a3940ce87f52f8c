/*
 * Runs in-app purchases of money packs through an Android billing plugin, in a fixed chain of
 * events. init registers the three money packs, subscribes the handlers and loads the store. A
 * successful setup requests product details. When those arrive, isInited is set, owned packs are
 * consumed and the shop window is told to list items. A successful purchase only triggers a
 * consume, and money is credited when the consume succeeds, so every reward goes through the
 * consume path.
 */
using UnityEngine;
using UnityEngine.UI;

public class InAppManager : MonoBehaviour {
  public const string ITEM_2X_MONEY         = "com.lorravel.intercitybus_2xmoney";
  public const string ITEM_2000_MONEY       = "com.lorravel.intercitybus_money2000";
  public const string ITEM_5000_MONEY       = "com.lorravel.intercitybus_money5000";
  public const string ITEM_10000_MONEY      = "com.lorravel.intercitybus_money10000";
  public const string ANDROID_TEST_PURCHASED = "android.test.purchased";
  public const string ANDROID_TEST_CANCELED = "android.test.canceled";
  public const string ANDROID_TEST_REFUNDED = "android.test.refunded";
  public const string ANDROID_TEST_ITEM_UNAVAILABLE = "android.test.item_unavailable";

  public Text productsText;
  /// <summary>
  /// Set only when product details load successfully; nothing here clears it, not even deInit.
  /// </summary>
  private bool _isInited;
  /// <summary>
  /// Keeps init from registering products and handlers twice; deInit clears it so a failed shop
  /// load can be retried.
  /// </summary>
  private bool listenersAdded;
  /// <summary>
  /// Time of the last accepted purchase request, used to refuse requests under one second apart.
  /// </summary>
  private float lastPurchaseTime;

  public static InAppManager ins;

  void Awake() {
    ins = this;
  }

  // Use this for initialization
  void Start () {
    // Starting 1000 s in the past lets the very first purchase through at once.
    lastPurchaseTime = Time.time - 1000;
    listenersAdded = false;
  }

  void OnDestroy() {
    removeListeners();
  }

  /// <summary>
  /// Removing a handler that is not subscribed leaves a C# event unchanged, so both OnDestroy and
  /// deInit can call this.
  /// </summary>
  void removeListeners() {
    AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
    AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;
    AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
  }

  private void deInit() {
    removeListeners();
    listenersAdded = false;
  }

  public void init() {
    // Reopening the shop while registered returns here, so handlers are not subscribed twice.
    if (listenersAdded) {
      return;
    }
    //initialize the in-app billing
    AndroidInAppPurchaseManager.instance.AddProduct(ITEM_2000_MONEY);
    AndroidInAppPurchaseManager.instance.AddProduct(ITEM_5000_MONEY);
    AndroidInAppPurchaseManager.instance.AddProduct(ITEM_10000_MONEY);

    AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
    AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
    AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;

    // The billing connection result arrives later in OnBillingConnected.
    AndroidInAppPurchaseManager.Instance.LoadStore();
    listenersAdded = true;
  }

  public void purchase(string SKU) {
    // Example: a call at Time.time 10.4 after one accepted at 10.0 gives 0.4 < 1 and is refused;
    // lastPurchaseTime stays 10.0, so the next call is allowed from 11.0.
    if (Time.time - lastPurchaseTime < 1) {
      AndroidMessage.Create("Warning", "You can't purchase items so fast!");
      return;
    }
    lastPurchaseTime = Time.time;
    AndroidInAppPurchaseManager.Instance.Purchase(SKU);
  }

  public void consume(string SKU) {
    AndroidInAppPurchaseManager.Instance.Consume(SKU);
  }

  public bool isInited {
    get {
      return _isInited;
    }
  }

  /// <summary>
  /// A successful purchase is only consumed here; money is added later in
  /// OnProcessingConsumeProduct. ITEM_2X_MONEY is left owned and unlisted SKUs are ignored.
  /// </summary>
  void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase) {
    switch (purchase.SKU) {
    case ITEM_2000_MONEY:
        consume(ITEM_2000_MONEY);
      break;
    case ITEM_5000_MONEY:
        consume(ITEM_5000_MONEY);
      break;
    case ITEM_10000_MONEY:
        consume(ITEM_10000_MONEY);
      break;
    case ITEM_2X_MONEY:
      break;
    case ANDROID_TEST_PURCHASED:
      consume(ANDROID_TEST_PURCHASED);
      break;
    }
  }

  /// <summary>
  /// Credits money after the store confirms the consume; any other SKU, including the test one, is
  /// consumed without a reward.
  /// </summary>
  void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase) {
    switch (purchase.SKU) {
    case ITEM_2000_MONEY:
      VehicleSelectManager.ins.addPurchasedMoney(2000);
      AndroidMessage.Create("SUCCESS", "2000 Money added to your inventory.");
      break;
    case ITEM_5000_MONEY:
      VehicleSelectManager.ins.addPurchasedMoney(5000);
      AndroidMessage.Create("SUCCESS", "5000 Money added to your inventory.");
      break;
    case ITEM_10000_MONEY:
      VehicleSelectManager.ins.addPurchasedMoney(10000);
      AndroidMessage.Create("SUCCESS", "10000 Money added to your inventory.");
      break;
    }
  }

  void OnProductPurchased(BillingResult result) {
    if(result.isSuccess) {
      OnProcessingPurchasedProduct(result.purchase);
    } else {
      AndroidMessage.Create("Product Purchase Failed", result.response.ToString() + " " + result.message);
    }
    UnityEngine.Debug.Log("Purchased Response: " + result.response.ToString() + " " + result.message);
    UnityEngine.Debug.Log(result.purchase.originalJson);
  }

  void OnProductConsumed(BillingResult result) {
    if(result.isSuccess) {
      OnProcessingConsumeProduct(result.purchase);
    } else {
      AndroidMessage.Create("Product Consume Failed", result.response.ToString() + " " + result.message);
    }
    UnityEngine.Debug.Log("Consume Response: " + result.response.ToString() + " " + result.message);
  }

  void OnBillingConnected(BillingResult result) {
    // Unsubscribes itself first, so only one setup result is handled.
    AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
    if (result.isSuccess) {
      AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
      // On a failed setup no product request is made and only the log line below runs.
      AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
    } 
    UnityEngine.Debug.Log("Connection Response: " + result.response.ToString() + " " + result.message);
  }

  void OnRetrieveProductsFinished(BillingResult result) {
    AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinished;
    if (result.isSuccess) {
      // The flag is set and owned packs are consumed before the window is asked to list items.
      _isInited = true;
      UpdateStoreData();
      InAppWindow.ins.OnRetrieveProductsFinished();
      UnityEngine.Debug.Log("Loaded products names");
      foreach (GoogleProductTemplate tpl in SA_Singleton<AndroidInAppPurchaseManager>.instance.Inventory.Products) {
          UnityEngine.Debug.Log(tpl.Title);
          UnityEngine.Debug.Log(tpl.OriginalJson);
      }

    } else {
      AndroidMessage.Create("ERROR", "Unable to open shop. Make sure you are connected to the internet.("+result.response.ToString()+")");
      // Clearing listenersAdded lets the next InAppWindow.show run init in full again.
      deInit();
    }
     UnityEngine.Debug.Log("Connection Response: " + result.response.ToString() + " " + result.message);
  }

  /// <summary>
  /// Appends to productsText, so each call adds another copy of the list; it reads plugin settings,
  /// not the loaded inventory.
  /// </summary>
  public void listInAppProducts() {
    foreach (GoogleProductTemplate tpl in AndroidNativeSettings.Instance.InAppProducts) {
      productsText.text += tpl.Title + ", " + tpl.Description + ", " + tpl.Price + ", " + tpl.SKU + "\n";
    }
  }

  public bool isProductPurchased(string sku) {
    return AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(sku);
  }

  /// <summary>
  /// Consumes every money pack the loaded inventory still reports as purchased, so such a pack is
  /// credited through OnProductConsumed like a new purchase.
  /// </summary>
  private void UpdateStoreData() {
    foreach (GoogleProductTemplate tpl in AndroidInAppPurchaseManager.instance.Inventory.Products) {
        UnityEngine.Debug.Log("Loaded product: " + tpl.Title);
    }

    if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(ANDROID_TEST_PURCHASED)) {
      consume(ANDROID_TEST_PURCHASED);
    }
    if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(ITEM_2000_MONEY)) {
      consume(ITEM_2000_MONEY);
    }
    if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(ITEM_5000_MONEY)) {
      consume(ITEM_5000_MONEY);
    }
    if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(ITEM_10000_MONEY)) {
      consume(ITEM_10000_MONEY);
    }
    if(AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(ITEM_2X_MONEY)) {
    }
  }

  // Update is called once per frame
  void Update () {
  }
}
