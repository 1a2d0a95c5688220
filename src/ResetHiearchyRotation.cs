/*
 * Forces this object's world rotation back to identity on Start and after each frame's updates, so
 * it stays upright whatever its parents do. It can optionally force its global scale to one as
 * well.
 */
using UnityEngine;

public class ResetHiearchyRotation : MonoBehaviour
{
    public bool ResetScale;
    // Start is called before the first frame update
    void Start()
    {
        SetRotation();

    }
    void LateUpdate()
    {
        SetRotation();
    }
    void SetRotation() 
    {
        transform.rotation = Quaternion.identity;
        if (ResetScale)
        {
            Helper.SetGlobalScale(transform, Vector3.one);
        }
    
    }
}
