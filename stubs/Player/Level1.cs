// Scene builder for Level1 in place of Unity's scene file: the HUD and windows, the road, traffic,
// bus stops, a speed-limit zone, a traffic light and the buses, laid out along +z from StartPoint_1.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public const int BusStops = 76;
	/// <summary>BusStopN stands at x 36 (the road's right edge), z = FirstStopZ + (N-1) * StopSpacing.</summary>
	public const float StopX = 36, FirstStopZ = 300, StopSpacing = 400;
	/// <summary>The speed-limit zone spans the road at z 70..130; the traffic light's Front stands at z 200.</summary>
	public const float SpeedZoneZ = 100, LightZ = 200;

	static readonly string[] levelStrings = {
		"Level 1: drive the city line and pick up passengers at three stops.",
		"Level 2: the morning rush; three stops further down the road.",
		"Level 3: snow on the road; keep to the timetable.",
		"Level 4: rain all day; mind the traffic and the lights.",
	};

	static void Level1()
	{
		Obj("StartPoint_1");
		Hud();
		Windows();

		var lm = Add<LevelManager>("LevelManager");
		lm.levelCount = 4;
		lm.levelStrings = (string[])levelStrings.Clone();
		lm.levelImages = new Sprite[4];
		lm.levelTime = new float[] { 300, 360, 420, 480 };
		lm.levelBusStops = new LevelBusStops[4];

		var irm = Add<InfiniteRoadManager>("InfiniteRoadManager");
		irm.roadPrefabs = new Transform[9];
		for (int i = 0; i < 9; i++)
		{
			var road = Engine.Prefab("Road" + (i + 1));
			road.AddComponent<RoadManager>();
			Obj("EndPoint", road.transform, 0, 0, 500);
			irm.roadPrefabs[i] = road.transform;
		}
		irm.carPrefabs = new Transform[20];
		for (int i = 0; i < 20; i++)
		{
			var car = Engine.Prefab("Car" + (i + 1));
			car.AddComponent<AIMove>();
			car.AddComponent<AICollision>();
			Box(car, V(2.5f, 1.5f, 5), false);
			car.AddComponent<Rigidbody>().isKinematic = true;
			irm.carPrefabs[i] = car.transform;
		}

		var passenger = Engine.Prefab("Passenger");
		Passenger(passenger);
		var stops = new Transform[BusStops + 1];
		for (int n = 1; n <= BusStops; n++)
		{
			var stop = Obj("BusStop" + n, null, StopX, 0, FirstStopZ + (n - 1) * StopSpacing);
			var bsm = stop.AddComponent<BusStopManager>();
			bsm.passengerPrefab = passenger.transform;
			bsm.passengers = new Transform[3];
			for (int p = 0; p < 3; p++)
				bsm.passengers[p] = Passenger(Obj("Passenger" + (p + 1), stop.transform, 3, 0, 2 * p - 2));
			// Two levels below the stop, 8 wide x 6 long at x 28, 3 before and 3 after the stop.
			var spots = Obj("ParkingSpots", stop.transform);
			for (int s = 1; s <= 2; s++)
			{
				var spot = Obj("ParkingSpot" + s, spots.transform, 28 - StopX, 2.5f, s == 1 ? -3 : 3);
				Box(spot, V(8, 5, 6), true);
				spot.AddComponent<ParkingSpotDedector>();
			}
			stops[n] = stop.transform;
		}
		for (int l = 0; l < 4; l++)
			lm.levelBusStops[l] = new LevelBusStops { busStops = new[] { stops[3 * l + 1], stops[3 * l + 2], stops[3 * l + 3] } };

		// Across the whole road (x -15..35), z 70..130.
		var zone = Obj("SpeedLimit", null, 10, 2.5f, SpeedZoneZ);
		Box(zone, V(50, 6, 60), true);
		zone.AddComponent<SpeedLimitManager>().maxSpeed = 60;

		// LightViolation fines a bus whose bodyFront faces against Front (angle > 90) and lies in
		// the band where dot((bus - Front).normalized, Front.forward) is in (-0.4, -0.1). Front
		// faces -z from beside the road (x 40), so that band lies 1..22 units past it for any
		// lane; the trigger covers the road for z 200..224.
		var light = Obj("TrafficLight", null, 40, 0, LightZ);
		var tl = light.AddComponent<TrafficLightsEU>();
		tl.greenTime = 10;
		tl.redTime = 10;
		var lv = Obj("LightViolation", light.transform, 10 - 40, 2.5f, 12);
		Box(lv, V(50, 6, 24), true);
		lv.AddComponent<LightViolation>();
		var front = Obj("Front", lv.transform);
		front.transform.position = V(40, 2.5f, LightZ);
		front.transform.eulerAngles = V(0, 180, 0);

		var snow = Obj("Snow");
		var rain = Obj("Rain");
		var sbc = Obj("StaticBusCamera");
		var staticCam = sbc.AddComponent<Camera>();
		sbc.AddComponent<StaticBusCamera>();
		var pointer = Obj("BusStopPointer");
		var explosion = Engine.Prefab("Explosion");

		var buses = new Transform[3];
		for (int i = 0; i < 3; i++) buses[i] = Bus("Bus" + (i + 1), 120 + 20 * i);

		// Created last, so that its Start runs after the Starts it relies on.
		var go = Obj("GameManager");
		go.AddComponent<AudioSource>();
		var gm = go.AddComponent<GameManager>();
		gm.buses = buses;
		gm.busStopPointer = pointer.transform;
		gm.turnSignal = new AudioClip();
		gm.crashSound = new AudioClip();
		gm.snow = snow.transform;
		gm.rain = rain.transform;
		gm.explosionPrefab = explosion.transform;
		gm.staticBusCamera = staticCam;
	}

	static Transform Passenger(GameObject go)
	{
		go.AddComponent<Animator>();
		go.AddComponent<PassengerController>().rigidBodyTransform = go.transform;
		return go.transform;
	}

	/// <summary>A bus prefab: cameras, doors, lamps, Com, the PlayerBus colliders and a Rigidbody.</summary>
	static Transform Bus(string name, float maxSpeed)
	{
		var bus = Engine.Prefab(name);
		var t = bus.transform;
		bus.AddComponent<Rigidbody>();
		var bc = bus.AddComponent<BusController>();
		bc.maxSpeed = maxSpeed;
		bc.cameras = new[] {
			Obj("RearCamera", t, 0, 8, -20).AddComponent<Camera>(),
			Obj("RearTopcamera", t, 0, 14, -22).AddComponent<Camera>(),
			Obj("DriverFrontPos", t, -1, 3, 5).AddComponent<Camera>(),
		};
		var doors = Obj("Doors", Obj("body_main", t).transform, 1.5f, 1, 3);
		doors.AddComponent<BusDoors>();
		Obj("DoorFront", doors.transform);
		Obj("DoorRear", doors.transform, 0, 0, -6);
		var blinkers = Obj("Blinkers", t).transform;
		foreach (var lamp in new[] { "BrakeLampL", "BrakeLampR", "SignalLampL", "SignalLampR", "BrakeLampL2",
			"BrakeLampR2", "SignalLampL2", "SignalLampR2", "ReverseLampL", "ReverseLampR" })
			Obj(lamp, blinkers).AddComponent<MeshRenderer>();
		Obj("Com", t, 0, 1, 0);
		// bodyMain: 3 wide x 12 long, centred; bodyFront: a short box at the front.
		var main = Obj("bodyMain", t, 0, 1.5f, 0);
		main.tag = "PlayerBus";
		Box(main, V(3, 3, 12), false);
		var front = Obj("bodyFront", t, 0, 1.5f, 5.5f);
		front.tag = "PlayerBus";
		Box(front, V(3, 3, 1), false);
		return t;
	}

	static void Hud()
	{
		Txt("DistanceText").gameObject.AddComponent<DistanceText>();
		Txt("ScoreText").gameObject.AddComponent<ScoreText>();
		Txt("MoneyText").gameObject.AddComponent<MoneyText>();
		Txt("WarningText").gameObject.AddComponent<WarningTextManager>();
		var sb = Txt("SpeedBonusText");
		sb.gameObject.AddComponent<SpeedBonusText>().background = Img("SpeedBonusBackground", sb.transform);
		var lt = Img("LoadingText");
		Txt("Text", lt.transform);
		lt.gameObject.AddComponent<LoadingText>();
		Txt("BusStopsText").gameObject.AddComponent<BusStopsText>();
		Img("DamageBar");

		// Driving controls: pressed ones (handlers in the player) and buttons.
		foreach (var n in new[] { "SteerLeft", "SteerRight", "LookLeft", "LookRight", "DoorOpen", "DoorClose" }) Img(n);
		Img("Gas").gameObject.AddComponent<AudioSource>();
		Img("Brake").gameObject.AddComponent<AudioSource>();
		var horn = Img("Horn").gameObject;
		horn.AddComponent<AudioSource>();
		horn.AddComponent<Horn>();
		Btn("GearForward", null, () => GameManager.ins.gearForward());
		Btn("GearBackward", null, () => GameManager.ins.gearBackward());
		Btn("Doors", null, () => GameManager.ins.toggleDoors());
		Btn("LeftSignalButton", null, () => GameManager.ins.startLeftSignal());
		Btn("RightSignalButton", null, () => GameManager.ins.startRightSignal());
		Btn("Camera", null, () => GameManager.ins.nextCamera());
		Btn("Minimap", null, () => GameManager.ins.toggleMinimap());
		Btn("Pause", null, () => GameManager.ins.pauseGame(true));
		Btn("Settings", null, () => GameManager.ins.showSettingsWindow(true));

		var swm = Add<SteeringWheelManager>("SteeringWheelManager");
		swm.wheel = Img("Wheel", swm.transform);
		swm.wheel.transform.position = V(1000, 200, 0);

		var mm = Add<MiniMapManager>("MiniMapManager");
		mm.miniMapImage = Add<RawImage>("MiniMap", mm.transform);
		Obj("MiniMapPlayerBus", null, 0, 825, 0);
		Obj("MiniMapBusStop", null, 0, 820, 0);
		Add<AdsController>("AdsController");
	}

	static void Windows()
	{
		var sw = Add<StartupWindow>("StartupWindow");
		sw.windowBackground = Img("StartupBackground", sw.transform);
		var bg = sw.windowBackground.transform;
		sw.titleText = Txt("StartupTitle", bg);
		sw.levelText = Txt("LevelText", bg);
		sw.levelImage = Img("LevelImage", bg);
		sw.acceptButton = Btn("Accept", bg, () => GameManager.ins.startGame());

		var pw = Add<PauseWindow>("PauseWindow");
		pw.windowBackground = Img("PauseBackground", pw.transform);
		bg = pw.windowBackground.transform;
		pw.titleText = Txt("PauseTitle", bg, "PAUSED");
		pw.windowText = Txt("PauseText", bg);
		pw.detailText = Txt("PauseDetail", bg);
		pw.resumeButton = Btn("Resume", bg, () => GameManager.ins.restorePreviousState());
		pw.restartButton = Btn("PauseRestart", bg, () => GameManager.ins.restartLevel());
		pw.backButton = Btn("PauseBack", bg, () => GameManager.ins.loadLevelSelect());

		var st = Add<SettingsWindow>("SettingsWindow");
		st.windowBackground = Img("SettingsBackground", st.transform);
		bg = st.windowBackground.transform;
		st.windowText = Txt("SettingsText", bg, "SETTINGS");
		st.acceptButton = Btn("SettingsAccept", bg, () => SettingsWindow.ins.applySettings());
		var group = Obj("SteeringToggles", bg).transform;   // the player treats sibling toggles as one group
		// Unity would not group these itself: its toggles turn each other off only when they share
		// a ToggleGroup, and none is set here.
		st.tiltToggle = Add<Toggle>("Tilt", group);
		st.buttonToggle = Add<Toggle>("Buttons", group);
		st.steeringWheelToggle = Add<Toggle>("SteeringWheel", group);
		st.steeringSensitivityText = Txt("SensitivityText", bg);
		st.steeringSensitivitySlider = Add<Slider>("Sensitivity", bg);
		Btn("ResetSensitivity", bg, () => SettingsWindow.ins.resetSteeringSensitivity());

		var su = Add<SuccessWindow>("SuccessWindow");
		su.windowBackground = Img("SuccessBackground", su.transform);
		bg = su.windowBackground.transform;
		su.windowText = Txt("SuccessText", bg);
		su.titleText = Txt("SuccessTitle", bg);
		su.detailText = Txt("SuccessDetail", bg);
		su.totalMoneyText = Txt("TotalMoney", bg);
		su.totalXPText = Txt("TotalXP", bg);
		su.timeBonusText = Txt("TimeBonus", bg);
		su.moneyFeeText = Txt("MoneyFee", bg);
		su.xpFeeText = Txt("XPFee", bg);
		su.damageCostText = Txt("DamageCost", bg);
		su.balanceText = Txt("Balance", bg);
		su.nextButton = Btn("Next", bg, () => GameManager.ins.nextLevelSameMap());
		su.restartButton = Btn("Restart", bg, () => GameManager.ins.restartLevel());
		su.backButton = Btn("Back", bg, () => GameManager.ins.loadLevelSelect());
		su.oneHourPlayBonusButton = Btn("OneHourBonus", bg, () => GameManager.ins.getOneHourMoneyBonus());
		su.twentyMinutePlayBonusButton = Btn("TwentyMinuteBonus", bg, () => GameManager.ins.getTwentyMinuteMoneyBonus());
		su.rateButton = Btn("Rate", bg, () => GameManager.ins.rateGame());
		// Outside the window, so it also shows when a load is asked from the pause window.
		su.loadingImage = Img("SuccessLoading", su.transform);

		var bw = Add<BonusWindow>("BonusWindow");
		bw.windowBackground = Img("BonusBackground", bw.transform);
		bw.windowText = Txt("BonusText", bw.windowBackground.transform);
		// The welcome bonus paused the run; taking it resumes.
		Btn("GetBonus", bw.windowBackground.transform, () => { GameManager.ins.getOneTimeBonus(); GameManager.ins.restorePreviousState(); });

		var fw = Add<FeedbackWindow>("FeedbackWindow");
		fw.windowBackground = Img("FeedbackBackground", fw.transform);
		fw.windowText = Txt("FeedbackText", fw.windowBackground.transform);
		Btn("FeedbackClose", fw.windowBackground.transform, () => FeedbackWindow.ins.show(false, ""));
	}
}
