/*
 * In LateUpdate, places this object at the camera's x plus half the width of its screen collider,
 * with y and z set to zero.
 */
using UnityEngine;

public class RelativeCoorPosFromCamera : MonoBehaviour
{
    CameraMovement Cam;
    void LateUpdate()
    {
        if (Cam == null)
        {
            // The camera is looked up each frame until Main provides one, and the position is
            // first set on the following frame.
            if (Main.Get().MainCamera != null)
            {
                Cam = Main.Get().MainCamera;
            }

        }
        else
        {
            transform.position = new Vector3(Cam.ScreenCollision.size.x * 0.5f + Cam.transform.position.x, 0, 0);
        }
    }
}
