/*
 * Spawns a Follower from the prefab under the level definition's transform at start and passes
 * this component to its Init.
 */
using UnityEngine;

public class SetFollower : MonoBehaviour
{
    public float Delay = 0.3f;
    public Follower FollowerPrefab;
    private Follower FollowerInstance;

    private void Start()
    {
        FollowerInstance = Instantiate(FollowerPrefab, Player.Get().LevelDefinitionScript.transform);
        FollowerInstance.Init(this);
    }
}
