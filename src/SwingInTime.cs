/*
 * Swings the local z rotation back and forth between -LimitAngle and LimitAngle around
 * InitialRotation, one full swing per LoopTime.
 */
using UnityEngine;

public class SwingInTime : MonoBehaviour
{
    public float LoopTime;
    public float InitialRotation;
    public float TimeShift;
    public float LimitAngle;

    private float ActualTime;

    void Start()
    {
        ActualTime = TimeShift;
    }
    void Update()
    {
        if(LoopTime == 0f)
        {
            return;
        }

        ActualTime += Time.deltaTime;

        if(ActualTime > LoopTime)
        {
            ActualTime -= LoopTime;
        }

        // The sine is mapped to 0 to 1 for Lerp; at a quarter of LoopTime it is 1, giving
        // LimitAngle.
        transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-LimitAngle, LimitAngle, Mathf.Sin((ActualTime / LoopTime) * Mathf.PI * 2f) / 2f + 0.5f) + InitialRotation);
    }
}
