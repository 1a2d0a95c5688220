/*
 * Eases an object outward from its parent after spawning. Start fixes the direction from the
 * parent to this object. Over TimeToStopMovement seconds, ObjectToMove's local position moves
 * linearly from zero to Direction times Distance, while an optional SinusMovement's amplitude
 * rises from 0 to MaxAmplitude.
 */
using UnityEngine;


public class InitialImpulseScrew : MonoBehaviour
{
    public GameObject ObjectToMove;
    public float Distance = 16.0f;
    public float TimeToStopMovement;
    public SinusMovement SinusObject;
    public float MaxAmplitude;
    float ActualTime;
    Vector2 Direction;
    void Start()
    {
        ActualTime = 0.0f;
        // If this object sits exactly on its parent, the direction is zero, so movement is skipped
        // while the amplitude still ramps.
        Direction = transform.position - transform.parent.transform.position;
        Direction = Direction.normalized;
    }

    void Update()
    {
        ActualTime += Time.deltaTime;
        // Time is capped at TimeToStopMovement, where full distance and amplitude are reached.
        if (ActualTime > TimeToStopMovement)
        {
            ActualTime = TimeToStopMovement;
        }
        if (SinusObject != null)
        {
            SinusObject.Amplitude = Mathf.Lerp(0.0f, MaxAmplitude, ActualTime / TimeToStopMovement);
        }
        if ( ObjectToMove != null && Direction.magnitude != 0.0f)
        {
            // With Distance 16 and TimeToStopMovement 0.5, after 0.25 s the object is 8 units
            // along Direction.
            ObjectToMove.transform.localPosition = Vector2.Lerp(Vector2.zero, Direction * Distance, ActualTime / TimeToStopMovement);
        }
    }
}
