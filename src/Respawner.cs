/*
 * Keeps one instance of a prefab at this position, parented under the level's root. It spawns one
 * on enable. Once the previous instance has been gone for TimeToSpawn seconds and the trigger area
 * is empty, it spawns another.
 */
using UnityEngine;

public class Respawner : MonoBehaviour
{
    public float TimeToSpawn=0.5f;
    public TriggerContactUniversal TriggerToCheck;
    public GameObject PrefabToSpawn;
    GameObject SpawnedInstance;
    float ActualTime;

    public void Respawn()
    {
        if (PrefabToSpawn==null||Player.Get().LevelDefinitionScript==null)
        {
            return;
        }
        SpawnedInstance = Instantiate(PrefabToSpawn, transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
        ActualTime = 0;
    }
    private void OnEnable()
    {
        Respawn();
    }
    void Update()
    {
       // Unity makes SpawnedInstance compare equal to null once the instance is destroyed, which
       // is what starts the timer.
       if (SpawnedInstance==null)
        {
            ActualTime += Time.deltaTime;
        }
        if (ActualTime>= TimeToSpawn && TriggerToCheck.InContact==0)
        {
           Respawn();
        }

    }
}
