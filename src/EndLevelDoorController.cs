/*
 * When a player-layer collider enters, sends the player to the door and marks the level finished;
 * that flag, like an active cutscene, blocks any retrigger.
 */
using UnityEngine;

public class EndLevelDoorController : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.layer == (int)PhysicsLayer.PLAYER)
        {
            if(!Player.Get().Cutscene && !Player.Get().IsFinishedLevel)
            {
                Helper.Log("End Level");
                Player.Get().SetGoToPosition(this.transform.position);
                Player.Get().IsFinishedLevel = true;
            }
        }
    }
}
