/*
 * Fills a progress value from 0 to 1 while a TriggerOutput holds the expected state, and drives a
 * glow, a filling sound and an animator float from that progress. Progress never decreases:
 * leaving the state only pauses filling and fades the glow. Once progress reaches 1, the enabled
 * object and sound replace the disabled ones.
 */
using UnityEngine;

public class TriggerStayFiller : MonoBehaviour
{
    public TriggerOutput TriggerToCheck;
    public float TimeToFill = 7;
    public int CorrectTriggerValue = 1;
    public string AnimatorValueName = "Value";
    public Animator AnimatorToSetValue;


    public SpriteRenderer EnterGlow;
    public GameObject ObjectEnabled;
    public GameObject ObjectDisabled;

    public AudioSource FillingSound;
    public AudioSource EnabledSound;

    public float PitchFillingSoundMin = 0.7f;
    public float PitchFillingSoundMax = 1.2f;

    float ActualTime;
    float EnterGlowState;
    float GlowSinusTime;
    void Start()
    {
        ObjectDisabled.SetActive(true);
        ObjectEnabled.SetActive(false);
    }

    public bool IsFilled()
    {
        if (ActualTime >= 1) return true;
        return false;
    }

    // Update is called once per frame
    void Update()
    {
        if (TriggerToCheck == null) return;
        if (TriggerToCheck.TriggerState == CorrectTriggerValue)
        {
            EnterGlowState += Time.deltaTime * 10;
            // Dividing by TimeToFill makes a full fill take TimeToFill seconds in the state in
            // total; with the default 7, a 0.1 s frame adds about 0.014.
            ActualTime += Time.deltaTime / TimeToFill;
            if (ActualTime >= 1)
            {
                ActualTime = 1;
                EnterGlowState = 0;

                ObjectEnabled.SetActive(true);
                ObjectDisabled.SetActive(false);

                EnabledSound.gameObject.SetActive(true);
                FillingSound.gameObject.SetActive(false);
            }
            if (AnimatorToSetValue != null)
            {
                if (ActualTime < 1)
                {
                    FillingSound.gameObject.SetActive(true);
                    FillingSound.pitch = Mathf.Lerp(PitchFillingSoundMin, PitchFillingSoundMax, ActualTime);
                    AnimatorToSetValue.SetFloat(AnimatorValueName, ActualTime);
                }
            }
        }
        else
        {
            FillingSound.gameObject.SetActive(false);
            EnterGlowState -= Time.deltaTime * 10;
        }
        EnterGlowState = Mathf.Clamp(EnterGlowState, 0, 1);

        // The phase wraps over 0 to 1 at four cycles per second. Its sine, scaled by
        // EnterGlowState, sets the glow alpha, and EnterGlowState ramps in or out over about 0.1
        // s.
        GlowSinusTime += Time.deltaTime * 4;
        if (GlowSinusTime > 1)
        {
            GlowSinusTime -= 1;
        }
        
        Color newcolor = EnterGlow.color;
        newcolor.a = Mathf.Sin(GlowSinusTime * Mathf.PI * 2f) * EnterGlowState;
        EnterGlow.color = newcolor;
    }
}
