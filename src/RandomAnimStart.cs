/*
 * Starts every animator layer at one shared random point in state 0, so copies do not animate in
 * step.
 */
using UnityEngine;

public class RandomAnimStart : MonoBehaviour
{
    void Start()
    {
        Animator anim = GetComponent<Animator>();
        if (anim != null)
        {
            float startPos = Random.Range(0f, 1f);
            for (int i = 0; i < anim.layerCount; i++)
            {
                anim.Play(0, i, startPos);
            }
        }
    }
}
