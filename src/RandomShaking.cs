/*
 * Jitters an object's local position toward random offsets within Amplitude; an amplitude of zero
 * snaps it back to the origin.
 */
using UnityEngine;

public class RandomShaking : MonoBehaviour
{
    public GameObject ObjectToShake;
    public float Amplitude;
    public float Frequency = 0.1f;
    float ActualTime;
    Vector2 NewPos;

    public void SetShaking(float amplitude, float frequency)
    {
        this.Amplitude = amplitude;
        this.Frequency = frequency;
    }
    void Update()
    {
        if (Amplitude == 0f)
        {
            ObjectToShake.transform.localPosition = Vector2.zero;
            return;
        }
        ActualTime += Time.deltaTime;
        // After a new target is picked the timer is -Frequency, and Lerp clamps negative fractions
        // to 0. So with Frequency 0.1, the object holds still for 0.1 s, then eases toward the
        // target over the next 0.1 s.
        if (ActualTime >= Frequency)
        {
            ActualTime = -Frequency;
            NewPos = new Vector2(Random.Range(-Amplitude, Amplitude), Random.Range(-Amplitude, Amplitude));

        }

        Vector2 pos = ObjectToShake.transform.localPosition;
        pos = Vector2.Lerp(pos, NewPos, ActualTime / Frequency);

        ObjectToShake.transform.localPosition = pos;
    }
}
