// Scene builders in place of Unity's scene files: each builds the objects, names, components,
// children and inspector values that the scripts look up or use, with blank placeholders for art.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The scene last built, and how many scenes were built so far (the player watches it).</summary>
	public static string Current;
	public static int Loads;

	/// <summary>Registers the four scenes the scripts load, by name and by build index.</summary>
	public static void Register()
	{
		Current = null;
		Add("MainMenu", 0, MainMenu);
		Add("VehicleSelect", 1, VehicleSelect);
		Add("LevelSelect", 2, LevelSelect);
		Add("Level1", 3, Level1);
	}

	static void Add(string name, int index, Action build)
	{
		// Current and Loads are set before build runs. Register clears Current but never Loads, so
		// Loads keeps rising across restarts. The player therefore saves the count at Start and
		// treats any later change as a new scene load; Unity itself keeps no such counter.
		Engine.RegisterScene(name, index, () => { Current = name; Loads++; build(); });
	}

	// ---- helpers ----

	/// <summary>A new object, under parent (if any) at a local position; in a prefab when the parent is one.</summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	static Text Txt(string name, Transform parent = null, string text = "")
	{
		var t = Add<Text>(name, parent);
		t.text = text;
		return t;
	}

	static Image Img(string name, Transform parent = null)
	{
		return Add<Image>(name, parent);
	}

	static Button Btn(string name, Transform parent, UnityAction onClick)
	{
		var go = Obj(name, parent);
		go.AddComponent<Image>();
		var b = go.AddComponent<Button>();
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
	{
		var c = go.AddComponent<BoxCollider>();
		c.size = size;
		c.isTrigger = trigger;
		return c;
	}

	static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

	// ---- MainMenu ----

	static void MainMenu()
	{
		var mm = Add<MainMenuManager>("MainMenuManager");
		mm.loadingImage = Img("LoadingImage");
		Btn("Start", null, () => mm.levelSelect());
		Btn("Reset", null, () => mm.resetGame());
		Btn("Rate", null, () => mm.rateGame());
		Btn("Like", null, () => mm.facebookLike());
	}

	// ---- VehicleSelect ----

	static void VehicleSelect()
	{
		var vehicles = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			var v = Engine.Prefab("Vehicle" + (i + 1));
			v.AddComponent<VehicleStage>();
			vehicles[i] = v.transform;
		}

		var vs = Add<VehicleSelectManager>("VehicleSelectManager");
		vs.vehicles = vehicles;
		vs.vehiclePosition = Obj("VehiclePosition").transform;
		vs.vehicleMoney = new[] { "0", "1000", "5000" };
		vs.vehicleXP = new[] { "0", "1000", "5000" };
		vs.vehicleLevel = new[] { "0", "1000", "5000" };
		vs.balanceText = Txt("BalanceText");
		vs.requirementsBar = Img("RequirementsBar");
		var bar = vs.requirementsBar.transform;
		vs.neededMoneyText = Txt("NeededMoneyText", bar);
		vs.neededXPText = Txt("NeededXPText", bar);
		vs.neededLevelText = Txt("NeededLevelText", bar);
		vs.vehicledLockedImage = Img("LockedImage");
		vs.lockedText = Txt("LockedText", vs.vehicledLockedImage.transform);
		vs.loadingImage = Img("LoadingImage");
		vs.acceptButton = Btn("Accept", null, () => vs.loadLevelSelect());
		Btn("Next", null, () => vs.nextVehicle());
		Btn("Previous", null, () => vs.previousVehicle());
		Btn("Shop", null, () => vs.inAppWindowShow(true));

		var iam = Add<InAppManager>("InAppManager");
		iam.productsText = Txt("ProductsText", iam.transform);

		var w = Add<InAppWindow>("InAppWindow");
		w.windowBackground = Img("InAppBackground", w.transform);
		var bg = w.windowBackground.transform;
		w.windowText = Txt("InAppText", bg);
		w.titleText = Txt("InAppTitle", bg, "Shop");
		w.detailText = Txt("InAppDetail", bg);
		w.loadingText = Txt("InAppLoadingText", bg, "Loading products...");
		w.responseText = Txt("InAppResponse", bg);
		w.loadingImage = Img("InAppLoading", bg);
		w.backButton = Btn("Close", bg, () => InAppWindow.ins.show(false));
		string[] items = { "2000", "5000", "10000" };
		string[] skus = { InAppManager.ITEM_2000_MONEY, InAppManager.ITEM_5000_MONEY, InAppManager.ITEM_10000_MONEY };
		w.InAppItemPrefabs = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			// A row: its Title text and its Button (with a Text child for the price).
			var row = Img("Item" + items[i], bg).transform;
			Txt("Title", row, items[i] + " Money");
			string sku = skus[i];
			Txt("Text", Btn("Button", row, () => InAppManager.ins.purchase(sku)).transform);
			w.InAppItemPrefabs[i] = row;
		}
	}

	// ---- LevelSelect ----

	static void LevelSelect()
	{
		var ls = Add<LevelSelectManager>("LevelSelectManager");
		ls.moneyText = Txt("MoneyText");
		ls.loadingImage = Img("LoadingImage");
		for (int i = 1; i <= 4; i++)
		{
			int level = i;
			var b = Btn("Level_" + i, null, () => ls.loadMap1Level(level));
			var lb = b.gameObject.AddComponent<LevelButton>();
			lb.image = b.GetComponent<Image>();
			lb.lockedImage = Img("Locked_" + i, b.transform);
			lb.text = Txt("TopScore_" + i, b.transform);
		}
		ls.randomMissionButton = Btn("RandomMission", null, () => ls.loadRandomMission());
		Btn("FreeDriving", null, () => ls.loadFreeDriving());
		Btn("Back", null, () => ls.loadVehicleSelect());
		Btn("Shop", null, () => ls.openInAppWindow());
	}
}
