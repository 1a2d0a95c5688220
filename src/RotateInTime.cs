/*
 * Rotates the object either continuously at RotationSpeed or, when LoopTime is positive, through
 * one full z turn per loop. That turn is split into equal segments, with a pause at the end of
 * each. OnEnable records the starting angles and segment length, so changes to LoopTime or
 * NumberOfSegments take effect only on the next enable.
 */
using UnityEngine;

public class RotateInTime : MonoBehaviour
{
    public Vector3 RotationSpeed;
    public float LoopTime;
    public int NumberOfSegments=1;
    public float DelayBetweenSegments;
    public float TimeShift;
    public bool RotateCV;
    Vector3 InitialRotation;
    public float ActualTime;
    public float SegmentTime;
    public float actualSegment;
    public float segTime;
    float GetSegmentTime(float time)
    {
        actualSegment=  Mathf.Floor(time / SegmentTime);
        segTime = time -(SegmentTime * actualSegment);
        float a = 0;
        // The last DelayBetweenSegments seconds of each segment hold that segment's end angle.
        // Example: LoopTime 4, 2 segments and a delay of 0.5 give SegmentTime 2. From 1.5 to 2 s
        // the fraction holds at 0.5, and at 2.75 s it is (1 + 0.75/1.5)/2 = 0.75.
        if (segTime>= SegmentTime- DelayBetweenSegments)
            {
            a = ((actualSegment+1) / NumberOfSegments) ;
            }
        else
        {
            a = ((actualSegment + (segTime / (SegmentTime - DelayBetweenSegments))) / NumberOfSegments);
        }
        return (a);
    }

    private void OnEnable()
    {
        ActualTime = TimeShift;
        InitialRotation = transform.localEulerAngles;
        SegmentTime = LoopTime / NumberOfSegments;

    }
    void Update()
    {
        if (LoopTime > 0)
        {
            ActualTime += Time.deltaTime;
            if (ActualTime > LoopTime)
            {
                ActualTime -= LoopTime;
            }
            // The 0–1 fraction maps to 0–360 degrees around z only, sign-flipped by RotateCV and
            // added to the starting angles; RotationSpeed is ignored in this mode.
            transform.localEulerAngles=new Vector3(0,0, Mathf.Lerp(0, 360, GetSegmentTime(ActualTime)) * (RotateCV?-1:1))+ InitialRotation;
        }
        else
        {
            // The continuous mode uses all three axes of RotationSpeed.
            transform.localEulerAngles += RotationSpeed * Time.deltaTime * (RotateCV?-1:1);
        }

    }
}
