using UnityEngine;

public class LoopMovement : MonoBehaviour
{
    //CONFIGURATION$
    public GameObject PointA;
    public GameObject PointB;
    public GameObject ObjectToMove;
    public Rigidbody2D RbToMove;
    public bool StartingFromAToB;
    public float TimeForOneTile;
    /// <summary>
    /// Only used when above zero; then it overrides TimeForOneTile in Init.
    /// </summary>
    public float CycleTime = -1;
    public bool PingPong = true;
    
    public bool SwitchingXDirection = false;
    //CONFIGURATION$

    //INNER
    private Vector3 ActualPosition;
    private int Direction;
    //INNER



    public void Init()
    {
        if (StartingFromAToB) { Direction = 1; }
        else { Direction = -1; }

        if (CycleTime > 0)
        {
            Vector3 DistanceFromAToB = new Vector3(PointB.transform.position.x, PointB.transform.position.y, PointB.transform.position.z);
            DistanceFromAToB -= PointA.transform.position;
            // Turns a full cycle time into the per-8-units time. Example: A to B is 16 units and
            // CycleTime 4 gives 8*4/16 = 2 s per 8 units, i.e. 4 s for one pass; with PingPong it
            // is halved to 1 so there and back takes 4 s.
            TimeForOneTile = 8 * CycleTime / DistanceFromAToB.magnitude;
            if (PingPong)
            {
                TimeForOneTile = TimeForOneTile / 2;
            }
        }
        // Markers are hidden but their transforms are still read every frame, so they must not be
        // destroyed.
        PointA.SetActive(false);
        PointB.SetActive(false);
        
        // ActualPosition is tracked here rather than read back from the object, so a
        // Rigidbody-driven object can drift from it.
        ActualPosition = ObjectToMove.transform.position;
    }

    private void Start()
    {
        Init();
    }


    void Update()
    {
        Vector3 Translation = Vector3.zero;

        //Get the unit vector from the actual position to the next waypoint (position vector substraction)
        Vector3 Distance;
        if (Direction > 0)
        {
            Distance = PointB.transform.position - ActualPosition;
            if (SwitchingXDirection) { ObjectToMove.transform.localScale = new Vector3(-1, 1, 1); }
        }
        else
        {
            Distance = PointA.transform.position - ActualPosition;
            if (SwitchingXDirection) { ObjectToMove.transform.localScale = new Vector3(1, 1, 1); }
        }

        // Speed is 8 units per TimeForOneTile seconds, so TimeForOneTile is the time to cross 8
        // world units. Zero TimeForOneTile makes the speed infinite.
        Translation = Distance.normalized * 8 * (1 / TimeForOneTile) * Time.deltaTime; //time is framerate indepedent //= local * scalar

        // Overshoot or arrival this frame: the leftover distance is carried past the endpoint, back
        // the other way for PingPong or from the opposite marker when looping. An object standing
        // on the endpoint it heads for turns or wraps here too, since it has no step left to take.
        if (Translation.magnitude >= Distance.magnitude)
        {
            //Correct displacement around 
            if (Direction > 0)
            {
                Translation = PointB.transform.position - ActualPosition - Translation; // = difference - movementVectors
                if (PingPong)
                {
                    // Snap to the endpoint so the leftover is applied from exactly there; without
                    // PingPong it wraps to the start marker instead.
                    ActualPosition = PointB.transform.position;
                }
                else
                {
                    Translation = -Translation; // Trans * -1
                    ActualPosition = PointA.transform.position;
                }
            }
            else
            {
                Translation = PointA.transform.position - ActualPosition - Translation; // = difference - movementVectors
                if (PingPong)
                {
                    ActualPosition = PointA.transform.position;
                }
                else
                {
                    Translation = -Translation; // Trans * -1
                    ActualPosition = PointB.transform.position;
                }
            }

            //Switch Direction
            if (PingPong)
            {
                Direction *= -1;
            }
            // A body is moved by velocity, so a wrap carries it to the start marker here.
            else if (RbToMove != null)
            {
                RbToMove.position = ActualPosition;
            }
        }

        ActualPosition += Translation; // movement = movementVectors + constantMove
        
        if(RbToMove == null)
        {
            ObjectToMove.transform.position = ActualPosition;
        }
        else
        {
            // Paused frames (timeScale 0) give deltaTime 0; skipping avoids a division by zero and
            // leaves the last velocity set.
            if (Time.deltaTime > 0)
            {
                RbToMove.velocity = Translation * (1 / Time.deltaTime);
            }
        }
    }
}
