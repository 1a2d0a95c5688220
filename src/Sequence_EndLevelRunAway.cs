using UnityEngine;

public class Sequence_EndLevelRunAway : MonoBehaviour
{
    public TriggerOutput ExitTrigger;
    public GameObject GameobjectRunTo;

    private bool OutroLaunched;


    // Start is called before the first frame update
    void Start()
    {
        OutroLaunched = false;
    }


    // Update is called once per frame
    void Update()
    {
        // Runs once; the player is kept visible and sent walking to GameobjectRunTo after the
        // level is ended.
        if (ExitTrigger.TriggerState == 1 && OutroLaunched == false)
        {
            OutroLaunched = true;
            Player.Get().Cutscene = true;
            Player.Get().EndLevel(false);
            Player.Get().ShowPlayer(true, true);
            Player.Get().SetGoToPosition(GameobjectRunTo.transform.position);
        }
    }
}
