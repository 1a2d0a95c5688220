using UnityEngine;

public class SetRandomShaking : MonoBehaviour
{
    //This needs to be set after the original Shaking
    public RandomShaking RandomShakingObjectToSet;
    public float NewAmplitude;
    public float NewFrequency;

    private void OnEnable()
    {
        // Applied on enable, then the object turns itself off so each enable applies the values
        // once.
        RandomShakingObjectToSet.SetShaking(NewAmplitude, NewFrequency);

        gameObject.SetActive(false);
    }
}
