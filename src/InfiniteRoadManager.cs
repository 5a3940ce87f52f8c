/*
 * Builds an endless road from three segments kept in travel order and moves the rear one ahead of
 * the player's bus when the bus nears the far end. It also keeps a 20-slot pool of AI cars ahead
 * of the bus: it places them, spawns more as travel distance grows, moves them forward again and
 * removes them. Cars and the horn ask it for collision checks, near-miss scoring and lane changes.
 * updateRoads reads roads[2] every frame, so initRoads must fill the segments before the first
 * Update. The bus transform is fetched from GameManager, again whenever it is missing.
 */
using UnityEngine;
using System;

public class InfiniteRoadManager : MonoBehaviour {
  public Transform[] roadPrefabs;
  public float spawnInterval = 1.0f;
  public Transform[] carPrefabs;
  public float carSpawnInterval = 2.0f;

  /// <summary>
  /// roads[0] is the segment behind, roads[2] the farthest ahead; updateRoads rotates them in
  /// place.
  /// </summary>
  private Transform[] roads;
  /// <summary>
  /// A null entry marks a free slot for spawnCars, which passes the slot number to the new car
  /// through setIndex.
  /// </summary>
  private Transform[] cars;
  private float spawnTime;
  private float carSpawnTime;
  private int numRoads;
  private int roadIndex;
  /// <summary>
  /// Count of non-null slots, kept in step by initCars, spawnCars and removeCar.
  /// </summary>
  private int numCars;
  private int carSpawnIndex;
  private float spawnDistance;
  private Transform playerBus;
  /// <summary>
  /// Time until which a further near-miss extends the combo; set 2 s after each scored near-miss.
  /// </summary>
  private float comboTime;
  private int combos;

  public static InfiniteRoadManager ins;

  void Awake() {
    ins = this;
  }

  // Use this for initialization
  void Start () {
    roads = new Transform[4];
    cars = new Transform[20];
    spawnTime = 0;
    carSpawnTime = 0;
    numRoads = 0;
    roadIndex = 0;
    numCars = 0;
    // Random starting prefab index for spawnCars, so runs begin with different prefabs.
    carSpawnIndex = UnityEngine.Random.Range(0, cars.Length);
    spawnDistance = 100;
    comboTime = 0;
    combos = 1;
    initPlayerBus();
  }

  void OnDestroy() {
  }

  void initPlayerBus() {
    playerBus = GameManager.ins.getBus();
  }

  public void removeRoad(int index) {
    Destroy(roads[index].gameObject);
    roads[index] = null;
    numRoads--;
  }

  public void removeCar(int index) {
    Destroy(cars[index].gameObject);
    cars[index] = null;
    numCars--;
    // Each removed car adds 5 to the score.
    GameManager.ins.addScore(5);
  }
  
  /// <summary>
  /// The level picks a block of three consecutive prefabs: level 2 or 4 uses 6–8, level 3 uses 3–5,
  /// any other level uses 0–2. Each segment starts at the EndPoint child of the one before it, then
  /// any height above 0 is reset to 0.
  /// </summary>
  public void initRoads(int ilevel) {
    Vector3 pos = GameObject.Find("StartPoint_1").transform.position;
    int index = 0;

    int range = 0;
    if (ilevel == 2) {
      range = 6;
    } else if (ilevel == 3) {
      range = 3;
    } else if (ilevel == 4) {
      range = 6;
    }

    int level = 0;
    index = range + level;
    Transform road = (Transform)Instantiate(roadPrefabs[index], pos, roadPrefabs[index].rotation);
    numRoads = 1;
    roadIndex = 0;
    road.GetComponent<RoadManager>().index = roadIndex;
    roads[roadIndex] = road;

    // level is still 0 here, so this is the EndPoint of the segment just placed.
    pos = roads[level].FindChild("EndPoint").position;
    level = 1;
    index = range + level;
    road = (Transform)Instantiate(roadPrefabs[index], pos, roadPrefabs[index].rotation);
    numRoads = 2;
    roadIndex = 1;
    road.GetComponent<RoadManager>().index = roadIndex;
    roads[roadIndex] = road;

    pos = roads[level].FindChild("EndPoint").position;
    level = 2;
    index = range + level;
    road = (Transform)Instantiate(roadPrefabs[index], pos, roadPrefabs[index].rotation);
    numRoads = 3;
    roadIndex = 2;
    road.GetComponent<RoadManager>().index = roadIndex;
    roads[roadIndex] = road;

    if (roads[0].position.y > 0) {
        roads[0].position = new Vector3(roads[0].position.x,
                                    0,
                                    roads[0].position.z);
    }
    if (roads[1].position.y > 0) {
        roads[1].position = new Vector3(roads[1].position.x,
                                    0,
                                    roads[1].position.z);
    }
    if (roads[2].position.y > 0) {
        roads[2].position = new Vector3(roads[2].position.x,
                                    0,
                                    roads[2].position.z);
    }
  }

  void updateRoads() {
    if (playerBus == null) {
      initPlayerBus();
    }
    Vector3 pos = roads[2].FindChild("EndPoint").position;
    float dist = (playerBus.position - pos).magnitude;
    // Example: with the far end 800 away nothing moves; at 650 the rear segment is moved forward
    // this frame.
    if (dist > 700) {
      spawnTime = Time.time + spawnInterval;
      return;
    }
    // The old roads[0], behind the bus, becomes roads[2] and is placed at the former far end; the
    // other two move back one place, so travel order is kept.
    Transform temp = roads[1];
    Transform temp2 = roads[2];
    roads[2] = roads[0];
    roads[1] = temp2;
    roads[0] = temp;
    roads[2].position = pos;
    if (roads[0].position.y > 0) {
        roads[0].position = new Vector3(roads[0].position.x,
                                    0,
                                    roads[0].position.z);
    }
    if (roads[1].position.y > 0) {
        roads[1].position = new Vector3(roads[1].position.x,
                                    0,
                                    roads[1].position.z);
    }
    if (roads[2].position.y > 0) {
        roads[2].position = new Vector3(roads[2].position.x,
                                    0,
                                    roads[2].position.z);
    }
  }

  public void initCars() {
    if (playerBus == null) {
      initPlayerBus();
    }
    // Each car goes 300–1800 ahead of the bus. Only z is kept, and x is set to a random value from
    // -10 to 31.
    spawnDistance = 1500;
    Vector3 lastPos = Vector3.zero;
    float diff = 30;
    for (int i = 0; i < cars.Length; i++) {
      float pos = UnityEngine.Random.Range(0, spawnDistance);
      pos += 300;
      Vector3 carPos = playerBus.position + playerBus.forward * pos;
      carPos = new Vector3(0, 0, carPos.z);
      carPos += new Vector3(UnityEngine.Random.Range(-10f,31f), 0, 0);
      // Only the car placed just before is compared; if the new one is closer than 30, it moves 30
      // further along z.
      if ((carPos - lastPos).magnitude < 30) {
        carPos += new Vector3(0,0, diff);
      }
      lastPos = carPos;
      // Slot i uses carPrefabs[i], so carPrefabs needs at least as many entries as cars (20).
      cars[i] = (Transform)Instantiate(carPrefabs[i], carPos, carPrefabs[i].rotation);
      cars[i].GetComponent<AIMove>().setCloseDrive(false);
    }
    numCars = cars.Length;
  }

  /// <summary>
  /// Moves an existing car forward instead of spawning a new one. Its slot is unchanged, and
  /// clearing the close-drive flag lets it score a near-miss again.
  /// </summary>
  public void rePositionCar(Transform self) {
    spawnDistance = 1100;
    if (GameManager.ins.getTravelDistance() > 5000) {
      spawnDistance = 900;
    }
    // Ahead 300–1100, or 300–900 once travel distance passes 5000.
    float pos = UnityEngine.Random.Range(300, spawnDistance);
    Vector3 carPos = playerBus.position + playerBus.forward * pos;
    carPos = new Vector3(0, 0, carPos.z);
    carPos += new Vector3(UnityEngine.Random.Range(-10f,31f), 0, 0);
    self.position = carPos;
    self.GetComponent<AIMove>().setCloseDrive(false);
  }

  /// <summary>
  /// The car limit and spawn window grow with travel distance: up to 1000 allows 5 cars in a 200
  /// window; then 10 and 180 up to 3000, 15 and 160 up to 5000, and 20 and 140 beyond.
  /// </summary>
  void spawnCars() {
    int maxCar = 5;
    spawnDistance = 200;
    if (GameManager.ins.getTravelDistance() > 1000 && GameManager.ins.getTravelDistance() <= 3000) {
      maxCar = 10;
      spawnDistance = 180;
    } else if (GameManager.ins.getTravelDistance() > 3000 && GameManager.ins.getTravelDistance() <= 5000) {
      maxCar = 15;
      spawnDistance = 160;
    } else if (GameManager.ins.getTravelDistance() > 5000) {
      maxCar = 20;
      spawnDistance = 140;
    }
    if (maxCar > cars.Length) {
      maxCar = cars.Length;
    }
    if (numCars >= maxCar) {
      return;
    }
    if (carSpawnTime > Time.time) {
      return;
    }
    int spawnNum = 1;
    // Fills only the first free slot per call.
    for (int i = 0; i < spawnNum; i++) {
      for (int j = 0; j < cars.Length; j++) {
        if (cars[j] == null) {
          if (playerBus == null) {
            initPlayerBus();
          }
          int index = carSpawnIndex;
          // Steps 1–3 ahead and wraps to 0 instead of taking a remainder: from 18, a step of 3
          // gives 21, which becomes 0.
          carSpawnIndex += UnityEngine.Random.Range(1, 4);
          if (carSpawnIndex >= cars.Length) {
            carSpawnIndex = 0;
          }
          // Ahead of the bus by 500 up to 500 plus the tier window.
          Vector3 carPos = playerBus.position + playerBus.forward * UnityEngine.Random.Range(500,(500+spawnDistance));
          carPos = new Vector3(0, 0, carPos.z);
          carPos += new Vector3(UnityEngine.Random.Range(-10f,31f), 0, 0);
          Transform newCar = (Transform)Instantiate(carPrefabs[index], carPos, carPrefabs[index].rotation);
          numCars++;
          newCar.GetComponent<AIMove>().setIndex(j);
          newCar.GetComponent<AIMove>().setCloseDrive(false);
          cars[j] = newCar;
          break;
        }
      }
    }
    // Faster driving shortens the delay: at speed 100 it is 2.0 - 0.25 = 1.75 s.
    carSpawnTime = Time.time + (carSpawnInterval - GameManager.ins.getSpeed() * 0.0025f);
  }

  // Update is called once per frame
  void Update () {
    updateRoads();
  }

  /// <summary>
  /// Returns the bus when it is ahead of self by at most 12 in z and within 10 in x. At speed 80 or
  /// more, passing within 9 in x also scores a near-miss once per car until the car's flag is
  /// cleared.
  /// </summary>
  public Transform getColliderPlayerBus(Transform self) {
    Transform collider = null;
    Transform pbus = GameManager.ins.getBus();
    if (pbus.position.z > self.position.z) {
      if (pbus.position.z - self.position.z <= 12) {
        if ((pbus.position.x - self.position.x) > -10) {
          if ((pbus.position.x - self.position.x) < 10) {
            collider = pbus;
            if (GameManager.ins.getSpeed() >= 80) {
              if ((pbus.position.x - self.position.x) > -9) {
                if ((pbus.position.x - self.position.x) < 9) {
                  if (!self.GetComponent<AIMove>().isCloseDrive()) {
                    int score = 0;
                    string txt = string.Empty;
                    // Example: a first near-miss scores 100 and 2 money. A second within 2 s makes
                    // combos 2, scoring 200 and 4 money. After a gap the count resets to 1.
                    if (comboTime > Time.time) {
                      combos++;
                      score = 100 * combos;
                    } else {
                      score = 100;
                      combos = 1;
                    }
                    if (combos > 1) {
                      txt = "Combo " + combos.ToString() + "X\n+" + score.ToString();
                    } else {
                      txt = "+" + score.ToString();
                    }
                    GameManager.ins.addScore(score);
                    GameManager.ins.addMoney((int)(score / 50.0f));
                    WarningTextManager.ins.printFeedback(txt, true, 2.0f);
                    self.GetComponent<AIMove>().setCloseDrive(true);
                    comboTime = Time.time + 2.0f;
                  }
                }
              }
            }
          }
        }
      }
    }
    return collider;
  }

  /// <summary>
  /// Returns the first car in slot order that is ahead of self by at most 20 in z and within 7 in
  /// x. This is not necessarily the nearest car; null means the way is clear.
  /// </summary>
  public Transform getCollider(Transform self) {
    Transform collider = null;
    for (int i = 0; i < cars.Length; i++) {
      Transform car = cars[i];
      if (car == null) {
        continue;
      }
      if (car == self) {
        continue;
      }
      if (car.position.z <= self.position.z) {
        continue;
      }
      if ((car.position.z - self.position.z) > 20) {
        continue;
      }
      if ((car.position.x - self.position.x) > 7 || (car.position.x - self.position.x) < -7) {
        continue;
      }
      collider = car;
      break;
    }
    return collider;
  }

  public void getOutOfTheWay() {
    // The integer range gives 1–9, so values 1–4 skip and about 5 presses in 9 move cars.
    int chance = UnityEngine.Random.Range(1, 10);
    if (chance < 5) {
      return;
    }
    Transform pbus = GameManager.ins.getBus();
    for (int i = 0; i < cars.Length; i++) {
      Transform car = cars[i];
      if (car == null) {
        continue;
      }
      // Affects only cars 0–80 ahead of the bus and within 8 in x.
      if (car.position.z < pbus.position.z) {
        continue;
      }
      if ((car.position.z - pbus.position.z) > 80) {
        continue;
      }
      if ((car.position.x - pbus.position.x) > 8 || (car.position.x - pbus.position.x) < -8) {
        continue;
      }
      car.GetComponent<AIMove>().setForceSelectLaneStartTime();
      car.GetComponent<AIMove>().forceSelectLane();
    }
  }

  /// <summary>
  /// Height of the rear segment, which updateRoads keeps at 0 or below.
  /// </summary>
  public float getRoadHeight() {
    return roads[0].position.y;
  }
}
