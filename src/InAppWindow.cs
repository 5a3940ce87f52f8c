/*
 * Shop window that starts billing setup through InAppManager.init when it is opened, then fills
 * its fixed item slots with product titles and prices once InAppManager reports that products have
 * loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class InAppWindow : MonoBehaviour {
  public Image windowBackground;
  public Text windowText;
  public Button backButton;
  public Text titleText;
  public Text detailText;
  public Text loadingText;
  public Text responseText;
  public Image loadingImage;
  public Transform[] InAppItemPrefabs;
  private bool status;

  public static InAppWindow ins;

  void Awake() {
    ins = this;
  }

  void Start() {
    status = false;
    windowBackground.gameObject.SetActive(false);
    responseText.text = string.Empty;
    for (int i = 0; i < InAppItemPrefabs.Length; i++) {
      InAppItemPrefabs[i].gameObject.SetActive(false);
    }
    loadingText.gameObject.SetActive(true);
  }

  // Update is called once per frame
  void Update () {
  }

  public void show(bool bshow) {
    // A call that does not change the state does nothing, so init runs only on a hidden-to-shown
    // change.
    if (status == bshow) {
      return;
    }

    windowBackground.gameObject.SetActive(bshow);
    if (bshow) {
      InAppManager.ins.init();
    }
    status = bshow;
  }

  public void OnRetrieveProductsFinished() {
    listInAppItems();
  }

  public void listInAppItems() {
    int index = 0;
    loadingText.gameObject.SetActive(false);
    foreach (Transform item in InAppItemPrefabs) {
      item.gameObject.SetActive(true);
    }
    // Slots are filled in settings order, and products beyond the slot count are skipped. Every
    // slot was already made visible above, so slots without a product keep their prefab text.
    foreach (GoogleProductTemplate tpl in AndroidNativeSettings.Instance.InAppProducts) {
      if (index > InAppItemPrefabs.Length-1) {
        index++;
        continue;
      }
      Transform itemPrefab = InAppItemPrefabs[index];
      itemPrefab.FindChild("Title").GetComponent<Text>().text = tpl.Title;
      itemPrefab.FindChild("Button").FindChild("Text").GetComponent<Text>().text = tpl.Price;
      index++;
    }
  }
}
