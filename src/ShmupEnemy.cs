/*
 * Enemy spawned by a Squadron; it reports its death, with the body's position, to that squadron.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class ShmupEnemy : MonoBehaviour
{
    /*
     * Object references
     */
    private Squadron ParentSquadron;

    private int ID;
    private bool removed;
    public DestructibleProp DestructibleBodyPropObject;

    public void Init(Squadron parentSquadron, int id)
    {
        ParentSquadron = parentSquadron;
        ID = id;
        removed = false;
    }
    private void Update()
    {
        // The removed flag sends the report only once, though lives stay at or below zero on later
        // frames; without a parent squadron nothing is sent.
        if (DestructibleBodyPropObject.ActualLives <= 0f && !removed && ParentSquadron != null)
        {
            ParentSquadron.RemoveEnemy(DestructibleBodyPropObject.transform.position);
            removed = true;
        }
    }

}
