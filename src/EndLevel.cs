/*
 * InitEndDoor loads the EndRegular door prefab from Resources, instantiates it, and places it at
 * the position of this object as its child.
 */
using UnityEngine;

public class EndLevel : MonoBehaviour
{
    public EndLevelDoorController DoorController;
    public Animator TeleportingPlayer;

    public void InitEndDoor()
    {
        DoorController = Instantiate(Resources.Load("EndRegular", typeof(EndLevelDoorController))) as EndLevelDoorController;
        DoorController.transform.position = this.transform.position;
        DoorController.transform.SetParent(this.transform);
    }
}
