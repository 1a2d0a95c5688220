/*
 * Counts enemies and drives the TriggerOutput on the same GameObject through three values: -1 when
 * enabled, 0 once counting starts or an enemy is added, and 1 when the count falls to zero or
 * below. The count is shown in CounterText, which Update hides while the count is zero or
 * negative.
 */
using TMPro;
using UnityEngine;

public class SwitchEnemiesCounter : MonoBehaviour
{
    private TriggerOutput TriggerToSet;
    public int CountedEnemies = 0;
    public TextMeshPro CounterText;

    private void OnEnable()
    {
        this.TriggerToSet = base.GetComponent<TriggerOutput>();
        this.TriggerToSet.SetTrigger(-1);
    }

    public void StartCounter()
    {
        // Only a trigger still at -1 is moved to 0, so StartCounter never undoes a finished state
        // of 1.
        if (this.TriggerToSet.TriggerState < 0)
        {
            this.TriggerToSet.SetTrigger(0);
        }
    }

    public void AddEnemy()
    {
        this.CountedEnemies++;
        Helper.DisplayText(this.CounterText, this.CountedEnemies.ToString());
        this.TriggerToSet.SetTrigger(0);
    }

    public void RemoveEnemy()
    {
        this.CountedEnemies--;
        Helper.DisplayText(this.CounterText, this.CountedEnemies.ToString());
        if (this.CountedEnemies <= 0)
        {
            this.TriggerToSet.SetTrigger(1);
        }
    }

    private void Update()
    {
        if (this.CountedEnemies <= 0)
        {
            this.CounterText.gameObject.SetActive(false);
            return;
        }
        this.CounterText.gameObject.SetActive(true);
    }
}
