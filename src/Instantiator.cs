/*
 * Spawns Prefab once on enable, parented under the current level definition's transform. It can
 * optionally copy this object's world position, world scale and rotation, then activates the copy
 * and disables itself.
 */
using UnityEngine;

public class Instantiator : MonoBehaviour
{
    public GameObject Prefab;
    public bool SetPositionToInstantiator;
    public bool SetRotationToInstantiator;
    private void OnEnable()
    {
        // Without a prefab or a level definition nothing spawns, and this object stays active.
        if ( Prefab == null || Player.Get().LevelDefinitionScript == null)
        {
            return;
        }
        GameObject Object;
        if (SetPositionToInstantiator == true)
        {
            Object = Instantiate(Prefab, transform.position, Quaternion.identity, Player.Get().LevelDefinitionScript.transform);
            Object.transform.localScale = transform.lossyScale;
        }
        else
        {
            Object = Instantiate(Prefab, Player.Get().LevelDefinitionScript.transform);
        }
        if (SetRotationToInstantiator)
        {
            Object.transform.rotation = transform.rotation;
        }
        Object.SetActive(true);
        // Because this object deactivates itself, enabling it again spawns another copy.
        gameObject.SetActive(false);
    }
}
