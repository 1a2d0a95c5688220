/*
 * Starts an additive camera shake with rumble when enabled, then disables itself, so every new
 * activation shakes again.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private void OnEnable()
    {
        Main.Get().MainCamera.ShakeCamera(ShakePower, true, true);
        gameObject.SetActive(false);
    }

    public float ShakePower = 2.0f;
}
