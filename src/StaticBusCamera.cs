using UnityEngine;

public class StaticBusCamera : MonoBehaviour
{
    public float followDistance = 17;       // distance of camera to bus
    public float distanceDamping = 30;
    public float followHeight = 20;         // height of camera to bus
    GameObject startPoint;
    Transform bus;
    GameObject trailer;                     // to calculate when there is trailer pulled
    float trailerDistance;

    void Start()
    {
        startPoint = GameObject.Find("StartPoint_1");
        // Before the bus is followed, the camera starts 10 units along x and followHeight above
        // the first start point.
        this.transform.position = startPoint.transform.position + new Vector3(10, followHeight, 0);
        // calculate trailer
        trailerDistance = 0;
        bus = GameManager.ins.getBus();
        trailer = GameObject.FindGameObjectWithTag("BusTrailer");
        if (trailer != null)
        {
            // A pulled trailer adds 13 units of distance so the trailer stays in view behind the
            // bus.
            trailerDistance = 13;
        }
    }

    void FixedUpdate()
    {
    }

    void Update()
    {
        // make sure bus exists (wasn't destroyed
        if (bus == null)
        {
            // The bus is looked up again whenever the reference is lost.
            bus = GameManager.ins.getBus();
            if (trailer == null)
            {
                trailer = GameObject.FindGameObjectWithTag("BusTrailer");
            }

            if (trailer != null)
                trailerDistance = 13;
        }

        // X and height stay fixed and only z tracks the bus. For a bus at z 100 with a trailer,
        // the camera sits at 100 - (17 + 13) = 70.
        this.transform.position = new Vector3(10, followHeight, bus.position.z - (followDistance + trailerDistance));
    }
}
