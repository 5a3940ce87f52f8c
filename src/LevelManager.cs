/*
 * Hands out each level's bus stops in order, along with the time limit of the level. Level numbers
 * are 1-based and map to index level-1. In random mission mode every lookup uses index 0 instead.
 * getNextBusStop moves a shared cursor forward and records the following stop, which isLastBusStop
 * then reads.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {
  public LevelBusStops[] levelBusStops;
  public Sprite[] levelImages;
  public string[] levelStrings;
  public float[] levelTime;
  public int levelCount;
  public bool randomMission;
  /// <summary>
  /// Cursor into the active stop list; getNextBusStop advances it and only Start resets it to 0.
  /// </summary>
  private int currentBusStopIndex;
  private Transform currentBusStop;
  private Transform nextBusStop;
  private int currentLevel;

  public static LevelManager ins;

	void Awake() {
    ins = this;
  }

	// Use this for initialization
	void Start () {
    currentBusStopIndex = 0;
	}

  /// <summary>
  /// Overwrites the first level's entries in place: after this call, level 1 data holds the random
  /// route with 900 s and no image.
  /// </summary>
  public void initRandomMission() {
    randomMission = true;
    levelBusStops[0].initRandomMission();
    levelTime[0] = 900;
    levelImages[0] = null;
    levelStrings[0] = "Being a Spare Driver is a tough job. You never know which bus stop comes next, everytime you will have a different line. Your duty will be helping other drivers in your team, visiting the bus stops where they can't be there in time. Our center will update your GPS and direct you to the busiest bus stops in order to keep up the good service for customers. The greatest challenge is to find your direction against time.";
  }

  public int getBusStopCount(int icurrentLevel) {
    if (randomMission) {
      return levelBusStops[0].getLength();
    }
    return levelBusStops[icurrentLevel-1].getLength();
  }

  public int getCurrentBusStopIndex() {
    return currentBusStopIndex;
  }

  public int getCurrentLevel() {
    return currentLevel;
  }

  /// <summary>
  /// Example with three stops: the first call returns stop 0 with next stop 1, the second returns 1
  /// with next 2, the third returns 2 with no next, and a fourth returns null.
  /// </summary>
  public Transform getNextBusStop(int icurrentLevel) {
    currentLevel = icurrentLevel;
    currentBusStop = null;
    nextBusStop = null;

    if (randomMission) {
      if (currentBusStopIndex < levelBusStops[0].getLength()) {
        currentBusStop = levelBusStops[0][currentBusStopIndex++];
      }
      if (currentBusStopIndex < levelBusStops[0].getLength()) {
        nextBusStop = levelBusStops[0][currentBusStopIndex];
      }
      return currentBusStop;
    }

    if (currentBusStopIndex < levelBusStops[currentLevel-1].getLength()) {
      currentBusStop = levelBusStops[currentLevel-1][currentBusStopIndex++];
    }
    if (currentBusStopIndex < levelBusStops[currentLevel-1].getLength()) {
      nextBusStop = levelBusStops[currentLevel-1][currentBusStopIndex];
    }
    return currentBusStop;
  }

  /// <summary>
  /// Reflects only the latest getNextBusStop call; the argument is ignored.
  /// </summary>
  public bool isLastBusStop(int icurrentLevel) {
    return nextBusStop == null;
  }

  public float getLevelTime(int icurrentLevel) {
    if (randomMission) {
      return levelTime[0];
    }
    return levelTime[icurrentLevel-1];
  }

	// Update is called once per frame
	void Update () {
	}
}
