/*
 * Ramps TimeMultiplier on the listed PathMovements and SpeedMultiplier on the listed
 * MoveToPosition components from InMultiplier to OutMultiplier. On enable it sets the start value,
 * or jumps straight to OutMultiplier when UseOnlyOut is set. Update then waits Delay seconds and
 * interpolates over TimeToReach seconds.
 */
using UnityEngine;

public class PathTimeMultiplierController : MonoBehaviour {

    public PathMovement[] Paths;
    public MoveToPosition[] Movements;
    public bool ResetOnEnable = true;

    public float InMultiplier;
    public float OutMultiplier;
    public float Delay;
    public float TimeToReach;
    public bool UseOnlyOut = false;

    float ActualTime;

    void OnEnable() {

        if (UseOnlyOut) {
            SetMultiplier(OutMultiplier);
        }
        else {            
            if (ResetOnEnable) {
                SetMultiplier(InMultiplier);
            }
            else if (!ResetOnEnable) {
                // Without a reset, the current multiplier of the first path, or else of the first
                // movement, becomes the start value.
                InMultiplier = GetMultiplier();
            }
        }
                
        ActualTime = 0;

    }

    // Update is called once per frame
    void Update () {

        if (UseOnlyOut || ActualTime >= TimeToReach + Delay) {
            return;
        }

        ActualTime += Time.deltaTime;

        if (ActualTime > TimeToReach + Delay) {
            ActualTime = TimeToReach + Delay;
        }

        // Lerp clamps its factor, so the value stays at InMultiplier during the delay. With Delay
        // 1, TimeToReach 2, In 0 and Out 1, the value is 0.5 at 2 seconds.
        SetMultiplier(Mathf.Lerp(InMultiplier, OutMultiplier, (ActualTime - Delay) / TimeToReach));
    }

    float GetMultiplier() {
        float ret;

        if (Paths.Length != 0) {
            ret = Paths[0].TimeMultiplier;
        }

        else if (Movements.Length != 0) {
            ret = Movements[0].SpeedMultiplier;
        }
        else {
            ret = InMultiplier;
        }

        return ret;
    }

    void SetMultiplier(float value) {
        for (int i = 0; i < Paths.Length; i++) {
            Paths[i].TimeMultiplier = value;
        }
        for (int i = 0; i < Movements.Length; i++) {
            Movements[i].SpeedMultiplier = value;
        }
    }

}
