/*
 * Marks an object with a label; HasName is an exact, case-sensitive string match.
 */
using UnityEngine;

public class HelperFolder : MonoBehaviour
{
    public string Name;
    public bool HasName(string name)
    {
        bool result = false;
        if (Name==name)
        {
            result = true;
        }
        return result;
    }
}
