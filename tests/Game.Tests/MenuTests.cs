/*
 * Tests the menus through a scripted player: each test seeds PlayerPrefs, sends click, wait, key
 * and background commands, then checks the loaded scene, which objects are on screen, their texts
 * and the saved prefs. Prefs written before the first command are what the screens show when they
 * load, so seeding always comes first. Console_ captures Console.Out around commands whose billing
 * dialogs and ad logs are written there. The static payment switch and the interstitial counter
 * are shared across tests, so the payment switch is always set back to off in a finally block.
 */
using System;
using System.IO;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>The menus, the shop, the level choice and start, the welcome bonus and the ads.</summary>
public class MenuTests : PlayerTest
{
	/// <summary>
	/// A default of -1 tells an unset key apart from one written as 0; for example,
	/// vehicleUnlocked1 stays -1 when a locked vehicle is refused.
	/// </summary>
	static int Pref(string key) { return PlayerPrefs.GetInt(key, -1); }

	/// <summary>Runs the commands with Console.Out captured (the billing dialogs and ad logs go there).</summary>
	string Console_(params string[] lines)
	{
		// The old writer is restored in finally, so a throwing command cannot leave Console
		// redirected for later tests.
		TextWriter old = Console.Out;
		var sw = new StringWriter();
		Console.SetOut(sw);
		try { Do(lines); }
		finally { Console.SetOut(old); }
		return sw.ToString();
	}

	// ---- 1. Main menu ----

	[Fact]
	public void MainMenuStartOpensVehicleChoice()
	{
		Do("click Start");
		Assert.Equal("VehicleSelect", Application.loadedLevelName);
		Assert.True(OnScreen("Vehicle1(Clone)"));
	}

	[Fact]
	public void ResetClearsSavedProgress()
	{
		// Every key is set to 500, so a reset to 0 cannot be mistaken for an untouched value.
		string[] keys = { "money", "xp", "randomMission", "levelUnlocked3", "vehicleUnlocked1", "totalBusStopsCompleted" };
		foreach (string k in keys)
			PlayerPrefs.SetInt(k, 500);
		// currentLevel is checked separately because Reset sets it to 1, not 0.
		PlayerPrefs.SetInt("currentLevel", 3);
		Do("click Reset");
		foreach (string k in keys)
			Assert.Equal(0, Pref(k));
		Assert.Equal(1, Pref("currentLevel"));
		// The reset shows on the level choice: level 3 locked again.
		Do("click Start", "click Accept");
		Assert.Equal("0", TextOf("MoneyText"));
		Assert.True(OnScreen("Locked_3"));
	}

	[Fact]
	public void EscapeOnMainMenuQuits()
	{
		// Execute returns false once the application has quit, and every later command is refused
		// as well.
		Assert.False(player.Execute("key Escape"));
		Assert.Contains("application quit", output.ToString());
		Assert.False(player.Execute("click Start"));
	}

	// ---- 2. Vehicle choice ----

	[Fact]
	public void NextAndPreviousShowEachVehicleAndItsLock()
	{
		Do("click Start");
		Assert.False(OnScreen("LockedImage"));
		Assert.False(OnScreen("RequirementsBar"));
		Do("click Next");
		Assert.True(OnScreen("Vehicle2(Clone)"));
		Assert.False(OnScreen("Vehicle1(Clone)"));
		Assert.True(OnScreen("LockedImage"));
		Assert.Equal("1000", TextOf("NeededMoneyText"));
		Assert.False(OnScreen("Accept"));
		// Next at the last vehicle keeps it (one copy on the stage); Previous at the first likewise.
		Do("click Next", "click Next");
		Assert.Single(UnityEngine.Object.FindObjectsOfType<VehicleStage>());
		Assert.True(OnScreen("Vehicle3(Clone)"));
		Assert.Equal("5000", TextOf("NeededMoneyText"));
		// From Vehicle3, the Previous clicks go to 2, then 1, then stay on 1.
		Do("click Previous", "click Previous", "click Previous");
		Assert.True(OnScreen("Vehicle1(Clone)"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<VehicleStage>());
		Assert.False(OnScreen("LockedImage"));
		Assert.True(OnScreen("Accept"));
		// A locked vehicle can't be accepted: its Accept is not on screen.
		Do("click Next");
		// Accept is absent for the locked Vehicle2, so the click is reported as unknown and
		// neither the scene nor the unlock key changes.
		player.Execute("click Accept");
		Assert.Contains("unknown: Accept", output.ToString());
		Assert.Equal("VehicleSelect", Application.loadedLevelName);
		Assert.Equal(-1, Pref("vehicleUnlocked1"));
	}

	[Fact]
	public void AcceptingAnAffordableVehicleBuysItOnce()
	{
		// With 1500 and Vehicle2 priced at 1000, the purchase leaves 500.
		PlayerPrefs.SetInt("money", 1500);
		Do("click Start");
		Assert.Equal("1500", TextOf("BalanceText"));
		Do("click Next");
		// Enough money hides the lock image, but the requirements bar still shows the price until
		// the vehicle is owned.
		Assert.False(OnScreen("LockedImage"));
		Assert.True(OnScreen("RequirementsBar"));
		Do("click Accept");
		Assert.Equal("LevelSelect", Application.loadedLevelName);
		Assert.Equal(500, Pref("money"));
		Assert.Equal(1, Pref("vehicleUnlocked1"));
		// Index 1 is the second vehicle, the same one vehicleUnlocked1 marks.
		Assert.Equal(1, Pref("selectedVehicle"));
		Assert.Equal("500", TextOf("MoneyText"));
		// Owned now: shown without requirements and accepted again free of charge.
		Do("click Back", "click Next");
		Assert.False(OnScreen("RequirementsBar"));
		Do("click Accept");
		Assert.Equal(500, Pref("money"));
	}

	// ---- 3. Shop ----

	[Fact]
	public void ShopOpensFromVehicleChoiceAndListsProducts()
	{
		Do("click Start", "click Shop");
		Assert.True(OnScreen("InAppBackground"));
		Assert.True(OnScreen("InAppLoadingText"));
		Assert.False(OnScreen("Item2000"));
		// Products appear only after the wait; until then only the loading text shows.
		Do("wait 0.1");
		Assert.False(OnScreen("InAppLoadingText"));
		string[] skus = { InAppManager.ITEM_2000_MONEY, InAppManager.ITEM_5000_MONEY, InAppManager.ITEM_10000_MONEY };
		string[] rows = { "Item2000", "Item5000", "Item10000" };
		for (int i = 0; i < 3; i++)
			Assert.Equal(skus[i], GameObject.Find(rows[i]).transform.FindChild("Title").GetComponent<UnityEngine.UI.Text>().text);
		Do("click Close");
		Assert.False(OnScreen("InAppBackground"));
	}

	[Fact]
	public void ShopFromLevelChoiceOpensOnVehicleChoiceOnce()
	{
		// The Shop button on the level choice goes back to VehicleSelect with the shop already
		// open, and sets openInAppWindow to 0 once it has been read.
		Do("click Start", "click Accept", "click Shop");
		Assert.Equal("VehicleSelect", Application.loadedLevelName);
		Assert.True(OnScreen("InAppBackground"));
		Assert.Equal(0, Pref("openInAppWindow"));
		// The flag was used up: closing keeps it closed.
		Do("click Close", "wait 0.1");
		Assert.False(OnScreen("InAppBackground"));
	}

	[Fact]
	public void UnpaidPurchaseFailsAndAQuickSecondIsRefused()
	{
		Do("click Start", "click Shop", "wait 0.1");
		// Both purchases run in one capture; the second click comes before the first completes,
		// which gives the warning, and with payments off the first one fails.
		string said = Console_("click Item2000", "click Item5000", "wait 0.1");
		Assert.Contains("[Dialog] Product Purchase Failed: 1 ", said);
		Assert.Contains("[Dialog] Warning: You can't purchase items so fast!", said);
		Assert.DoesNotContain("SUCCESS", said);
		// A default of 0 is used because money may never have been written.
		Assert.Equal(0, PlayerPrefs.GetInt("money", 0));
		Assert.Equal("0", TextOf("BalanceText"));
	}

	[Fact]
	public void PaidPurchaseAddsMoneyAndLiftsTheLock()
	{
		// The static switch lets purchases succeed; finally sets it back so other tests buy
		// nothing.
		AndroidInAppPurchaseManager.acceptPayments = true;
		try
		{
			// Two Next clicks reach Vehicle3, priced at 5000, so buying 5000 is exactly enough and
			// accepting it leaves 0.
			Do("click Start", "click Next", "click Next", "click Shop", "wait 0.1");
			Assert.True(OnScreen("LockedImage"));
			string said = Console_("click Item5000", "wait 0.1");
			Assert.Contains("[Dialog] SUCCESS: 5000 Money added", said);
			Assert.Equal(5000, Pref("money"));
			Assert.Equal("5000", TextOf("BalanceText"));
			Assert.False(OnScreen("LockedImage"));
			Do("click Close", "click Accept");
			Assert.Equal(0, Pref("money"));
			Assert.Equal(1, Pref("vehicleUnlocked2"));
		}
		finally { AndroidInAppPurchaseManager.acceptPayments = false; }
	}

	// ---- 4. Level choice ----

	[Fact]
	public void LevelChoiceShowsMoneyLocksAndTopScores()
	{
		// Levels 1 and 2 are open by default, 3 stays locked, and 4 is opened by its pref; unset
		// top scores show 0.
		PlayerPrefs.SetInt("money", 2500);
		PlayerPrefs.SetInt("topScore1", 42);
		PlayerPrefs.SetInt("topScore4", 7);
		PlayerPrefs.SetInt("levelUnlocked4", 1);
		Do("click Start", "click Accept");
		Assert.Equal("2500", TextOf("MoneyText"));
		Assert.False(OnScreen("Locked_1"));
		Assert.False(OnScreen("Locked_2"));
		Assert.True(OnScreen("Locked_3"));
		Assert.False(OnScreen("Locked_4"));
		Assert.Equal("42", TextOf("TopScore_1"));
		Assert.Equal("0", TextOf("TopScore_2"));
		Assert.Equal("7", TextOf("TopScore_4"));
		Do("click Back");
		Assert.Equal("VehicleSelect", Application.loadedLevelName);
	}

	[Theory]
	[InlineData(3, "snowEnabled", "Snow", "Rain")]
	[InlineData(4, "rainEnabled", "Rain", "Snow")]
	public void PaidLevelUnlocksFor15000AndSetsItsWeather(int level, string flag, string shown, string hidden)
	{
		// 20000 minus the 15000 price leaves 5000. Both weather flags start at 1, so the test can
		// see the other one cleared to 0. The oneTimeBonus pref keeps the welcome bonus from
		// pausing the run.
		PlayerPrefs.SetInt("money", 20000);
		PlayerPrefs.SetInt("snowEnabled", 1);
		PlayerPrefs.SetInt("rainEnabled", 1);
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("Level_" + level);
		// Both paid levels load the scene Level1 and are told apart by currentLevel.
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.Equal(5000, Pref("money"));
		Assert.Equal(1, Pref("levelUnlocked" + level));
		Assert.Equal(level, Pref("currentLevel"));
		Assert.Equal(1, Pref(flag));
		Assert.Equal(0, Pref(flag == "snowEnabled" ? "rainEnabled" : "snowEnabled"));
		Assert.True(OnScreen(shown));
		Assert.False(OnScreen(hidden));
		// Unlocked now: the next choice of it costs nothing.
		Do("click Accept", "click Pause", "click PauseBack", "click Level_" + level);
		Assert.Equal(5000, Pref("money"));
	}

	[Fact]
	public void PaidLevelWithTooLittleMoneyDoesNothing()
	{
		// 14999 is one below the price, so both paid levels are refused.
		PlayerPrefs.SetInt("money", 14999);
		Do("click Start", "click Accept", "click Level_3", "click Level_4");
		Assert.Equal("LevelSelect", Application.loadedLevelName);
		Assert.Equal(14999, Pref("money"));
		Assert.Equal("14999", TextOf("MoneyText"));
		// The GetInt default of 0 here accepts the key being unset as well as 0.
		Assert.Equal(0, PlayerPrefs.GetInt("levelUnlocked3", 0));
		Assert.True(OnScreen("Locked_4"));
	}

	[Fact]
	public void RandomMissionLoadsTheSpareDriverRun()
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("RandomMission");
		Assert.Equal(0, Pref("currentLevel"));
		Assert.Equal(1, Pref("randomMission"));
		Assert.Equal(0, Pref("freeDriving"));
		Assert.True(GameManager.ins.randomMission);
		Assert.StartsWith("Being a Spare Driver", TextOf("LevelText"));
		// Level text and stop count are read for index 0, the currentLevel the random mission
		// writes.
		Assert.Equal(5, LevelManager.ins.getBusStopCount(0));
		Do("click Accept", "wait 0.1");
		Assert.Equal(GameManager.State.Running, GameManager.ins.state);
		Assert.NotNull(GameManager.ins.getCurrentBusStop());
	}

	// ---- 5. Level start ----

	[Fact]
	public void LevelIntroShowsItsLineAndAcceptStartsTheRun()
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("Level_2");
		Assert.Equal(GameManager.State.StartupWindow, GameManager.ins.state);
		Assert.Equal("Level 2: the morning rush; three stops further down the road.", TextOf("LevelText"));
		Assert.Equal(3, LevelManager.ins.getBusStopCount(2));
		Do("click Accept", "wait 0.1");
		Assert.False(OnScreen("StartupBackground"));
		Assert.Equal(GameManager.State.Running, GameManager.ins.state);
		Assert.Equal("BusStop4", GameManager.ins.getCurrentBusStop().name);
	}

	// ---- 13. Welcome bonus ----

	[Fact]
	public void WelcomeBonusIsOfferedOnceAndAddsMoneyAndXP()
	{
		// oneTimeBonus is not seeded here, so accepting the level offers the bonus and pauses the
		// run.
		ToLevel("Level_1");
		Do("click Accept", "wait 0.1");
		Assert.True(OnScreen("GetBonus"));
		Assert.Equal(GameManager.State.Paused, GameManager.ins.state);
		Do("click GetBonus");
		Assert.Equal(100, Pref("money"));
		Assert.Equal(200, Pref("xp"));
		Assert.Equal(1, Pref("oneTimeBonus"));
		Assert.False(OnScreen("GetBonus"));
		Assert.Equal("100", TextOf("MoneyText"));
		Assert.Contains("$100 and 200 XP", TextOf("FeedbackText"));
		Assert.Equal(GameManager.State.Running, GameManager.ins.state);
		// After the restart, oneTimeBonus is already 1, so the bonus is not offered again and
		// money stays 100.
		Do("click FeedbackClose", "click Pause", "click PauseRestart", "click Accept", "wait 0.1");
		Assert.False(OnScreen("GetBonus"));
		Assert.Equal(GameManager.State.Running, GameManager.ins.state);
		Assert.Equal(100, Pref("money"));
	}

	// ---- 14. Ads ----

	static bool BannerShown()
	{
		// This reads the private bannerView field by reflection, so renaming that field breaks the
		// helper.
		var f = typeof(AdsController).GetField("bannerView", BindingFlags.NonPublic | BindingFlags.Instance);
		return ((BannerView)f.GetValue(AdsController.ins)).isShown;
	}

	[Fact]
	public void BannerShowsOnPauseAndHidesOnResume()
	{
		Drive();
		Assert.False(BannerShown());
		string said = Console_("click Pause");
		Assert.Contains("[Ad] banner shown", said);
		Assert.True(OnScreen("PauseBackground"));
		Assert.True(BannerShown());
		Do("click Resume");
		Assert.False(BannerShown());
		Assert.Equal(GameManager.State.Running, GameManager.ins.state);
		// Going to the background pauses the run with the banner again.
		said = Console_("background");
		Assert.Contains("[Ad] banner shown", said);
		Assert.Equal(GameManager.State.Paused, GameManager.ins.state);
	}

	[Fact]
	public void EveryThirdEndWindowShowsAnInterstitial()
	{
		// fullScreenAds counts end windows; starting it at 0 gives a known sequence.
		PlayerPrefs.SetInt("fullScreenAds", 0);
		Drive();
		for (int run = 1; run <= 3; run++)
		{
			if (run > 1) Do("click Restart", "click Accept", "wait 0.1");
			for (int hit = 0; hit < 3; hit++)
			{
				// Three hits of 10 damage, with the waits between them, bring the run to Failed
				// before the end window is checked.
				GameManager.ins.giveDamage(10);
				Do(hit < 2 ? "wait 5.1" : "wait 1.1");
			}
			Assert.Equal(GameManager.State.Failed, GameManager.ins.state);
			Assert.True(OnScreen("Restart"));
			// run % 3 gives 1, 2, 0 for runs 1 to 3; the counter wraps to 0 on the third end
			// window, which is the only one whose interstitial is shown.
			Assert.Equal(run % 3, Pref("fullScreenAds"));
			// Each load of the level has its own ad, loaded while the run goes on.
			Assert.Equal(run == 3 ? 1 : 0, AdsController.interstitial.shows);
		}
	}
}
