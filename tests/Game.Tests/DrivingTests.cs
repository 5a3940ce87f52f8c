/*
 * Each test starts a level with Drive or ToLevel, plays it through Do's string commands such as
 * press, click, tilt, drag, background and wait, and then checks GameManager's state and counters,
 * HUD texts, bus and car positions and the values saved in PlayerPrefs. The helpers above the
 * tests look up the manager, its bus and the live AIMove cars on every use, and Place puts a car
 * at a set offset from the bus so a contact or pass comes at a known moment. Slow outcomes are
 * awaited by fixed waits or by WaitFor's polling, and a random roll is made to come out one way by
 * choosing the seed first.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

/// <summary>
/// Runs on Level1 driven with the player's commands: driving, traffic, crashes, pause and settings,
/// views and aids, bus stops and fines.
/// </summary>
public class DrivingTests : PlayerTest
{
	static GameManager GM { get { return GameManager.ins; } }
	static Transform Bus { get { return GM.getBus(); } }
	/// <summary>
	/// FindObjectsOfType walks Engine.objects in order and skips inactive objects, so two reads
	/// list the cars in the same order while none is added, removed or switched off; the traffic
	/// test pairs z0[i] with cars[i] on that basis.
	/// </summary>
	static AIMove[] Cars { get { return UnityEngine.Object.FindObjectsOfType<AIMove>(); } }

	/// <summary>Puts a traffic car at an offset from the bus (where a person's path would be random).</summary>
	static AIMove Place(AIMove car, float dx, float dz)
	{
		// Only x and z follow the bus, and y is always 1: with the bus at (20, 1, 500), Place(car,
		// -8, 200) puts the car at (12, 1, 700).
		Vector3 b = Bus.position;
		car.transform.position = new Vector3(b.x + dx, 1f, b.z + dz);
		return car;
	}

	static float Yaw(Transform t)
	{
		// Folds the Euler y into (-180, 180] so a turn to the left reads negative: 340 gives -20,
		// 20 stays 20.
		float y = t.eulerAngles.y % 360f;
		return y > 180f ? y - 360f : y;
	}

	/// <summary>
	/// Throws a NullReferenceException when no live object has that name, since Find then returns
	/// null.
	/// </summary>
	static float Alpha(string button) { return GameObject.Find(button).GetComponent<Button>().colors.normalColor.a; }

	static string[] EnabledCameras()
	{
		return new[] { "RearCamera", "RearTopcamera", "DriverFrontPos" }.Where(n => GameObject.Find(n).GetComponent<Camera>().enabled).ToArray();
	}

	// ---- 6. Driving ----

	[Fact]
	public void BusCruisesAcceleratesToItsMaximumAndBrakesBackEarningFasterWithTheSpeedBonus()
	{
		Drive();
		Assert.InRange(GM.getSpeed(), 29.5f, 30.5f);
		Do("wait 20");
		// Cruising it passed the speed limit zone at 30 and the light while green: no fine.
		Assert.InRange(GM.getSpeed(), 29.5f, 30.5f);
		Assert.Equal(0, GM.trafficViolationMoney);
		// The first span's m0 / d0 and s0 / d0 are the cruise rates that the gas span is measured
		// against below.
		float d0 = GM.travelDistance; int m0 = GM.money, s0 = GM.score;
		Assert.True(d0 > 240 && m0 >= 2 && s0 >= 3, "distance, money and score grow");
		Assert.Equal((d0 / 1000f).ToString("0.00") + " km", TextOf("DistanceText"));
		Assert.DoesNotContain("Speed Bonus", TextOf("SpeedBonusText"));

		float max = Bus.GetComponent<BusController>().maxSpeed;
		Do("press Gas", "wait 5");
		Assert.InRange(GM.getSpeed(), max - 1f, max + 0.5f);
		float d1 = GM.travelDistance; int m1 = GM.money, s1 = GM.score;
		bool bonusShown = false;
		for (int i = 0; i < 10; i++)
		{
			Do("wait 0.25");
			bonusShown |= TextOf("SpeedBonusText") == "Speed Bonus";
			Assert.InRange(GM.getSpeed(), max - 1f, max + 0.5f);
		}
		Assert.True(bonusShown);
		// Per unit of distance, money at 100 and above accrues about 4x and score over 2x the cruise rate.
		float dd = GM.travelDistance - d1;
		// Worked example: with m0 = 8 over d0 = 600, the gas span must earn more than 3 * 8 / 600
		// = 0.04 per unit, so more than 8 over dd = 200.
		Assert.True((GM.money - m1) / dd > 3f * m0 / d0, "money " + (GM.money - m1) + " over " + dd);
		Assert.True((GM.score - s1) / dd > 1.8f * s0 / d0, "score " + (GM.score - s1) + " over " + dd);

		// The brake is never released, so the speed check requires braking to level off at cruise
		// speed instead of falling below it.
		Do("release Gas", "press Brake", "wait 3");
		Assert.InRange(GM.getSpeed(), 29.5f, 30.5f);
		Do("wait 0.6");
		Assert.Equal("", TextOf("SpeedBonusText"));
	}

	[Theory]
	[InlineData("Tilt", 1, "tilt 0.3")]
	[InlineData("Buttons", -1, "press SteerLeft")]
	[InlineData("SteeringWheel", 1, "press Wheel", "drag Wheel 1100 200")]
	public void TheControlChosenInSettingsSteersTheBusWithinTheRoad(string control, int side, params string[] steer)
	{
		// side is +1 for controls that steer towards larger x and -1 for those that steer towards
		// smaller x; only the final check reads it.
		Drive();
		Do("click Settings", "toggle " + control + " on", "click SettingsAccept");
		if (control != "Tilt")
		{
			// With buttons or the wheel chosen, tilting must not steer: a second at tilt 0.3
			// leaves the bus at x 20 to three decimals.
			Do("tilt 0.3", "wait 1");
			Assert.Equal(20f, Bus.position.x, 3);
			Do("tilt 0");
		}
		Do(steer);
		if (control == "SteeringWheel")
		{
			// Turned back to its centre and held there, the wheel steers straight on.
			Do("wait 1", "drag Wheel 1000 300");
			float x = Bus.position.x;
			Do("wait 2");
			Assert.Equal(x, Bus.position.x);
			// Turns the wheel back to the data's angle so the bus keeps heading for the right edge
			// while the loop below samples it.
			Do("drag Wheel 1100 200");
		}
		float lo = 20, hi = 20;
		for (int i = 0; i < 40; i++)
		{
			Do("wait 0.5");
			lo = Math.Min(lo, Bus.position.x);
			hi = Math.Max(hi, Bus.position.x);
		}
		// The edges are -11..31; one frame's sideways step may carry the bus just past one.
		Assert.InRange(lo, -11.1f, 31.1f);
		Assert.InRange(hi, -11.1f, 31.1f);
		Assert.True(side > 0 ? Bus.position.x > 30f : Bus.position.x < -10.5f, "steered to the edge: " + Bus.position.x);
	}

	// ---- 7. Traffic ----

	[Fact]
	public void TrafficWaitsForTheRunThenDrivesAheadInItsLanes()
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("Level_1");
		float[] z0 = Cars.Select(c => c.transform.position.z).ToArray();
		Do("wait 2");
		Assert.Equal(z0, Cars.Select(c => c.transform.position.z).ToArray());
		Do("click Accept", "wait 4");
		AIMove[] cars = Cars;
		Assert.Equal(20, cars.Length);
		for (int i = 0; i < cars.Length; i++)
		{
			Vector3 p = cars[i].transform.position;
			Assert.True(p.z > z0[i] + 50 && p.z > Bus.position.z + 100, cars[i].name + " drives ahead: " + p);
			Assert.InRange(p.x, -10f, 30f);
		}
	}

	[Fact]
	public void CarsBrakeBehindACarOrTheBusWithoutScoringBelow80()
	{
		Drive();
		Do("wait 3");
		AIMove[] cars = Cars;
		// ahead is put 200 in front of the bus and 8 towards smaller x, behind 10 behind ahead in
		// the same lane, and byBus 10 behind the bus and 5 towards smaller x.
		AIMove ahead = cars[0], behind = cars[1], byBus = cars[2];
		Place(ahead, -8, 200);
		Place(behind, -8, 190);
		Place(byBus, -5, -10);
		float sAhead = ahead.getSpeed(), sBehind = behind.getSpeed(), sByBus = byBus.getSpeed();
		int score = GM.score;
		Do("wait 0.3");
		// Within 0.3 s a braking car must lose more than 15% of its speed, while the free one must
		// lose less than 10%.
		Assert.True(behind.getSpeed() < 0.85f * sBehind, "brakes behind a car: " + sBehind + " -> " + behind.getSpeed());
		Assert.True(byBus.getSpeed() < 0.85f * sByBus, "brakes behind the bus: " + sByBus + " -> " + byBus.getSpeed());
		Assert.True(ahead.getSpeed() > 0.9f * sAhead, "free car keeps its speed");
		Assert.True(GM.score < score + 100, "no close-pass score at cruise speed");
	}

	[Fact]
	public void CarsFarBehindThePlayerArePlacedAheadAgain()
	{
		Drive();
		Do("wait 2");
		AIMove far = Place(Cars[0], 0, -200), near = Place(Cars[1], -12, -90);
		Do("wait 1.1");
		float gap = far.transform.position.z - Bus.position.z;
		Assert.InRange(gap, 300f, 1150f);
		Assert.InRange(far.transform.position.x, -10f, 31f);
		Assert.True(near.transform.position.z < Bus.position.z + 20, "a car within 100 behind stays");
	}

	[Fact]
	public void PassingCloseAt80AndAboveScoresInCombos()
	{
		Drive();
		Do("press Gas", "wait 5");
		Assert.True(GM.getSpeed() >= 80);
		Place(Cars[0], 5, 30);
		Place(Cars[1], 5, 60);
		int score = GM.score, money = GM.money;
		bool single = false, combo = false;
		for (int i = 0; i < 16; i++)
		{
			Do("wait 0.1");
			single |= TextOf("WarningText") == "+100";
			combo |= TextOf("WarningText") == "Combo 2X\n+200";
		}
		Assert.True(single && combo, "+100 then Combo 2X");
		Assert.InRange(GM.score - score, 300, 310);
		Assert.InRange(GM.money - money, 6, 12);
	}

	/// <summary>Seeds Random so that the horn's roll of 1..9 is (or is not) 5 or more.</summary>
	static void SeedHornRoll(bool heard)
	{
		int s = 0;
		// The test reads as (roll >= 5) != heard, so the loop stops at the first seed from 1 up
		// whose first Range(1, 10) roll (1 to 9, the upper bound excluded) is 5 or more exactly
		// when heard is true; setting the seed to s again makes the next draw repeat that roll.
		do Random.seed = ++s; while (Random.Range(1, 10) >= 5 != heard);
		Random.seed = s;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HornMovesCarsCloseAheadAside(bool heard)
	{
		Drive();
		Do("wait 3");
		// Cars keeping their lane (no sideways drift), one within 8 of the bus's x and one further out.
		AIMove[] cars = Cars;
		float[] x0 = cars.Select(c => c.transform.position.x).ToArray();
		Do("wait 0.5");
		// straight keeps only the cars whose x held still for half a second, so any later sideways
		// move is caused by the horn.
		AIMove[] straight = cars.Where((c, i) => Math.Abs(c.transform.position.x - x0[i]) < 0.001f).ToArray();
		// 20 is the x the bus drives at, as the steering test checks; First throws
		// InvalidOperationException if no straight car lies within 7 of it, or none lies beyond
		// 10.
		AIMove inLane = straight.First(c => Math.Abs(c.transform.position.x - 20f) < 7f);
		AIMove aside = straight.First(c => Math.Abs(c.transform.position.x - 20f) > 10f);
		// Passing the car's own x minus the bus's as dx keeps each car's x and only brings it 6
		// ahead of the bus.
		Place(inLane, inLane.transform.position.x - Bus.position.x, 6);
		Place(aside, aside.transform.position.x - Bus.position.x, 6);
		float xIn = inLane.transform.position.x, xAside = aside.transform.position.x;
		SeedHornRoll(heard);
		Do("press Horn", "wait 1.2", "release Horn");
		Assert.Equal(heard, Math.Abs(inLane.transform.position.x - xIn) > 0.5f);
		Assert.Equal(xAside, aside.transform.position.x, 3);
	}

	// ---- 8. Crash ----

	[Theory]
	[InlineData("Restart")]
	[InlineData("Back")]
	public void TheThirdHitEndsTheRunWithTheScoreSaved(string button)
	{
		Drive();
		Do("tilt 0.05", "wait 2");
		AIMove car = Cars[0];
		// Placings are 0.2 + gap seconds apart: the second, 1.2 s after the first, leaves damage
		// at 35; the next two, 4.7 s and 5.7 s apart, count; and the last shows 100 where a third
		// step of 35 would reach 105.
		float[] expected = { 35, 35, 70, 100 };
		string[] gaps = { "1", "4.5", "5.5", "0" };
		for (int hit = 0; hit < 4; hit++)
		{
			Place(car, 0, 7);
			Do("wait 0.2");
			Assert.Equal(expected[hit], GM.damage);
			// The damage bar is twice the damage wide: 35 gives 70 and 100 gives 200.
			Assert.Equal(GM.damage * 2, GameObject.Find("DamageBar").GetComponent<Image>().rectTransform.sizeDelta.x);
			if (hit < 3) Assert.Equal(GameManager.State.Running, GM.state);
			Do("wait " + gaps[hit]);
		}
		Assert.Equal(GameManager.State.Failed, GM.state);
		Do("wait 1.1");
		int score = GM.score;
		Assert.True(score > 1);
		Assert.Equal("Score: " + score, TextOf("SuccessTitle"));
		// These texts expect the run to set the level's first top score and top distance, and the
		// saved topScore1 and money to match the run's totals.
		Assert.Equal("New Top Score!", TextOf("SuccessDetail"));
		Assert.Equal("Money: $" + GM.money, TextOf("TotalMoney"));
		Assert.Equal("Distance: " + GM.getDistanceStringKM() + " km - NEW TOP DISTANCE!", TextOf("TimeBonus"));
		Assert.Equal(score, PlayerPrefs.GetInt("topScore1"));
		Assert.Equal(GM.money, PlayerPrefs.GetInt("money"));
		// The wrecked bus comes to rest, sideways too.
		Do("wait 2");
		Assert.Equal(Vector3.zero, Bus.rigidbody.velocity);

		Do("click " + button);
		if (button == "Restart")
		{
			Assert.Equal(GameManager.State.StartupWindow, GM.state);
			Assert.Equal(0f, GM.damage);
			Assert.True(OnScreen("StartupBackground"));
			Assert.Equal(3, Application.loadedLevel);
		}
		else
		{
			Assert.Equal("LevelSelect", Application.loadedLevelName);
			Assert.Equal(score.ToString(), TextOf("TopScore_1"));
		}
	}

	// ---- 9. Pause and settings ----

	[Fact]
	public void PauseHoldsTheRunAndResumeGoesOnAlsoFromTheBackground()
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("Level_1");
		// Going to the background and back before the run starts keeps the startup window and
		// shows no pause screen, unlike the same round trip after Resume further down.
		Do("background", "foreground");
		Assert.Equal(GameManager.State.StartupWindow, GM.state);
		Assert.False(OnScreen("PauseBackground"));

		Do("click Accept", "tilt 0.3", "wait 3", "click Pause");
		Assert.Equal(GameManager.State.Paused, GM.state);
		Assert.True(OnScreen("PauseBackground"));
		// car and timer are read as the pause begins, while busPaused is taken only after 3 s,
		// once the bus has come to rest, so only the following second must show no motion.
		float car = Cars[0].transform.position.z, timer = GM.getTimeLeft();
		// The paused bus rolls to rest, sideways too, like the traffic and the clock.
		Do("wait 3");
		Vector3 busPaused = Bus.position;
		Do("wait 1");
		Assert.Equal(busPaused, Bus.position);
		Assert.Equal(car, Cars[0].transform.position.z);
		Assert.Equal(timer, GM.getTimeLeft());

		Do("click Resume", "wait 1");
		Assert.Equal(GameManager.State.Running, GM.state);
		Assert.False(OnScreen("PauseBackground"));
		Assert.True(GM.getTimeLeft() < timer - 0.9f);
		Assert.True(Bus.position.z > busPaused.z + 20);

		Do("background", "foreground");
		Assert.Equal(GameManager.State.Paused, GM.state);
		Assert.True(OnScreen("PauseBackground"));
		Do("click Resume");
		Assert.Equal(GameManager.State.Running, GM.state);
	}

	[Fact]
	public void SettingsSaveAndApplyTheSteeringControlAndSensitivity()
	{
		Drive();
		Assert.False(OnScreen("SteerLeft") || OnScreen("Wheel"));
		Do("click Settings");
		Assert.Equal(GameManager.State.Paused, GM.state);
		Do("toggle Buttons on", "slide Sensitivity 2");
		Assert.Equal("Steering Sensitivity: 2.0", TextOf("SensitivityText"));
		Do("click SettingsAccept");
		Assert.Equal(GameManager.State.Running, GM.state);
		Assert.False(OnScreen("SettingsBackground"));
		Assert.Equal(1, PlayerPrefs.GetInt("SteeringControl"));
		Assert.Equal(2f, PlayerPrefs.GetFloat("SteeringSensitivity"));
		Assert.True(OnScreen("SteerLeft") && OnScreen("SteerRight") && !OnScreen("Wheel"));
		// Held for half a second at sensitivity 2, steer grows 0.3 * 2 a second.
		Do("press SteerRight", "wait 0.5");
		// 0.3 * 2 * 0.5 = 0.3, which the range 0.28 to 0.36 brackets.
		Assert.InRange(GM.steer, 0.28f, 0.36f);
		Do("release SteerRight");

		Do("click Settings", "toggle SteeringWheel on", "click ResetSensitivity");
		Assert.Equal("Steering Sensitivity: 1.0", TextOf("SensitivityText"));
		Do("click SettingsAccept");
		Assert.Equal(2, PlayerPrefs.GetInt("SteeringControl"));
		Assert.Equal(1f, PlayerPrefs.GetFloat("SteeringSensitivity"));
		Assert.True(OnScreen("Wheel") && !OnScreen("SteerLeft") && !OnScreen("SteerRight"));
	}

	// ---- 10. Cameras and aids ----

	[Fact]
	public void CameraCyclesTheViewsAndTheLookButtonsTurnItAndEaseBack()
	{
		Drive();
		string[] order = { "RearCamera", "RearTopcamera", "DriverFrontPos", "RearCamera" };
		for (int i = 0; i < order.Length; i++)
		{
			if (i > 0) Do("click Camera");
			Assert.Equal(new[] { order[i] }, EnabledCameras());
			// The stop pointer floats 20 ahead and 1 up in the driver's view, else 5 ahead and 7 up.
			Vector3 d = GM.busStopPointer.position - Bus.position;
			Assert.Equal(order[i] == "DriverFrontPos" ? 20f : 5f, d.z, 1);
			Assert.Equal(order[i] == "DriverFrontPos" ? 1f : 7f, d.y, 1);
		}
		Transform cam = GameObject.Find("RearCamera").transform;
		Do("press LookLeft", "wait 2");
		// Yaw is needed because eulerAngles.y would read a left turn as 315 to 340 rather than -45
		// to -20.
		Assert.InRange(Yaw(cam), -45f, -20f);
		Do("release LookLeft", "wait 5");
		Assert.InRange(Yaw(cam), -2f, 2f);
		Do("press LookRight", "wait 2");
		Assert.InRange(Yaw(cam), 20f, 45f);
		Do("release LookRight", "wait 5");
		Assert.InRange(Yaw(cam), -2f, 2f);
	}

	[Fact]
	public void MinimapTogglesAndTurnSignalsBlinkAndCancelEachOther()
	{
		Drive();
		Assert.False(OnScreen("MiniMap"));
		Do("click Minimap", "wait 1.1");
		Assert.True(OnScreen("MiniMap"));
		Assert.Equal("True", PlayerPrefs.GetString("showMiniMap"));
		Vector3 marker = GameObject.Find("MiniMapPlayerBus").transform.position;
		Assert.Equal(Bus.position.x, marker.x, 1);
		Assert.InRange(marker.z, Bus.position.z - 26f, Bus.position.z);
		Do("click Minimap");
		Assert.False(OnScreen("MiniMap"));
		Assert.Equal("False", PlayerPrefs.GetString("showMiniMap"));

		// Each signal alternates its button's alpha 0.66 / 1 every 0.35 s.
		Do("click LeftSignalButton", "wait 0.1");
		float[] left = new float[4];
		for (int i = 0; i < 4; i++) { left[i] = Alpha("LeftSignalButton"); Do("wait 0.35"); }
		Assert.Equal(new[] { 0.66f, 1f, 0.66f, 1f }, left);
		// While the right signal blinks, the left button stays at 0.66 on every read, so starting
		// one signal stops the other; a second click on the right button stops it too, at 0.66.
		Do("click RightSignalButton", "wait 0.1");
		float[] right = new float[3];
		for (int i = 0; i < 3; i++) { right[i] = Alpha("RightSignalButton"); Assert.Equal(0.66f, Alpha("LeftSignalButton")); Do("wait 0.35"); }
		Assert.Equal(new[] { 1f, 0.66f, 1f }, right);
		Do("click RightSignalButton", "wait 0.4");
		Assert.Equal(0.66f, Alpha("RightSignalButton"));
		Do("wait 0.35");
		Assert.Equal(0.66f, Alpha("RightSignalButton"));
	}

	// ---- 11. Bus stops ----

	/// <summary>
	/// Places the bus in a stop's parking spots (or dz along the road) and, unless it is to roll on
	/// at cruise speed, stops it for the two frames in which the spots are checked.
	/// </summary>
	void Park(string stop, float dz = 0, bool still = true)
	{
		// x 28 is the lane of the stop's parking spots, and dz shifts the bus along the road, so a
		// value such as -9 leaves it outside them.
		Bus.position = new Vector3(28, 1, GameObject.Find(stop).transform.position.z + dz);
		for (int i = 0; i < 2; i++)
		{
			// Velocity is zeroed before each of the two frames because the bus would otherwise
			// keep moving and the spots would answer Slow Down!, as the rolling case in the doors
			// test shows.
			if (still) Bus.rigidbody.velocity = Vector3.zero;
			Do("wait 0.01");
		}
	}

	void WaitFor(Func<bool> done, float seconds)
	{
		// Polls in quarter-second waits, so it can run up to 0.25 s past the moment done turns
		// true, and the final assert fails if the limit came first; 15 seconds means at most 60
		// waits.
		for (float t = 0; t < seconds && !done(); t += 0.25f) Do("wait 0.25");
		Assert.True(done());
	}

	static int Waiting(string stop) { return GameObject.Find(stop).GetComponent<BusStopManager>().passengers.Count(p => p != null); }

	static float YawTo(Transform from, Transform to)
	{
		Vector3 d = to.position - from.position;
		// Atan2(x, z) makes 0 point along +z and a positive angle turn towards +x, which matches
		// Yaw's sign: d = (1, 0, 1) gives 45.
		return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
	}

	[Fact]
	public void TheDoorsOpenNoStopUnlessTheBusStandsInBothSpots()
	{
		Drive();
		Park("BusStop1", -9);
		Do("click Doors");
		Assert.Equal("", TextOf("WarningText"));
		Park("BusStop1", 0, false);
		Assert.Equal("Slow Down!", TextOf("WarningText"));
		Do("click Doors", "click Doors", "wait 3");
		Assert.Equal("Slow Down!", TextOf("WarningText"));
		Assert.False(Bus.rigidbody.isKinematic);
		Assert.Equal(3, Waiting("BusStop1"));
		Assert.Equal(0, GM.xp);

		// Served once and stopped at again, the stop has nobody left, and its loading ends as well:
		// each time, the doors close again once it has ended.
		Do("click Doors");
		for (int serve = 1; serve <= 2; serve++)
		{
			Park("BusStop1");
			Do("click Doors");
			// The bus turns non-kinematic again once loading ends, and each serve adds 100 XP,
			// giving 100 after the first and 200 after the second, though the stop is empty by
			// then.
			WaitFor(() => !Bus.rigidbody.isKinematic, 15);
			Assert.Equal(100 * serve, GM.xp);
			Do("wait 0.1", "click Doors");
			Assert.DoesNotContain("You can't operate doors", TextOf("WarningText"));
		}
	}

	[Fact]
	public void StopsLoadPassengersAndTheLastUnloadsThemAndCompletesTheLevel()
	{
		// Level 2 (stops 4-6): its success unlocks level 3, which the level menu does not unlock itself.
		Drive("Level_2");
		Do("click Minimap", "wait 2");
		// One hit early on gives the 35 damage that the success screen later charges as Damage
		// cost: $35.
		Place(Cars[0], 0, 7);
		Do("wait 0.5");
		Assert.Equal(35f, GM.damage);
		Transform pointer = GM.busStopPointer, marker = GameObject.Find("MiniMapBusStop").transform;
		string[] stops = { "BusStop4", "BusStop5", "BusStop6" };
		int money = 0, xp = 0;
		for (int n = 0; n < 3; n++)
		{
			Transform stop = GameObject.Find(stops[n]).transform;
			Assert.Same(stop, GM.getCurrentBusStop());
			Park(stops[n]);
			Assert.Contains("Open the doors", TextOf("WarningText"));
			Do("click Doors");
			Assert.True(Bus.rigidbody.isKinematic);
			Assert.Equal(n + 1 + "/3", TextOf("BusStopsText"));
			Do("click Doors");
			Assert.Contains("You can't operate doors", TextOf("WarningText"));
			Do("wait 2");
			money = GM.money;
			xp = GM.xp;
			// The pointer turns to the stop beside the bus; the minimap marks it 40 before it.
			Assert.InRange(Yaw(pointer) - YawTo(pointer, stop), -5f, 5f);
			Assert.Equal(new Vector3(36, 820, stop.position.z - 40), marker.position);
			if (n == 2) break;

			WaitFor(() => GM.getCurrentBusStop() != stop, 15);
			Assert.Equal(stops[n + 1], GM.getCurrentBusStop().name);
			Assert.Equal(money + 3, GM.money);
			Assert.Equal(xp + 100, GM.xp);
			Assert.Equal(0, Waiting(stops[n]));
			Assert.NotNull(Bus.FindChild("Com").FindChild("passenger"));
			Do("click Doors", "wait 2");
			Assert.False(Bus.rigidbody.isKinematic);
			Assert.InRange(Yaw(pointer) - YawTo(pointer, GM.getCurrentBusStop()), -8f, 8f);
		}
		WaitFor(() => OnScreen("SuccessBackground"), 8);
		Assert.Equal("LEVEL COMPLETED!", TextOf("SuccessTitle"));
		// The last stop took every seated passenger off the bus.
		Assert.Null(Bus.FindChild("Com").FindChild("passenger"));
		float left = GM.getTimeLeft();
		// The casts truncate: with 100.7 s left, bonus = 33 and bonusXP = 50, so the saved money
		// is money - 35 + 33 and the saved xp is xp + 50 + 50.
		int bonus = (int)(left / 3), bonusXP = (int)(left / 2);
		Assert.Equal("Time bonus: $" + bonus + ", XP " + bonusXP, TextOf("TimeBonus"));
		Assert.Equal("Damage cost: $35", TextOf("DamageCost"));
		Assert.Equal(money - 35 + bonus, PlayerPrefs.GetInt("money"));
		Assert.Equal(xp + 50 + bonusXP, PlayerPrefs.GetInt("xp"));
		Assert.Equal("Balance: $" + PlayerPrefs.GetInt("money") + ", XP " + PlayerPrefs.GetInt("xp"), TextOf("Balance"));
		Assert.Equal(1, PlayerPrefs.GetInt("levelUnlocked3"));
	}

	// ---- 12. Fines ----

	[Fact]
	public void SpeedingThroughTheZoneAndARedLightAreFinedOnceEach()
	{
		// The light turns red 10 s after the level loads; dawdling on the intro brings the bus there on red.
		Drive("Level_1", "8");
		Do("press Gas", "wait 2", "release Gas", "wait 6");
		Assert.True(Bus.position.z > 300);
		string warning = TextOf("WarningText");
		Assert.Contains("Speed Limit Violation!\n -50 XP, -$10", warning);
		Assert.Contains("Red Light Violation!\n -100 XP, -$30", warning);
		Do("wait 3");
		// The fines add up to $10 + $30 = 40 and 50 + 100 = 150 XP, so xp ends at -150.
		Assert.Equal(40, GM.trafficViolationMoney);
		Assert.Equal(150, GM.trafficViolationXP);
		Assert.Equal(-150, GM.xp);
		// Once the warnings are gone, a line added to them is shown for its own time.
		Do("wait 5");
		WarningTextManager.ins.printFeedback("+1 XP", false, 3f);
		Do("wait 2");
		// Read 2 s into its 3 s, the text must hold that line alone, so the expired warnings no
		// longer share it.
		Assert.Equal("+1 XP", TextOf("WarningText"));
	}

	[Fact]
	public void FreeDrivingStartsAtOnceAndTakesNoDamageAndNoFines()
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel("FreeDriving");
		Assert.False(OnScreen("StartupBackground"));
		Do("press Gas", "wait 2", "release Gas");
		// The same contact that costs 35 damage in Level_2 leaves damage at 0 here, and the run
		// keeps going.
		Place(Cars[0], 0, 7);
		Do("wait 6");
		Assert.True(Bus.position.z > 300);
		Assert.Equal(0f, GM.damage);
		Assert.Equal(GameManager.State.Running, GM.state);
		Assert.Equal(0, GM.trafficViolationMoney);
		Assert.Equal(0, GM.xp);
	}
}
