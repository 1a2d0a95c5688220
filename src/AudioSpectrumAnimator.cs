/*
 * Maps one AudioSpectrum band onto an Animator float each frame, falling back to this object's own
 * Animator when none is assigned.
 */
using UnityEngine;

public class AudioSpectrumAnimator : MonoBehaviour
{
    public int Channel;
    public string FloatAnimatorName = "Value";
    public float TopCrop = 1;
    public float BottomCrop = 0;
    public Animator AnimObject;

    private void Awake()
    {
        if (AnimObject == null)
        {
            AnimObject = GetComponent<Animator>();
        }
    }

    void Update()
    {
        if (AnimObject == null || FloatAnimatorName == "")
        {
            return;
        }

        float input = AudioSpectrum.Instance.GetOneBand(Channel);

        // An out-of-range Channel gets -1 from GetOneBand and hides this whole object.
        if (input == -1)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // The band is mapped between BottomCrop and TopCrop, then clamped to 0 to 1.
        float result = Mathf.Lerp(BottomCrop, TopCrop, input);
        result = Mathf.Clamp(result, 0, 1);

        AnimObject.SetFloat(FloatAnimatorName, result);
    }
}
