/*
 * Serializable stop list for one level, read and written by index, that can be replaced with a
 * random five-stop route found by scene object name.
 */
using UnityEngine;

[System.Serializable]
public class LevelBusStops {
  public Transform[] busStops;

  public Transform this[int index] {
    get {
      return busStops[index];
    }
    set {
      busStops[index] = value;
    }
  }

  public int getLength() {
    return busStops.Length;
  }

  public void initRandomMission() {
    busStops = new Transform[5];
    // Start stop is 1–76. Each next stop is 3–7 further and goes back to 1 past 76, so 74 plus 5
    // gives 79, which becomes 1.
    int randomStop = UnityEngine.Random.Range(1, 77);
    busStops[0] = GameObject.Find("BusStop"+randomStop.ToString()).transform;
    for (int i=1; i<busStops.Length; i++) {
      randomStop += UnityEngine.Random.Range(3, 8);
      if (randomStop > 76) randomStop = 1;
      busStops[i] = GameObject.Find("BusStop"+randomStop.ToString()).transform;
    }
  }
}
