using UnityEngine;

public class GetPathSinusToAnimator : MonoBehaviour
{
    PathMovement Path;
    public int DivideSinus = 2;
    public Animator AnimatorToSet;
    public string AnimatorFloatName;

    void Start()
    {
        if (transform.parent != null)
        {
            Path = transform.parent.GetComponent<PathMovement>();
        }
    }

    void Update()
    {
        // The path is looked up only once, in Start. If it or the animator is missing, the message
        // is logged every frame and the update is skipped.
        if (Path == null || AnimatorToSet == null)
        {
            Helper.Log("Sinus path movement or animator not found.");
            return;
        }

        var sin = Path.GetSinPhase(DivideSinus);

        AnimatorToSet.SetFloat(AnimatorFloatName, sin);
    }
}
