/*
 * Each LateUpdate, after cameras have moved, places the object at the main camera's position plus
 * Shift, with z forced to 0. The position is scaled by ParalaxMultiplier, or per axis by
 * ParalaxVectorMultiplier when that is nonzero.
 */
using UnityEngine;

public class Paralax : MonoBehaviour {

    public float ParalaxMultiplier;
    public Vector2 ParalaxVectorMultiplier = Vector2.zero;

    public Vector3 Shift;

    public void SetParalax() {
        Vector3 newPosition;
        
        if (ParalaxVectorMultiplier == Vector2.zero) {
            newPosition = Camera.main.transform.position * ParalaxMultiplier;
        }
        else {
            newPosition = Camera.main.transform.position * ParalaxVectorMultiplier;
        }

        newPosition.z = 0;
        transform.position = newPosition + Shift;
    }

    void LateUpdate () {
        SetParalax();
    }
}
