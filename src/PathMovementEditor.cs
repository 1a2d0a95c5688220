/*
 * An edit-mode component holding a path colour and a private PathMovement reference, with no
 * behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PathMovementEditor : MonoBehaviour {

  public Color PathColor = Color.green;

  PathMovement PathMovementComponent;

}
