/*
 * Plays the horn clip from the start at full volume and asks nearby traffic to move aside.
 * Releasing it fades the clip out at 4 volume units per second, about a quarter second.
 */
using UnityEngine;

public class Horn : MonoBehaviour {
  private bool fadeout;

  // Use this for initialization
  void Start () {
    fadeout = false;
  }

  // Update is called once per frame
  void Update () {
    if (fadeout && audio.isPlaying) {
      audio.volume -= Time.deltaTime * 4;
    }
  }

  public void startHorn() {
    fadeout = false;
    audio.Stop();
    audio.volume = 1;
    audio.Play();
    InfiniteRoadManager.ins.getOutOfTheWay();
  }

  public void stopHorn() {
    fadeout = true;
  }
}
