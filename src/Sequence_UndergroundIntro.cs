/*
 * Plays a timed opening dialogue for a following TV, then reacts once to each of two triggers: the
 * end trigger hands movement to a scripted object and the exit trigger plays a closing line.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Sequence_UndergroundIntro : MonoBehaviour
{
    /*
     * Object references
     */
    public TalkativeActor TalkativeTV;
    public GameObject MoveToEnd;
    public FollowPlayerFromDistance FollowScript;
    public TriggerOutput TriggerEnd;
    public TriggerOutput TriggerExit;

    /*
     * Private values
     */
    private bool EndLaunched;
    private bool ExitLaunched;

    void Start()
    {
        StartCoroutine(SequenceIntro());
    }

    void Update()
    {
        // EndLaunched and ExitLaunched make each reaction fire once, even if the trigger state
        // stays 1 on later frames.
        if (TriggerEnd.TriggerState == 1 && !EndLaunched)
        {
            EndLaunched = true;
            MoveToEnd.SetActive(true);
            FollowScript.enabled = false;
            FollowScript.Speed = 1f;
        }

        if (TriggerExit.TriggerState == 1 && !ExitLaunched)
        {
            ExitLaunched = true;
            TalkativeTV.ManualTalk("UndergroundIntroEmilyEnd", 5f);
        }
    }

    public IEnumerator SequenceIntro()
    {
        // The TV keeps a slower pace and a radius of 80 during the dialogue; the radius widens to
        // 120 once the three lines finish, after about 12 s.
        FollowScript.RadiusFromPlayer = 80f;
        FollowScript.Speed = 0.3f;

        TalkativeTV.Cutscene = true;

        yield return new WaitForSeconds(1f);

        TalkativeTV.ManualTalk("UndergroundIntroEmily1", 3f);

        yield return new WaitForSeconds(4.5f);

        TalkativeTV.ManualTalk("UndergroundIntroEmily2", 2.5f);

        yield return new WaitForSeconds(2.5f);

        TalkativeTV.ManualTalk("UndergroundIntroEmily3", 4f);

        yield return new WaitForSeconds(4f);

        FollowScript.RadiusFromPlayer = 120f;
    }
}
