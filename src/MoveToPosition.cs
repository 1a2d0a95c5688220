/*
 * Moves ObjectToMove toward Destination at Speed, scaled by an ease factor and SpeedMultiplier,
 * with optional shake added on top of a noise-free path kept in CorrectPos. Without a Rigidbody2D
 * on this GameObject, Update moves the transform directly. With one, FixedUpdate steers the body
 * by velocity, using the ease factor Update computed. On arrival, once the rotation is close
 * enough, it snaps into place, starts EndBounce with the travelled offset and deactivates itself,
 * so enabling it again restarts the move.
 */
using UnityEngine;

public class MoveToPosition : MonoBehaviour
{
    public float Speed;
    public float RotationSpeed;
    public float TimeToReachPos;

    public GameObject Destination;
    public GameObject ObjectToMove;

    private Rigidbody2D MovingRB;
    private Vector3 InitialPosition;
    public BounceMovement EndBounce;

    public float SpeedMultiplier = 1f;
    private float ActualSpeedMultiplier;

    public float EaseInTime;
    public float EaseOutTime;

    private float ActualTime;

    private float AngleInitial;
    private float AngleDestination;

    private Vector3 CorrectPos;

    private Vector3 NoisePos = Vector3.zero;
    private Vector3 OldNoisePos = Vector3.zero;
    private Vector3 NewNoisePos = Vector3.zero;

    public Vector3 ShakeMagnitude;
    private float ActualShakeTime;
    public float ShakeWaveTime;

    bool Available()
    {
        bool available = true;

        if (ObjectToMove == null || Destination == null)
            available = false;

        return available;

    }

    /// <summary>
    /// Resets time and noise and restarts the path from the current position; ManualInit then
    /// recomputes speed and rotation from TimeToReachPos.
    /// </summary>
    private void OnEnable()
    {
        if (!Available())
            return;

        ActualTime = 0;
        ActualShakeTime = 0;
        NoisePos = Vector3.zero;
        OldNoisePos = Vector3.zero;

        MovingRB = GetComponent<Rigidbody2D>();


        InitialPosition = ObjectToMove.transform.position;

        CorrectPos = InitialPosition;
        ManualInit(ObjectToMove, Destination, TimeToReachPos, Speed, RotationSpeed);
    }
    void Update()
    {

        ActualTime += Time.deltaTime;
        ActualSpeedMultiplier = 1;

        // Example: EaseInTime 0.5 gives a factor of 0.5 at 0.25 s and 1 from 0.5 s on.
        if (EaseInTime > 0)
            ActualSpeedMultiplier = Mathf.Lerp(0, 1, ActualTime / EaseInTime);

        // Ramps down over the last EaseOutTime seconds before TimeToReachPos: with 2 and 0.5, at
        // 1.75 s the factor is 1 + (0.05 - 1) × 0.5 = 0.525, and before 1.5 s Lerp clamps it to 1.
        // When set, this replaces the ease-in value on every frame.
        if (TimeToReachPos > 0 && EaseOutTime > 0)
            ActualSpeedMultiplier = Mathf.Lerp(1, 0.05f, (ActualTime - TimeToReachPos + EaseOutTime) / EaseOutTime);


        if(ShakeMagnitude.magnitude > 0)
        {
            // Runs 0 to 1 over ShakeWaveTime seconds. Each wrap starts a new segment from the last
            // offset to a fresh noise target, and the offset shrinks with the speed factor.
            ActualShakeTime += Time.deltaTime / ShakeWaveTime;
            
            if (ActualShakeTime >1)
            {
                ActualShakeTime = 0;
                OldNoisePos = NoisePos;
                NewNoisePos = Helper.GetNewNoise(ShakeMagnitude);
            }
            NoisePos = Vector3.Lerp(OldNoisePos, NewNoisePos, ActualShakeTime)*ActualSpeedMultiplier;

        }

        
        // Update moves only objects without a Rigidbody2D; bodies are moved in FixedUpdate.
        if (!(Available() && MovingRB == null))
            return;

        Vector3 remainingDistance = Destination.transform.position - ObjectToMove.transform.position;
        float stepLength = Speed * Time.deltaTime * ActualSpeedMultiplier * SpeedMultiplier;
        Vector3 moveThisFrame = remainingDistance.normalized * stepLength;
        Vector3 RotationEnd = ObjectToMove.transform.localEulerAngles;

        // When the next step would overshoot, the object snaps to Destination. It finishes only
        // when its up vector is within one frame of rotation of Destination's; otherwise it keeps
        // turning. With RotationSpeed 0 the angle must be exactly zero.
        if (stepLength >= remainingDistance.magnitude)
        {   // Arrived
            ObjectToMove.transform.position = Destination.transform.position;
            if (Vector2.Angle(ObjectToMove.transform.up, Destination.transform.up) <= Mathf.Abs(RotationSpeed * Time.deltaTime))
            {
                if (EndBounce != null)
                    EndBounce.Init((Vector2)ObjectToMove.transform.position - (Vector2)InitialPosition);

                ObjectToMove.transform.localEulerAngles = Destination.transform.localEulerAngles;
                gameObject.SetActive(false);
                return; 
            }
        }


        // Stepping CorrectPos rather than the shaken position keeps noise from piling up in the
        // path.
        CorrectPos += moveThisFrame;
        ObjectToMove.transform.position = CorrectPos + NoisePos;

        RotationEnd.z += RotationSpeed * Time.deltaTime;
        ObjectToMove.transform.localEulerAngles = RotationEnd;





    }

    void FixedUpdate()
    {
        if (!(Available() && MovingRB != null))
            return;
         
        Vector3 remainingDistance = Destination.transform.position - ObjectToMove.transform.position;
        float stepLength = Speed * Time.fixedDeltaTime * ActualSpeedMultiplier * SpeedMultiplier;
        Vector3 moveThisFrame = remainingDistance.normalized * stepLength;

        if (stepLength > remainingDistance.magnitude)
        {   // Arrived
            if (Vector2.Angle(ObjectToMove.transform.up, Destination.transform.up) <= Mathf.Abs(RotationSpeed * Time.deltaTime))
            {
                if (EndBounce != null)
                    EndBounce.Init((Vector2)ObjectToMove.transform.position - (Vector2)InitialPosition);

                MovingRB.MovePosition(Destination.transform.position);
                gameObject.SetActive(false);
                return;
            }
        }


        CorrectPos += moveThisFrame;
        // The body turns in step with its move, so it faces the destination's way on arrival.
        MovingRB.MoveRotation(ObjectToMove.transform.eulerAngles.z + RotationSpeed * Time.fixedDeltaTime * ActualSpeedMultiplier * SpeedMultiplier);
        // Sets a velocity that closes the gap in one physics step: 0.1 units off with a 0.02 s
        // step gives 5 units per second.
        MovingRB.velocity = (CorrectPos + NoisePos - (Vector3)MovingRB.position)/Time.fixedDeltaTime;

    }

    /// <summary>
    /// With timeToReachPos above zero, the passed speed and rotation are replaced so both finish in
    /// that time: 10 units over 2 s gives Speed 5, and a 90° signed turn gives 45°/s. Activating
    /// the GameObject runs OnEnable if it was inactive.
    /// </summary>
    public void ManualInit(GameObject objectToMove, GameObject where, float timeToReachPos, float speed = 0, float rotationSpeed = 0)
    {
        ObjectToMove = objectToMove;
        Destination = where;
        TimeToReachPos = timeToReachPos;
        Speed = speed;
        RotationSpeed = rotationSpeed;
        if(TimeToReachPos>0)
        { 
            Vector3 DistanceToCompute = Destination.transform.position - ObjectToMove.transform.position;
            Speed = DistanceToCompute.magnitude / TimeToReachPos;

            AngleInitial = ObjectToMove.transform.localEulerAngles.z;
            AngleDestination = Destination.transform.localEulerAngles.z;

            RotationSpeed = Vector2.SignedAngle(ObjectToMove.transform.up, Destination.transform.up) / TimeToReachPos;


            
        }

        gameObject.SetActive(true);
    }

}
