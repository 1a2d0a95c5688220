/*
 * Places crush effects under a moving object. Each frame it raycasts straight down and, for every
 * 16 units moved from its grid-snapped start, spawns an effect at the hit point, parented to the
 * hit collider. The whole Parent object is destroyed when the ray hits nothing or the spawn count
 * goes past TotalCrushesToDisplay.
 */
using UnityEngine;

public class EnemyCrushRaycast : MonoBehaviour
{
    public float RayLength = 32;
    public Vector2 InitialPosition;

    public GameObject Parent;
    public GameObject CrushingPrefab;
    public float CrushingDestroyTime = 3;

    public int TotalCrushesToDisplay = 0;
    private int SpawnedCrushes = 0;

    // Start is called before the first frame update
    void Start()
    {
        SpawnedCrushes = 0;

        InitialPosition = this.transform.position;
        // Example: a start x of 37 snaps to 32.
        InitialPosition.x = Mathf.Round(InitialPosition.x / 16) * 16;
        InitialPosition.y = Mathf.Round(InitialPosition.y / 16) * 16;
    }

    // Update is called once per frame
    void Update()
    {
        var Hit = Physics2D.Raycast(this.transform.position, -Vector2.up, RayLength, (1 << 0 | 1 << 17));

        if (Hit.collider == null || SpawnedCrushes > TotalCrushesToDisplay)
        {
            Destroy(this.Parent);
        }
        else if (Vector2.Distance(this.transform.position, InitialPosition) >= SpawnedCrushes * 16)
        {
            SpawnedCrushes++;
            GameObject CrushingPrefabInstance = Instantiate(CrushingPrefab, Hit.collider.transform);
            CrushingPrefabInstance.transform.position = Hit.point;
            Destroy(CrushingPrefabInstance.gameObject, CrushingDestroyTime);
        }
    }
}
