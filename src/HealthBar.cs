/*
 * Shows a two-layer bar that follows ParentObject at ShiftY above it. The front sprite scales to
 * CurrentLives / MaxLives at once, the back one eases toward it, and the bar destroys itself once
 * the trailing value drops to 0.1. Init must run before the first LateUpdate.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    public float Speed = 5.0f;
    public GameObject ActualValueSprite;
    public GameObject OldValueSprite;
    private float MaxLives;
    private float CurrentLives;
    private float OldLives;
    private GameObject ParentObject;
    private float ShiftY;

    public void Init(float maxLives, GameObject parentObject, float shift)
    {
        MaxLives = maxLives;
        CurrentLives = maxLives;
        OldLives = maxLives;

        this.ParentObject = parentObject;
        this.ShiftY = shift;
        DisplayValues();
    }

    public void SetLives(float newValue)
    {
        CurrentLives = newValue;
    }

    void DisplayValues()
    {
        transform.position = ParentObject.transform.position + Vector3.up * ShiftY;
        OldLives = Mathf.Lerp(OldLives, CurrentLives, Time.deltaTime * Speed);
        ActualValueSprite.transform.localScale = new Vector3(CurrentLives / MaxLives, 1, 1);
        // With MaxLives 10, after SetLives(4) the front sprite jumps to 0.4 wide while this one
        // shrinks from 1.0 over several frames.
        OldValueSprite.transform.localScale = new Vector3(OldLives / MaxLives, 1, 1);
    }

    void LateUpdate()
    {
        if (OldLives <= 0.1f)
        {
            Destroy(gameObject);
            return;
        }

        DisplayValues();
    }
}
