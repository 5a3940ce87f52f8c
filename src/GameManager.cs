/*
 * Runs one bus-driving level. Start reads saved settings and stats from PlayerPrefs, spawns the
 * selected bus and its lamps, and sets up the HUD, roads and ads. Update then advances a small
 * state machine each frame: StartupWindow, then Started, then Running, then Success or Failed,
 * with Paused entered and left through prevState. Input from UI buttons, tilt, keyboard and a
 * steering wheel arrives through public methods that set flags or send messages to the bus object.
 * Trigger callbacks and BusStopManager coroutines drive the flow through each bus stop. Earnings
 * for the level are kept apart from the saved totals and are merged into PlayerPrefs only by
 * saveStats.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


/// <summary>
/// Other scripts reach this single scene component through the static ins field rather than through
/// references.
/// </summary>
public class GameManager : MonoBehaviour
{

    /// <summary>
    /// Prefabs indexed by the saved "selectedVehicle" value in initBus; a saved index outside the
    /// array throws there.
    /// </summary>
    public Transform[] buses;
    /// <summary>
    /// Set in Awake, so if more than one instance exists, the last one to wake is the one other
    /// scripts see.
    /// </summary>
    public static GameManager ins;
    /// <summary>
    /// Update has per-frame handlers only for Started, Running, Success and Failed; in Paused and
    /// StartupWindow only camera, steering, pointer and weather work runs.
    /// </summary>
    public enum State { Paused, StartupWindow, Started, Running, Success, Failed };
    public State state;
    /// <summary>
    /// One step of history. setState ignores a repeated state, so pausing twice does not overwrite
    /// this with Paused.
    /// </summary>
    private State prevState;
    /// <summary>
    /// Repositioned in front of the bus and turned toward the current stop by pointToBusStop while
    /// Running.
    /// </summary>
    public Transform busStopPointer;

    public AudioClip turnSignal;
    public AudioClip crashSound;
    public Transform snow;
    public Transform rain;

    /// <summary>
    /// bAccel and bBrake mirror what was last sent to the bus. accelPressed records that the
    /// accelerate control is held, so stopBrake can resume acceleration.
    /// </summary>
    private bool bAccel;
    private bool bBrake;
    private bool accelPressed = false;
    private GameObject startPoint;
    private Transform bus;
    private Transform busDoors;
    /// <summary>
    /// Found by name in initBus. Any lamp a bus prefab lacks stays null, and toggleRenderer skips
    /// it.
    /// </summary>
    private Transform brakeLampL, brakeLampR, signalLampL, signalLampR, brakeLampL2, brakeLampR2, signalLampL2, signalLampR2, reverseLampL, reverseLampR;
    private int selectedBus;
    /// <summary>
    /// 1 is forward and -1 is reverse. It is 0 only until Start calls gearForward.
    /// </summary>
    private int gear;
    private GameObject gearForwardImage, gearBackwardImage, doorOpenImage, doorCloseImage, doorButtonAlertImage;
    private Button leftSignalButton;
    private Button rightSignalButton;
    private Image damageBar;
    public Transform explosionPrefab;

    /// <summary>
    /// True while a look button is held. stopLook eases the camera back to forward only until
    /// lookStopTime, which is set 5 s after release.
    /// </summary>
    private bool camLookLeft, camLookRight;
    private float lookStopTime = 0f;



    private Image steerLeftImage, steerRightImage;
	
	private Camera cam;
    /// <summary>
    /// Start clears cam to null. Camera look, the stop pointer, tilt and keyboard steering, and the
    /// weather placement in Update all read cam without a null check, so this must be called before
    /// those paths run.
    /// </summary>
    public void setCamera(Camera c)
    {
        cam = c;
    }

    //Level variables
    private int parkingSpots = 0;
    /// <summary>
    /// True while the load or unload coroutines run. It blocks startAccel and toggleDoors.
    /// </summary>
    private bool loadingPassengers = false;
    /// <summary>
    /// money holds this level's earnings and goes negative after fines. savedMoney is the total
    /// read at Start; the bonus methods show savedMoney + money on the HUD.
    /// </summary>
    public int money = 0;
    public int savedMoney = 0;
    public int score;
    public int topScore = 0;
    /// <summary>
    /// Fractional score accumulator. updateTravelDistance turns it into whole points.
    /// </summary>
    public float scoreF = 0;

    public int xp = 0;
    public int savedXP = 0;
    /// <summary>
    /// Halved forward z progress in world units, counted since onGameStarted. It can shrink when
    /// the bus moves backwards.
    /// </summary>
    public float travelDistance = 0f;
    public float topTravelDistance = 0f;
    private float prevPosZ = 0f;
    private float travelDistanceUpdateTime = 0f;
    /// <summary>
    /// Fractional money accumulator, paid out as $1 steps in updateTravelDistance.
    /// </summary>
    private float distanceMoney = 0f;

    /// <summary>
    /// Positive totals of the fines taken. money and xp are already reduced by addMoney and addXP,
    /// so these only record the amounts.
    /// </summary>
    public int trafficViolationMoney = 0;
    public int trafficViolationXP = 0;

    /// <summary>
    /// checkSpeedViolation ignores reports until this time.
    /// </summary>
    private float speedLimitTime = 0f;
    private bool doorOpened;
    private bool canLoadPassenger;
    private bool doorAlerting = false;
    private bool bSignalLeft = false;
    private bool bSignalRight = false;
    /// <summary>
    /// Set by a running blink loop. A blink coroutine that starts while this is true exits at once,
    /// so the stop methods clear it.
    /// </summary>
    private bool bTurnSignal = false;
    private Coroutine signalRightRoutine, signalLeftRoutine;
    /// <summary>
    /// Set when steering passes 0.4 (or tilt passes its threshold) while moving. When steering
    /// returns to center, resetSteer or onGameRunning cancels both signals and clears the lock, so
    /// the indicators turn off after a turn.
    /// </summary>
    public bool bSignalLock = false;
    public Camera staticBusCamera;
    private BusStopManager currentBusStopManager;

    private int currentLevel = 0, currentBusStopIndex = 0;
    private Transform currentBusStop;
    private Transform nextBusStop;
    private float busStopPointerTime = 0f;


    /// <summary>
    /// Counts every passenger loaded this level. Only the first five are seated in the bus.
    /// </summary>
    private int passengersLoaded = 0;
    private int busStopsCompleted = 0;
    /// <summary>
    /// From LevelManager. At the last stop passengers are unloaded instead of loaded.
    /// </summary>
    private bool bLastBusStop = false;
    /// <summary>
    /// One flag per parking trigger. Loading needs both flags set.
    /// </summary>
    private bool bParkingSpot1 = false;
    private bool bParkingSpot2 = false;

    //Common variables
    private float timer = 0f;
    private float timerUpdateTime = 0f;
    private float brakeTime = 0f;
    private float nextHarshBrakeTime = 0f;
    private GameObject gas;
    private GameObject brake;
    /// <summary>
    /// Ranges from 0 to 100. Each counted hit adds 35, so the values go 35, 70, then 105 clamped to
    /// 100, and the third hit fails the level.
    /// </summary>
    public float damage = 0f;
    /// <summary>
    /// Hits are ignored until this time, which is set 5 s after each counted hit.
    /// </summary>
    private float nextDamageTime = 0f;

    /// <summary>
    /// Awake runs before any Start, so other scripts can use ins from their own Start.
    /// </summary>
    void Awake(){
        ins = this;

    }
    public float steer = 0f;
    public bool randomMission;
    public bool freeDriving;
    /// <summary>
    /// Order matters here. initBus must run before setSteeringControl, gearForward and closeDoors,
    /// because all three message the bus or its doors. The state ends at StartupWindow, so no
    /// per-frame game logic runs until startGame.
    /// </summary>
    void Start()
    {
        // Keeps the device screen on while the level is open.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Update compares these to 1. Any other value hides the matching effect.
        snowEnabled = PlayerPrefs.GetInt ("snowEnabled", 0);
        rainEnabled = PlayerPrefs.GetInt ("rainEnabled", 0);
        currentLevel = PlayerPrefs.GetInt("currentLevel", 1);
        timePlayed = PlayerPrefs.GetFloat ("timePlayed", 0f);
        timeSaved = false;
        // Per-level keys are formed by appending the level number; level 3 reads
        // "topTravelDistance3".
        topTravelDistance = PlayerPrefs.GetFloat ("topTravelDistance"+currentLevel.ToString() , 0f);

		travelDistance = 0f;
		DistanceText.ins.updateDistance("0.00");
        // The default top score is 1. saveStats writes a new top only when score > topScore, so on
        // a fresh level a score of 1 is not stored as a top score.
        topScore = PlayerPrefs.GetInt("topScore"+currentLevel.ToString(), 1);
        score = 0;
		ScoreText.ins.updateScore(score);
        currentBusStopIndex = 0;
        selectedBus = PlayerPrefs.GetInt("selectedVehicle", 0);

        camLookLeft = false;
        camLookRight = false;
        cam = null;
        lookStopTime = 0;

        parkingSpots = 0;
        loadingPassengers = false;

        speedLimitTime = 0f;

        doorOpened = false;
        canLoadPassenger = false;
        doorAlerting = false;
        bSignalLeft = false;
        bSignalRight = false;
        bTurnSignal = false;
        bSignalLock = false;

        busStopPointerTime = 0f;

        steer = 0f;
        passengersLoaded = 0;
        busStopsCompleted = 0;
        bLastBusStop = false;
        bParkingSpot1 = false;
        bParkingSpot2 = false;

        bSteerLeft = false;
        bSteerRight = false;
        bSteerLeftWheel = false;
        bSteerRightWheel = false;

        accelPressed = false;

        timerUpdateTime = 0;
        failScreenTime = 0f;

        savedMoney = PlayerPrefs.GetInt("money", 0);
		money = 0;
		MoneyText.ins.updateMoney(money);
        savedXP = PlayerPrefs.GetInt("xp", 0);
        xp = 0;

        trafficViolationMoney = 0;
        trafficViolationXP = 0;

        startPoint = GameObject.Find("StartPoint_1");

        // When the saved flag is set, LevelManager prepares the random mission before the roads
        // are built below.
        randomMission = PlayerPrefs.GetInt("randomMission", 0) == 1;
        freeDriving = PlayerPrefs.GetInt("freeDriving", 0) == 1;
        if (randomMission)
        {
            LevelManager.ins.initRandomMission();
        }

        // 0 means tilt steering through Input.acceleration, 1 shows the left and right steer
        // images, and 2 shows the steering wheel (see showSteeringControl).
        steeringControl = PlayerPrefs.GetInt("SteeringControl", 0);
        steerLeftImage = GameObject.Find("SteerLeft").GetComponent<Image>();
        steerRightImage = GameObject.Find("SteerRight").GetComponent<Image>();
        updateSteeringSensitivity();

        gas = GameObject.Find("Gas");
        brake = GameObject.Find("Brake");

        // Stays 0 until setMaxSpeed is called. The cap in onGameRunning sets the bus velocity to
        // maxSpeed whenever getSpeed is above it.
        maxSpeed = 0f;
        initBus();
        setSteeringControl(steeringControl);

        gear = 0;
        gearForwardImage = GameObject.Find("GearForward");
        gearBackwardImage = GameObject.Find("GearBackward");
        // gear is 0 here, so gearForward passes its early return and sends gear 1 to the bus.
        gearForward();

        doorOpenImage = GameObject.Find("DoorOpen");
        doorCloseImage = GameObject.Find("DoorClose");
        // Sets doorOpened to false and moves the door model to closed.
        closeDoors();

        leftSignalButton = GameObject.Find("LeftSignalButton").GetComponent<Button>();
        rightSignalButton = GameObject.Find("RightSignalButton").GetComponent<Button>();

        damage = 0f;
        damageBar = GameObject.Find("DamageBar").GetComponent<Image>();
        updateDamageBar();
        nextDamageTime = 0f;

        state = State.StartupWindow;
        prevState = state;

        brakeTime = 0f;
        nextHarshBrakeTime = 0f;

        StartupWindow.ins.show(true);

        // Minimum speed while Running. startBrake also uses it as the threshold for real braking.
        cruiseSpeed = 30f;

        InfiniteRoadManager.ins.initRoads(currentLevel);
        InfiniteRoadManager.ins.initCars();

        AdsController.ins.initInterstitial();
        AdsController.ins.initBanner();
        // The banner is loaded but kept hidden until a pause window or a failure shows it.
        AdsController.ins.hideBanner();

    }

    private void OnDestroy(){
    }

    /// <summary>
    /// Turns the camera only in yaw, toward a point relative to the bus. dir 0 looks ahead, -1 left
    /// and 1 right. With dir 1 the point is right*20 + forward*3 for most cameras, a sharp side
    /// look. For DriverFrontPos it is right*300 + forward*100, about 72° off the bus axis.
    /// </summary>
    void lookDirection(int dir, float speed)
    {
        Vector3 lookDir;

        if (dir == 0)
        {
            lookDir = bus.transform.forward * 2f;
            // With a trailer attached, the two rear cameras are also moved back and up each call
            // so the longer vehicle stays in view.
            GameObject trailer = GameObject.FindGameObjectWithTag("BusTrailer");
            if (trailer != null && cam.name.Equals("RearCamera"))
            {
                cam.transform.position = bus.transform.position + lookDir * -17f + bus.transform.up * 12f;
            }
            else if (trailer != null && cam.name.Equals("RearTopcamera"))
            {
                cam.transform.position = bus.transform.position + lookDir * -18f + bus.transform.up * 16f;
            }
            if (cam.name.Equals("DriverFrontPos"))
            {
                lookDir = bus.transform.right * -1f + bus.transform.forward * 100f;
            }
        }
        else
        {
            lookDir = bus.transform.right * (20f * dir) + bus.transform.forward * 3f;
            if (cam.name.Equals("DriverFrontPos"))
            {
                lookDir = bus.transform.right * (300f * dir) + bus.transform.forward * 100f;
            }
        }

        Quaternion rotation = Quaternion.LookRotation(bus.transform.position + lookDir - cam.transform.position);
        // Keeps the camera's current pitch and takes only the new heading.
        rotation.eulerAngles = new Vector3(cam.transform.rotation.eulerAngles.x, rotation.eulerAngles.y, rotation.eulerAngles.z);
        // The Slerp factor is deltaTime*speed. With speed 1 at 60 fps the camera covers about 1.7%
        // of the remaining angle each frame, so it eases rather than snaps.
        cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, rotation, Time.deltaTime * speed);
    }

    /// <summary>
    /// Called with true while the button is held and false on release. Release opens the 5 s window
    /// in which stopLook returns the view forward.
    /// </summary>
    public void lookLeft(bool look)
    {
        camLookLeft = look;
        if (!look)
        {
            lookStopTime = Time.time + 5f;
        }
    }

    /// <summary>
    /// Eases toward forward only inside the post-release window. After that the camera keeps
    /// whatever heading it has.
    /// </summary>
    public void stopLook()
    {
        if (lookStopTime < Time.time)
        {
            return;
        }

        lookDirection(0, 1f);
    }

    public void lookRight(bool look)
    {
        camLookRight = look;
        if (!look)
        {
            lookStopTime = Time.time + 5f;
        }
    }

    /// <summary>
    /// Runs every frame from Update. Clearing lookStopTime while looking makes the 5 s return
    /// window start only on release.
    /// </summary>
    void startLookLeft()
    {
        if (camLookLeft == false)
        {
            stopLook();
            return;
        }
        lookStopTime = 0;
        lookDirection(-1, 1f);
    }

    void startLookRight()
    {
        if (camLookRight == false)
        {
            stopLook();
            return;
        }
        lookStopTime = 0;
        lookDirection(1, 1f);
    }

    public Transform getBus()
    {
        return bus;
    }

    public float getTravelDistance()
    {
        return travelDistance;
    }

    public float getTimePlayed()
    {
        return timePlayed;
    }


    public float getTimeLeft()
    {
        return timer;
    }

    public string getTimeLeftString()
    {
        // For example, timer 125.7 gives 2 minutes and 5 seconds, shown as "02:05". In free
        // driving it always shows "00:00".
        int minutes = Mathf.FloorToInt(timer / 60f);
        int seconds = Mathf.FloorToInt(timer - minutes*60);

        if(freeDriving){
            minutes = 0;
            seconds = 0;
        }

        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public string getDistanceStringKM()
    {
        // For example, 1234.5 units becomes "1.23".
        float km = travelDistance / 1000f;
        return km.ToString("#0.00");
    }

    public int getCurrentLevel()
    {
        return currentLevel;
    }
	
	public void setState(State st){
		if (st == state) {
			return;
		}
		prevState = state;
		state = st;
	}
	
	/// <summary>
	/// Swaps state and prevState, so after a pause and resume prevState is Paused. stopBrake also
	/// restarts acceleration if the accelerate control is still held.
	/// </summary>
	public void restorePreviousState(){
		PauseWindow.ins.show(false);
		stopBrake();
		
		State current = state;
		state = prevState;
		prevState = current;

        AdsController.ins.hideBanner();
    }

	/// <summary>
	/// Braking goes through startBrake, which only makes the bus actually brake when its z velocity
	/// is above cruiseSpeed.
	/// </summary>
	public void pauseGame(bool showPauseWindow){
		setState(State.Paused);

        if (showPauseWindow) {
            PauseWindow.ins.show(true);
            AdsController.ins.showBanner();
        }

        startBrake();
	}
	
	/// <summary>
	/// Opening settings pauses the game without the pause window or banner.
	/// </summary>
	public void showSettingsWindow(bool bshow){
		SettingsWindow.ins.showSettings(bshow);
		if(bshow == true){
			pauseGame(false);
		}
	}

    /// <summary>
    /// The bus must already exist, because both values are pushed to it by SendMessage.
    /// </summary>
    public void setSteeringControl(int sc){
        steeringControl = sc;
        bus.SendMessage ("setSteeringControl", steeringControl);
        bus.SendMessage("updateSteeringSensitivity");
        SteeringWheelManager.ins.updateSteeringSensitivity();
        showSteeringControl();
    }

    /// <summary>
    /// Hides every steering control first, then shows only the one for the current mode. Mode 0
    /// (tilt) shows none.
    /// </summary>
    void showSteeringControl(){
        steerLeftImage.gameObject.SetActive(false);
        steerRightImage.gameObject.SetActive(false);
        SteeringWheelManager.ins.hide();
        if(steeringControl == 1){
            steerLeftImage.gameObject.SetActive(true);
            steerRightImage.gameObject.SetActive(true);
        }else if(steeringControl == 2){
            SteeringWheelManager.ins.show();
        }
    }

    public int steeringControl;
    public bool bSteerLeft, bSteerRight;
    public bool bSteerLeftWheel, bSteerRightWheel;
    Collider col;
    private float timePlayed;
    private bool timeSaved;
    private float steeringSensitivity;
    private float cruiseSpeed;
    private float moveHorizontal;
    private int snowEnabled;
    private int rainEnabled;

    public void updateSteeringSensitivity(){
        // Defaults to 1. It scales the per-second steer rate in steerLeft and steerRight.
        steeringSensitivity = PlayerPrefs.GetFloat("SteeringSensitivity", 1f);
    }

    /// <summary>
    /// In wheel mode steer is zeroed at once. Otherwise steer decays each frame by the factor 0.9 -
    /// deltaTime*0.7, which is about 0.888 at 60 fps. For example, steer 0.4 drops under 0.005
    /// after about 37 frames. The loop also stops as soon as any steering flag is set again.
    /// </summary>
    IEnumerator resetSteer(){
		if(steeringControl == 2){
			steer = 0f;
		}
        while (bSteerLeft == false && bSteerRight == false && bSteerLeftWheel == false && bSteerRightWheel == false && ((steer > 0.005f) || (steer < -0.005f)))
        {
            steer *= 0.9f - Time.deltaTime * 0.7f;
            bus.SendMessage ("setButtonSteer", steer);
            bus.eulerAngles = new Vector3 (0, 360f + steer * 5f, 0);
            // A zero-second wait resumes the loop on a later frame.
            yield return new WaitForSeconds (0f);
        }

        // Yaw is reset. The final steer is sent even if the loop stopped early because steering
        // resumed, in which case it is not near zero.
        bus.eulerAngles = new Vector3 (0, 0, 0);
        bus.SendMessage ("setButtonSteer", steer);

        // Cancels the indicators after a turn that set the lock.
        if(bSignalLock)
        {
            stopLeftSignal();
            stopRightSignal();
            bSignalLock = false;
        }

    }

    /// <summary>
    /// Keeps only forward velocity and drops sideways motion. Steer then returns to center through
    /// the resetSteer coroutine.
    /// </summary>
    public void stopSteer(){
		if(steeringControl == 2){
			steer = 0f;
		}
        bSteerLeft = false;
        bSteerRight = false;
        bSteerLeftWheel = false;
        bSteerRightWheel = false;

        StartCoroutine (resetSteer ());

        bus.rigidbody.velocity = new Vector3(0, 0, bus.rigidbody.velocity.z);
        moveHorizontal = 0.0f;
    }

    /// <summary>
    /// Called every frame from Update while bSteerLeft is set. A rightward steer is first scaled by
    /// 0.8 so the direction reverses sooner. At sensitivity 1 and 60 fps steer falls 0.005 per
    /// frame and reaches -0.4 after about 80 frames, which sets the signal lock if the bus is
    /// moving.
    /// </summary>
    public void steerLeft(){
        StopCoroutine (resetSteer ());

        if (steer > 0)
        {
            steer *= 0.8f;
        }

        steer -= 0.3f * steeringSensitivity * Time.deltaTime;

        if (steer < -0.4f && getSpeed() > 1) {
            bSignalLock = true;
        }

        bSteerLeft = true;
        bus.SendMessage ("setButtonSteer", steer);

        // The sideways factor is -2*deltaTime, limited to -0.05. At 60 fps it is about -0.033, so
        // at speed 60 the lateral velocity is about -4.
        moveHorizontal = -2f * Time.deltaTime;
        if (moveHorizontal < -0.05f)
        {
            moveHorizontal = -0.05f;
        }

        // Inside the road band x in (-11, 31) the bus moves sideways. Its yaw is steer*20 degrees,
        // limited to -1.5°.
        if (bus.position.x > -11f && bus.position.x < 31) {
            bus.rigidbody.velocity = new Vector3 (moveHorizontal * (getSpeed()*2f), 0, bus.rigidbody.velocity.z);

	        if(steer > 0.01f || steer < -0.01f){
                float st = steer*20f;
                if(st < -1.5f){
                    st = -1.5f;
                }
	        	bus.eulerAngles = new Vector3(0f, 360 + st * 1f, 0);
	        }
        } else if (moveHorizontal > 0.01f && bus.position.x >= 31) {
            bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
            bus.eulerAngles = new Vector3(0, 0, 0);
            steer = 0;
        } else if (moveHorizontal < -0.01f && bus.position.x <= -11f) {
            bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
            bus.eulerAngles = new Vector3(0, 0, 0);
            steer = 0;
        }
        else {
			bus.rigidbody.velocity = new Vector3 (moveHorizontal * (getSpeed()*2f), 0, bus.rigidbody.velocity.z);
			bus.eulerAngles = new Vector3(0f, 360 + steer * 10f, 0);
		}

    }

    /// <summary>
    /// Mirrors steerLeft, with positive steer, a cap of 0.05 on the sideways factor and a yaw limit
    /// of 1.5°.
    /// </summary>
    public void steerRight(){
        StopCoroutine (resetSteer ());

        if (steer < 0)
        {
            steer *= 0.8f;
        }

        steer += 0.3f * steeringSensitivity * Time.deltaTime;

        if (steer > 0.4f && getSpeed() > 1) {
            bSignalLock = true;
        }

        bSteerRight = true;
        bus.SendMessage ("setButtonSteer", steer);

        moveHorizontal = 2f * Time.deltaTime;
        if (moveHorizontal > 0.05f)
        {
            moveHorizontal = 0.05f;
        }

        if (bus.position.x > -11f && bus.position.x < 31) {
            bus.rigidbody.velocity = new Vector3 (moveHorizontal * (getSpeed()*2f), 0, bus.rigidbody.velocity.z);

            if(steer > 0.01f || steer < -0.01f){
                float st = steer*20f;
                if(st > 1.5f){
                    st = 1.5f;
                }
                bus.eulerAngles = new Vector3(0f, 360 + st*1f, 0);
            }
        } else if (moveHorizontal > 0.01f && bus.position.x >= 31) {
            bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
            bus.eulerAngles = new Vector3(0, 0, 0);
            steer = 0;
        }
        else if (moveHorizontal < -0.01f && bus.position.x <= -11f) {
            bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
            bus.eulerAngles = new Vector3(0, 0, 0);
            steer = 0;
        }
        else {
			bus.rigidbody.velocity = new Vector3 (moveHorizontal * (getSpeed()*2f), 0, bus.rigidbody.velocity.z);
			bus.eulerAngles = new Vector3(0, 360 + steer * 10f, 0);
		}
    }

    /// <summary>
    /// Unlike stopSteer, this does not start resetSteer. Yaw snaps straight and steer keeps its
    /// last value.
    /// </summary>
    public void stopSteerWheel(){
        bSteerLeft = false;
        bSteerRight = false;
        bSteerLeftWheel = false;
        bSteerRightWheel = false;
        bus.rigidbody.velocity = new Vector3(0, 0, bus.rigidbody.velocity.z);
        moveHorizontal = 0.0f;

        bus.eulerAngles = new Vector3 (0, 0, 0);
    }

    /// <summary>
    /// Update calls this again each frame with the current steer while bSteerLeftWheel is set. Only
    /// the lower bound of -1 is enforced here.
    /// </summary>
    public void steerLeftWheel(float amount){
        StopCoroutine (resetSteer ());
        steer = amount;
        if (steer < -1f)
        {
            steer = -1f;
        }
        if (steer < -0.4f && getSpeed() > 1) {
            bSignalLock = true;
        }
        bSteerLeftWheel = true;
        bus.SendMessage ("setButtonSteer", steer);
    }

    /// <summary>
    /// Mirrors steerLeftWheel, with an upper bound of 1.
    /// </summary>
    public void steerRightWheel(float amount){
        StopCoroutine (resetSteer ());
        steer = amount;
        if (steer > 1f)
        {
            steer = 1f;
        }
        if (steer > 0.4f && getSpeed() > 1) {
            bSignalLock = true;
        }
        bSteerRightWheel = true;
        bus.SendMessage ("setButtonSteer", steer);
    }

    /// <summary>
    /// Amounts may be negative, as the fines use. The HUD shows level money only.
    /// </summary>
    public void addMoney(int amount){
        money += amount;
		MoneyText.ins.updateMoney(money);
    }

    public void addScore(int amount){
        score += amount;
		ScoreText.ins.updateScore(score);
    }

    /// <summary>
    /// XP is not shown on the HUD. It is stored by saveStats as savedXP + xp.
    /// </summary>
    private void addXP(int amount) {
        xp += amount;
    }

    /// <summary>
    /// The last collider reported. giveDamage ignores a hit when this collider belongs to the bus
    /// itself or its trailer.
    /// </summary>
    public void setCollider(Collider c){
        col = c;
    }
    
    public void resetCollider(){
        col = null;
    }
    
    /// <summary>
    /// The crash sound plays for every call past the cooldown. That includes free driving and
    /// own-collider hits, which return before the cooldown is renewed, so only counted hits start
    /// the 5 s gap.
    /// </summary>
    public void giveDamage(float amount){
        if(nextDamageTime > Time.time){
            return;
        }
        audio.PlayOneShot(crashSound);
		if(freeDriving){
			return;
		}
        if(col != null){
            if(col.gameObject.CompareTag("PlayerBus") || col.gameObject.CompareTag("BusTrailer")){
                return;
            }
        }

        damage += 35;
        addXP(-30);
        if(damage > 100f){
            damage = 100f;
        }

        updateDamageBar();
        
        if(damage >= 100){
            setState(State.Failed);
            // Spawns five explosions 5 units ahead of the bus, each shifted up 8 and up to 5
            // sideways at random, and removes each after 1 s.
            for(int i = 0 ; i < 5 ; i++){
                Transform expl = Instantiate(explosionPrefab, bus.transform.position + bus.transform.forward * 5f, Quaternion.identity) as Transform;

                expl.position += new Vector3(Random.Range(-5f, 5f), 8f, 0f);
                Destroy(expl.gameObject, 1f);
            }
        }

        nextDamageTime = Time.time + 5f;
    }
    
    private void updateDamageBar(){
        // The bar width is damage*2, from 0 to 200, at a fixed height of 23.
        damageBar.rectTransform.sizeDelta = new Vector2 (damage * 2f, 23f);
    }

    public void toggleMinimap(){
        MiniMapManager.ins.toggleMiniMap();
    }

    public void OnSteeringWheelStartSteer(){
        SteeringWheelManager.ins.onStartSteer();
    }

    public void OnSteeringWheelSteer(){
        SteeringWheelManager.ins.onSteer();
    }

    public void OnSteeringWheelEnd(){
        SteeringWheelManager.ins.onEndSteer();
    }

    public void enableDoubleMoney(){
        PlayerPrefs.SetInt("DoubleMoney", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Works only on the success screen. It reads the play time that onGameSuccess stored. The
    /// bonus is written to the saved money and also added to level money. If saveStats runs later,
    /// it writes savedMoney + money, which carries the 50 through money.
    /// </summary>
    public void getOneHourMoneyBonus(){
        if (state != State.Success) {
            return;
        }
        float timePlayed = PlayerPrefs.GetFloat("timePlayed", 0f);
        if (timePlayed >= 3600f) {
			int savedMoney = PlayerPrefs.GetInt("money", 0);
			savedMoney += 50;
            PlayerPrefs.SetInt("money", savedMoney);
            PlayerPrefs.Save();

            // Restarting the stored play time means the next bonus needs another full hour.
            PlayerPrefs.SetFloat("timePlayed", 0f);
            PlayerPrefs.Save();
            this.timePlayed = 0f;
            money += 50;
			MoneyText.ins.updateMoney(this.savedMoney + money);
            SuccessWindow.ins.hideOneHourBonusButton();
            AdsController.ins.showInterstitialImmediate();

            FeedbackWindow.ins.show(true, "Congratulations! One Hour Play Bonus $50 has been added to your inventory. After every one hour of gameplay you will get a new bonus!");
        }
    }

    /// <summary>
    /// Same flow as the one-hour bonus, with a 1200 s threshold.
    /// </summary>
    public void getTwentyMinuteMoneyBonus()
    {
        if (state != State.Success)
        {
            return;
        }
        float timePlayed = PlayerPrefs.GetFloat("timePlayed", 0f);
        if (timePlayed >= 1200f)
        {
            int savedMoney = PlayerPrefs.GetInt("money", 0);
            savedMoney += 50;
            PlayerPrefs.SetInt("money", savedMoney);
            PlayerPrefs.Save();

            PlayerPrefs.SetFloat("timePlayed", 0f);
            PlayerPrefs.Save();
            this.timePlayed = 0f;
            money += 50;
            MoneyText.ins.updateMoney(this.savedMoney + money);
            SuccessWindow.ins.hideTwentyMinuteBonusButton();
            AdsController.ins.showInterstitialImmediate();

            FeedbackWindow.ins.show(true, "Congratulations! Twenty Minute Play Bonus $50 has been added to your inventory. After every 20 minutes of gameplay you will get a new bonus!");
        }
    }

    /// <summary>
    /// Updates both the stored values and the in-memory saved totals, so a later saveStats, which
    /// writes savedMoney + money, keeps the bonus. The flag stops showOneTimeBonus from offering it
    /// again.
    /// </summary>
    public void getOneTimeBonus(){
        int savedMoney = PlayerPrefs.GetInt("money", 0);
        int savedXP = PlayerPrefs.GetInt("xp", 0);
        savedMoney += 100;
        savedXP += 200;
        this.savedMoney += 100;
        this.savedXP += 200;
        MoneyText.ins.updateMoney(this.savedMoney + money);
        PlayerPrefs.SetInt("money", savedMoney);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("xp", savedXP);
        PlayerPrefs.Save();
        PlayerPrefs.SetInt("oneTimeBonus", 1);
        PlayerPrefs.Save();

        BonusWindow.ins.show(false);
        AdsController.ins.showInterstitialImmediate();

        FeedbackWindow.ins.show(true, "Congratulations! $100 and 200 XP have been added to your inventory as a one-time welcome bonus.");
    }
	
	/// <summary>
	/// Each stored total is the value read at Start plus this level's result. For example,
	/// savedMoney 200 and money -30 store 170. It also adds to the lifetime counters.
	/// </summary>
	public void saveStats(){
		PlayerPrefs.SetInt ("money", savedMoney + money);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt ("score"+currentLevel.ToString (), score);
		PlayerPrefs.Save ();

		PlayerPrefs.SetInt ("xp", savedXP + xp);
		PlayerPrefs.Save ();

		if (score > topScore) {
			PlayerPrefs.SetInt ("topScore"+currentLevel.ToString (), score);
			PlayerPrefs.Save ();
		}
		
		if (travelDistance > topTravelDistance) {
			PlayerPrefs.SetFloat ("topTravelDistance"+currentLevel.ToString (), travelDistance);
			PlayerPrefs.Save ();
		}

		// Marks the next level as unlocked on every call.
		PlayerPrefs.SetInt ("levelUnlocked"+(currentLevel+1).ToString(), 1);
		PlayerPrefs.Save ();

		float totalDistanceTraveled = PlayerPrefs.GetFloat("totalDistanceTraveled", 0f);
		totalDistanceTraveled += travelDistance;
		PlayerPrefs.SetFloat("totalDistanceTraveled", totalDistanceTraveled);
		PlayerPrefs.Save();

		int totalMoneyEarned = PlayerPrefs.GetInt("totalMoneyEarned", 0);
		totalMoneyEarned += money;
		PlayerPrefs.SetInt("totalMoneyEarned", totalMoneyEarned);
		PlayerPrefs.Save();

		int totalScoreEarned = PlayerPrefs.GetInt("totalScoreEarned", 0);
		totalScoreEarned += score;
		PlayerPrefs.SetInt("totalScoreEarned", totalScoreEarned);
		PlayerPrefs.Save();

		int totalPassengersLoaded = PlayerPrefs.GetInt("totalPassengersLoaded", 0);
		totalPassengersLoaded += passengersLoaded;
		PlayerPrefs.SetInt("totalPassengersLoaded", totalPassengersLoaded);
		PlayerPrefs.Save();

		int totalBusStopsCompleted = PlayerPrefs.GetInt("totalBusStopsCompleted", 0);
		totalBusStopsCompleted += busStopsCompleted;
		PlayerPrefs.SetInt("totalBusStopsCompleted", totalBusStopsCompleted);
		PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes back the totals read at Start, plus any one-time bonus, and drops this level's
    /// earnings.
    /// </summary>
    public void saveOldStats(){
        PlayerPrefs.SetInt("money", savedMoney);
        PlayerPrefs.Save();

        PlayerPrefs.SetInt("xp", savedXP);
        PlayerPrefs.Save();
	}

    public void loadLevelSelect(){
        SuccessWindow.ins.showLoading();
        Application.LoadLevel ("LevelSelect");
	}
	
	public void restartLevel(){
        SuccessWindow.ins.showLoading();
        Application.LoadLevel (Application.loadedLevel);
    }

    /// <summary>
    /// At the last level it returns without loading and leaves currentLevel at levelCount.
    /// Otherwise it saves the level (0 for a random mission) and reloads the same scene, so Start
    /// picks up the new level.
    /// </summary>
    public void nextLevelSameMap()
    {
        currentLevel++;
        if (currentLevel > LevelManager.ins.levelCount)
        {
            currentLevel = LevelManager.ins.levelCount;
            return;
        }

        if(randomMission){
            currentLevel = 0;
        }

        PlayerPrefs.SetInt("currentLevel", currentLevel);
        PlayerPrefs.Save();

        SuccessWindow.ins.showLoading();
        Application.LoadLevel (Application.loadedLevel);
    }

    /// <summary>
    /// Levels map to scene build indices offset by 2; level 3 loads build index 5.
    /// </summary>
    public void nextLevel(){
        currentLevel++;
        if (currentLevel > LevelManager.ins.levelCount)
        {
            currentLevel = LevelManager.ins.levelCount;
            return;
        }

        if(randomMission){
            currentLevel = 0;
        }

        PlayerPrefs.SetInt("currentLevel", currentLevel);
        PlayerPrefs.Save();

        SuccessWindow.ins.showLoading();
        Application.LoadLevel(currentLevel+2);
    }

    /// <summary>
    /// Only the upper bound is checked. It uses the same offset of 2 between level number and build
    /// index.
    /// </summary>
    public void loadLevel(int ilevel){
        if(ilevel > LevelManager.ins.levelCount){
            return;
        }

        currentLevel = ilevel;
        
        PlayerPrefs.SetInt("currentLevel", currentLevel);
        PlayerPrefs.Save();
        
        Application.LoadLevel(currentLevel+2);

    }

    /// <summary>
    /// Uses the same offset of 2, reading the level number from Application.loadedLevel.
    /// </summary>
    public void loadLevel(string slevel){
        Application.LoadLevel(slevel);

        currentLevel = Application.loadedLevel - 2;

        PlayerPrefs.SetInt("currentLevel", currentLevel);
        PlayerPrefs.Save();

    }

    /// <summary>
    /// Offered until getOneTimeBonus sets the flag. It pauses without the pause window.
    /// </summary>
    void showOneTimeBonus(){
        int oneTimeBonus = PlayerPrefs.GetInt("oneTimeBonus", 0);
        if(oneTimeBonus != 0){
            return;
        }

        BonusWindow.ins.show(true, "The company sent you a gift. Tap below to get your one-time welcome bonus!");
        pauseGame(false);
    }


    /// <summary>
    /// Keeps sideways velocity, zeroes vertical velocity and sets z to vel*0.83. With the bus
    /// facing +z and no sideways motion, setBusVelocity(30) gives z 24.9 and getSpeed 29.88.
    /// </summary>
    private void setBusVelocity(float vel){
        bus.rigidbody.velocity = new Vector3 (bus.rigidbody.velocity.x, 0, vel * 0.83f);
    }

    /// <summary>
    /// Runs at most every 0.1 s. Each tick adds half the z progress to distance. Money accrues at
    /// 0.01 and score at 0.015 per unit, with extra at speed 100 or more. For example, 20 units per
    /// tick adds 0.2 money, so $1 is paid on the fifth tick. Resetting the accumulator to 0 drops
    /// any overshoot above 1.
    /// </summary>
    void updateTravelDistance(){
        if(travelDistanceUpdateTime > Time.time){
            return;
        }
        
        float dist = bus.transform.position.z - prevPosZ;

        dist *= 0.5f;

        travelDistance += dist;
        distanceMoney += dist * 0.01f;

        scoreF += dist * 0.015f;
         
        if(getSpeed() >= 100){
            SpeedBonusText.ins.show(true);
            distanceMoney += dist * 0.03f;
            scoreF += dist * 0.02f;
        }else{
            SpeedBonusText.ins.show(false);
        }

        if(distanceMoney >= 1f){
            addMoney(1);
            distanceMoney = 0f;
        }

        if(scoreF >= 1f){
            addScore(1);
            scoreF = 0f;
        }
        
        prevPosZ = bus.transform.position.z;
        
        DistanceText.ins.updateDistance(getDistanceStringKM());
        ScoreText.ins.updateScore(score);

        travelDistanceUpdateTime = Time.time + 0.1f;
    }


    /// <summary>
    /// Update runs onGameStarted on the next frame.
    /// </summary>
    public void startGame(){
        StartupWindow.ins.show(false);
        setState(State.Started);
    }

    /// <summary>
    /// Runs for a single frame, because it switches to Running at once. It resets the level
    /// counters and sets the timer to the level time plus 1 s. If getNextBusStop finds no stop, the
    /// state becomes Success.
    /// </summary>
    void onGameStarted()
    {
        setState(State.Running);

        failScreenTime = 0f;
        timer = LevelManager.ins.getLevelTime(currentLevel);
        timer += 1f;
        distanceMoney = 0f;
		travelDistance = 0f;
        travelDistanceUpdateTime = 0f;
        score = 0;
        scoreF = 0f;
        moveHorizontal = 0.0f;

        money = 0;
        MoneyText.ins.updateMoney(money);

        DistanceText.ins.updateDistance("0.00");

        prevPosZ = bus.transform.position.z;

        setBusVelocity(cruiseSpeed);

        AdsController.ins.hideBanner();

        getNextBusStop();
        showOneTimeBonus();
    }

    /// <summary>
    /// Per-frame driving logic: steering, time, engine sound, the speed floor and cap, and the tilt
    /// signal lock.
    /// </summary>
    void onGameRunning()
    {
        moveBusHorizontal();
        timePlayed += Time.deltaTime;
        timer = Mathf.Max(0f, timer - Time.deltaTime);

        // The engine sound plays only above speed 5.
        if (getSpeed() > 5)
        {
            if (!gas.audio.isPlaying)
            {
                gas.audio.Play();
            }
        }
        else
        {
            if (gas.audio.isPlaying)
            {
                gas.audio.Stop();
            }
        }

        //minimum speed
        if (getSpeed() < cruiseSpeed)
        {
            // The bus brake is released first, then the speed floor is forced.
            if (bBrake)
            {
                bus.SendMessage("stopBrake");
            }
            setBusVelocity(cruiseSpeed);
        }

        //maximum speed
        if (getSpeed() > maxSpeed) {
			// Applied after the floor, so when maxSpeed is below cruiseSpeed the cap decides the
			// final velocity.
			setBusVelocity(maxSpeed);
		}

        // In tilt mode, |x| above about 0.167 (0.3/1.8) locks the signals, and returning inside
        // ±0.05 cancels them. Values in between change nothing.
        if (steeringControl == 0)
        {
            if (Input.acceleration.x * 1.8f > 0.3f || Input.acceleration.x * 1.8f < -0.3f)
            {
                bSignalLock = true;
            }
            else
            {
                if (Input.acceleration.x < 0.05f)
                {
                    if (Input.acceleration.x > -0.05f)
                    {
                        if (bSignalLock)
                        {
                            stopLeftSignal();
                            stopRightSignal();
                            bSignalLock = false;
                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// A and D give ±0.3, times speed times 0.35 (0.8 in the driver camera). At speed 50 this is
    /// 5.25 sideways, with a yaw of 0.3*50*0.25 = 3.75°. In the driver camera, yaw is left
    /// untouched.
    /// </summary>
    void moveBusHorizontalKeyboard() {
		if (state != State.Running) {
			return;
		}
		if (Input.GetKey(KeyCode.UpArrow)) {
			startAccel();
		}
		if (Input.GetKey(KeyCode.DownArrow)) {
			startBrake();
		}
		if (steeringControl == 0) {
			
			float speed = 0.35f;
			if(cam.name.Equals("DriverFrontPos")){
				speed = 0.8f;
			}
			
			// Uses the band (-10.5, 30.5), slightly narrower than the button steering's (-11, 31).
			if (bus.position.x > -10.5f && bus.position.x < 30.5f) {
				
				float iMoveHorizontal = 0;
				
				if (Input.GetKey(KeyCode.A)) {									
					iMoveHorizontal = -0.3f;
				} else if (Input.GetKey(KeyCode.D)) {
					iMoveHorizontal = 0.3f;
				}
				
				iMoveHorizontal = Mathf.Clamp(iMoveHorizontal, -0.3f, 0.3f);
				float x = iMoveHorizontal * (getSpeed()*speed);
				Vector3 movement = new Vector3 (x, 0.0f, bus.rigidbody.velocity.z);
				bus.rigidbody.velocity = movement;
				if(!cam.name.Equals("DriverFrontPos")){
					bus.eulerAngles = new Vector3(0f, 360 + iMoveHorizontal * (getSpeed()*0.25f), 0);
				}
			} else if (Input.GetKey(KeyCode.D) && bus.position.x >= 30.5f) {
				bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
				if(!cam.name.Equals("DriverFrontPos")){
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
			} else if (Input.GetKey(KeyCode.A) && bus.position.x <= -10.5f) {
				bus.rigidbody.velocity = new Vector3 (0f, 0, bus.rigidbody.velocity.z);
				if(!cam.name.Equals("DriverFrontPos")){
					bus.eulerAngles = new Vector3(0, 0, 0);
				}
			}
			else {
				
				float iMoveHorizontal = 0;
				
				if (Input.GetKey(KeyCode.A)) {									
					iMoveHorizontal = -0.3f;
				} else if (Input.GetKey(KeyCode.D)) {
					iMoveHorizontal = 0.3f;
				}
				
				iMoveHorizontal = Mathf.Clamp(iMoveHorizontal, -0.3f, 0.3f);
				float x = iMoveHorizontal * (getSpeed()*speed);
				Vector3 movement = new Vector3 (x, 0.0f, bus.rigidbody.velocity.z);
				bus.rigidbody.velocity = movement;
				if(!cam.name.Equals("DriverFrontPos")){
					bus.eulerAngles = new Vector3(0f, 360 + iMoveHorizontal * (getSpeed()*0.25f), 0);
				}
			}
		}
		
		updateTravelDistance();
	}

    /// <summary>
    /// Tilt moves the bus only in mode 0, with a dead zone of ±0.01 and a limit of ±0.3.
    /// travelDistance is updated in every mode while Running.
    /// </summary>
    void moveBusHorizontal(){
        if(state != State.Running){
            return;
        }

        if (steeringControl == 0)
        {

            if (Input.acceleration.x > 0.01f || Input.acceleration.x < -0.01f)
            {
                float speed = 0.35f;
                if (cam.name.Equals("DriverFrontPos"))
                {
                    speed = 0.55f;
                }

                if (bus.position.x > -10.5f && bus.position.x < 30.5f)
                {

                    float iMoveHorizontal = Input.acceleration.x;
                    iMoveHorizontal = Mathf.Clamp(iMoveHorizontal, -0.3f, 0.3f);
                    // For example, tilt 0.5 is limited to 0.3. At speed 40 outside the driver
                    // camera this gives 0.3*40*0.35 = 4.2 sideways.
                    float x = iMoveHorizontal * (getSpeed() * speed);
                    Vector3 movement = new Vector3(x, 0.0f, bus.rigidbody.velocity.z);
                    bus.rigidbody.velocity = movement;
                    if (!cam.name.Equals("DriverFrontPos"))
                    {
                        bus.eulerAngles = new Vector3(0f, 360 + iMoveHorizontal * (getSpeed() * 0.25f), 0);
                    }
                }
                else if (Input.acceleration.x > 0.01f && bus.position.x >= 30.5f)
                {
                    bus.rigidbody.velocity = new Vector3(0f, 0, bus.rigidbody.velocity.z);
                    if (!cam.name.Equals("DriverFrontPos"))
                    {
                        bus.eulerAngles = new Vector3(0, 0, 0);
                    }
                }
                else if (Input.acceleration.x < -0.01f && bus.position.x <= -10.5f)
                {
                    bus.rigidbody.velocity = new Vector3(0f, 0, bus.rigidbody.velocity.z);
                    if (!cam.name.Equals("DriverFrontPos"))
                    {
                        bus.eulerAngles = new Vector3(0, 0, 0);
                    }
                }
                else
                {

                    float iMoveHorizontal = Input.acceleration.x;
                    iMoveHorizontal = Mathf.Clamp(iMoveHorizontal, -0.3f, 0.3f);
                    float x = iMoveHorizontal * (getSpeed() * speed);
                    Vector3 movement = new Vector3(x, 0.0f, bus.rigidbody.velocity.z);
                    bus.rigidbody.velocity = movement;
                    if (!cam.name.Equals("DriverFrontPos"))
                    {
                        bus.eulerAngles = new Vector3(0f, 360 + iMoveHorizontal * (getSpeed() * 0.25f), 0);
                    }
                }
            }
        }

        updateTravelDistance();
    }
    
    void FixedUpdate()
    {
    }

    /// <summary>
    /// Only a running game is paused, with the pause window, when the app goes to the background.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            if(state == State.Running){
                pauseGame(true);
            }
        }

    }

    /// <summary>
    /// This runs every frame while in Success. timeSaved makes sure the play time is written and
    /// the interstitial asked for only once per level.
    /// </summary>
    void onGameSuccess(){
        // Runs each frame in Success. It reapplies the brake and the window every time.
        setState(State.Success);
        startBrake();
        showSuccessWindow(true);

        if (!timeSaved)
        {
            AdsController.ins.showInterstitial();
            PlayerPrefs.SetFloat("timePlayed", timePlayed);
            PlayerPrefs.Save();

            timeSaved = true;
        }
    }

	/// <summary>
	/// Time spent in Failed. The fail handling waits 1 s so the explosions can be seen first.
	/// </summary>
	float failScreenTime = 0;
	
	void onGameFailed(){
		failScreenTime += Time.deltaTime;
		if(failScreenTime < 1){
			return;
		}
        // The stored count is read and incremented only locally here.
        int fullScreenAds = PlayerPrefs.GetInt("fullScreenAds", 0);
        fullScreenAds++;
        // Decided once, before showInterstitial below counts this fail: the banner shows when no
        // interstitial is due.
        if (fullScreenAds < 3 && !timeSaved)
        {
            AdsController.ins.showBanner();
        }

        setState(State.Failed);
		startBrake();
		showFailWindow(true);
		if(!timeSaved){
            AdsController.ins.showInterstitial();
			PlayerPrefs.SetFloat("timePlayed", timePlayed);
			PlayerPrefs.Save();
			
			timeSaved = true;
        }
	}

	
	private void showSuccessWindow(bool bshow){
		SuccessWindow.ins.showSuccess(bshow);
    }
	
	private void showFailWindow(bool bshow){
		SuccessWindow.ins.showFailWithScore(bshow, score);
	}

    /// <summary>
    /// Places the pointer a fixed distance ahead of the bus and above it: 5 ahead and 7 up, or 20
    /// ahead and 1 up in the driver camera. The distance to the stop is limited to 50. Beyond 20,
    /// the pointer aims at a point 0.55*distance to the stop's left, so at distance 40 it aims 22
    /// units to the side.
    /// </summary>
    private void pointToBusStop(int index){

        if (freeDriving){
            return;
        }
        
        if (busStopPointerTime > Time.time) {
            return;
        }

        if (state != State.Running) {
            return;
        }

        if (currentBusStop == null) {
            return;
        }

        float rem = 5f;
        Vector3 above = new Vector3(0f, 7f, 0f);
        if(cam.name.Equals("DriverFrontPos")){
            rem = 20f;
            above.y = 1f;
        }

        Vector3 frontOfBus = bus.transform.forward * rem;
        busStopPointer.position = bus.transform.position + frontOfBus + above;
        Quaternion rotCorrect = Quaternion.LookRotation (currentBusStop.position - busStopPointer.position);

        float distPointer = (currentBusStop.position - busStopPointer.position).magnitude;

        if (distPointer > 50)
        {
            distPointer = 50;
        }

        if (distPointer > 20) {
	        Vector3 dir = currentBusStop.position + currentBusStop.right*distPointer * -0.55f;
	        rotCorrect = Quaternion.LookRotation (dir - busStopPointer.position);
        	
        }

        busStopPointer.rotation = Quaternion.Slerp (busStopPointer.rotation, rotCorrect, Time.deltaTime*2f);
        // Pitch is fixed at -5° and roll at 0, so only the heading follows the stop.
        busStopPointer.eulerAngles = new Vector3 (-5f, busStopPointer.eulerAngles.y, 0f);

        // A 5 ms gap, so in practice this runs every frame below 200 fps.
        busStopPointerTime = Time.time + 0.005f;

    }

    public Transform getCurrentBusStop(){
        return currentBusStop;
    }

    /// <summary>
    /// When no stop is left, the level is completed.
    /// </summary>
    void getNextBusStop()
    {
        currentBusStop = LevelManager.ins.getNextBusStop(currentLevel);
        bLastBusStop = LevelManager.ins.isLastBusStop(currentLevel);
        if (currentBusStop == null)
        {
            setState(State.Success);
        }
    }

    /// <summary>
    /// Flips the button alpha between 1 and 0.66 every 0.35 s, and the lamps follow it, so one
    /// on/off cycle lasts 0.7 s.
    /// </summary>
    private IEnumerator signalRight(){
        if(bTurnSignal){
            yield break;
        }

        while(bSignalRight)
        {
            ColorBlock cb = rightSignalButton.colors;
            if(cb.normalColor.a < 1f){
                cb.normalColor = new Color(1f, 1f, 1f, 1f);
                rightSignalButton.colors = cb;
                toggleRenderer(signalLampR, true);
                toggleRenderer(signalLampR2, true);
            }else {
                cb.normalColor = new Color(1f, 1f, 1f, 0.66f);
                rightSignalButton.colors = cb;
                toggleRenderer(signalLampR, false);
                toggleRenderer(signalLampR2, false);
            }
            bTurnSignal = true;
            yield return new WaitForSeconds(0.35f);
        }
        
        bSignalRight = false;

    }

    /// <summary>
    /// A second press turns the signal off. stopLeftSignal runs before the coroutine starts because
    /// it clears bTurnSignal, which the coroutine checks. The sound starts afterwards because the
    /// stop also stops the shared AudioSource.
    /// </summary>
    public void startRightSignal()
    {
        if(bSignalRight){
            stopRightSignal();
            return;
        }

		bSignalRight = true;
		bSignalLeft = false;
        stopLeftSignal();
        signalRightRoutine = StartCoroutine(signalRight());
        audio.clip = turnSignal;
        audio.Play();
    }
    
    /// <summary>
    /// The running blink loop is stopped and bTurnSignal is cleared here, so a new blink coroutine
    /// can start.
    /// </summary>
    public void stopRightSignal()
    {
        if (signalRightRoutine != null)
            StopCoroutine(signalRightRoutine);
        bSignalRight = false;
        bTurnSignal = false;
        toggleRenderer(signalLampR, false);
		toggleRenderer(signalLampR2, false);
        ColorBlock cb = rightSignalButton.colors;
        cb.normalColor = new Color(1f, 1f, 1f, 0.66f);
        rightSignalButton.colors = cb;
        audio.Stop();
    }

    /// <summary>
    /// Mirrors signalRight for the left side.
    /// </summary>
    private IEnumerator signalLeft()
    {
        if(bTurnSignal){
            yield break;
        }

        while (bSignalLeft)
        {
            ColorBlock cb = leftSignalButton.colors;
            if (cb.normalColor.a < 1f)
            {
                cb.normalColor = new Color(1f, 1f, 1f, 1f);
                leftSignalButton.colors = cb;
                toggleRenderer(signalLampL, true);
                toggleRenderer(signalLampL2, true);
            }
            else {
                cb.normalColor = new Color(1f, 1f, 1f, 0.66f);
                leftSignalButton.colors = cb;
                toggleRenderer(signalLampL, false);
                toggleRenderer(signalLampL2, false);
            }
            bTurnSignal = true;
            yield return new WaitForSeconds(0.35f);
        }
        
        bSignalLeft = false;
    }

    /// <summary>
    /// Mirrors startRightSignal, stopping the right signal first.
    /// </summary>
    public void startLeftSignal()
    {
        if(bSignalLeft){
            stopLeftSignal();
            return;
        }

        bSignalLeft = true;
        bSignalRight = false;
        stopRightSignal();
        signalLeftRoutine = StartCoroutine(signalLeft());
        audio.clip = turnSignal;
        audio.Play();
    }

    public void stopLeftSignal()
    {
        if (signalLeftRoutine != null)
            StopCoroutine(signalLeftRoutine);
        bSignalLeft = false;
        bTurnSignal = false;
        toggleRenderer(signalLampL, false);
		toggleRenderer(signalLampL2, false);
        ColorBlock cb = leftSignalButton.colors;
        cb.normalColor = new Color(1f, 1f, 1f, 0.66f);
        leftSignalButton.colors = cb;
        audio.Stop();
    }

    IEnumerator alertDoor(){
        yield break;
    }

    /// <summary>
    /// Ends a loading stop. It clears the parking and loading state, releases the brake, unfreezes
    /// the bus that startLoadingPassengers made kinematic, awards 100 XP and moves on to the next
    /// stop.
    /// </summary>
    public void OnPassengersLoaded(){

        StopCoroutine(currentBusStopManager.loadSinglePassenger());
        StopCoroutine(currentBusStopManager.unloadRandomPassenger(0));
        loadingPassengers = false;
        canLoadPassenger = false;
        parkingSpots = 0;
        bParkingSpot1 = false;
        bParkingSpot2 = false;
        stopBrake();

		LoadingText.ins.showLoading(false);

        addXP(100);
        WarningTextManager.ins.printFeedback("+100 XP", true, 3f);

        StartCoroutine(alertDoor());

        getNextBusStop();
        
        bus.rigidbody.isKinematic = false;

        busStopsCompleted++;

        
    }

    /// <summary>
    /// Every passenger pays $1. The count spans the whole level, so once five are seated the rest
    /// are destroyed.
    /// </summary>
    public void OnSinglePassengerLoaded(Transform passenger)
    {
        addMoney(1);
        WarningTextManager.ins.printFeedback("$ +1", true, 1.5f);
        passengersLoaded++;
        if (passengersLoaded <= 5)
        {
            sitPassenger(passenger);
        }
        else
        {
            Destroy(passenger.gameObject);
        }
    }

    /// <summary>
    /// Ends the last stop. It mirrors OnPassengersLoaded with 50 XP, and getNextBusStop then
    /// normally returns no stop, which sets Success.
    /// </summary>
    public void OnPassengersUnLoaded(){

        StopCoroutine(currentBusStopManager.unLoadSinglePassenger(0));
        loadingPassengers = false;
        canLoadPassenger = false;
        parkingSpots = 0;
        bParkingSpot1 = false;
        bParkingSpot2 = false;
        stopBrake();

		LoadingText.ins.showUnloading(false);

        addXP(50);
        WarningTextManager.ins.printFeedback("+50 XP", true, 3f);

        getNextBusStop();
        
        bus.rigidbody.isKinematic = false;

        busStopsCompleted++;
    }

    /// <summary>
    /// Removes one child named "passenger" per call. When none is left, it does nothing.
    /// </summary>
    public void OnSinglePassengerUnLoaded()
    {
        Transform body = bus.FindChild("Com");
        Transform passenger = body.FindChild("passenger");
        if (passenger != null)
        {
            Destroy(passenger.gameObject);
        }
    }

    /// <summary>
    /// Needs canLoadPassenger, which busStopStay sets. A repeat call while loading only holds the
    /// brake. Normal stops load passengers, and past the first stop index they also unload 1 to 5
    /// at random (the int maximum is exclusive). The last stop unloads 7 to 10.
    /// </summary>
    public void startLoadingPassengers(){
        if(canLoadPassenger == false){
            return;
        }

        if (loadingPassengers == true)
        {
            startBrake();
            return;
        }
        

        bus.rigidbody.isKinematic = true;
        if (!bLastBusStop) {
			StartCoroutine(currentBusStopManager.loadSinglePassenger());
            if (LevelManager.ins.getCurrentBusStopIndex() > 1)
            {
                StartCoroutine(currentBusStopManager.unloadRandomPassenger(UnityEngine.Random.Range(1, 6)));
            }
			loadingPassengers = true;
			LoadingText.ins.showLoading(true);
        }
		else {
			StartCoroutine(currentBusStopManager.unLoadSinglePassenger(UnityEngine.Random.Range(7, 11)));
			loadingPassengers = true;
            LoadingText.ins.showUnloading(true);
        }

        BusStopsText.ins.updateBusStops(LevelManager.ins.getCurrentBusStopIndex(), LevelManager.ins.getBusStopCount(currentLevel));
    }

    /// <summary>
    /// Places the passenger at random within ±2 sideways and -8 to 5 lengthwise, at a fixed height
    /// of 1.4. The name lets OnSinglePassengerUnLoaded find it, and parenting makes it ride with
    /// the bus.
    /// </summary>
    private void sitPassenger(Transform passenger){
        Transform p = bus.FindChild("Com");
        Vector3 leftRight = p.right * UnityEngine.Random.Range(-2f, 2f);
        Vector3 beforeAfter = p.forward * UnityEngine.Random.Range(-8f, 5f);
        passenger.position = p.position + leftRight + beforeAfter;
        passenger.position = new Vector3(passenger.position.x, 1.4f, passenger.position.z);
        passenger.name = "passenger";
        passenger.rotation = p.rotation;
        passenger.parent = p;
    }

    /// <summary>
    /// Once loading is allowed, each call only keeps braking. Otherwise loading becomes allowed
    /// when both parking triggers are occupied and speed is 15 or less.
    /// </summary>
    public void busStopStay(BusStopManager busStopManager, Transform spot){
        if (canLoadPassenger == true) {
			startBrake();
			brakeTime = 0;
			return;
		}
		currentBusStopManager = busStopManager;

        parkingSpots = 1;

        if (spot.gameObject.name.Equals("ParkingSpot1")) {
            bParkingSpot1 = true;
        }
        else if (spot.gameObject.name.Equals("ParkingSpot2")) {
            bParkingSpot2 = true;
        }

        if(bParkingSpot1 == true && bParkingSpot2 == true){
            parkingSpots = 2;
        }

        if(parkingSpots == 2 && getSpeed() <= 15f){
			startBrake();
			brakeTime = 0;
			canLoadPassenger = true;
            WarningTextManager.ins.printMessage("Open the doors");
		}
    }

    /// <summary>
    /// Records the stop and the trigger. Permission is granted only later by busStopStay.
    /// </summary>
    public void busStopEnter(BusStopManager busStopManager, Transform spot) {
        if (canLoadPassenger == true)
        {
            startBrake();
            brakeTime = 0;
            return;
        }

        currentBusStopManager = busStopManager;

        if (spot.gameObject.name.Equals("ParkingSpot1")) {
            bParkingSpot1 = true;
        }
        else if (spot.gameObject.name.Equals("ParkingSpot2")) {
            bParkingSpot2 = true;
        }

        if (bParkingSpot1 == true && bParkingSpot2 == true) {
            parkingSpots = 2;
        }

        if (getSpeed() > 15f)
        {
            WarningTextManager.ins.printMessage("Slow Down!");
        }
    }
    
    /// <summary>
    /// Leaving either trigger drops the count below 2, which withdraws loading permission. The
    /// count never goes below 0.
    /// </summary>
    public void busStopExit(Transform spot){
		parkingSpots--;

        if (spot.gameObject.name.Equals("ParkingSpot1")) {
            bParkingSpot1 = false;
        }
        else if (spot.gameObject.name.Equals("ParkingSpot2")) {
            bParkingSpot2 = false;
        }

        if (parkingSpots < 0) {
            parkingSpots = 0;
        }

        if (parkingSpots < 2) {
            canLoadPassenger = false;
            loadingPassengers = false;
        }

    }

    public int getGear()
    {
        return gear;
    }

    /// <summary>
    /// Blocked while loading. Opening the doors does not start loading; that is a separate
    /// startLoadingPassengers call.
    /// </summary>
    public void toggleDoors(){
        if(loadingPassengers == true){
            WarningTextManager.ins.printMessage("You can't operate doors\n while loading passengers.");
            return;
        }

        if(doorOpened){
            closeDoors();
        }else{
            openDoors();
        }
    }
    public void openDoors(){
        if(doorOpened == true){
            return;
        }
        doorOpened = true;
        busDoors.GetComponent<BusDoors>().openCloseDoors(true);
        doorAlerting = false;
    }

    public void closeDoors(){
        doorOpened = false;
        busDoors.GetComponent<BusDoors>().openCloseDoors(false);
        doorAlerting = false;
    }
    
    public void gearForward(){
        if(gear == 1){
            return;
        }

        gear = 1;
        toggleRenderer(reverseLampL, false);
        toggleRenderer(reverseLampR, false);
        bus.SendMessage("setGear", gear);
    }
    
    /// <summary>
    /// Reverse is accepted only while Running.
    /// </summary>
    public void gearBackward(){
        if(gear == -1){
            return;
        }

        if (state != State.Running) {
            return;
        }

        gear = -1;
        toggleRenderer(reverseLampL, true);
        toggleRenderer(reverseLampR, true);
        bus.SendMessage("setGear", gear);
    }



    /// <summary>
    /// Costs 100 XP and $30, except in free driving.
    /// </summary>
    public void redLightViolation(){
        if(freeDriving){
            return;
        }
		WarningTextManager.ins.printMessage("Red Light Violation!\n -100 XP, -$30");
        addXP(-100);
        trafficViolationXP += 100;
        addMoney(-30);
        trafficViolationMoney += 30;
    }

    /// <summary>
    /// Each collider of the bus reports its entry, so one fine per 5 s is taken.
    /// </summary>
    public void checkSpeedViolation(int maxSpeed){
        if (speedLimitTime > Time.time || getSpeed() <= maxSpeed) {
            return;
        }
        speedLimitTime = Time.time + 5f;
        trafficSignViloation("Speed Limit Violation!");
    }

    /// <summary>
    /// Costs 50 XP and $10, except in free driving.
    /// </summary>
    public void trafficSignViloation(string msg){
		if(freeDriving){
			return;
		}
        WarningTextManager.ins.printMessage(msg + "\n -50 XP, -$10");
        addXP(-50);
        trafficViolationXP += 50;
        addMoney(-10);
        trafficViolationMoney += 10;
    }

	/// <summary>
	/// Adds the forward and sideways velocity components, scales the sum by 1.2 and takes its
	/// absolute value. A bus facing +z moving at (0, 0, 25) reads 30.
	/// </summary>
	public float getSpeed(){
		float dot = Vector3.Dot(bus.rigidbody.velocity, bus.transform.forward);
		float dotRight = Vector3.Dot(bus.rigidbody.velocity, bus.transform.right);
		
		float signedDotProduct = (dot + dotRight)*1.2f;
		
		if (signedDotProduct < 0) signedDotProduct *= -1;
		
		return signedDotProduct;
	}
	
	/// <summary>
	/// Skips lamps that a bus prefab lacks. The target must have a MeshRenderer.
	/// </summary>
	private void toggleRenderer(Transform t, bool toggle){
        if(t == null){
            return;
        }
		t.GetComponent<MeshRenderer>().enabled = toggle;
	}

	private float maxSpeed;
	public void setMaxSpeed(float speed){
		maxSpeed = speed;
	}
	
	/// <summary>
	/// Spawns the selected bus 20 units along x and 1 up from the start point, with the start
	/// point's rotation, then finds its doors and lamps by child name and turns every lamp off.
	/// </summary>
	void initBus(){
        if(startPoint == null){
            Debug.Log("StartPoint is null!");
        }

		bus = Instantiate(buses[selectedBus], startPoint.transform.position + new Vector3(20, 1, 0), startPoint.transform.rotation) as Transform;
        if (bus == null){
            Debug.Log("Bus couldn't found! : null");
        }
		busDoors = bus.FindChild("body_main").FindChild("Doors");
		brakeLampL = bus.FindChild("Blinkers").FindChild("BrakeLampL");
		brakeLampR = bus.FindChild("Blinkers").FindChild("BrakeLampR");
		signalLampL = bus.FindChild("Blinkers").FindChild("SignalLampL");
		signalLampR = bus.FindChild("Blinkers").FindChild("SignalLampR");
		brakeLampL2 = bus.FindChild("Blinkers").FindChild("BrakeLampL2");
		brakeLampR2 = bus.FindChild("Blinkers").FindChild("BrakeLampR2");
		signalLampL2 = bus.FindChild("Blinkers").FindChild("SignalLampL2");
		signalLampR2 = bus.FindChild("Blinkers").FindChild("SignalLampR2");
		reverseLampL = bus.FindChild("Blinkers").FindChild("ReverseLampL");
		reverseLampR = bus.FindChild("Blinkers").FindChild("ReverseLampR");

		toggleRenderer(brakeLampL, false);
		toggleRenderer(brakeLampR, false);
		toggleRenderer(signalLampL, false);
		toggleRenderer(signalLampR, false);
		toggleRenderer(brakeLampL2, false);
		toggleRenderer(brakeLampR2, false);
		toggleRenderer(signalLampL2, false);
		toggleRenderer(signalLampR2, false);
		toggleRenderer(reverseLampL, false);
		toggleRenderer(reverseLampR, false);

	}

    // Update is called once per frame
    void Update()
    {
        // Holding Escape leaves for LevelSelect from any state.
        if(Input.GetKey(KeyCode.Escape)){
            Application.LoadLevel("LevelSelect");
        }

        startLookLeft();
        startLookRight();

        // Button steering is reapplied every frame while held, so the steer rate is per second.
        if(bSteerLeft){
            steerLeft();
        }else if(bSteerRight){
            steerRight();
        }

        if (bSteerLeftWheel)
        {
            steerLeftWheel(steer);
        }
        else if (bSteerRightWheel)
        {
            steerRightWheel(steer);
        }

        pointToBusStop(currentBusStopIndex);

        // The state is read once here, so a change made by a handler takes effect on the next
        // frame.
        if(state == State.Started){
            onGameStarted();
        }else if(state == State.Running){
            onGameRunning();
        }else if(state == State.Success){
            onGameSuccess();
        }else if(state == State.Failed){
            onGameFailed();
        }

        // Keeps the weather effect ahead of the camera, 30 units for snow and 20 for rain, at 1
        // above camera height. A disabled effect is deactivated again each frame.
        if(snowEnabled == 1){
            snow.transform.position = cam.transform.position + cam.transform.forward * 30f;
            snow.transform.position = new Vector3(snow.transform.position.x, cam.transform.position.y+1f, snow.transform.position.z);
        } else {
            snow.gameObject.SetActive (false);
        }
        if(rainEnabled == 1) {
            rain.transform.position = cam.transform.position + cam.transform.forward * 20f;
            rain.transform.position = new Vector3(rain.transform.position.x, cam.transform.position.y+1f, rain.transform.position.z);
        }else {
            rain.gameObject.SetActive (false);
        }
        
    }

    public void nextCamera()
    {
        bus.SendMessage("Next");
    }

    /// <summary>
    /// Creates the bus if it is missing. The call is ignored while loading or when not Running, and
    /// any brake is released first.
    /// </summary>
    public void startAccel()
    {
        if(bus == null){
            initBus();
        }
        
        if(loadingPassengers){
            return;
        }

        if (state != State.Running) {
            return;
        }

        if(bBrake == true){
            stopBrake();
        }
        bus.SendMessage("startAccel");
        bAccel = true;
        accelPressed = true;
    }

    /// <summary>
    /// Also clears accelPressed, so a later stopBrake does not resume acceleration.
    /// </summary>
    public void stopAccel() {
        if(bus == null){
            initBus();
        }
        bus.SendMessage("stopAccel");
        bAccel = false;
        accelPressed = false;
    }

    /// <summary>
    /// Leaves accelPressed set, so stopBrake can resume acceleration once braking ends.
    /// </summary>
    public void stopAccelFromBrake() {
        if(bus == null){
            initBus();
        }
        bus.SendMessage("stopAccel");
        bAccel = false;
    }

    /// <summary>
    /// The lamps always light, but the brake sound plays only above speed 0.1. Real braking starts
    /// only when z velocity exceeds cruiseSpeed. Otherwise the bus is told stopBrake and bBrake
    /// stays false, so the next call repeats this.
    /// </summary>
    public void startBrake(){ 
        if(bBrake == true){
            return;
        }
        if(bus == null){
            initBus();
        }
        
        if(bAccel == true){
            stopAccelFromBrake();
        }


        if (!brake.audio.isPlaying) {
            if (getSpeed() > 0.1f) {
                brake.audio.Play();
            }
						
        }

        toggleRenderer(brakeLampL, true);
        toggleRenderer(brakeLampR, true);
        toggleRenderer(brakeLampL2, true);
        toggleRenderer(brakeLampR2, true);


        if (bus.rigidbody.velocity.z > cruiseSpeed) {
			bus.SendMessage("startBrake");
			bBrake = true;
		} else {
			bus.SendMessage("stopBrake");
		}
    }

    /// <summary>
    /// Resumes acceleration if it is still held. bBrake is already false by then, so startAccel
    /// does not call back into stopBrake.
    /// </summary>
    public void stopBrake(){
        if(bus == null){
            initBus();
        }
        bus.SendMessage("stopBrake");
        
        toggleRenderer(brakeLampL, false);
        toggleRenderer(brakeLampR, false);
		toggleRenderer(brakeLampL2, false);
		toggleRenderer(brakeLampR2, false);
        bBrake = false;
        if(accelPressed){
            startAccel();
        }
    }


    public void rateGame(){
        Application.OpenURL("market://details?id=com.example.busgame");
    }

    public void facebookLike(){
        Application.OpenURL("fb://profile/000000000000000");
    }
}
