/*
 * Moves this object onto EnergyLayer as soon as the player leaves robot form. When robot form
 * returns, it restores the original layer only after TimeToChange seconds.
 */
using UnityEngine;

public class LayerFormSwitcher : MonoBehaviour
{
    public float TimeToChange = 1;
    int OriginalLayer;
    float ChangeTime;
    public int EnergyLayer = 22;
    int ActualLayer;

    // Start is called before the first frame update
    void Start()
    {
        OriginalLayer = gameObject.layer;
        ActualLayer = OriginalLayer;
        ChangeTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot)
        {
            // The countdown starts only on the first robot frame after a change. Later robot
            // frames let it keep running.
            if (ActualLayer != OriginalLayer)
            {
                ChangeTime = TimeToChange;
            }

            ActualLayer = OriginalLayer;
        }
        else
        {
            ChangeTime = 0;
            ActualLayer = EnergyLayer;
        }

        // While the countdown runs the layer is not written. TimeToChange 1 keeps the energy layer
        // for one more second.
        if (ChangeTime > 0)
        {
            ChangeTime -= Time.deltaTime;
        }
        else
        {
            gameObject.layer = ActualLayer;
        }


    }
}
