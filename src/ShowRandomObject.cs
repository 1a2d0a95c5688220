/*
 * Activates one randomly chosen object from the array and deactivates the rest, optionally
 * mirroring the chosen one horizontally.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class ShowRandomObject : MonoBehaviour
{
    public GameObject[] ObjectsArray;
    public bool RandomFlipX;

    private void Start()
    {
        if (ObjectsArray == null)
        {
            return;
        }

        // The integer overload excludes the upper bound, so the index runs from 0 to Length-1;
        // with an empty array the loop does nothing.
        int RandomNumber = Random.Range(0, ObjectsArray.Length);

        for (int i = 0; i < ObjectsArray.Length; i++)
        {
            if (i == RandomNumber)
            {
                ObjectsArray[i].SetActive(true);
                if (RandomFlipX)
                {
                    // Half the time, the chosen object's x scale is negated.
                    if (Random.Range(0, 2) == 0)
                    {
                        Vector3 ObjectScale = ObjectsArray[i].transform.localScale;
                        ObjectScale.x = -ObjectScale.x;
                        ObjectsArray[i].transform.localScale = ObjectScale;
                    }
                }
            }
            else
            {
                ObjectsArray[i].SetActive(false);
            }
        }
    }
}
