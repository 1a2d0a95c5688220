/*
 * Holds an Animator reference and a StartingLeft flag; it has no logic.
 */
using UnityEngine;

public class StartingPoint : MonoBehaviour
{
    public Animator TeleportingPlayer;
    public bool StartingLeft;
}
