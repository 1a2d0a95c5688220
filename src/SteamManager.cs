/*
 * Allowed once per object; its Initialized property always returns false.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
