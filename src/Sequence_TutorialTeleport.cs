using UnityEngine;

/// <summary>
/// This must be called one frame after Main.Get().LoadAbilityIgnoringTutorial = false; is called
/// </summary>
public class Sequence_TutorialTeleport : MonoBehaviour
{
    public float TimeToLaunch = 1.0f; //This is so rare, sorry
    private float ActualTime = 0.0f;
    private bool Launched = false;
    public GameObject SequenceWithTutorial;
    public GameObject SequenceWithoutTutorial;

    // Update is called once per frame
    void Update()
    {
        // Launched makes the choice happen only once.
        if (Launched)
            return;

        ActualTime += Time.deltaTime;
        if (ActualTime >= TimeToLaunch)
        {
            if (Player.Get().AbilityEnergy)
            {
                SequenceWithoutTutorial.SetActive(true);
            }
            else
            {
                SequenceWithTutorial.SetActive(true);
            }
            Launched = true;
        }
    }
}
