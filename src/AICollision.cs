using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// On a traffic car: reports whether another car is close ahead in its lane.
/// </summary>
public class AICollision : MonoBehaviour {

	public bool checkCollision(){
		return InfiniteRoadManager.ins.getCollider (transform) != null;
	}
}
