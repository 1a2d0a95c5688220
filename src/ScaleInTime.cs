using UnityEngine;

public class ScaleInTime : MonoBehaviour
{
    public float InitialScale=0.01f;
    public float EndScale=10;
    public float TimeToReach=1;
    float ActualTime;
    // Start is called before the first frame update
    void Start()
    {
        transform.localScale = Vector3.one*InitialScale;
    }

    // Update is called once per frame
    void Update()
    {
        // Progress is normalized to 0–1. A TimeToReach of 0 makes it infinite, so the end scale is
        // set at once.
        ActualTime += Time.deltaTime / TimeToReach;
        // Once progress reaches 1 the scale is EndScale.
        if (ActualTime >= 1)
        {
            transform.localScale = Vector3.one * EndScale;
            return;
        }
        transform.localScale = Vector3.Lerp( Vector3.one * InitialScale, Vector3.one * EndScale, ActualTime);
        
    }
}
