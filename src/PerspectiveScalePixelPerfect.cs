/*
 * An empty component marked to run in edit mode, declaring no members.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PerspectiveScalePixelPerfect : MonoBehaviour {
}
