/*
 * Scrolls the credits text up across the screen over SubtitlesLoopTime, with or without a
 * background and music track. ShowCredits sizes and resets the text, then starts a one-second
 * real-time delay. Update then moves the text each frame and snaps it to the pixel grid. When time
 * runs out, it shows level select if an outro sequence exists, or else quits the level once.
 * Holding jump, pause or back speeds the scroll up.
 */
using UnityEngine;
using System.Collections;
using TMPro;


public class Menu_Credits : MonoBehaviour
{
    public TextMeshProUGUI Subtitles;
    RectTransform SubtitlesRect;
    public Vector2 TextSize;
    public Vector2 SubtitlesInitialShift;
    public float SubtitlesLoopTime;
    public float ActualTime;
    Vector2 SubtitlesPosition = Vector2.zero;
    public Vector2 SubtitlesEndPosition = Vector2.zero;
    bool Quitting;
    bool SpeedPressed;
    /// <summary>
    /// Starts true so Update does nothing until ShowCredits has cached SubtitlesRect and its delay
    /// has passed.
    /// </summary>
    bool Pause = true;
    float TextSpeed = 1f;
    public GameObject BackgroundObject;
    public void ShowCredits(bool displayBackground = true)
    {
        TextSpeed = 1f;
        SpeedPressed = false;

        Quitting = false;
        gameObject.SetActive(true);

        if (displayBackground)
        {
            BackgroundObject.SetActive(true);
            // The clip length is multiplied by the time scale because ActualTime advances in
            // scaled time; at normal speed the scroll ends five scaled seconds before the track
            // would.
            SubtitlesLoopTime = (MusicJukebox.Get().MusicArray[20].clip.length * Time.timeScale) - 5;
            MusicJukebox.Get().PlayMusic(20, 0f, false);
        }
        else
        {
            BackgroundObject.SetActive(false);
            SubtitlesLoopTime = 110;
            Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_END);
        }
        
        Subtitles.text = Main.Get().Supporters.GetFullCredits();

        SubtitlesRect = Subtitles.GetComponent<RectTransform>();

        // The rect height is set to the text's preferred height, so TextSize.y is the full text
        // height used for the end position.
        TextSize = SubtitlesRect.sizeDelta;
        TextSize.y = Subtitles.preferredHeight;
        SubtitlesRect.sizeDelta = TextSize;

        // Each run starts from the bottom, not from where the previous run ended.
        SubtitlesPosition = Vector2.zero;
        SubtitlesRect.anchoredPosition = SubtitlesPosition + SubtitlesInitialShift;
        ActualTime = 0f;
        Pause = true;
        StartCoroutine(DisplayWithDelay(1f));
    }

    public IEnumerator DisplayWithDelay(float delay)
    {
        // This is a real-time wait, so the one-second start delay holds even when the time scale
        // is zero.
        yield return new WaitForSecondsRealtime(delay);
        Pause = false;
    }

    void Update()
    {
        if (Pause)
        {
            return;
        }

        // The end point is the canvas height plus the text height, so the text leaves the top
        // entirely. It is recomputed each frame.
        SubtitlesEndPosition = new Vector2(0f, Main.Get().CanvasRect.sizeDelta.y + TextSize.y);
        ActualTime += Time.deltaTime * TextSpeed;
        // Lerp clamps its factor at 1, so the text stays at the end point while the exit branch
        // runs.
        SubtitlesPosition = Vector2.Lerp(Vector2.zero, SubtitlesEndPosition, ActualTime / SubtitlesLoopTime);
        if (ActualTime > SubtitlesLoopTime)
        {
            // Hiding the object stops further Updates; otherwise Quitting keeps QuitLevel from
            // being called again on later frames.
            if (FindObjectOfType<Sequence_Outro>() != null)
            {
                gameObject.SetActive(false);
                Main.Get().LevelSelectInstance.ShowLevelSelect(MenuType.ID.levelSelectReward);
            }
            else if (!Quitting)
            {
                Quitting = true;
                Main.Get().QuitLevel();
            }
        }

        // For example, with pixelPerfectSize 2 and a y of 13.4, 6.7 rounds to 7, giving 14.
        SubtitlesRect.anchoredPosition = new Vector2(0f, Mathf.Round((SubtitlesPosition.y + SubtitlesInitialShift.y) / Main.Get().MainCamera.pixelPerfectSize) * Main.Get().MainCamera.pixelPerfectSize);

        GetControls();

        if (SpeedPressed)
        {
            // Speed rises by 10 per second while held and falls by 20 per second when released,
            // kept within 1 to 20. Holding for one second from rest reaches 11.
            TextSpeed += Time.deltaTime * 10f;
        }
        else
        {
            TextSpeed -= Time.deltaTime * 20f;
        }
        TextSpeed = Mathf.Clamp(TextSpeed, 1f, 20f);
    }

    void GetControls()
    {
        SpeedPressed = false;
        if (Main.Get().InputAdapter.actions.Jump.IsPressed || Main.Get().InputAdapter.actions.Pause.IsPressed || Main.Get().InputAdapter.actions.Back.IsPressed)
        {
            SpeedPressed = true;
        }
    }
}
