/*
 * Times a single info popup in unscaled time, so it runs while the game is paused. After
 * TimeToShow it fires the Show trigger and restarts its clock. After another TimeToDestroy it
 * reports HideMessage to the manager and destroys itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoMessage : MonoBehaviour
{
    public RectTransform PositionTransform;
    public TextMeshProUGUI InfoText;
    public Animator MessageAnimator;
    float ActualTime;
    public float TimeToDestroy;
    float TimeToShow;
    bool Shown;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        ActualTime += Time.unscaledDeltaTime;
        if (Shown)
        {
            if (ActualTime >= TimeToDestroy)
            {
                // hide text
                Main.Get().InfoMessageManagerInstance.HideMessage();
                Destroy(gameObject);
            }
        }
        else
        {
            if (ActualTime >= TimeToShow)
            {
                MessageAnimator.SetTrigger("Show");
                Shown = true;
                // Restarting the clock here makes TimeToDestroy count from the moment the message
                // appears, not from its creation.
                ActualTime = 0.0f;
            }
        }
    }

    public void Init(int iconType, string message, float whenShowTime, float deltaY)
    {
        PositionTransform.anchoredPosition = new Vector2(0.0f, deltaY);
        TimeToShow = whenShowTime;
        InfoText.text = message;
        Shown = false;
    }
}
