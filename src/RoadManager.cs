/*
 * Caches its EndPoint child transform and the bus from GameManager.ins when the road starts.
 */
using UnityEngine;

public class RoadManager : MonoBehaviour
{
    public int index;

    float updateTime;
    Transform bus;
    Transform endPoint;

    void Start()
    {
        updateTime = 0.0f;
        // Null if no direct child has that name.
        endPoint = transform.FindChild("EndPoint");
        getPlayerBus();
    }

    void Update()
    {
    }

    void getPlayerBus()
    {
        bus = GameManager.ins.getBus();
    }

    void OnDestroy()
    {
    }
}
