/*
 * Animates one letter after ShowLetter is called. It fades in over FadeInTime, holds for StayTime,
 * fades out over FadeOutTime, and bobs up and down around its anchored position on a sine wave.
 * Unscaled time keeps it running while the game is paused.
 */
using UnityEngine;
using TMPro;

public class LetterAnimator : MonoBehaviour
{
    private bool Show;
    public float ActualTime = 0;
    public float FadeInTime;
    public float StayTime;
    public float FadeOutTime;

    public float WaveFrequency;
    public float WaveAmplitude;
    public TextMeshProUGUI Letter;
    public RectTransform LetterRectTreansform;
    Vector2 OriginalPosition;


    // Start is called before the first frame update
    void Start()
    {
        Letter.alpha = 0;
        Show = false;
        ActualTime = 0;
    }

    public void ShowLetter()
    {
        // The wave is offset from the position captured here. Calling this again restarts the
        // whole sequence.
        OriginalPosition = LetterRectTreansform.anchoredPosition;
        Show = true;
        ActualTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (!Show) return;

        if (ActualTime <= FadeInTime)
        {
            Letter.alpha = ActualTime / FadeInTime;
        }

        if (ActualTime > FadeInTime + StayTime && ActualTime <= FadeInTime + StayTime + FadeOutTime)
        {
            // With 0.5 s fade-in, 1 s hold and 0.5 s fade-out, at t=1.75 the alpha is 1 − 0.25/0.5
            // = 0.5.
            Letter.alpha = 1 - ((ActualTime - FadeInTime - StayTime) / FadeOutTime);
        }

        if (ActualTime > FadeInTime + StayTime + FadeOutTime)
        {
            Letter.alpha = 0;
        }

        // The wave keeps moving even after the letter has faded to zero.
        LetterRectTreansform.anchoredPosition = OriginalPosition + (Vector2.up*WaveAmplitude * Mathf.Sin(ActualTime * WaveFrequency));

        ActualTime += Time.unscaledDeltaTime;


    }
}
