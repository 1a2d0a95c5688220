using UnityEngine;

/*
 * This script is for changing properties during the game, it rewrites the values in Main class.
 */

public class SetCameraRegion : MonoBehaviour
{
    /// <summary>
    /// One-shot: pushes new camera settings into the level definition and camera, then deactivates
    /// itself so it can be re-enabled to apply again.
    /// </summary>
    public float NewCameraRegionLerpSpeed = 1f;
    public Collider2D NewCameraBoundingBox;
    public float NewCameraShift;

    private void OnEnable()
    {
        // Returns early when no level definition exists, leaving the object active.
        if (Player.Get().LevelDefinitionScript == null)
        {
            return;
        }

        Player.Get().LevelDefinitionScript.CameraBoundingBox = NewCameraBoundingBox;
        Player.Get().LevelDefinitionScript.CameraShift = NewCameraShift;

        Main.Get().MainCamera.CameraRegionLerpSpeed = NewCameraRegionLerpSpeed;

        gameObject.SetActive(false);
    }
}
