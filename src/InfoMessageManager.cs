/*
 * Spawns InfoMessage prefabs with staggered timing and stacked positions. ActualTime counts down
 * in unscaled time and is handed to each new message as its show delay. It is then raised by
 * ProtectedTime, so the next message appears later.
 */
using UnityEngine;

public class InfoMessageManager : MonoBehaviour
{
    public InfoMessage messagePrefab;
    public float DelayAfterGameLaunch;
    public float ProtectedTime;
    float ActualTime;
    int ShownMessages;
    public float InitialPosY;
    public float PositionDeltaBetweenMessages;
    float lastInitialPos;


    public void Init()
    {
        ActualTime = DelayAfterGameLaunch;
        lastInitialPos = InitialPosY;
    }

    // Update is called once per frame
    void Update()
    {
        ActualTime -= Time.unscaledDeltaTime;
        if (ActualTime < 0.0f)
        {
            ActualTime = 0.0f;
        }

        if (ShownMessages <= 0)
        {
            // Once every shown message has reported HideMessage, stacking starts again from
            // InitialPosY.
            lastInitialPos = InitialPosY;
        }
    }

    public void ShowInfoMessage(int iconType, string message)
    {
        Instantiate(messagePrefab, transform).GetComponent<InfoMessage>().Init(iconType, message, ActualTime, lastInitialPos);
        // Three messages sent in one frame with ActualTime 0 and ProtectedTime 2 show at 0, 2 and
        // 4 seconds.
        ActualTime += ProtectedTime;
        lastInitialPos += PositionDeltaBetweenMessages;
        ShownMessages++;
    }

    public void HideMessage()
    {
        ShownMessages--;
    }
}
